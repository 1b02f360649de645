using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// The view the operator cost-analytics report reads: every activity event of TblCentralLicenseActivity joined
/// to the context tables that explain it and to TblCentralPriceRate. The join is left, not inner:
/// a customer-direct event carries a null QualifierId and therefore no price row — it still appears, with a null
/// EstimatedCostUsd. Read-only.
/// </summary>
public partial class VwCentralCostEventPriced
{
    /// <summary>
    /// There is one row per activity event, because the left joins never drop an event and never
    /// split one into several rows.
    /// </summary>
    public Guid EventId { get; set; }

    public string Kind { get; set; } = null!;

    public string CallerKind { get; set; } = null!;

    /// <summary>
    /// Nullable because the joined tables may not have a matching row for this event.
    /// </summary>
    public string? LicenseKey { get; set; }

    public Guid? TenantId { get; set; }

    public Guid? ProjectId { get; set; }

    public Guid? SessionId { get; set; }

    public Guid? FeatureId { get; set; }

    public string? TenantName { get; set; }

    public string? ProjectName { get; set; }

    public string? LicenseEmail { get; set; }

    /// <summary>
    /// Null when the event involves no model; such an event then has no token counts either.
    /// </summary>
    public string? ModelId { get; set; }

    public int? InputTokens { get; set; }

    public int? OutputTokens { get; set; }

    public int? CacheReadTokens { get; set; }

    public int? CacheWriteTokens { get; set; }

    /// <summary>
    /// A cost known directly, as opposed to one worked out from token or resource counts and the
    /// price rates.
    /// </summary>
    public decimal? DirectCostUsd { get; set; }

    public decimal? Vcpu { get; set; }

    public decimal? MemGb { get; set; }

    public int? DurationSec { get; set; }

    /// <summary>
    /// The event time; the weekly cost report groups its rows by this column.
    /// </summary>
    public DateTime Ts { get; set; }

    /// <summary>
    /// Either the direct or the estimated cost — comparable across both. It sits at the end of the column order.
    /// </summary>
    public decimal? EstimatedCostUsd { get; set; }
}
