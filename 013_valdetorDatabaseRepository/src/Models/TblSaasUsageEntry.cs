using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// One record in a tenant's append-only spend ledger, the Software-as-a-Service source of truth.
/// </summary>
public class TblSaasUsageEntry
{
    /// <summary>
    /// Balance comes from summing Amount over a tenant's rows, so rows are added, never edited.
    /// </summary>
    public Guid EntryId { get; set; }

    public Guid TenantId { get; set; }

    public string Kind { get; set; } = null!;

    public string Period { get; set; } = null!;

    public decimal Amount { get; set; }

    /// <summary>
    /// For a charge, Amount = CostUsd x Factor; both are null on other kinds.
    /// </summary>
    public decimal? CostUsd { get; set; }

    public decimal? Factor { get; set; }

    public Guid? CostEventId { get; set; }

    public Guid? UserId { get; set; }

    public Guid? ProjectId { get; set; }

    public string FeatureKind { get; set; }

    /// <summary>
    /// UserId, ProjectId, FeatureKind and RunReference say which run spent the money; all optional.
    /// </summary>
    public string RunReference { get; set; }

    public string Origin { get; set; }

    public string PaymentKind { get; set; }

    /// <summary>
    /// The Stripe payment intent id or a finance reference, nullable.
    /// </summary>
    public string PaymentReference { get; set; }

    /// <summary>
    /// Self-reference: an entry may point to the entry that triggered it, and
    /// InverseTriggeredByEntry lists those it triggered.
    /// </summary>
    public Guid? TriggeredByEntryId { get; set; }

    public string Note { get; set; }

    public DateTime Ts { get; set; }

    public virtual TblCentralCostEvent CostEvent { get; set; }

    public virtual ICollection<TblSaasUsageEntry> InverseTriggeredByEntry { get; set; } = new List<TblSaasUsageEntry>();

    public virtual TblSaasUsageTenant Tenant { get; set; } = null!;

    public virtual TblSaasUsageEntry TriggeredByEntry { get; set; }
}
