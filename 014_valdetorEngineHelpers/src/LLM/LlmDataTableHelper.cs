using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.Helpers.LLM
{
    /// <summary>
    /// Builds JSON for a language model: one caption array, with each row as a positional string
    /// array aligned to it.
    /// </summary>
    public class LlmDataTableHelper
    {
        /// <summary>
        /// Converts a DataTable to a JSON-friendly format.
        /// </summary>
        /// <param name="table">The DataTable to convert.</param>
        /// <param name="description">A description of the table to make the json easier to read by the llm file.</param>
        /// <param name="maxRows">Maximum number of rows to include (0 = all).</param>
        /// <param name="columnsNameToUse">List of column names to include (null = all).</param>
        /// <returns>Formatted JSON string.</returns>
        public static string CreateJsonFromTable(DataTable table, string? description = null, int maxRows = 0,
            string[]? columnsNameToUse = null, TimeSpanDurationTypeEnum? durationTypeEnum = null)
        {
            if (table == null) throw new ArgumentNullException(nameof(table));

            // Select columns to export
            var columns = columnsNameToUse == null
                ? table.Columns.Cast<DataColumn>().ToArray()
                : table.Columns.Cast<DataColumn>().Where(col => columnsNameToUse.Contains(col.ColumnName)).ToArray();

            // Exclude random or irrelevant columns like "CaseView" which might not be useful for the LLM
            columns = columns.Where(col => !col.ExtendedProperties.ContainsKey("Hidden") &&
                                            !string.Equals(col.ColumnName, "CaseView",
                                                StringComparison.OrdinalIgnoreCase)).ToArray();

            // Also thrown when every selected column is hidden or named CaseView.
            if (!columns.Any())
                throw new ArgumentException("No columns match the specified names.");

            // Captions follow the table's column order, not the order in columnsNameToUse, whose
            // names match case-sensitively. A blank caption falls back to the column name.
            var captions = columns.Select(col => string.IsNullOrWhiteSpace(col.Caption) ? col.ColumnName : col.Caption).ToArray();

            Dictionary<string, TimeSpanDurationTypeEnum> durationTypes = new();

            // Calculate the duration type for each timespan column if not specified
            if (durationTypeEnum == null)
            {
                foreach (var column in columns)
                {
                    if (column.DataType == typeof(TimeSpan))
                    {
                        // Picks one unit per column from the exported rows only, so all values in
                        // a column share it. Null cells are skipped, and an all-null column gets
                        // Seconds.
                        TimeSpanDurationTypeEnum durationType = LlmFormatHelper.GetBestDurationType(table.AsEnumerable().Take(maxRows > 0 ? maxRows : table.Rows.Count)
                            .Select(row => row[column.ColumnName])
                            .Where(value => value != DBNull.Value && value != null)
                            .Select(value => (TimeSpan)value)
                            .ToArray());
                        durationTypes.Add(column.ColumnName, durationType);
                    }
                }
            }

            // A maxRows of zero or less exports every row.
            var rows = table.AsEnumerable()
                .Take(maxRows > 0 ? maxRows : table.Rows.Count)
                .Select(row => columns.Select(col =>
                {
                    // An explicit durationTypeEnum applies to every TimeSpan column; values of
                    // other types ignore it.
                    var finalDuration = durationTypeEnum;

                    if (durationTypeEnum == null && durationTypes.TryGetValue(col.ColumnName, out var type))
                        finalDuration = type;

                    return LlmFormatHelper.GetTextValueForJson(row[col.ColumnName], finalDuration);
                }).ToArray())
                .ToArray();

            // Cells are always strings, with nulls turned into empty strings, so this only drops a
            // null Description.
            NullValueHandling nullValueHandling = NullValueHandling.Ignore;

            var output = new
            {
                Description = description,
                Columns = captions,
                Rows = rows
            };

            // Serialize to JSON
            return JsonConvert.SerializeObject(output, Formatting.Indented, new JsonSerializerSettings()
            {
                NullValueHandling = nullValueHandling
            });
        }
    }
}
