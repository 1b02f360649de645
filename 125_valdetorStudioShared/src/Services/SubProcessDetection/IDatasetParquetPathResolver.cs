using System;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Services.SubProcessDetection
{
    /// <summary>
    /// Resolves the location of a dataset's Parquet file.
    /// </summary>
    public interface IDatasetParquetPathResolver
    {
        /// <summary>
        /// The token has no default here, so every caller must pass one.
        /// </summary>
        Task<string> ResolveAsync(Guid tenantId, Guid projectId, Guid datasetId, CancellationToken cancellationToken);
    }
}
