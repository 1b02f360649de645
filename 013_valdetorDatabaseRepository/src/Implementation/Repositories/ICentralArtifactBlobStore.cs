using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories;
using System.Threading;

/// <summary>
/// Sole access seam for the artifact byte payload. Only
/// IdentifyCentralArtifactService and the Processor's artifact endpoints
/// may inject this interface — there is no unscoped surface for arbitrary
/// PathKey reads (security-critical scoping boundary).
/// PathKey is always derived as {customerId}/{analysisId}/{artifactId} by the
/// caller that writes; store implementations must not construct it themselves.
/// </summary>
public interface ICentralArtifactBlobStore
{
	/// <summary>
	/// The row supplies the scoping; the PathKey comes from the writing caller, and the store must
	/// not build it itself.
	/// </summary>
	Task WriteAsync( TblCentralAgentArtifact row, byte[] bytes, CancellationToken ct );
	/// <summary>
	/// Reads also take the row, not a raw key, so no path outside the allowed scope can be read.
	/// </summary>
	Task<byte[]> ReadAsync( TblCentralAgentArtifact row, CancellationToken ct );
}
