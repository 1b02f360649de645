using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Spend settings for one tenant, keyed by TenantId and one-to-one with TblSaasUsageTenant.
/// </summary>
public class TblSaasUsageAccount
{
    public Guid TenantId { get; set; }

    /// <summary>
    /// Amounts are decimal; StopLimitUsd is in US dollars whatever Currency holds.
    /// </summary>
    public decimal MonthlyAllowance { get; set; }

    public string Currency { get; set; } = null!;

    public bool AutoTopupEnabled { get; set; }

    /// <summary>
    /// Auto-top-up adds AutoTopupAmount when the balance drops below AutoTopupBelow, e.g. below 20
    /// it adds 100.
    /// </summary>
    public decimal AutoTopupBelow { get; set; }

    public decimal AutoTopupAmount { get; set; }

    public decimal StopLimitUsd { get; set; }

    public DateTime DateCreated { get; set; }

    /// <summary>
    /// Nullable user ids, so changes made without a known user still save.
    /// </summary>
    public Guid? CreatedBy { get; set; }

    public DateTime DateModified { get; set; }

    public Guid? ModifiedBy { get; set; }

    /// <summary>
    /// Stripe customer the saved card lives on, nullable.
    /// </summary>
    public string StripeCustomerId { get; set; }

    /// <summary>
    /// Whether a card is saved for off-session top-up.
    /// </summary>
    public bool HasSavedCard { get; set; }

    /// <summary>
    /// Reason auto-top-up is paused when its charge fails, nullable.
    /// </summary>
    public string AutoTopupPausedReason { get; set; }

    /// <summary>
    /// Time auto-top-up was paused when its charge fails, nullable.
    /// </summary>
    public DateTime? AutoTopupPausedAt { get; set; }

    public virtual ICollection<TblSaasUsageAccountChange> TblSaasUsageAccountChanges { get; set; } = new List<TblSaasUsageAccountChange>();

    public virtual TblSaasUsageTenant Tenant { get; set; } = null!;
}
