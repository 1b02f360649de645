/*
 * Gathers schema details about one Oracle table, optionally qualified by owner and reached through
 * a database link, by running dictionary and aggregate queries through the connector given to the
 * constructor. Each query method first splits the caller's name with ParseTableName. It then
 * either embeds the parts as escaped string literals in a data-dictionary query, or checks them
 * against OracleNamePattern and places them directly in the SQL. Failures are not thrown: each
 * method catches the exception, appends a line to the supplied CopilotRunResult and returns an
 * empty or partial result. CreateCopilotTableInfo combines columns and foreign keys into an
 * OracleTableInfo.
 */
using valdetor.Engine.Transform.Connectors;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace valdetor.Engine.Tranform.Connectors.Oracle
{
    /// <summary>
    /// Holds no state beyond the connector, and each call runs its own queries, so one instance can
    /// serve repeated lookups.
    /// </summary>
    public class OracleCopilotHelper
    {
        /// <summary>
        /// Row cap passed to every ExecuteToDataTable call; it matters for the multi-row dictionary
        /// lookups, e.g. at most 1000 columns or foreign-key column pairs per table, while the
        /// aggregate queries return one row.
        /// </summary>
        private const int MAX_ROWS = 1000;

        /// <summary>
        /// Accepts exactly one identifier: either a double-quoted name with no embedded quote, or
        /// an unquoted run of Unicode letters, digits, _, $ and #. The \z anchor is the absolute
        /// end, so a trailing newline is rejected, and "HR.EMP" fails because the dot is outside
        /// quotes.
        /// </summary>
        private static readonly Regex OracleNamePattern = new Regex("^(?:\"[^\"]+\"|[\\p{L}\\p{N}_$#]+)\\z", RegexOptions.CultureInvariant);
        /// <summary>
        /// Accepts one or more such identifiers joined by dots or @, e.g. LINK or LINK.DOMAIN; it
        /// is applied only to the database-link part.
        /// </summary>
        private static readonly Regex OracleDatabaseLinkPattern = new Regex("^(?:\"[^\"]+\"|[\\p{L}\\p{N}_$#]+)(?:[.@](?:\"[^\"]+\"|[\\p{L}\\p{N}_$#]+))*\\z", RegexOptions.CultureInvariant);

        /// <summary>
        /// Returns the name unchanged when it matches; on null or a mismatch it throws
        /// ArgumentException, which every caller here catches and reports through its
        /// CopilotRunResult.
        /// </summary>
        private static string RequireName(string? name, Regex pattern)
        {
            if (name == null || !pattern.IsMatch(name))
            {
                throw new ArgumentException($"Invalid Oracle name: {name}");
            }
            return name;
        }

        /// <summary>
        /// Runs every query issued by this helper; ExecuteToDataTable is the only member used.
        /// </summary>
        private readonly ValdetorTransformConnectorBase valdetorOracleConnector;

        public OracleCopilotHelper(ValdetorTransformConnectorBase valdetorOracleConnector)
        {
            this.valdetorOracleConnector = valdetorOracleConnector;
        }

        /// <summary>
        /// Splits e.g. "HR.EMP@REMOTE" into ("HR", "EMP", "REMOTE") and "EMP" into (null, "EMP",
        /// null). Only the first '@' and then the first '.' split, so "A.B.C" gives schema "A" and
        /// table "B.C". The link is validated here; schema and table are returned unchecked, and
        /// callers validate or escape them.
        /// </summary>
        private (string? schemaName, string tableWoSchema, string? databaseLink) ParseTableName(string tableName)
        {
            string? databaseLink = null;
            string? schemaName = null;
            string tableWoSchema = tableName;

            // First, check if there's a database link (@ symbol)
            if (tableName.Contains('@'))
            {
                var dbLinkParts = tableName.Split('@', 2);
                if (dbLinkParts.Length != 2)
                {
                    throw new ArgumentException("Invalid table name with database link. Expected format: table@dblink or schema.table@dblink.");
                }

                tableName = dbLinkParts[0];  // Remove the @link part
                // An empty link such as "EMP@" fails the pattern and throws here, before any query
                // is built.
                databaseLink = RequireName(dbLinkParts[1], OracleDatabaseLinkPattern);  // Store the DB link
            }

            // Now check if there's a schema (dot separator)
            if (tableName.Contains('.'))
            {
                var schemaTableParts = tableName.Split('.', 2);
                if (schemaTableParts.Length != 2)
                {
                    throw new ArgumentException("Invalid table name with schema. Expected format: schema.table");
                }

                schemaName = schemaTableParts[0];
                tableWoSchema = schemaTableParts[1];
            }
            else
            {
                schemaName = null;
                tableWoSchema = tableName;
            }

            return (schemaName, tableWoSchema, databaseLink);
        }



        /// <summary>
        /// Reads column names and types from all_tab_columns, on the remote side when a link is
        /// given, ordered by column_id, i.e. table definition order. Without a schema, columns of
        /// every same-named table visible to the session are returned together. Returns an empty
        /// list on any error.
        /// </summary>
        private List<OracleColumnInfo> GetColumns(string tableName, CopilotRunResult copilotRunResult)
        {
            var columns = new List<OracleColumnInfo>();
            try
            {
                var (schemaName, tableWoSchema, databaseLink) = ParseTableName(tableName);

                // Appending the link to the dictionary view makes the remote database's dictionary
                // answer the query.
                var tableSource = databaseLink == null ? "all_tab_columns" : $"all_tab_columns@{databaseLink}";

                // Upper-casing matches how Oracle stores unquoted identifiers in the dictionary;
                // doubling single quotes keeps the value inside the SQL string literal, e.g. o'x
                // becomes O''X.
                var tableName2 = tableWoSchema.ToUpper().Replace("'", "''");

                var restrictColumn = schemaName != null ? "AND owner = '" + schemaName.ToUpper().Replace("'", "''") + "'" : "";

                // The Replace pair first turns CRLF into LF and then every LF into CRLF, so the
                // query has uniform CRLF line endings whatever the source file used.
                var query = $@"
                SELECT 
                    column_name AS ColumnName,
                    data_type AS DataType
                FROM {tableSource}
                WHERE table_name = '{tableName2}'
                {restrictColumn}
                ORDER BY column_id".Replace("\r\n", "\n").Replace("\n", "\r\n");

                var columnsTable = valdetorOracleConnector.ExecuteToDataTable(query, MAX_ROWS);
                Console.WriteLine("Columns count: " + columnsTable.Rows.Count);
                foreach (DataRow row in columnsTable.Rows)
                {
                    // The ?? fallback keeps both required properties non-null.
                    columns.Add(new OracleColumnInfo
                    {
                        ColumnName = Convert.ToString(row["ColumnName"]) ?? string.Empty,
                        DataType = Convert.ToString(row["DataType"]) ?? string.Empty
                    });
                }
            }
            catch (Exception e)
            {
                copilotRunResult.AddLine($"Error getting columns for table: {tableName}. Error: {e.Message}");
            }

            return columns;
        }

        /// <summary>
        /// Returns COUNT(*) for the table, or 0 both for an empty table and when anything fails; a
        /// failure shows only as a line in copilotRunResult. Names without a link are upper-cased,
        /// while names with a link keep the caller's case.
        /// </summary>
        public int GetTableRowCount(string tableName, CopilotRunResult copilotRunResult)
        {
            try
            {
                var (schemaName, tableWoSchema, dbLink) = ParseTableName(tableName);

                string fullTableName;

                if (schemaName != null)
                {
                    // If both schema and DB link are provided
                    if (dbLink != null)
                    {
                        fullTableName = $"{schemaName}.{tableWoSchema}@{dbLink}";
                    }
                    else
                    {
                        // Just schema and table
                        fullTableName = $"{schemaName}.{tableWoSchema}".ToUpper();
                    }
                }
                else
                {
                    // If only table name and DB link are provided, no schema
                    if (dbLink != null)
                    {
                        fullTableName = $"{tableWoSchema}@{dbLink}";
                    }
                    else
                    {
                        fullTableName = tableWoSchema.ToUpper(); // No schema, no DB link
                    }
                }

                // Validation runs after fullTableName is built but before the query, so a name
                // such as "EMP X" never reaches the SQL; the link was already checked in
                // ParseTableName.
                RequireName(tableWoSchema, OracleNamePattern);
                if (schemaName != null)
                {
                    RequireName(schemaName, OracleNamePattern);
                }

                // Query to count rows
                var query = $"SELECT COUNT(*) AS CountOfRows FROM {fullTableName}";
                var result = valdetorOracleConnector.ExecuteToDataTable(query, MAX_ROWS);

                if (result.Rows.Count > 0)
                {
                    return Convert.ToInt32(result.Rows[0]["CountOfRows"]);
                }
            }
            catch (Exception e)
            {
                copilotRunResult.AddLine($"Error getting row count for table: {tableName}. Error: {e.Message}");
            }

            return 0;
        }


        /// <summary>
        /// Returns each listed column's maximum, or null when the column holds only nulls or the
        /// table is empty. With columns ["CREATED", "UPDATED"] and table HR.EMP, the single query
        /// is SELECT MAX(CREATED) AS CREATED, MAX(UPDATED) AS UPDATED FROM HR.EMP. An empty list
        /// returns an empty dictionary without querying.
        /// </summary>
        public Dictionary<string, DateTime?> GetMaxDatetimeValues(string tableName, List<string> datetimeColumns, CopilotRunResult copilotRunResult)
        {
            Dictionary<string, DateTime?> dateTimeColumnToMaxValue = new Dictionary<string, DateTime?>();

            try
            {
                if (!datetimeColumns.Any())
                {
                    return dateTimeColumnToMaxValue;
                }

                var (schemaName, tableWoSchema, dbLink) = ParseTableName(tableName);

                string fullTableName;

                if (schemaName != null)
                {
                    // If both schema and DB link are provided
                    if (dbLink != null)
                    {
                        fullTableName = $"{schemaName}.{tableWoSchema}@{dbLink}";
                    }
                    else
                    {
                        // Just schema and table
                        fullTableName = $"{schemaName}.{tableWoSchema}".ToUpper();
                    }
                }
                else
                {
                    // If only table name and DB link are provided, no schema
                    if (dbLink != null)
                    {
                        fullTableName = $"{tableWoSchema}@{dbLink}";
                    }
                    else
                    {
                        fullTableName = tableWoSchema.ToUpper(); // No schema, no DB link
                    }
                }

                RequireName(tableWoSchema, OracleNamePattern);
                if (schemaName != null)
                {
                    RequireName(schemaName, OracleNamePattern);
                }
                foreach (string column in datetimeColumns)
                {
                    // Every column is checked before any SQL is built, because column names go
                    // unquoted into both the MAX call and the alias.
                    RequireName(column, OracleNamePattern);
                }

                // Construct the SQL query with multiple MAX() functions for each column
                string selectClause = string.Join(", ", datetimeColumns.Select(c => $"MAX({c}) AS {c}"));
                string query = $"SELECT {selectClause} FROM {fullTableName}";

                var resultTable = valdetorOracleConnector.ExecuteToDataTable(query, MAX_ROWS);

                // Fill results into the dictionary
                if (resultTable.Rows.Count > 0)
                {
                    // An aggregate without GROUP BY yields one row, so only row 0 is read; values
                    // are looked up by alias, which equals the column name.
                    var row = resultTable.Rows[0];
                    foreach (string column in datetimeColumns)
                    {
                        // DBNull becomes null; any other value goes through Convert.ToDateTime,
                        // which throws for non-date values and sends control to the catch block
                        // with earlier columns already stored.
                        dateTimeColumnToMaxValue[column] = Convert.IsDBNull(row[column])
                            ? (DateTime?)null
                            : Convert.ToDateTime(row[column]);
                    }
                }
            }
            catch (Exception e)
            {
                copilotRunResult.AddLine($"Error getting max datetime values for table: {tableName}. Error: {e.Message}");
            }

            return dateTimeColumnToMaxValue;
        }



        /// <summary>
        /// Lists referential constraints defined on the table, one entry per column pair, so a
        /// two-column foreign key yields two entries with the same ForeignKeyName. ReferencedTable
        /// holds only the table name, without its owner.
        /// </summary>
        public List<OracleForeignKeyInfo> GetForeignKeys(string tableName, CopilotRunResult copilotRunResult)
        {
            List<OracleForeignKeyInfo> AllForeignKeys = new List<OracleForeignKeyInfo>();
            try
            {
                var (schemaName, tableWoSchema, databaseLink) = ParseTableName(tableName);

                // The suffix is added to all four dictionary views so the whole join runs against
                // the remote dictionary.
                var linkPart = databaseLink == null ? "" : "@" + databaseLink;

                var table = tableWoSchema.ToUpper().Replace("'", "''");

                var restrictSchema = schemaName != null ? "AND ac.owner = '" + schemaName.ToUpper().Replace("'", "''") + "'" : "";

                // ac is the foreign key and ar the key it references; joining arcc on the same
                // position as acc pairs each referencing column with its matching referenced
                // column.
                var query = $@"
        SELECT 
            ac.constraint_name AS ForeignKeyName,
            acc.column_name AS ReferencingColumn,
            ar.table_name AS ReferencedTable,
            arcc.column_name AS ReferencedColumn
        FROM all_constraints{linkPart} ac
        JOIN all_cons_columns{linkPart} acc ON ac.constraint_name = acc.constraint_name AND ac.owner = acc.owner
        JOIN all_constraints{linkPart} ar ON ac.r_constraint_name = ar.constraint_name AND ac.r_owner = ar.owner
        JOIN all_cons_columns{linkPart} arcc ON ar.constraint_name = arcc.constraint_name AND ar.owner = arcc.owner 
                                                     AND arcc.position = acc.position
        WHERE ac.constraint_type = 'R'
          AND ac.table_name = '{table}'
          {restrictSchema}".Replace("\r\n", "\n").Replace("\n", "\r\n");

                DataTable resultTable = valdetorOracleConnector.ExecuteToDataTable(query, MAX_ROWS);

                // Map results to the class
                foreach (DataRow row in resultTable.Rows)
                {
                    AllForeignKeys.Add(new OracleForeignKeyInfo
                    {
                        ForeignKeyName = Convert.ToString(row["ForeignKeyName"]) ?? string.Empty,
                        ReferencingColumn = Convert.ToString(row["ReferencingColumn"]) ?? string.Empty,
                        ReferencedTable = Convert.ToString(row["ReferencedTable"]) ?? string.Empty,
                        ReferencedColumn = Convert.ToString(row["ReferencedColumn"]) ?? string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                copilotRunResult.AddLine($"Error getting foreign keys for table: {tableName}. Error: {ex.Message}");
            }

            return AllForeignKeys;
        }

        /// <summary>
        /// Counts, per column, the rows whose value lies within seven days before SYSDATE on the
        /// database server, time of day included. Each column gets its own query, and a failure
        /// stops the loop but keeps counts already stored.
        /// </summary>
        private Dictionary<string, int> GetLast7DaysCountByColumn(string tableName, List<string> datetimeColumns, CopilotRunResult copilotRunResult)
        {

            Dictionary<string, int> last7DaysCountByColumn = new Dictionary<string, int>();
            try
            {
                // Parse the table name to extract schema, table, and database link
                var (schemaName, tableWoSchema, databaseLink) = ParseTableName(tableName);

                string tableNameFormatted = schemaName != null
                    ? databaseLink != null
                        ? $"{schemaName}.{tableWoSchema}@{databaseLink}"
                        : $"{schemaName}.{tableWoSchema}".ToUpper()
                    : databaseLink != null
                        ? $"{tableWoSchema}@{databaseLink}"
                        : tableWoSchema.ToUpper();

                RequireName(tableWoSchema, OracleNamePattern);
                if (schemaName != null)
                {
                    RequireName(schemaName, OracleNamePattern);
                }

                // Loop over each datetime column and run a separate query
                foreach (string column in datetimeColumns)
                {
                    // Each column is validated just before its own query, so an invalid column
                    // midway leaves the earlier counts in the dictionary.
                    RequireName(column, OracleNamePattern);
                    var query = $@"
            SELECT COUNT(*) AS CountOfRows 
            FROM {tableNameFormatted}
            WHERE {column} >= SYSDATE - 7
        ".Replace("\r\n", "\n").Replace("\n", "\r\n");

                    var result = valdetorOracleConnector.ExecuteToDataTable(query, MAX_ROWS);
                    int count = result.Rows.Count > 0 ? Convert.ToInt32(result.Rows[0]["CountOfRows"]) : 0;

                    // Store result in dictionary
                    last7DaysCountByColumn[column] = count;
                }
            }
            catch (Exception ex)
            {
                copilotRunResult.AddLine($"Error getting last 7 days row counts for table: {tableName}. Error: {ex.Message}");
            }

            return last7DaysCountByColumn;

        }

        /// <summary>
        /// Fills only Columns and ForeignKeys; RowCount, MaxDatetimeValues and
        /// Last7DaysRowCountByColumn keep their defaults. Both lookups swallow their errors, so a
        /// summary is returned even when both fail, with the reasons in copilotRunResult.
        /// </summary>
        public OracleTableInfo CreateCopilotTableInfo(string tableName, CopilotRunResult copilotRunResult)
        {
            var tableInfo = new OracleTableInfo(tableName);

            Console.WriteLine("Getting columns for table: " + tableName);
            tableInfo.Columns = GetColumns(tableName, copilotRunResult);

            Console.WriteLine("Getting foreign keys for table: " + tableName);
            tableInfo.ForeignKeys = GetForeignKeys(tableName, copilotRunResult);

            return tableInfo;
        }
    }

    /// <summary>
    /// Required init properties force both values at construction; GetColumns supplies empty
    /// strings instead of null.
    /// </summary>
    public record OracleColumnInfo
    {
        public required string ColumnName { get; init; }
        public required string DataType { get; init; }
    }

    /// <summary>
    /// One referencing-to-referenced column pair of a foreign key; all four values are required at
    /// construction.
    /// </summary>
    public record OracleForeignKeyInfo
    {
        public required string ForeignKeyName { get; init; }
        public required string ReferencingColumn { get; init; }
        public required string ReferencedTable { get; init; }
        public required string ReferencedColumn { get; init; }
    }

    /// <summary>
    /// Mutable summary serialized to JSON by the connector; collections start empty, so sections
    /// that were never filled serialize as empty collections.
    /// </summary>
    public class OracleTableInfo
    {
        public string TableName { get; set; }
        public int RowCount { get; set; }
        public List<OracleColumnInfo> Columns { get; set; } = new List<OracleColumnInfo>();
        public Dictionary<string, DateTime?> MaxDatetimeValues { get; set; } = new Dictionary<string, DateTime?>();
        public Dictionary<string, int> Last7DaysRowCountByColumn { get; set; } = new Dictionary<string, int>();
        public List<OracleForeignKeyInfo> ForeignKeys { get; set; } = new List<OracleForeignKeyInfo>();


        public OracleTableInfo(string tableName)
        {
            TableName = tableName;
        }
    }
}
