namespace valdetor.Api.Dto.Usage.PaymentHub
{
    /// <summary>
    /// The DTO paymentHub posts to valdetor.api when a customer disputes a charge (charge.dispute.created),
    /// or when a dispute's outcome lands (charge.dispute.closed). The two share a wire shape,
    /// so one DTO carries both - Status tells them apart. It carries the identifiers only, never a card
    /// number.
    /// </summary>
    public sealed record UsagePaymentDisputeDto
    {
        /// <summary>
        /// The kind of notification this DTO carries.
        /// </summary>
        public string Kind { get; init; }

        /// <summary>
        /// The id of the payment we recorded for the disputed charge.
        /// </summary>
        public string PaymentId { get; init; }

        /// <summary>
        /// The Stripe PaymentIntent id of the disputed charge.
        /// </summary>
        public string? StripePaymentIntentId { get; init; }

        /// <summary>
        /// The Stripe dispute id.
        /// </summary>
        public string DisputeId { get; init; }

        /// <summary>
        /// The dispute's Stripe status, which tells an opened dispute from a closed one's outcome.
        /// </summary>
        public string? Status { get; init; }

        /// <summary>
        /// Stripe's dispute reason (fraudulent, product_not_received, ...).
        /// </summary>
        public string? Reason { get; init; }

        /// <summary>
        /// The disputed amount.
        /// </summary>
        public decimal? Amount { get; init; }

        /// <summary>
        /// The id of the Stripe event that reported the dispute - the idempotency key that makes a
        /// duplicated delivery a no-op.
        /// </summary>
        public string EventId { get; init; }
    }
}
