using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Common
{
    /// <summary>
    /// Answer to an update made on a stale copy: the modification date the client sent, the current one,
    /// who changed it, and how to resolve it.
    /// </summary>
    public record ConflictResponse
    {
        [JsonPropertyName("error")]
        public string Error { get; set; } = string.Empty;

        [JsonPropertyName("message")]
        public string Message { get; set; } = string.Empty;

        [JsonPropertyName("yourDateModified")]
        public DateTime? YourDateModified { get; set; }

        [JsonPropertyName("currentDateModified")]
        public DateTime? CurrentDateModified { get; set; }

        [JsonPropertyName("modifiedBy")]
        public Guid? ModifiedBy { get; set; }

        [JsonPropertyName("resolution")]
        public string? Resolution { get; set; }
    }
}
