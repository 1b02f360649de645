using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace valdetor.Engine.FilterAndCalculator.Filter
{
    /// <summary>
    /// A non-fatal problem, usually a missing column, that can carry the available and suggested
    /// column names for display.
    /// </summary>
    public class FilterWarningException : Exception
    {
        public FilterWarningException(string message) : base(message)
        {
        }

        public FilterWarningException(string message, string columnName, List<string> availableColumns = null, List<string> suggestedColumns = null) : base(message)
        {
            ColumnName = columnName;
            AvailableColumns = availableColumns;
            SuggestedColumns = suggestedColumns;
        }

        /// <summary>
        /// Gets or sets the name of the column that was not found.
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// Gets or sets the list of available columns in the table.
        /// </summary>
        public List<string> AvailableColumns { get; set; }

        /// <summary>
        /// Gets or sets the suggested columns that might be what the user meant.
        /// </summary>
        public List<string> SuggestedColumns { get; set; }

        /// <summary>
        /// Gets a detailed error message including column suggestions.
        /// </summary>
        public string GetDetailedMessage()
        {
            var message = new System.Text.StringBuilder();
            message.AppendLine(Message);

            if (!string.IsNullOrEmpty(ColumnName))
            {
                message.AppendLine($"Missing Column: {ColumnName}");
            }

            if (SuggestedColumns != null && SuggestedColumns.Count > 0)
            {
                // At most 5 suggestions are shown.
                message.AppendLine($"Did you mean one of these? {string.Join(", ", SuggestedColumns.Take(5))}");
            }

            if (AvailableColumns != null && AvailableColumns.Count > 0)
            {
                // The count shows the full total, but only the first 10 names are listed. With 14
                // columns it prints 10 names, then "... and 4 more".
                message.AppendLine($"Available columns ({AvailableColumns.Count}): {string.Join(", ", AvailableColumns.Take(10))}");
                if (AvailableColumns.Count > 10)
                {
                    message.AppendLine($"... and {AvailableColumns.Count - 10} more");
                }
            }

            return message.ToString();
        }
    }
}
