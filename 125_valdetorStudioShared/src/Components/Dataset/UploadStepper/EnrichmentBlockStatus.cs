namespace valdetor.Studio.Shared.Components.Dataset.UploadStepper
{
    /// <summary>
    /// Status of an enrichment block during upload processing.
    /// </summary>
    public enum EnrichmentBlockStatus
    {
        /// <summary>
        /// Pending is 0, so an unassigned status field reads as Pending.
        /// </summary>
        Pending,
        Running,
        Completed,
        Warning,
        Error
    }
}
