using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.EventLog;

/// <summary>
/// Information about a single column/attribute in the event log
/// </summary>
public record ColumnInfo
{
    /// <summary>
    /// Name of the column/attribute
    /// </summary>
    [JsonPropertyName("columnName")]
    public string ColumnName { get; set; }

    /// <summary>
    /// Display name of the column (user-friendly name)
    /// </summary>
    [JsonPropertyName("displayName")]
    public string? DisplayName { get; set; }

    /// <summary>
    /// Data type of the column (string, datetime, numeric, boolean)
    /// </summary>
    [JsonPropertyName("dataType")]
    public string DataType { get; set; }

    /// <summary>
    /// Source of the column (Dynamic or Static)
    /// </summary>
    [JsonPropertyName("source")]
    public string? Source { get; set; }

    /// <summary>
    /// Specific type (Event, Case, Computed)
    /// </summary>
    [JsonPropertyName("columnType")]
    public string? ColumnType { get; set; }

    /// <summary>
    /// Whether this column contains numeric values
    /// </summary>
    [JsonPropertyName("isNumeric")]
    public bool IsNumeric { get; set; }

    /// <summary>
    /// Whether this column is hidden from users
    /// </summary>
    [JsonPropertyName("isHidden")]
    public bool IsHidden { get; set; }

    /// <summary>
    /// Optional description of what this column represents
    /// </summary>
    [JsonPropertyName("description")]
    public string? Description { get; set; }

    /// <summary>
    /// Display format for this column
    /// </summary>
    [JsonPropertyName("displayFormat")]
    public string? DisplayFormat { get; set; }

    /// <summary>
    /// Default constructor
    /// </summary>
    public ColumnInfo()
    {
        // ColumnName and DataType are the only non-nullable strings here. They start empty so
        // serialization never writes null for them, unlike DisplayName, Source or Description,
        // which stay null until assigned. Object initializers on this record run after this
        // constructor, so values set there replace these defaults.
        ColumnName = string.Empty;
        DataType = string.Empty;
    }
}
