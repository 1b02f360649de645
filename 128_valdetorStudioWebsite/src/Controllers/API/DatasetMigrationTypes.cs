/*
 * Immutable records shape a listing of failed dataset migrations and the result of retrying them;
 * each failure row pairs tenant, project and dataset ids with their names and an error message.
 */
using System;
using System.Collections.Generic;

namespace valdetor.Studio.Website.Controllers.API;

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
    /// The only member that is not required, so it may be left null, while every other property
    /// must be set in the object initializer.
    /// </summary>
    public DateTime? AttemptedAtUtc { get; init; }
}

/// <summary>
/// Result of retrying failed dataset migrations.
/// </summary>
public sealed record RetryResponse
{
    public required int RowsCleared { get; init; }
}
