/*
 * Connects the transform engine to H2 through System.Data.H2 and gives the base class H2
 * connection, command and adapter objects. ExecuteToDataTable opens the shared Connection, fills a
 * new DataTable with up to maxRows rows and closes the connection in a finally block.
 * CreateCopilotJoinInformation lists the key-column usage rows that name a referenced table and
 * formats them as a comma-separated block with a header.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.H2;
using System.Text;


namespace valdetor.Engine.Transform.Connectors;

public class ValdetorH2Connector : ValdetorTransformConnectorBase
{
    public new const string ConstantName = "H2";
    protected override string ConnectorName => ConstantName;

    public ValdetorH2Connector(string connectionString) : base(connectionString)
    {
    }

    protected override DbConnection CreateConnection()
    {
        return new H2Connection(ConnectionString);
    }

    protected override DbCommand CreateCommand(string query, IDbConnection connection)
    {
        // The cast needs an H2Connection, and any other connection type throws
        // InvalidCastException.
        return new H2Command(query, (H2Connection)connection);
    }

    protected override DbDataAdapter CreateDataAdapter(IDbCommand command)
    {
        return new H2DataAdapter((H2Command)command);
    }

    public override DataTable ExecuteToDataTable(string query, int maxRows)
    {
        DataTable data = new DataTable();
        // The open is outside the try, so a failed open skips CloseConnection.
        OpenConnection();

        try
        {
            using (H2Command command = new H2Command(query, Connection as H2Connection))
            using (H2DataAdapter adapter = new H2DataAdapter(command))
            {
                adapter.Fill(0, maxRows, data);
            }
        }
        finally
        {
            CloseConnection();
        }

        return data;
    }

    public override string GetLlmInstructions()
    {
        return @"
Write H2 SQL Queries
";
    }

    protected override string CreateCopilotJoinInformation()
    {
        // Keeps the KEY_COLUMN_USAGE rows that have a referenced table in the schema DATABASE()
        // returns. Each key column is its own row, ordered by table and then key name.
        string sql = @"SELECT 
    CONSTRAINT_NAME AS ForeignKey,
    TABLE_NAME AS ParentTable,
    COLUMN_NAME AS ParentColumnName,
    REFERENCED_TABLE_NAME AS ReferencedTable,
    REFERENCED_COLUMN_NAME AS ReferencedColumnName
FROM 
    INFORMATION_SCHEMA.KEY_COLUMN_USAGE
WHERE 
    REFERENCED_TABLE_SCHEMA = DATABASE()
    AND REFERENCED_TABLE_NAME IS NOT NULL
ORDER BY
    ParentTable, ForeignKey;";

        StringBuilder sb = new StringBuilder();

        try
        {
            using IDataReader reader = ExecuteReader(sql);

            bool headerDone = false;
            while (reader.Read())
            {
                if (!headerDone)
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Header names come from the first row's reader and are trimmed. Every
                        // field except the last is followed by a comma, and the last ends with a
                        // newline.
                        sb.Append(reader.GetName(i).Trim() + (i < reader.FieldCount - 1 ? "," : "\n"));
                    }
                    headerDone = true;
                }

                for (int i = 0; i < reader.FieldCount; i++)
                {
                    sb.Append($"{reader.GetValue(i)}".Trim() + (i < reader.FieldCount - 1 ? "," : "\n"));
                }
            }
        }
        catch (Exception ex)
        {
            return "The foreign key relationships aren't available. There was an error extracting them: " + ex.Message;
        }

        // An empty builder means zero rows, which is returned as null.
        if (sb.Length == 0)
        {
            return null;
        }
        else
        {
            StringBuilder returnValue = new StringBuilder();
            returnValue.AppendLine("These are the foreign relationships in the database:");
            returnValue.AppendLine();
            // The extra line terminator after the block's final newline leaves a blank line at the
            // end.
            returnValue.AppendLine(sb.ToString());
            return returnValue.ToString();
        }
    }

}
