namespace valdetor.Api.Dto.Usage.PaymentHub
{
    /// <summary>
    /// The DTO paymentHub posts to valdetor.api when Stripe rejects a card - i.e. a synchronous decline
    /// (payment_intent.payment_failed) or an asynchronous one (invoice.payment_failed). It carries only
    /// the decline code and reason plus the event id, so valdetor.api can record the notification.
    /// </summary>
    public sealed record UsagePaymentFailedDto
    {
        /// <summary>
        /// The kind of notification this DTO carries.
        /// </summary>
        public string Kind { get; init; }

        /// <summary>
        /// Stripe's decline code (card_declined, insufficient_funds, ...). May be absent.
        /// </summary>
        public string? DeclineCode { get; init; }

        /// <summary>
        /// Stripe's human-readable decline reason. May be absent.
        /// </summary>
        public string? DeclineReason { get; init; }

        /// <summary>
        /// The id of the Stripe event that reported the failure - the idempotency key that makes a
        /// duplicated delivery a no-op.
        /// </summary>
        public string EventId { get; init; }
    }
}
