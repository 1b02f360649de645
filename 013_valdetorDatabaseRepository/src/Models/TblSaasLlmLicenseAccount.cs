using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// LLM-subscription licence account: the spend ledger a claimed customer of a paid LLM product funds their use of that product, on the Software-as-a-Service server.
/// </summary>
public class TblSaasLlmLicenseAccount
{
    /// <summary>
    /// Key of the account; a string, and it is the LicenseId foreign key on the change, entry and
    /// model rows.
    /// </summary>
    public string LicenseId { get; set; }

    public long ProductId { get; set; }

    public string ProductName { get; set; } = null!;

    /// <summary>
    /// The kind of paid LLM product the licence funds: bye-your-own-LLM-agent or valdetor-LLM-agent.
    /// </summary>
    public string LicenseKind { get; set; } = null!;

    public string CustomerEmail { get; set; } = null!;

    /// <summary>
    /// Stored as decimal so currency arithmetic does not pick up binary rounding error.
    /// </summary>
    public decimal MonthlyAllowance { get; set; }

    /// <summary>
    /// Nullable here, unlike the usage-account StopLimitUsd, so a licence can have no stop limit at
    /// all.
    /// </summary>
    public decimal? StopLimitUsd { get; set; }

    public string Currency { get; set; } = null!;

    public DateTime DateCreated { get; set; }

    public DateTime DateModified { get; set; }

    public string ModifiedBy { get; set; }

    /// <summary>
    /// Staff blocked the licence on a suspected fraud - the Outcomes Agent is refused the licence's models, and an auto-top-up does not load.
    /// </summary>
    public bool IsBlocked { get; set; }

    /// <summary>
    /// BlockedAt, BlockedBy and BlockReason describe the block and belong with IsBlocked being
    /// true.
    /// </summary>
    public DateTime? BlockedAt { get; set; }

    public string BlockedBy { get; set; }

    public string BlockReason { get; set; }

    /// <summary>
    /// Staff restricted the licence to a bench of models - the Outcomes Agent's model selection is limited to the models granted to the licence; when false every SaaS model the customer may use is available.
    /// </summary>
    public bool ModelsRestricted { get; set; }

    /// <summary>
    /// Auto-top-up loads AutoTopupAmount when the balance falls under AutoTopupBelow; it needs a
    /// saved card on StripeCustomerId.
    /// </summary>
    public bool AutoTopupEnabled { get; set; }

    public decimal AutoTopupBelow { get; set; }

    public decimal AutoTopupAmount { get; set; }

    public string StripeCustomerId { get; set; }

    public bool HasSavedCard { get; set; }

    /// <summary>
    /// Filled when auto-top-up is paused; the pause holds while these are set, independent of
    /// AutoTopupEnabled.
    /// </summary>
    public string AutoTopupPausedReason { get; set; }

    public DateTime? AutoTopupPausedAt { get; set; }

    public virtual ICollection<TblSaasLlmLicenseChange> TblSaasLlmLicenseChanges { get; set; } = new List<TblSaasLlmLicenseChange>();

    public virtual ICollection<TblSaasLlmLicenseEntry> TblSaasLlmLicenseEntries { get; set; } = new List<TblSaasLlmLicenseEntry>();

    public virtual ICollection<TblSaasLlmLicenseModel> TblSaasLlmLicenseModels { get; set; } = new List<TblSaasLlmLicenseModel>();
}
