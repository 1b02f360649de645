using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Lifecycle ledger of Stripe Checkout top-ups, one row per charge from creation to settlement.
/// </summary>
public class TblSaasUsagePayment
{
    /// <summary>
    /// One row per top-up charge, updated in place through Status until settlement.
    /// </summary>
    public Guid PaymentId { get; set; }

    public Guid TenantId { get; set; }

    public decimal Amount { get; set; }

    public string Currency { get; set; } = null!;

    /// <summary>
    /// Credits loaded to the tenant, separate from Amount charged in Currency.
    /// </summary>
    public decimal Credits { get; set; }

    public string Origin { get; set; } = null!;

    /// <summary>
    /// User who started the charge; null for an auto-top-up started by the system.
    /// </summary>
    public Guid? UserId { get; set; }

    public Guid? TriggeredByEntryId { get; set; }

    public string Status { get; set; } = null!;

    public string StripeCheckoutSessionId { get; set; }

    /// <summary>
    /// The Stripe payment intent id once one is known, nullable.
    /// </summary>
    public string StripePaymentIntentId { get; set; }

    /// <summary>
    /// The Stripe invoice id of a subscription invoice, nullable.
    /// </summary>
    public string StripeInvoiceId { get; set; }

    /// <summary>
    /// The requires_payment_method decline code, nullable.
    /// </summary>
    public string DeclineCode { get; set; }

    public string DeclineReason { get; set; }

    /// <summary>
    /// Set once settlement writes its top-up ledger entry; null until then.
    /// </summary>
    public Guid? TopupEntryId { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime DateUpdated { get; set; }
}
