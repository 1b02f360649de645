using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.App
{
    /// <summary>
    /// API request model for creating a new application
    /// </summary>
    public record CreateAppRequest
    {
        /// <summary>
        /// Application name (required)
        /// </summary>
        [JsonPropertyName("name")]
        public required string Name { get; set; }

        /// <summary>
        /// Application description (optional)
        /// </summary>
        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Thumbnail image (optional)
        /// </summary>
        [JsonPropertyName("thumbnail")]
        public string Thumbnail { get; set; }
    }
}
