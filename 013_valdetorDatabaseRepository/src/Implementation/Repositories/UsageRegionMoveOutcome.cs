using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// Result of settling the source region during a live cross-region move.
/// Distinguishes a clean rejection (source refused, data untouched) from an
/// uncertain state (data adopted but residual unclear).
/// </summary>
public enum UsageRegionMoveOutcome
{
	/// <summary>Source refused transfer or re-read the registry on its own connection
	/// and decided not to deactivate. Target SecretVault + MetadataStore writes were
	/// undone, so the instance is back on its original region.</summary>
	Refused,

	/// <summary>Source threw after transferring; we re-read on a fresh context and the
	/// move did NOT actually happen. Target writes were undone.</summary>
	RolledBack,

	/// <summary>Move completed: target wrote, source transferred ownership, source
	/// registry deactivated.</summary>
	Moved
}
