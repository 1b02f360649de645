using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Block;

/// <summary>
/// One display type an operator can produce, for structured MQL tool-calling responses.
/// </summary>
public record DisplayTypeSchema
{
    /// <summary>
    /// Gets or sets the display type name (e.g., "Table", "Chart")
    /// </summary>
    [JsonPropertyName("displayType")]
    public string? DisplayType { get; set; }

    /// <summary>
    /// Gets or sets a human-readable description of the display type
    /// </summary>
    [JsonPropertyName("description")]
    public string? Description { get; set; }

    /// <summary>
    /// Gets or sets whether this is the operator's default display type
    /// </summary>
    [JsonPropertyName("isDefault")]
    public bool IsDefault { get; set; }
}
