using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook
{
    /// <summary>
    /// Represents the return value from queuing a notebook for execution
    /// </summary>
    public record ExecuteNotebookReturn
    {
        /// <summary>
        /// Gets or sets the execution ID for tracking the execution queue item
        /// </summary>
        [JsonPropertyName("executionId")]
        public required Guid ExecutionId { get; set; }

        /// <summary>
        /// Gets or sets the notebook ID that was queued for execution
        /// </summary>
        [JsonPropertyName("notebookId")]
        public required Guid NotebookId { get; set; }

        /// <summary>
        /// Gets or sets the current execution status
        /// </summary>
        /// <remarks>
        /// Possible values:
        /// - Queued: Execution has been queued and is waiting to start
        /// - Processing: Execution is currently running
        /// - Processed: Execution completed successfully
        /// - Error: Execution failed with errors
        /// - StoppingTimeout: Execution has been stopped due to timeout
        /// - StopRequested: Stop has been requested but not yet processed
        /// </remarks>
        [JsonPropertyName("status")]
        public required string Status { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the execution was queued
        /// </summary>
        [JsonPropertyName("dateQueued")]
        public required DateTime DateQueued { get; set; }

        /// <summary>
        /// Gets or sets the position in the execution queue (if applicable)
        /// </summary>
        [JsonPropertyName("queuePosition")]
        public int? QueuePosition { get; set; }

        /// <summary>
        /// Gets or sets the estimated start time for the execution
        /// </summary>
        [JsonPropertyName("estimatedStartTime")]
        public DateTime? EstimatedStartTime { get; set; }

        /// <summary>
        /// Gets or sets any message related to the execution queue operation
        /// </summary>
        [JsonPropertyName("message")]
        public string? Message { get; set; }
    }
}
