using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Dataset
{
    /// <summary>
    /// Represents a row-level issue encountered during dataset import (CSV or other formats)
    /// </summary>
    public record RowIssue
    {
        /// <summary>
        /// The index of the row with the issue (0-based)
        /// </summary>
        [JsonPropertyName("rowIndex")]
        public required int RowIndex { get; set; }

        /// <summary>
        /// The column name where the issue occurred
        /// </summary>
        [JsonPropertyName("columnName")]
        public required string ColumnName { get; set; }

        /// <summary>
        /// The type of error (e.g., "Invalid DateTime Format", "String Too Long")
        /// </summary>
        [JsonPropertyName("errorType")]
        public required string ErrorType { get; set; }

        /// <summary>
        /// Detailed error message
        /// </summary>
        [JsonPropertyName("message")]
        public string? Message { get; set; }

        /// <summary>
        /// The outcome of the issue (e.g., "Skipped", "Value cleared", "Value truncated")
        /// </summary>
        [JsonPropertyName("outcome")]
        public required string Outcome { get; set; }
    }
}
