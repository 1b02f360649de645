using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.DataDesigner
{
    /// <summary>
    /// The query files of a Data Designer project: its activity queries and its case-attribute queries.
    /// </summary>
    public record QueryListResponse
    {
        [JsonPropertyName("projectName")]
        public string ProjectName { get; set; }

        [JsonPropertyName("activities")]
        public List<string> Activities { get; set; } = new List<string>();

        [JsonPropertyName("caseAttributes")]
        public List<string> CaseAttributes { get; set; } = new List<string>();
    }

    /// <summary>
    /// One query file of a Data Designer project (type: activities or caseattributes) and its SQL.
    /// </summary>
    public record QueryFileDto
    {
        [JsonPropertyName("fileName")]
        public string FileName { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("content")]
        public string? Content { get; set; }

        [JsonPropertyName("lastModified")]
        public DateTime LastModified { get; set; }
    }

    /// <summary>
    /// A new query file: its name (.sql is added when missing) and its SQL.
    /// </summary>
    public record CreateQueryRequest
    {
        [JsonPropertyName("fileName")]
        public string FileName { get; set; }

        [JsonPropertyName("content")]
        public string? Content { get; set; }
    }

    /// <summary>
    /// The new SQL of a query file.
    /// </summary>
    public record UpdateQueryRequest
    {
        [JsonPropertyName("content")]
        public string Content { get; set; }
    }

    /// <summary>
    /// Runs a query file; QueryOverride runs this SQL instead of the file's, MaxRows limits the rows returned (100 when unset).
    /// </summary>
    public record ExecuteQueryRequest
    {
        [JsonPropertyName("queryOverride")]
        public string? QueryOverride { get; set; }

        [JsonPropertyName("maxRows")]
        public int? MaxRows { get; set; }
    }

    /// <summary>
    /// The result of a query run on a project's data source: its columns and rows (up to the limit), or the error.
    /// </summary>
    public record ExecuteQueryResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("errorMessage")]
        public string? ErrorMessage { get; set; }

        [JsonPropertyName("executionTimeMs")]
        public long ExecutionTimeMs { get; set; }

        [JsonPropertyName("dataSourceName")]
        public string? DataSourceName { get; set; }

        [JsonPropertyName("columns")]
        public List<ColumnInfo> Columns { get; set; } = new List<ColumnInfo>();

        [JsonPropertyName("columnCount")]
        public int ColumnCount { get; set; }

        [JsonPropertyName("rows")]
        public List<Dictionary<string, object>> Rows { get; set; } = new List<Dictionary<string, object>>();

        [JsonPropertyName("rowCount")]
        public int RowCount { get; set; }

        [JsonPropertyName("truncated")]
        public bool Truncated { get; set; }
    }

    /// <summary>
    /// One column of a query result: its name and the .NET type name of its values.
    /// </summary>
    public record ColumnInfo
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// Builds a Data Designer project; TargetName picks one target (all when unset).
    /// </summary>
    public record BuildProjectRequest
    {
        [JsonPropertyName("targetName")]
        public string? TargetName { get; set; }
    }

    /// <summary>
    /// The outcome of a project build with its output text.
    /// </summary>
    public record BuildProjectResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("errorMessage")]
        public string? ErrorMessage { get; set; }

        [JsonPropertyName("buildOutput")]
        public string? BuildOutput { get; set; }

        [JsonPropertyName("executionTimeMs")]
        public long ExecutionTimeMs { get; set; }

        [JsonPropertyName("projectName")]
        public string ProjectName { get; set; }

        [JsonPropertyName("targetName")]
        public string? TargetName { get; set; }
    }
}
