namespace valdetor.Studio.Shared.Components.Dataset.UploadStepper
{
    /// <summary>
    /// Information about a single step in the upload wizard flow.
    /// </summary>
    public class UploadStepInfo
    {
        /// <summary>
        /// Zero-based index of this step.
        /// </summary>
        public int Index { get; init; }

        /// <summary>
        /// The step identifier.
        /// </summary>
        public required UploadStepName StepName { get; init; }

        /// <summary>
        /// Display name of the step (e.g., "Upload", "Detect").
        /// </summary>
        public required string Name { get; init; }

        /// <summary>
        /// Short name for compact display (e.g., "Upload", "Map").
        /// </summary>
        public required string ShortName { get; init; }

        /// <summary>
        /// Description shown in tooltips.
        /// </summary>
        public required string Description { get; init; }

        /// <summary>
        /// Current status of this step.
        /// </summary>
        public UploadStepStatus Status { get; set; }

        /// <summary>
        /// An error message if this step failed, null otherwise.
        /// </summary>
        public string ErrorMessage { get; set; } = null;

        /// <summary>
        /// Whether this step applies to the current file type.
        /// Steps that don't apply (like Detection for XES) are skipped in the UI.
        /// </summary>
        public bool IsApplicable { get; set; } = true;
    }
}
