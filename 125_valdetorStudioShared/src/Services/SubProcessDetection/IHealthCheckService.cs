using System;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Services.SubProcessDetection
{
    /// <summary>
    /// Runs the health check for a dataset and returns its report.
    /// </summary>
    public interface IHealthCheckService
    {
        /// <summary>
        /// Ids follow the same tenant, project, dataset order as IDatasetParquetPathResolver, but
        /// the token is optional here.
        /// </summary>
        Task<HealthReport> RunHealthCheckAsync(Guid tenantId, Guid projectId, Guid datasetId, CancellationToken cancellationToken = default);
    }
}
