/*
 * Exposes a kernel function that runs a SQL query through the shared context's connector and
 * renders the returned table as plain text for the model. Queries the write guard does not judge
 * read-only get its confirmation warning back unless the caller passes confirmed=true. A missing
 * connector, an empty query and execution exceptions all come back as error strings rather than
 * being thrown.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.DataDesigner.Context;
using valdetor.SemanticKernel.DataDesigner.Security;

namespace valdetor.SemanticKernel.DataDesigner.Plugins
{
    /// <summary>
    /// Plugin for executing test queries.
    /// </summary>
    public class QueryPlugin
    {
        private readonly IDataDesignerContext _context;

        public QueryPlugin(IDataDesignerContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        [KernelFunction("run_query")]
        [Description("Execute a SQL query and return the results. Limited to 100 rows. Use this to test queries before saving them. For queries that modify data (INSERT, UPDATE, DELETE, DROP, etc.), set confirmed=true only AFTER the user has explicitly confirmed they want to proceed.")]
        public string RunQuery(
            [Description("The SQL query to execute")] string query,
            [Description("Set to true only after the user explicitly confirms a write/modify query. Leave false for read-only queries.")] bool confirmed = false)
        {
            if (_context.Connector == null)
            {
                return "Error: No database connection available.";
            }

            if (string.IsNullOrWhiteSpace(query))
            {
                return "Error: query cannot be empty.";
            }

            // Check for write operations that need user confirmation
            var analysis = SqlWriteGuard.Analyze(query);
            // A write query takes two calls: the first returns the warning, and the second repeats
            // the query with confirmed=true once the user agrees.
            if (!analysis.IsReadOnly && !confirmed)
            {
                return SqlWriteGuard.FormatConfirmationWarning(analysis);
            }

            try
            {
                var dt = _context.Connector.ExecuteToDataTable(query, 100);
                return DataTableToString(dt, "Query Result");
            }
            catch (Exception ex)
            {
                // The exception text becomes the function result, so the model sees why the SQL
                // failed.
                return $"Query Error: {ex.Message}";
            }
        }

        /// <summary>
        /// The title reports every row in the table, but at most 20 are printed. For example, 100
        /// rows print 20 lines and then "... and 80 more rows".
        /// </summary>
        private static string DataTableToString(System.Data.DataTable dt, string title)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"{title} ({dt.Rows.Count} rows):");
            sb.AppendLine();

            if (dt.Rows.Count == 0)
            {
                sb.AppendLine("(No data)");
                return sb.ToString();
            }

            // Header
            var columns = dt.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName).ToList();
            sb.AppendLine(string.Join(" | ", columns));
            // The separator is 15 dashes per column, regardless of actual text width; 3 columns
            // give 45 dashes.
            sb.AppendLine(new string('-', columns.Count * 15));

            // Rows (limit to 20 for display)
            var displayRows = Math.Min(dt.Rows.Count, 20);
            for (int i = 0; i < displayRows; i++)
            {
                var row = dt.Rows[i];
                var values = columns.Select(c =>
                {
                    var val = row[c]?.ToString() ?? "";
                    // Database nulls print as empty text because DBNull renders as an empty
                    // string. Values over 50 characters become 47 characters plus "...", exactly
                    // 50.
                    return val.Length > 50 ? val.Substring(0, 47) + "..." : val;
                });
                sb.AppendLine(string.Join(" | ", values));
            }

            if (dt.Rows.Count > displayRows)
            {
                sb.AppendLine($"... and {dt.Rows.Count - displayRows} more rows");
            }

            return sb.ToString();
        }
    }
}
