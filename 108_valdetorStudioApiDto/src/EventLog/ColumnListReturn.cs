using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.EventLog;

/// <summary>
/// The columns of an event log, with how many come from the case table and from the event table.
/// </summary>
public record ColumnListReturn
{
    [JsonPropertyName("totalCount")]
    public int TotalCount { get; set; }

    [JsonPropertyName("caseColumnCount")]
    public int CaseColumnCount { get; set; }

    [JsonPropertyName("eventColumnCount")]
    public int EventColumnCount { get; set; }

    [JsonPropertyName("columns")]
    public List<ColumnInfo> Columns { get; set; } = new();
}

/// <summary>
/// One column of an event log with its frequency analysis.
/// </summary>
public record ColumnDetailReturn
{
    [JsonPropertyName("columnName")]
    public string ColumnName { get; set; }

    [JsonPropertyName("displayName")]
    public string? DisplayName { get; set; }

    [JsonPropertyName("dataType")]
    public string DataType { get; set; }

    [JsonPropertyName("source")]
    public string? Source { get; set; }

    [JsonPropertyName("columnType")]
    public string? ColumnType { get; set; }

    [JsonPropertyName("isNumeric")]
    public bool IsNumeric { get; set; }

    [JsonPropertyName("distinctValueCount")]
    public int DistinctValueCount { get; set; }

    [JsonPropertyName("nullCount")]
    public int NullCount { get; set; }

    [JsonPropertyName("topValues")]
    public List<ValueFrequency> TopValues { get; set; } = new();
}

/// <summary>
/// One value of a column: how many cases hold it and their share of all cases.
/// </summary>
public record ValueFrequency
{
    [JsonPropertyName("value")]
    public string? Value { get; set; }

    [JsonPropertyName("count")]
    public int Count { get; set; }

    [JsonPropertyName("percentage")]
    public double Percentage { get; set; }
}
