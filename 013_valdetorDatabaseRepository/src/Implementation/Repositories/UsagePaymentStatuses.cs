/*
 * Holds the five status strings a bill can carry. It also holds the check for who opened a bill,
 * which accepts only "manual" and "auto"; UsageOrigins additionally allows "system" and "staff".
 */
namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Where a bill stands.
    /// </summary>
    public static class UsagePaymentStatuses
    {
        public const string Pending = "pending";
        public const string Paid = "paid";
        public const string Failed = "failed";
        public const string Refunded = "refunded";
        public const string Disputed = "disputed";

        /// <summary>
        /// The match is exact and case-sensitive, so null, "" and "Paid" are all rejected.
        /// </summary>
        public static bool IsValid(string status)
            => status == Pending || status == Paid || status == Failed || status == Refunded || status == Disputed;
    }

    /// <summary>
    /// Who opened a bill.
    /// </summary>
    public static class UsagePaymentOrigins
    {
        /// <summary><c>manual</c> or <c>auto</c>.</summary>
        public static bool IsValid(string origin) => origin == "manual" || origin == "auto";
    }
}
