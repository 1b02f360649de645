namespace valdetor.Studio.Shared.Services.Migration
{
    /// <summary>
    /// Admin-switchable policy for what the startup migration worker does when a
    /// metadata-orphan dataset is detected (2026.12.5.7.1).
    /// <c>Locked</c> = classify only; never auto-clean; never silent-fail.
    /// <c>Background</c> = legacy 2026.12.5.5 behaviour; auto-cleanup + deferred retry.
    /// </summary>
    public enum MigrationMode
    {
        /// <summary>
        /// Unset is 0 and is the default, so a mode that was never assigned is neither Locked nor
        /// Background.
        /// </summary>
        Unset = 0,
        Locked = 1,
        Background = 2
    }
}
