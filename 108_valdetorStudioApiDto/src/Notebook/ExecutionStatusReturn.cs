using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook
{
    /// <summary>
    /// Represents the current execution status of a notebook
    /// </summary>
    public record ExecutionStatusReturn
    {
        /// <summary>
        /// Gets or sets the notebook ID
        /// </summary>
        [JsonPropertyName("notebookId")]
        public required Guid NotebookId { get; set; }

        /// <summary>
        /// Gets or sets the execution ID (null if no execution exists)
        /// </summary>
        [JsonPropertyName("executionId")]
        public Guid? ExecutionId { get; set; }

        /// <summary>
        /// Gets or sets the execution status
        /// </summary>
        /// <remarks>
        /// Possible values:
        /// - Queued: Execution has been queued and is waiting to start
        /// - Processing: Execution is currently running
        /// - Processed: Execution completed successfully
        /// - Error: Execution failed with errors
        /// - StoppingTimeout: Execution has been stopped due to timeout
        /// - StopRequested: Stop has been requested but not yet processed
        /// - None: No execution exists for this notebook
        /// </remarks>
        [JsonPropertyName("status")]
        public required string Status { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the execution was queued
        /// </summary>
        [JsonPropertyName("dateQueued")]
        public DateTime? DateQueued { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the execution started processing
        /// </summary>
        [JsonPropertyName("dateStarted")]
        public DateTime? DateStarted { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the execution completed
        /// </summary>
        [JsonPropertyName("dateEnded")]
        public DateTime? DateEnded { get; set; }

        /// <summary>
        /// Gets or sets the execution progress percentage (0-100)
        /// </summary>
        [JsonPropertyName("progress")]
        public double? Progress { get; set; }

        /// <summary>
        /// Gets or sets the error message if execution failed
        /// </summary>
        [JsonPropertyName("errorMessage")]
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets any notes associated with the execution
        /// </summary>
        [JsonPropertyName("notes")]
        public string? Notes { get; set; }

        /// <summary>
        /// Gets or sets the execution duration in seconds (if completed)
        /// </summary>
        [JsonPropertyName("duration")]
        public double? Duration { get; set; }
    }
}
