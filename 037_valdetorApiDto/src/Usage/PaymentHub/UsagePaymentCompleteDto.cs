/*
 * Immutable record describing a completed payment, with data-annotation length and presence limits
 * that model validation checks. Only Kind and the payment intent id are required strings; the
 * other identifiers, amount and currency may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Api.Dto.Usage.PaymentHub
{
    /// <summary>
    /// Control Plane mirror of a regional top-up checkout or invoice payment.
    /// </summary>
    public sealed record UsagePaymentCompleteDto
    {
        [Required][MaxLength(16)] public string Kind { get; init; }
        [Required][MaxLength(100)] public string StripePaymentIntentId { get; init; }
        [MaxLength(100)] public string? StripeCheckoutSessionId { get; init; }
        [MaxLength(100)] public string? StripeInvoiceId { get; init; }
        [MaxLength(100)] public string? StripeCustomerId { get; init; }
        [Required] public bool CardSaved { get; init; }
        /// <summary>
        /// Nullable with no range attribute, so validation accepts a missing, zero or negative
        /// amount.
        /// </summary>
        public decimal? Amount { get; init; }

        [MaxLength(8)]
        public string? Currency { get; init; }

        /// <summary>
        /// Optional, up to 128 characters.
        /// </summary>
        [MaxLength(128)] public string? EventId { get; init; }
    }
}
