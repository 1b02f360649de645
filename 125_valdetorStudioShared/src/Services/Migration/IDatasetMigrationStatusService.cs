using System;
using System.Collections.Generic;

namespace valdetor.Studio.Shared.Services.Migration
{
    /// <summary>
    /// Read side of migration status. IDatasetMigrationStatusWriter extends this interface, so one
    /// object can serve both readers and the worker.
    /// </summary>
    public interface IDatasetMigrationStatusService
    {
        DatasetMigrationWorkerState WorkerState { get; }
        string WorkerError { get; }
        bool IsAllConverted { get; }

        DatasetMigrationTenantStatus GetForTenant(Guid tenantId);
        IReadOnlyList<DatasetMigrationTenantStatus> GetAll();
        DatasetMigrationOverallStatus GetOverall();

        DatasetMigrationPreScanReport PreScanReport { get; }
        bool IsProceedConfirmed { get; }

        // Visual log surface (2026.13.6.x): single feed with one row per dataset, plus
        // worker-level progress counters rendered in the page header.
        IReadOnlyList<ActivityLogEntry> RecentActivity { get; }
        int TotalActivityCount { get; }
        int CurrentTenantIndex { get; }
        DateTime? StartedUtc { get; }
        DateTime? FinishedUtc { get; }
    }
}
