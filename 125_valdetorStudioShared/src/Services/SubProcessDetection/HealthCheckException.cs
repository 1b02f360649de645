/*
 * Carries the tenant, project and dataset identifiers alongside the message, so code that catches
 * a health-check failure can tell which dataset it concerned. The second constructor also keeps
 * the underlying exception as InnerException.
 */
using System;

namespace valdetor.Studio.Shared.Services.SubProcessDetection
{
    /// <summary>
    /// Exception type for failures inside <see cref="IHealthCheckService"/>
    /// implementations.
    /// </summary>
    public class HealthCheckException : Exception
    {
        /// <summary>
        /// These have getters only and are set by the constructors, so each identifier stays fixed
        /// once the exception is built.
        /// </summary>
        public Guid DatasetId { get; }
        public Guid ProjectId { get; }
        public Guid TenantId { get; }

        public HealthCheckException(Guid tenantId, Guid projectId, Guid datasetId, string message)
            : base(message)
        {
            TenantId = tenantId;
            ProjectId = projectId;
            DatasetId = datasetId;
        }

        public HealthCheckException(Guid tenantId, Guid projectId, Guid datasetId, string message, Exception innerException)
            : base(message, innerException)
        {
            TenantId = tenantId;
            ProjectId = projectId;
            DatasetId = datasetId;
        }
    }
}
