using System;

namespace valdetor.Api.Dto.Usage;

/// <summary>
/// One usage entry in the pooled summary.
/// A grant, an adjustment, or a usage charge, distinguished by Kind.
/// </summary>
public sealed record UsageHistoryEntryDto
{
    /// <summary>The accounting entry identifier.</summary>
    public required Guid EntryId { get; init; }

    /// <summary>"grant" | "adjustment" | "usage".</summary>
    public required string Kind { get; init; }

    /// <summary>Signed pooled-money amount.</summary>
    public required decimal Amount { get; init; }

    /// <summary>
    /// Project share (0 to 1) of the charged cost; present only on a usage entry attributed to a
    /// project; null for a tenant-scope entry.
    /// </summary>
    public decimal? SharePercent { get; init; }

    /// <summary>Where a usage entry was charged: "tenant" (tenant scope) or "project" (project scope).</summary>
    public required string Origin { get; init; }

    /// <summary>The feature kind for a usage entry (a canvas node type); null for grant/adjustment.</summary>
    public string? FeatureKind { get; init; }

    /// <summary>The run or session the entry was attributed to; null when not applicable.</summary>
    public string? RunReference { get; init; }

    /// <summary>The user a usage charge was attributed to; null for grant/adjustment.</summary>
    public Guid? UserId { get; init; }

    /// <summary>The project a project-scope entry was attributed to; null for a tenant-scope entry.</summary>
    public Guid? ProjectId { get; init; }

    /// <summary>When the entry was recorded.</summary>
    public required DateTime Ts { get; init; }
}
