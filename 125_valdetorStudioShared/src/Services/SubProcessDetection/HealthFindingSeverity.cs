namespace valdetor.Studio.Shared.Services.SubProcessDetection
{
    /// <summary>
    /// Green is 0, so a default severity reads as healthy.
    /// </summary>
    public enum HealthFindingSeverity
    {
        /// <summary>Healthy. No action recommended.</summary>
        Green,

        /// <summary>Needs attention. Suggested fix is non-blocking but worth doing.</summary>
        Yellow,

        /// <summary>Blocker. Sub-Process Detection will fail without intervention.</summary>
        Red
    }
}
