using System;
using System.Collections.Generic;

namespace valdetor.Api.Dto.Usage;

/// <summary>
/// A tenant's pooled usage history over a period,
/// returned by GET /api/usage/history.
/// </summary>
public sealed record UsageHistoryDto
{
    /// <summary>The tenant whose history this is.</summary>
    public required Guid TenantId { get; init; }

    /// <summary>The period covered ("current" or a canonical YYYY-MM).</summary>
    public required string Period { get; init; }

    /// <summary>True when the tenant has a current pooled entitlement.</summary>
    public required bool Metered { get; init; }

    /// <summary>The figures for the period.</summary>
    public required UsageFiguresDto Figures { get; init; }

    /// <summary>The pooled usage entries (grant, adjustment, usage).</summary>
    public required IReadOnlyList<UsageHistoryEntryDto> Entries { get; init; }

    /// <summary>
    /// Runs the tenant's audit logged on its own licensed provider in the period for the same-shape
    /// transparency list. Never merged into Entries; never charges the shared pool.
    /// </summary>
    public IReadOnlyList<UsageOwnProviderRunDto> OwnProviderRuns { get; init; } = Array.Empty<UsageOwnProviderRunDto>();
}
