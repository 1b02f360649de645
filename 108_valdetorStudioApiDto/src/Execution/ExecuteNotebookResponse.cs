using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Execution
{
    /// <summary>
    /// The outcome of a notebook run asked for through the API: Completed, or Timeout when it did not end in time.
    /// </summary>
    public record ExecuteNotebookResponse
    {
        [JsonPropertyName("executionId")]
        public Guid ExecutionId { get; set; }

        [JsonPropertyName("notebookId")]
        public Guid NotebookId { get; set; }

        [JsonPropertyName("notebookName")]
        public string? NotebookName { get; set; }

        [JsonPropertyName("status")]
        public string Status { get; set; } = string.Empty;

        [JsonPropertyName("queuePosition")]
        public int QueuePosition { get; set; }

        [JsonPropertyName("dateQueued")]
        public DateTime DateQueued { get; set; }

        [JsonPropertyName("message")]
        public string? Message { get; set; }
    }
}
