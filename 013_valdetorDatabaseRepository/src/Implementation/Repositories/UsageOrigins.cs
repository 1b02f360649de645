namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>The fixed vocabulary for how a ledger entry was made.</summary>
    public static class UsageOrigins
    {
        public const string System = "system";
        public const string Manual = "manual";
        public const string Auto = "auto";
        /// <summary>An admin adjusted the balance.</summary>
        public const string Staff = "staff";

        /// <summary>
        /// Case-sensitive exact match; null is invalid.
        /// </summary>
        public static bool IsValid(string origin)
            => origin == System || origin == Manual || origin == Auto || origin == Staff;
    }
}
