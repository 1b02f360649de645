/*
 * Connects the transform engine to MySQL with MySql.Data.MySqlClient and supplies the base class
 * with MySql connection, command and adapter objects. ExecuteToDataTable opens the shared
 * Connection, reads up to maxRows rows into a new DataTable and closes the connection in a finally
 * block. CreateCopilotJoinInformation queries INFORMATION_SCHEMA for the current database's
 * foreign-key columns. It returns them as a comma-separated block with a header line.
 */
using System;
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;
using System.Text;

namespace valdetor.Engine.Transform.Connectors;

public class ValdetorMySqlConnector : ValdetorTransformConnectorBase
{
    public new const string ConstantName = "MYSQL";
    protected override string ConnectorName => ConstantName;

    public ValdetorMySqlConnector(string connectionString) : base(connectionString)
    {
    }

    protected override DbConnection CreateConnection()
    {
        return new MySqlConnection(ConnectionString);
    }

    protected override DbCommand CreateCommand(string query, IDbConnection connection)
    {
        return new MySqlCommand(query, (MySqlConnection)connection);
    }

    protected override DbDataAdapter CreateDataAdapter(IDbCommand command)
    {
        // The cast needs a MySqlCommand, which the adapter then uses as its select command.
        return new MySqlDataAdapter((MySqlCommand)command);
    }

    public override DataTable ExecuteToDataTable(string query, int maxRows)
    {
        DataTable data = new DataTable();
        OpenConnection();

        try
        {
            using (MySqlCommand command = new MySqlCommand(query, Connection as MySqlConnection))
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
            {
                // The table starts empty, so Fill builds its columns from the result before adding
                // rows.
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
Write MySQL Queries
";
    }

    protected override string CreateCopilotJoinInformation()
    {
        // Primary-key and unique-key rows in KEY_COLUMN_USAGE have a null REFERENCED_TABLE_NAME,
        // so the IS NOT NULL test leaves only foreign-key columns. DATABASE() limits these to keys
        // pointing into the current schema.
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
                        // Names and values are written here without trimming.
                        sb.Append(reader.GetName(i) + (i < reader.FieldCount - 1 ? "," : "\n"));
                    }
                    headerDone = true;
                }

                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // DBNull.ToString() is empty, so a null column leaves two commas side by side.
                    sb.Append(reader.GetValue(i).ToString() + (i < reader.FieldCount - 1 ? "," : "\n"));
                }
            }
        }
        catch (Exception ex)
        {
            // A failed query returns this text, so the caller receives a string rather than an
            // exception.
            return "The foreign key relationships aren't available. There was an error extracting them: " + ex.Message;
        }

        if (sb.Length == 0)
        {
            return null;
        }
        else
        {
            StringBuilder returnValue = new StringBuilder();
            returnValue.AppendLine("These are the foreign relationships in the database:");
            returnValue.AppendLine();
            returnValue.AppendLine(sb.ToString());
            return returnValue.ToString();
        }
    }
}
