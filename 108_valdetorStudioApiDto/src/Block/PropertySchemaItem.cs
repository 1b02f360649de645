using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Block;

/// <summary>
/// Schema information for a single configuration property
/// </summary>
public record PropertySchemaItem
{
#nullable disable

    /// <summary>
    /// Gets or sets the data type ("string", "int", "decimal", "boolean", "enum", "DateTime", "array", "object", etc.)
    /// </summary>
    [JsonPropertyName("type")]
    public required string Type { get; set; }

    /// <summary>
    /// Gets or sets a description of what this property does
    /// </summary>
    [JsonPropertyName("description")]
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets whether this property can be null
    /// </summary>
    [JsonPropertyName("nullable")]
    public bool Nullable { get; set; }

    /// <summary>
    /// Gets or sets the default value for this property (if any)
    /// </summary>
    [JsonPropertyName("defaultValue")]
    public object DefaultValue { get; set; }

    /// <summary>
    /// Gets or sets valid values for enum-type properties
    /// </summary>
    [JsonPropertyName("enumValues")]
    public List<string> EnumValues { get; set; }

    /// <summary>
    /// Gets or sets the element type for array properties
    /// </summary>
    [JsonPropertyName("itemType")]
    public string ItemType { get; set; }

    /// <summary>
    /// Gets or sets the minimum length for string properties
    /// </summary>
    [JsonPropertyName("minLength")]
    public int? MinLength { get; set; }

    /// <summary>
    /// Gets or sets the maximum length for string properties
    /// </summary>
    [JsonPropertyName("maxLength")]
    public int? MaxLength { get; set; }

    /// <summary>
    /// Gets or sets the minimum value for numeric properties
    /// </summary>
    [JsonPropertyName("minimum")]
    public double? Minimum { get; set; }

    /// <summary>
    /// Gets or sets the maximum value for numeric properties
    /// </summary>
    [JsonPropertyName("maximum")]
    public double? Maximum { get; set; }

    /// <summary>
    /// Gets or sets the data source for dynamic lists (e.g., "AttributeNames", "ActivityNames", "ResourceNames")
    /// </summary>
    [JsonPropertyName("dataSource")]
    public string DataSource { get; set; }

    /// <summary>
    /// Gets or sets example values for this property
    /// </summary>
    [JsonPropertyName("examples")]
    public List<string> Examples { get; set; }

    /// <summary>
    /// Gets or sets nested property schemas for object types
    /// </summary>
    [JsonPropertyName("nestedProperties")]
    public Dictionary<string, PropertySchemaItem> NestedProperties { get; set; }

#nullable restore
}
