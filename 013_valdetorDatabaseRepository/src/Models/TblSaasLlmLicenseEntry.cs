using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// One record in an LLM-subscription licence's append-only spend ledger, the Software-as-a-Service source of truth.
/// </summary>
public class TblSaasLlmLicenseEntry
{
    /// <summary>
    /// Rows are only appended, so a balance is the sum of Amount over the licence's entries, never
    /// an update to one row.
    /// </summary>
    public Guid EntryId { get; set; }

    public string LicenseId { get; set; } = null!;

    public string Kind { get; set; } = null!;

    public string Period { get; set; } = null!;

    /// <summary>
    /// For a charge, Amount = CostUsd x Factor; e.g. a cost of 0.40 with factor 1.25 gives 0.50.
    /// </summary>
    public decimal Amount { get; set; }

    /// <summary>
    /// The provider's per-run cost in US dollars, before the mark-up, for a charge.
    /// </summary>
    public decimal? CostUsd { get; set; }

    /// <summary>
    /// The copy-the-provider mark-up factor applied to CostUsd to get Amount, for a charge.
    /// </summary>
    public decimal? Factor { get; set; }

    /// <summary>
    /// Links a charge to the central cost event it was priced from; null for entries that are not
    /// charges.
    /// </summary>
    public Guid? CostEventId { get; set; }

    public string Origin { get; set; }

    public string StaffMember { get; set; }

    public string Note { get; set; } = null!;

    public DateTime Ts { get; set; }

    /// <summary>
    /// Points to the entry that triggered this one, for example the charge that set off an
    /// auto-top-up.
    /// </summary>
    public Guid? TriggeredByEntryId { get; set; }

    public string PaymentKind { get; set; }

    public string PaymentReference { get; set; }

    public virtual TblCentralCostEvent CostEvent { get; set; }

    public virtual TblSaasLlmLicenseAccount License { get; set; } = null!;
}
