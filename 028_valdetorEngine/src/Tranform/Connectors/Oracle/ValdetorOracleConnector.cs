/*
 * Adapts the shared transform connector base to Oracle by supplying ODP.NET connections, commands
 * and adapters, and overrides query execution, table reads and schema lookups. Most queries run on
 * the base class's shared Connection, opened and closed around each call, while GetColumnsSchema
 * opens its own short-lived connection. For the copilot it renders all visible foreign-key
 * relationships as CSV-style text and writes a per-table JSON summary built by
 * OracleCopilotHelper, which calls back into ExecuteToDataTable on this same instance.
 */
using valdetor.Engine.Transform.Connectors;
using valdetor.SuperLogging;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;

namespace valdetor.Engine.Tranform.Connectors.Oracle
{
    public class ValdetorOracleConnector : ValdetorTransformConnectorBase, ITransformConnectorCopilot
    {
        public const string ConstantName = "ORACLE";

        public ValdetorOracleConnector(string connectionString) : base(connectionString)
        {
        }

        protected override string ConnectorName => ConstantName;

        /// <summary>
        /// Setting UseHourOffsetForUnsupportedTimezone makes the session use an hour offset instead
        /// of a region name when the local time zone isn't supported.
        /// </summary>
        protected override DbConnection CreateConnection()
        {
            // Create an OracleConnection object with time zone support enabled
            var dbConnection = new OracleConnection(ConnectionString)
            {
                UseHourOffsetForUnsupportedTimezone = true
            };

            return dbConnection;
        }
        protected override DbCommand CreateCommand(string query, IDbConnection connection)
        {
            // The cast expects the connection from CreateConnection; a connection of another
            // provider's type throws InvalidCastException.
            return new OracleCommand(query, (OracleConnection)connection);
        }

        protected override DbDataAdapter CreateDataAdapter(IDbCommand command)
        {
            return new OracleDataAdapter((OracleCommand)command);
        }

        /// <summary>
        /// Opens the shared connection and fills at most maxRows rows, starting at record 0. The
        /// connection is closed in finally, so it is released even when the query fails, while the
        /// exception still propagates to the caller.
        /// </summary>
        public override System.Data.DataTable ExecuteToDataTable(string query, int maxRows)
        {
            var table = new System.Data.DataTable();
            OpenConnection();
            try
            {
                using (var oracleCommand = new OracleCommand(query, this.Connection as OracleConnection))
                using (var adapter = new OracleDataAdapter(oracleCommand))
                {
                    adapter.Fill(0, maxRows, table);
                }
            }
            finally
            {
                CloseConnection();
            }
            return table;
        }

        public override string GetLlmInstructions()
        {
            return "\r\nWrite Oracle SQL Queries\r\n\r\n\r\n";
        }

        /// <summary>
        /// Returns every foreign-key column pair visible to the session as text: a header from the
        /// reader's column names, then one comma-joined line per row, with values written through
        /// ToString without quoting. Returns null when there are no rows, and an explanatory
        /// message instead of throwing when the query fails.
        /// </summary>
        protected override string CreateCopilotJoinInformation()
        {
            // Oracle query to retrieve foreign keys relationships
            string oracleQuery = @"SELECT
    a.constraint_name AS ForeignKey,
    a.table_name AS ParentTable,
    c.column_name AS ParentColumnName,
    b.table_name AS ReferencedTable,
    d.column_name AS ReferencedColumnName
FROM
    all_constraints a
JOIN
    all_cons_columns c ON a.constraint_name = c.constraint_name AND a.owner = c.owner
JOIN
    all_constraints b ON a.r_constraint_name = b.constraint_name AND a.r_owner = b.owner
JOIN
    all_cons_columns d ON b.constraint_name = d.constraint_name AND b.owner = d.owner AND c.position = d.position
WHERE
    a.constraint_type = 'R'
ORDER BY
    a.table_name, a.constraint_name;
".Replace("\r\n", "\n").Replace("\n", "\r\n");

            StringBuilder sb = new StringBuilder();

            try
            {
                using (IDataReader reader = ExecuteReader(oracleQuery))
                {
                    bool headerWritten = false;
                    while (reader.Read())
                    {
                        // The header is written only on the first row, so with no rows sb stays
                        // empty and the method returns null.
                        if (!headerWritten)
                        {
                            // Write column names
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                sb.Append(reader.GetName(i) + (i < reader.FieldCount - 1 ? "," : "\n"));
                            }
                            headerWritten = true;
                        }

                        // Write row data
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            sb.Append(reader.GetValue(i).ToString() + (i < reader.FieldCount - 1 ? "," : "\n"));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return "The foreign key relationships isn't available. There was an error extractng them: " + e.Message;
            }

            // Return join information based on results
            if (sb.Length == 0)
            {
                return null;
            }

            StringBuilder fullMessage = new StringBuilder();
            fullMessage.AppendLine("These are the foreign relationships in the database:");
            fullMessage.AppendLine();
            fullMessage.AppendLine(sb.ToString());

            return fullMessage.ToString();
        }

        /// <summary>
        /// Uses its own connection, disposed at the end, independent of the shared one. The
        /// restriction slots are owner, table name and column name; only the table is fixed, so
        /// same-named tables of all owners contribute rows, and the name must match its stored
        /// case.
        /// </summary>
        public override DataTable GetColumnsSchema(string tableName)
        {
            using (var connection = CreateConnection())
            {
                connection.Open();

                var columnRestrictions = new string[] { null, tableName, null };
                var dataTable = connection.GetSchema("Columns", columnRestrictions);

                return dataTable;
            }
        }

        /// <summary>
        /// Wraps the name in double quotes after doubling any inner quote, so it is read as one
        /// case-sensitive identifier: emp names a table stored as lowercase emp, and HR.EMP names a
        /// single table whose name contains a dot.
        /// </summary>
        public override DataTable GetTableData(string tableName, int maxRows)
        {
            var quotedTableName = tableName?.Replace("\"", "\"\"");
            string query = $"SELECT * FROM \"{quotedTableName}\"";

            return ExecuteToDataTable(query, maxRows);
        }

        /// <summary>
        /// Writes the helper's table summary as JSON to filePath. Lookup errors inside the helper
        /// are only added as lines to result; exceptions from serialization or File.WriteAllText
        /// reach the catch, which sets Success to false.
        /// </summary>
        public CopilotRunResult CreateCopilotTableInfo(string filePath, string tableName)
        {
            var result = new CopilotRunResult();
            try
            {
                var copilotHelper = new OracleCopilotHelper(this);
                var info = copilotHelper.CreateCopilotTableInfo(tableName, result);

                // Serialize TableInfo to JSON
                string jsonString = valdetor.Engine.Helpers.ValdetorJson.SerializeObject(info);

                // Write JSON string to file
                File.WriteAllText(filePath, jsonString);
                result.AddLine($"Table {tableName} info created successfully");
                return result;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.AddLine($"Error creating table {tableName} info: {e.Message}");
                return result;
            }
        }
    }
}
