using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// A single version of the unit price for a given (Kind, ModelId/Vcpu/MemGb). The rate that
/// applied at the time of an event is the row where
/// <c>EffectiveFrom &lt; Ts and (EffectiveTo is null or EffectiveTo &gt;= Ts)</c>.
///
/// <para>Backdated corrections are done by signing a new row with <see cref="EffectiveFrom"/>
/// earlier than the existing head's; the existing head's <see cref="EffectiveTo"/> remains
/// null and the new row supersedes it for the [backdate_from, now] window when the cost
/// rollup query is re-run with a future timestamp.</para>
///
/// <para>Price columns: nullable by design. A row may set only the columns relevant to its
/// Kind. The matching rate is looked up per Kind: ai/sandbox rows use ModelId with
/// input/output/cache-read/cache-write token prices per million; compute rows use
/// Vcpu/MemGb/ComputePricePerVcpuHour/ComputePricePerGbHour; vcpu-hour kinds use
/// ComputePricePerVcpuHour.</para>
/// </summary>
public partial class TblCentralCostRate
{
    public int RateId { get; set; }

    public DateTime EffectiveFrom { get; set; }

    /// <summary>
    /// Null marks the open-ended current rate.
    /// </summary>
    public DateTime? EffectiveTo { get; set; }

    public string Kind { get; set; } = null!;

    public string? ModelId { get; set; }

    public decimal? Vcpu { get; set; }

    public decimal? MemGb { get; set; }

    public decimal? InputTokenPricePer1m { get; set; }

    public decimal? OutputTokenPricePer1m { get; set; }

    public decimal? CacheReadTokenPricePer1m { get; set; }

    public decimal? CacheWriteTokenPricePer1m { get; set; }

    public decimal? ComputePricePerVcpuHour { get; set; }

    public decimal? ComputePricePerGbHour { get; set; }

    /// <summary>
    /// Every price on the row is in this one currency.
    /// </summary>
    public string Currency { get; set; } = null!;
}
