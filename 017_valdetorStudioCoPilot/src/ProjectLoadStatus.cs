namespace valdetor.Studio.CoPilot
{
    /// <summary>
    /// Represents the current status of a project load operation.
    /// </summary>
    public class ProjectLoadStatus
    {
        /// <summary>
        /// The current step number (1-based).
        /// </summary>
        public int StepNumber { get; set; } = 0;

        /// <summary>
        /// The total number of steps in the load process.
        /// </summary>
        public int TotalSteps { get; set; } = 0;

        /// <summary>
        /// Description of the current step being performed.
        /// Examples: "Enriching with standard fields", "Calculating filters for activity table"
        /// </summary>
        public string CurrentStep { get; set; } = string.Empty;

        /// <summary>
        /// Overall completion percentage (0-100).
        /// </summary>
        public int PercentComplete { get; set; } = 0;

        /// <summary>
        /// Optional sub-progress percentage within the current step (0-100).
        /// -1 if not applicable.
        /// </summary>
        public int DetailPercent { get; set; } = -1;

        /// <summary>
        /// Optional detailed information about the current operation.
        /// Examples: "Processing 3 of 9 filters", "Enriching 9 tables"
        /// </summary>
        public string DetailDescription { get; set; } = null;

        /// <summary>
        /// Optional item count information.
        /// Examples: "3/9 filters", "412K/520K rows", "864/1171 blocks"
        /// </summary>
        public string DetailItemCount { get; set; } = null;
    }
}
