/*
 * Adds setters to the migration status read surface. They cover worker state and error, per-tenant
 * status, the item being converted, failures, the pre-scan report and proceed confirmation, and
 * activity-log progress. WaitForProceedConfirmationAsync takes a timeout and a token and returns a
 * bool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Services.Migration
{
    public interface IDatasetMigrationStatusWriter : IDatasetMigrationStatusService
    {
        void SetWorkerState(DatasetMigrationWorkerState state, string error = null);
        void SetTenantStatus(DatasetMigrationTenantStatus status);
        void SetCurrentlyConverting(Guid tenantId, DatasetMigrationCurrentItem item);
        void RecordFailure(Guid tenantId, DatasetMigrationFailure failure);

        void SetPreScanReport(DatasetMigrationPreScanReport report);
        void ConfirmProceed();
        Task<bool> WaitForProceedConfirmationAsync(TimeSpan timeout, CancellationToken cancellationToken);

        // Visual log writers
        void RecordActivity(ActivityLogEntry entry);
        void MarkStartedNow();
        void MarkFinishedNow();
        void SetCurrentTenantIndex(int index);
    }
}
