using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Block
{
    /// <summary>
    /// Parameters handed to a block run.
    /// </summary>
    public record ExecuteBlockRequest
    {
        [JsonPropertyName("parameters")]
        public Dictionary<string, object>? Parameters { get; set; }
    }

    /// <summary>
    /// The state of a block run: when it was queued, started and ended, and its result or error.
    /// </summary>
    public record ExecuteBlockReturn
    {
        [JsonPropertyName("blockId")]
        public Guid BlockId { get; set; }

        [JsonPropertyName("executionId")]
        public Guid ExecutionId { get; set; }

        [JsonPropertyName("status")]
        public string Status { get; set; } = string.Empty;

        [JsonPropertyName("dateQueued")]
        public DateTime DateQueued { get; set; }

        [JsonPropertyName("dateStarted")]
        public DateTime? DateStarted { get; set; }

        [JsonPropertyName("dateEnded")]
        public DateTime? DateEnded { get; set; }

        [JsonPropertyName("result")]
        public object? Result { get; set; }

        [JsonPropertyName("errorMessage")]
        public string? ErrorMessage { get; set; }

        [JsonPropertyName("message")]
        public string? Message { get; set; }
    }
}
