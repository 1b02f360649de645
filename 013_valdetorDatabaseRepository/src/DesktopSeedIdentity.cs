using System;

namespace valdetor.DatabaseRepository
{
    /// <summary>
    /// Stable identifiers for the pre-seeded Desktop mode tenant and its single user.
    /// The Desktop seed uses these constants so other code can detect by convention
    /// whether a given user is the desktop user.
    /// </summary>
    public static class DesktopSeedIdentity
    {
        /// <summary>
        /// The seeder finds the desktop tenant by this name, so renaming it would create a second
        /// tenant on the next run.
        /// </summary>
        public const string TenantName = "valdetor-desktop";
        public const string UserEmail = "desktopuser@desktop.example";

        /// <summary>
        /// These values must stay fixed: an existing database holds them, and the seeder finds the
        /// user by UserId.
        /// </summary>
        public static readonly Guid UserId = Guid.Parse("9A1ABA5A-FE8C-498F-9ABD-77701FCC670D");
        public static readonly Guid UserAdb2cKey = Guid.Parse("6DEA7ED3-4DA3-4E0C-9226-045AFE46F377");
    }
}
