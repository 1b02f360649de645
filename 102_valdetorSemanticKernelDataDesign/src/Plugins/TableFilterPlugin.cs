/*
 * Exposes Semantic Kernel functions that read and change which database tables the open project
 * uses. Each function fetches ProjectHelper from the shared context on every call, returns an
 * error message if it is null, and otherwise works on the list returned by GetTableNames. Inside
 * the functions, failures are caught and returned as message strings instead of being thrown. The
 * three functions that change the list write it through SetUsedTableNames, and the reset function
 * writes it through ResetUsedTableNames. After the change succeeds, each one passes the path of
 * UsedTableNames.json in the schema directory to NotifyFileChanged.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.DataDesigner.Context;

namespace valdetor.SemanticKernel.DataDesigner.Plugins
{
    /// <summary>
    /// Plugin that provides table filtering functions for the Semantic Kernel.
    /// Allows selecting which tables from a database to use for process mining.
    /// </summary>
    public class TableFilterPlugin
    {
        /// <summary>
        /// Only the context is stored; ProjectHelper is read fresh in every function, so a project
        /// opened or closed after construction is seen by later calls.
        /// </summary>
        private readonly IDataDesignerContext _context;

        public TableFilterPlugin(IDataDesignerContext context)
        {
            // A null context fails at construction, while a null ProjectHelper is allowed here and
            // is checked by each function when it runs.
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        [KernelFunction("get_used_table_count")]
        [Description("Get the count of tables currently configured for this project. Use this to check if table filtering has been applied.")]
        public string GetUsedTableCount()
        {
            if (_context.ProjectHelper == null)
            {
                return "Error: No project is currently open.";
            }

            try
            {
                var tables = _context.ProjectHelper.GetTableNames();
                // The count comes from GetTableNames, the same list the other functions read and
                // rewrite; after ResetTableFilter this list is described as all tables from the
                // database.
                return $"This project is configured to use {tables.Count} tables.";
            }
            catch (Exception ex)
            {
                return $"Error getting table count: {ex.Message}";
            }
        }

        [KernelFunction("get_used_tables")]
        [Description("Get the list of table names currently configured for this project.")]
        public string GetUsedTables()
        {
            if (_context.ProjectHelper == null)
            {
                return "Error: No project is currently open.";
            }

            try
            {
                var tables = _context.ProjectHelper.GetTableNames();

                // An empty list gets its own message rather than a header followed by no items.
                if (tables.Count == 0)
                {
                    return "No tables are configured for this project.";
                }

                var sb = new StringBuilder();
                sb.AppendLine($"This project uses {tables.Count} tables:");
                sb.AppendLine();

                foreach (var table in tables)
                {
                    sb.AppendLine($"- {table}");
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                return $"Error getting used tables: {ex.Message}";
            }
        }

        [KernelFunction("set_used_tables")]
        [Description("Set the list of tables to use for this project. This filters the database to only show these tables. Use this to reduce a large database (many tables) to only the relevant tables for process mining.")]
        public string SetUsedTables(
            [Description("Comma-separated list of table names to use (e.g., 'Orders,OrderLines,Customers')")] string tableNames)
        {
            if (_context.ProjectHelper == null)
            {
                return "Error: No project is currently open.";
            }

            if (string.IsNullOrWhiteSpace(tableNames))
            {
                return "Error: tableNames cannot be empty. Provide a comma-separated list of table names.";
            }

            try
            {
                // Pieces are trimmed and empty ones dropped, so " Orders, ,OrderLines " gives
                // Orders and OrderLines; Distinct uses the default case-sensitive comparer, so
                // "Orders,orders" keeps both, unlike the add and remove functions, which ignore
                // case.
                var tablesToUse = tableNames
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Distinct()
                    .ToList();

                // Input such as ",, ," passes the whitespace check above but splits into nothing,
                // so it is caught here before anything is written.
                if (tablesToUse.Count == 0)
                {
                    return "Error: No valid table names provided.";
                }

                // This replaces the whole list rather than merging with it; the change
                // notification below runs only if this call returns normally, otherwise the catch
                // reports the error and nothing is notified.
                _context.ProjectHelper.SetUsedTableNames(tablesToUse);

                // Notify that the used tables file changed
                _context.NotifyFileChanged(Path.Combine(_context.ProjectHelper.SchemaDirectory.FullName, "UsedTableNames.json"));

                // The message names at most ten tables; for 13 names it lists the first 10 and
                // appends " and 3 more...".
                return $"Successfully configured project to use {tablesToUse.Count} tables: {string.Join(", ", tablesToUse.Take(10))}" +
                       (tablesToUse.Count > 10 ? $" and {tablesToUse.Count - 10} more..." : "");
            }
            catch (Exception ex)
            {
                return $"Error setting used tables: {ex.Message}";
            }
        }

        [KernelFunction("add_tables_to_filter")]
        [Description("Add tables to the current used tables list. Does not remove existing tables.")]
        public string AddTablesToFilter(
            [Description("Comma-separated list of table names to add")] string tableNames)
        {
            if (_context.ProjectHelper == null)
            {
                return "Error: No project is currently open.";
            }

            if (string.IsNullOrWhiteSpace(tableNames))
            {
                return "Error: tableNames cannot be empty.";
            }

            try
            {
                var currentTables = _context.ProjectHelper.GetTableNames();
                // Names already in the list are skipped, compared without regard to case; repeats
                // within the input itself are not removed at this step.
                var tablesToAdd = tableNames
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Where(t => !currentTables.Contains(t, StringComparer.OrdinalIgnoreCase))
                    .ToList();

                // When nothing is new, the function returns without writing the list or sending a
                // notification.
                if (tablesToAdd.Count == 0)
                {
                    return "All specified tables are already in the used tables list.";
                }

                // Union keeps the current tables in their order and appends the new ones, dropping
                // any that match an earlier entry ignoring case.
                var updatedTables = currentTables.Union(tablesToAdd, StringComparer.OrdinalIgnoreCase).ToList();
                _context.ProjectHelper.SetUsedTableNames(updatedTables);

                // Notify that the used tables file changed
                _context.NotifyFileChanged(Path.Combine(_context.ProjectHelper.SchemaDirectory.FullName, "UsedTableNames.json"));

                return $"Added {tablesToAdd.Count} table(s): {string.Join(", ", tablesToAdd)}. Total tables now: {updatedTables.Count}";
            }
            catch (Exception ex)
            {
                return $"Error adding tables: {ex.Message}";
            }
        }

        [KernelFunction("remove_tables_from_filter")]
        [Description("Remove tables from the current used tables list.")]
        public string RemoveTablesFromFilter(
            [Description("Comma-separated list of table names to remove")] string tableNames)
        {
            if (_context.ProjectHelper == null)
            {
                return "Error: No project is currently open.";
            }

            if (string.IsNullOrWhiteSpace(tableNames))
            {
                return "Error: tableNames cannot be empty.";
            }

            try
            {
                var currentTables = _context.ProjectHelper.GetTableNames();
                // The set ignores case, so "orders" removes a stored "Orders".
                var tablesToRemove = tableNames
                    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);

                // Matches are taken from the stored list, so the message shows the names as they
                // are stored, not as the caller typed them.
                var removedTables = currentTables.Where(t => tablesToRemove.Contains(t)).ToList();

                if (removedTables.Count == 0)
                {
                    return "None of the specified tables were found in the used tables list.";
                }

                var updatedTables = currentTables.Where(t => !tablesToRemove.Contains(t)).ToList();

                // If removing would leave no tables, the function returns before writing, so the
                // stored list stays as it was.
                if (updatedTables.Count == 0)
                {
                    return "Error: Cannot remove all tables. At least one table must remain.";
                }

                _context.ProjectHelper.SetUsedTableNames(updatedTables);

                // Notify that the used tables file changed
                _context.NotifyFileChanged(Path.Combine(_context.ProjectHelper.SchemaDirectory.FullName, "UsedTableNames.json"));

                return $"Removed {removedTables.Count} table(s): {string.Join(", ", removedTables)}. Remaining tables: {updatedTables.Count}";
            }
            catch (Exception ex)
            {
                return $"Error removing tables: {ex.Message}";
            }
        }

        [KernelFunction("reset_table_filter")]
        [Description("Reset the table filter to include ALL tables from the database. Warning: For large databases this will result in many tables.")]
        public string ResetTableFilter()
        {
            if (_context.ProjectHelper == null)
            {
                return "Error: No project is currently open.";
            }

            try
            {
                // The reset runs before the read, so the reported count reflects the list after
                // the reset rather than the filtered list from before.
                _context.ProjectHelper.ResetUsedTableNames();
                var allTables = _context.ProjectHelper.GetTableNames();

                // Notify that the used tables file changed
                _context.NotifyFileChanged(Path.Combine(_context.ProjectHelper.SchemaDirectory.FullName, "UsedTableNames.json"));

                return $"Reset table filter. Now using all {allTables.Count} tables from the database.";
            }
            catch (Exception ex)
            {
                return $"Error resetting table filter: {ex.Message}";
            }
        }
    }
}
