using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// One row per observable unit of spend anywhere in the valdetor universe. Always written:
/// the row is the historical record even when the rate table is missing (Vcpu NULL etc.).
///
/// <para>Kind is one of: 'ai','compute-central','compute-desktop','compute-mcp',
/// 'sandbox-mcp','sandbox-central'. CallerKind is one of:
/// 'valdetor-next','bpm-ai-assistant','mcpserver','central','valdetor-ui-desktop'.</para>
/// </summary>
public partial class TblCentralCostEvent
{
    public Guid EventId { get; set; }

    public string Kind { get; set; } = null!;

    public string CallerKind { get; set; } = null!;

    public string LicenseKey { get; set; } = null!;

    public Guid? TenantId { get; set; }

    public Guid? ProjectId { get; set; }

    public Guid? SessionId { get; set; }

    public Guid? FeatureId { get; set; }

    public string? ModelId { get; set; }

    public int? InputTokens { get; set; }

    public int? OutputTokens { get; set; }

    /// <summary>
    /// Vcpu, MemGb and DurationSec apply to compute kinds; token columns apply to ai kinds.
    /// </summary>
    public decimal? Vcpu { get; set; }

    public decimal? MemGb { get; set; }

    public int? DurationSec { get; set; }

    /// <summary>
    /// Null when no rate table matched, yet the row is still kept as history.
    /// </summary>
    public int? RateTableVersion { get; set; }

    /// <summary>
    /// Wall-clock at which the row was ingested. The key time column queries filter by.
    /// </summary>
    public DateTime Ts { get; set; }

    /// <summary>
    /// Nullable because cost cannot be priced without a rate; UsageEstimated marks guessed usage.
    /// </summary>
    public decimal? DirectCostUsd { get; set; }

    public int? CacheReadTokens { get; set; }

    public int? CacheWriteTokens { get; set; }

    public string? TenantName { get; set; }

    public string? ProjectName { get; set; }

    public string? LicenseEmail { get; set; }

    public Guid? UserId { get; set; }

    /// <summary>
    /// When the source saw the usage, as opposed to Ts, the ingestion time.
    /// </summary>
    public DateTime? SourceObservedAt { get; set; }

    public DateTime? RunStartedAt { get; set; }

    public bool UsageMetered { get; set; }

    /// <summary>
    /// Spend on the tenant's own provider is recorded but may be kept apart from billed cost.
    /// </summary>
    public bool OnTenantsOwnProvider { get; set; }

    /// <summary>
    /// Set for rows added after the fact, so backfilled and live rows can be told apart.
    /// </summary>
    public string? BackfillReference { get; set; }

    public string? Module { get; set; }

    public string? FeatureKind { get; set; }

    public string? RunReference { get; set; }

    public Guid? DrawingId { get; set; }

    public Guid? JobId { get; set; }

    public string? ValdetorModel { get; set; }

    public string? Provider { get; set; }

    public string? Dialect { get; set; }

    public int? ReasoningTokens { get; set; }

    public string? Outcome { get; set; }

    public int? DurationMs { get; set; }

    public bool UsageEstimated { get; set; }

    public virtual ICollection<TblSaasUsageEntry> TblSaasUsageEntries { get; set; } = new List<TblSaasUsageEntry>();
}
