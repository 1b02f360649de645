using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Url
{
    /// <summary>
    /// An absolute address that opens an entity of the Studio, with the entity's type and ids.
    /// </summary>
    public record GenerateUrlResponse
    {
        [JsonPropertyName("url")]
        public string Url { get; set; } = string.Empty;

        [JsonPropertyName("entityType")]
        public string EntityType { get; set; } = string.Empty;

        [JsonPropertyName("entityId")]
        public string? EntityId { get; set; }

        [JsonPropertyName("tenantId")]
        public string TenantId { get; set; } = string.Empty;
    }

    /// <summary>
    /// The reason a URL could not be made.
    /// </summary>
    public record ErrorResponse
    {
        public ErrorResponse(string error) => Error = error;

        [JsonPropertyName("error")]
        public string Error { get; set; }
    }
}
