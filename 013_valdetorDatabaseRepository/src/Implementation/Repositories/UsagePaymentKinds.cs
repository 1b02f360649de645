namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Who collects the payment for a bill.
    /// </summary>
    public static class UsagePaymentKinds
    {
        /// <summary>No money to collect.</summary>
        public const string None = "none";
        /// <summary>Collected by Stripe.</summary>
        public const string Stripe = "stripe";

        /// <summary>
        /// Only the two exact lower-case values pass; null fails.
        /// </summary>
        public static bool IsValid(string paymentKind) => paymentKind == None || paymentKind == Stripe;
    }
}
