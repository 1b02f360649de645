namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Trims text destined for a bounded column.
    /// </summary>
    public static class UsagePaymentLimits
    {
        /// <summary>Matches tblUsagePayment.DeclineCode.</summary>
        public const int DeclineCodeMaxLength = 100;

        /// <summary>Matches tblUsagePayment.DeclineReason.</summary>
        public const int DeclineReasonMaxLength = 400;

        /// <summary>Matches tblUsagePayment.StripePaymentIntentId.</summary>
        public const int StripeIdMaxLength = 200;

        /// <summary>
        /// The longest a tolerance pause's reason may be.
        /// </summary>
        public const int PauseReasonMaxLength = 400;

        /// <summary>
        /// Matches tblUsagePayment.StripeCustomerId.
        /// </summary>
        public const int StripeCustomerIdMaxLength = 100;

        /// <summary>
        /// Cuts to the first maxLength UTF-16 units; null passes through. With maxLength 100, a
        /// 150-char decline code keeps its first 100 chars. A negative maxLength throws from
        /// Substring.
        /// </summary>
        public static string Fit(string text, int maxLength)
            => text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength);
    }
}
