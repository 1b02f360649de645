using System;
using System.Collections.Generic;

namespace valdetor.Studio.Website.Controllers.API;

/// <summary>
/// Live state of the dataset migration worker together with tenant, overall and pre-scan progress.
/// </summary>
public sealed record MigrationStatusResponse
{
    public required string WorkerState { get; init; }

    public string? WorkerError { get; init; }

    /// <summary>
    /// Unlike WorkerState, these three properties are not required, so a response built without
    /// them carries each type's default value.
    /// </summary>
    public valdetor.Studio.Shared.Services.Migration.DatasetMigrationTenantStatus TenantStatus { get; init; }

    public valdetor.Studio.Shared.Services.Migration.DatasetMigrationOverallStatus Overall { get; init; }

    public valdetor.Studio.Shared.Services.Migration.DatasetMigrationPreScanReport PreScan { get; init; }
}

/// <summary>
/// List of datasets whose migration failed.
/// </summary>
public sealed record MigrationFailuresResponse
{
    public required IReadOnlyList<MigrationFailureRow> Failures { get; init; }
}

public sealed record MigrationFailureRow
{
    public required Guid TenantId { get; init; }

    public required string TenantName { get; init; }

    public required Guid ProjectId { get; init; }

    public required string ProjectName { get; init; }

    public required Guid DatasetId { get; init; }

    public required string DatasetName { get; init; }

    public required string ErrorMessage { get; init; }

    /// <summary>
    /// Optional, unlike every other row field, so a failure row can be reported without an attempt
    /// time.
    /// </summary>
    public DateTime? AttemptedAtUtc { get; init; }
}

/// <summary>
/// Result of retrying failed dataset migrations.
/// </summary>
public sealed record RetryResponse
{
    /// <summary>
    /// Required, so the count must be set explicitly, even when it is zero.
    /// </summary>
    public required int RowsCleared { get; init; }
}
