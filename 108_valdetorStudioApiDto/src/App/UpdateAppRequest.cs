using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.App
{
    /// <summary>
    /// API request model for updating application metadata (thumbnail excluded)
    /// </summary>
    public record UpdateAppRequest
    {
        /// <summary>
        /// Application name
        /// </summary>
        [JsonPropertyName("name")]
        public required string Name { get; set; }

        /// <summary>
        /// Application description
        /// </summary>
        [JsonPropertyName("description")]
        public string Description { get; set; }
    }
}
