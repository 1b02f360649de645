namespace valdetor.Api.Dto.Usage.PaymentHub
{
    /// <summary>
    /// The DTO paymentHub posts to valdetor.api when a card is saved (setup_intent.succeeded) or a
    /// customer is deleted (customer.deleted). Two event types, one small shape, so one DTO carries
    /// both. It carries the billing account and the Stripe customer id only - never a card number,
    /// expiry or CVC.
    /// </summary>
    public sealed record UsagePaymentCardDto
    {
        /// <summary>
        /// The kind of notification this DTO carries.
        /// </summary>
        public string Kind { get; init; }

        /// <summary>
        /// The valdetor billing account id.
        /// </summary>
        public string AccountId { get; init; }

        /// <summary>
        /// The Stripe customer id the card is saved against.
        /// </summary>
        public string StripeCustomerId { get; init; }

        /// <summary>
        /// Whether the card is now saved and usable. True on setup_intent.succeeded; false when the
        /// Stripe customer was deleted and the saved reference is therefore gone.
        /// </summary>
        public bool CardSaved { get; init; }

        /// <summary>
        /// Whether the event is customer.deleted.
        /// </summary>
        public bool CustomerDeleted { get; init; }
    }
}
