using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Block;

/// <summary>
/// Comprehensive schema information for a block operator including configuration properties, validation rules, and documentation
/// </summary>
public record OperatorSchemaReturn
{
#nullable disable

    /// <summary>
    /// Gets or sets the name of the operator
    /// </summary>
    [JsonPropertyName("operatorName")]
    public required string OperatorName { get; set; }

    /// <summary>
    /// Gets or sets the display name of the operator
    /// </summary>
    [JsonPropertyName("displayName")]
    public required string DisplayName { get; set; }

    /// <summary>
    /// Gets or sets the type of block this operator creates (input, filter, transform, output, variable, python)
    /// </summary>
    [JsonPropertyName("blockType")]
    public required string BlockType { get; set; }

    /// <summary>
    /// Gets or sets the category of the operator ("Systemic", "Filtering", "Calculated Columns", "Path Filters", "Variable Set", "Statistics", "Process Mining")
    /// </summary>
    [JsonPropertyName("category")]
    public string Category { get; set; }

    /// <summary>
    /// Gets or sets the description of what the operator does
    /// </summary>
    [JsonPropertyName("description")]
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the configuration properties schema
    /// </summary>
    [JsonPropertyName("properties")]
    public Dictionary<string, PropertySchemaItem> Properties { get; set; } = new();

    /// <summary>
    /// Gets or sets the list of required property names
    /// </summary>
    [JsonPropertyName("requiredProperties")]
    public List<string> RequiredProperties { get; set; } = new();

    /// <summary>
    /// Gets or sets example configuration (JSON)
    /// </summary>
    [JsonPropertyName("exampleConfiguration")]
    public string ExampleConfiguration { get; set; }

    /// <summary>
    /// Gets or sets the URL to online documentation
    /// </summary>
    [JsonPropertyName("documentationUrl")]
    public string DocumentationUrl { get; set; }

    /// <summary>
    /// Gets or sets UI-specific settings schema (e.g., for Operation Explorer)
    /// </summary>
    [JsonPropertyName("uiSettingsSchema")]
    public Dictionary<string, PropertySchemaItem> UiSettingsSchema { get; set; }

    /// <summary>
    /// Gets or sets example configurations showing different use cases
    /// </summary>
    [JsonPropertyName("examples")]
    public List<ExampleConfiguration> Examples { get; set; }

    /// <summary>
    /// Gets or sets display type schemas for structured MQL tool-calling responses.
    /// Defines the exact schema for each display type the operator can produce.
    /// </summary>
    [JsonPropertyName("displayTypeSchemas")]
    public Dictionary<string, DisplayTypeSchema> DisplayTypeSchemas { get; set; }

    /// <summary>
    /// Gets or sets the list of display type names this operator supports (e.g., "table", "markdown", "bar_chart").
    /// </summary>
    [JsonPropertyName("supportedDisplayTypes")]
    public List<string> SupportedDisplayTypes { get; set; }

    /// <summary>
    /// Gets or sets comprehensive documentation including display format, sample outputs, and usage guidance.
    /// </summary>
    [JsonPropertyName("documentation")]
    public OperatorDocumentation Documentation { get; set; }

#nullable restore
}
