using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Block;

/// <summary>
/// An example configuration of an operator (as an operator's OperatorExample attribute gives it).
/// </summary>
public record ExampleConfiguration
{
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    /// <summary>
    /// Gets or sets the operator settings of the example, as JSON
    /// </summary>
    [JsonPropertyName("json")]
    public string? Json { get; set; }
}
