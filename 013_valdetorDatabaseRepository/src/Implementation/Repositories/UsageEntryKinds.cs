namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// The fixed set of things that may happen to a balance.
    /// </summary>
    public static class UsageEntryKinds
    {
        public const string Grant = "grant";
        public const string Topup = "topup";
        public const string Charge = "charge";
        public const string Refund = "refund";

        /// <summary>
        /// Comparison is ordinal and case-sensitive, so "Grant" is invalid; null is invalid.
        /// </summary>
        public static bool IsValid(string kind)
            => kind == Grant || kind == Topup || kind == Charge || kind == Refund;

        /// <summary>Whether a kind of entry counts against the balance.</summary>
        public static bool Subtracts(string kind) => kind == Charge || kind == Refund;
    }
}
