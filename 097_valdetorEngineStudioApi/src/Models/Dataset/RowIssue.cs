using System.Text.Json.Serialization;

namespace valdetor.Engine.StudioApi.Models.Dataset;

#pragma warning disable CS8618

/// <summary>
/// Details an issue with a particular row of the loaded CSV.
/// </summary>
public record RowIssue
{
    #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public RowIssue ()
        {

        }
        #endregion
    /// <summary>
    /// The index of the row that caused the issue.
    /// </summary>
    [JsonPropertyName("RowIndex")]
    public required int RowIndex { get; set; }

    /// <summary>
    /// The name of the column included in the issue.
    /// </summary>
    [JsonPropertyName("ColumnName")]
    public required string ColumnName { get; set; }

    /// <summary>
    /// The type of issue that occurred for the column.
    /// </summary>
    /// <seealso cref="EntitiesLoaderTypedHeaderErrorType"/>
    /// <seealso cref="EntitiesLoaderColumnErrorType"/>
    [JsonPropertyName("ErrorType")]
    public required string ErrorType { get; set; }

    /// <summary>
    /// A verbose message that elaborates on what was wrong with the value and column if available.
    /// </summary>
    [JsonPropertyName("Message")]
    public string Message { get; set; }

    /// <summary>
    /// What happened to the row as a result of the issue.
    /// </summary>
    /// <seealso cref="EntitiesLoaderIssueOutcome"/>
    [JsonPropertyName("Outcome")]
    public required string Outcome { get; set; }
}
