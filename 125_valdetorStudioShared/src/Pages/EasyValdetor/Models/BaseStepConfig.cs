namespace valdetor.Studio.Shared.Pages.EasyValdetor.Models
{
    using System;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Base configuration for wizard steps
    /// </summary>
    public abstract class BaseStepConfig
    {
        /// <summary>
        /// Step status: "pending", "inProgress", "completed", or "skipped"
        /// </summary>
        [JsonPropertyName("status")]
        public string Status { get; set; } = "pending";

        /// <summary>
        /// Date when step was completed
        /// </summary>
        [JsonPropertyName("completedDate")]
        public DateTime? CompletedDate { get; set; }

        /// <summary>
        /// Date when step was skipped
        /// </summary>
        [JsonPropertyName("skippedDate")]
        public DateTime? SkippedDate { get; set; }

        /// <summary>
        /// Notebook created from this step (null if not created yet)
        /// </summary>
        [JsonPropertyName("notebookId")]
        public Guid? NotebookId { get; set; }

        /// <summary>
        /// Root block/footprint for execution
        /// </summary>
        [JsonPropertyName("blockId")]
        public Guid? BlockId { get; set; }
    }
}
