using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.EnrichmentBlock;

/// <summary>
/// Request DTO for updating an existing enrichment block.
/// All properties are optional; only provided fields will be updated.
/// </summary>
public record UpdateEnrichmentBlockRequest
{
    /// <summary>
    /// New display name for the block.
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    /// New description for the block.
    /// </summary>
    [JsonPropertyName("description")]
    public string? Description { get; set; }

    /// <summary>
    /// New configuration JSON for the block.
    /// </summary>
    [JsonPropertyName("configuration")]
    public string? Configuration { get; set; }

    /// <summary>
    /// Whether to disable/enable the block.
    /// </summary>
    [JsonPropertyName("isDisabled")]
    public bool? IsDisabled { get; set; }
}
