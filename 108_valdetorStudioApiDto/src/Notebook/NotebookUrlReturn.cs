using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook
{
    /// <summary>
    /// Response Dto for notebook URL access
    /// </summary>
    public record NotebookUrlReturn
    {
        /// <summary>
        /// The notebook GUID
        /// </summary>
        [JsonPropertyName("notebookId")]
        public required Guid NotebookId { get; set; }

        /// <summary>
        /// The URL to access the notebook
        /// </summary>
        [JsonPropertyName("url")]
        public required string Url { get; set; }

        /// <summary>
        /// The relative path to the notebook within ObjectStorage
        /// </summary>
        [JsonPropertyName("relativePath")]
        public string? RelativePath { get; set; }

        /// <summary>
        /// When this URL expires (if applicable)
        /// </summary>
        [JsonPropertyName("expiresAt")]
        public DateTime? ExpiresAt { get; set; }
    }
}
