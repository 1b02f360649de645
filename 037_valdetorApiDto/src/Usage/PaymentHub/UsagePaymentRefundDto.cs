namespace valdetor.Api.Dto.Usage.PaymentHub
{
    /// <summary>
    /// The DTO paymentHub posts to valdetor.api when Stripe confirms a refund (charge.refunded). It carries
    /// the identifiers only - never a card number.
    /// </summary>
    public sealed record UsagePaymentRefundDto
    {
        /// <summary>
        /// The kind of notification this DTO carries.
        /// </summary>
        public string Kind { get; init; }

        /// <summary>
        /// The id of the payment we recorded for the charge being refunded.
        /// </summary>
        public string PaymentId { get; init; }

        /// <summary>
        /// The Stripe PaymentIntent id of that charge.
        /// </summary>
        public string? StripePaymentIntentId { get; init; }

        /// <summary>
        /// The Stripe refund id.
        /// </summary>
        public string RefundId { get; init; }

        /// <summary>
        /// The amount refunded.
        /// </summary>
        public decimal? AmountRefunded { get; init; }

        /// <summary>
        /// The ISO currency code.
        /// </summary>
        public string? Currency { get; init; }

        /// <summary>
        /// The id of the Stripe event that reported the refund - the idempotency key that makes a
        /// duplicated delivery a no-op.
        /// </summary>
        public string EventId { get; init; }
    }
}
