using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Lifecycle ledger of licence payments by Stripe Checkout, one row per charge from creation to settlement.
/// </summary>
public class TblSaasLlmLicensePayment
{
    /// <summary>
    /// Row is created when the charge starts and updated through Status until it settles;
    /// DateUpdated tracks the last change.
    /// </summary>
    public Guid PaymentId { get; set; }

    /// <summary>
    /// The LLM subscription licence paid into.
    /// </summary>
    public string LicenseId { get; set; } = null!;

    public decimal Amount { get; set; }

    public string Currency { get; set; } = null!;

    /// <summary>
    /// Credits is what is loaded to the licence, kept apart from Amount, which is what the card
    /// pays in Currency.
    /// </summary>
    public decimal Credits { get; set; }

    /// <summary>
    /// checkout or auto-topup.
    /// </summary>
    public string Origin { get; set; } = null!;

    public Guid? TriggeredByEntryId { get; set; }

    public string Status { get; set; } = null!;

    public string StripeCheckoutSessionId { get; set; }

    public string StripePaymentIntentId { get; set; }

    public string StripeInvoiceId { get; set; }

    /// <summary>
    /// Decline fields stay null unless the charge fails.
    /// </summary>
    public string DeclineCode { get; set; }

    public string DeclineReason { get; set; }

    /// <summary>
    /// Set once the payment has produced its top-up ledger entry; null before settlement.
    /// </summary>
    public Guid? TopupEntryId { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime DateUpdated { get; set; }
}
