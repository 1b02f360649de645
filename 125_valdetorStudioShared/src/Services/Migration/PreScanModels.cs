namespace valdetor.Studio.Shared.Services.Migration
{
    public enum PredictedFailureReason
    {
        SourceMissing,
        TenantKeyMissing,
        CorruptDestination
    }

    /// <summary>
    /// Classification of a dataset's schema snapshot relative to the current schema version.
    /// </summary>
    public enum SchemaStatus
    {
        /// <summary>
        /// Current is 0, so an unassigned status reads as Current.
        /// </summary>
        Current,
        Stale,
        Unknown
    }
}
