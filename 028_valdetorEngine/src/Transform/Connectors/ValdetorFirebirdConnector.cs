/*
 * Connects the transform engine to Firebird via FirebirdSql.Data.FirebirdClient and gives the base
 * class Fb connection, command and adapter objects. ExecuteToDataTable opens the shared
 * Connection, loads up to maxRows rows into a new DataTable and closes the connection in a finally
 * block. CreateCopilotJoinInformation reads foreign keys from the RDB$ system tables. It returns
 * them as headed comma-separated text, as an error message if the read fails, or as null when
 * there are none.
 */
using System;
using System.Data;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using System.Text;

namespace valdetor.Engine.Transform.Connectors;

public class ValdetorFirebirdConnector : ValdetorTransformConnectorBase
{
    public new const string ConstantName = "FIREBIRD";
    protected override string ConnectorName => ConstantName;

    public ValdetorFirebirdConnector(string connectionString) : base(connectionString)
    {
    }

    protected override DbConnection CreateConnection()
    {
        return new FbConnection(ConnectionString);
    }

    protected override DbCommand CreateCommand(string query, IDbConnection connection)
    {
        return new FbCommand(query, (FbConnection)connection);
    }

    protected override DbDataAdapter CreateDataAdapter(IDbCommand command)
    {
        // The cast needs an FbCommand, which the adapter then uses as its select command.
        return new FbDataAdapter((FbCommand)command);
    }

    public override DataTable ExecuteToDataTable(string query, int maxRows)
    {
        DataTable data = new DataTable();
        OpenConnection();

        try
        {
            using (FbCommand command = new FbCommand(query, Connection as FbConnection))
            using (FbDataAdapter adapter = new FbDataAdapter(command))
            {
                // The table starts with no columns, so Fill creates them from the result's schema
                // before loading rows.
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
Write Firebird SQL Queries
";
    }

    protected override string CreateCopilotJoinInformation()
    {
        // RDB$REF_CONSTRAINTS names the unique or primary key that each foreign key points to. The
        // two RDB$INDEX_SEGMENTS joins pair columns on RDB$FIELD_POSITION, so a two-column key
        // gives two rows, the first column matched with the first and the second with the second.
        // Only constraints of type 'FOREIGN KEY' are kept.
        string sql = @"SELECT 
    RDB$RELATION_CONSTRAINTS.RDB$CONSTRAINT_NAME AS ForeignKey,
    RDB$RELATION_CONSTRAINTS.RDB$RELATION_NAME AS ParentTable,
    RDB$INDEX_SEGMENTS.RDB$FIELD_NAME AS ParentColumnName,
    RDB$RELATION_CONSTRAINTS_REF.RDB$RELATION_NAME AS ReferencedTable,
    RDB$INDEX_SEGMENTS_REF.RDB$FIELD_NAME AS ReferencedColumnName
FROM 
    RDB$RELATION_CONSTRAINTS
JOIN 
    RDB$REF_CONSTRAINTS ON RDB$RELATION_CONSTRAINTS.RDB$CONSTRAINT_NAME = RDB$REF_CONSTRAINTS.RDB$CONSTRAINT_NAME
JOIN 
    RDB$INDEX_SEGMENTS ON RDB$RELATION_CONSTRAINTS.RDB$INDEX_NAME = RDB$INDEX_SEGMENTS.RDB$INDEX_NAME
JOIN 
    RDB$RELATION_CONSTRAINTS AS RDB$RELATION_CONSTRAINTS_REF ON RDB$REF_CONSTRAINTS.RDB$CONST_NAME_UQ = RDB$RELATION_CONSTRAINTS_REF.RDB$CONSTRAINT_NAME
JOIN 
    RDB$INDEX_SEGMENTS AS RDB$INDEX_SEGMENTS_REF ON RDB$RELATION_CONSTRAINTS_REF.RDB$INDEX_NAME = RDB$INDEX_SEGMENTS_REF.RDB$INDEX_NAME AND RDB$INDEX_SEGMENTS.RDB$FIELD_POSITION = RDB$INDEX_SEGMENTS_REF.RDB$FIELD_POSITION
WHERE 
    RDB$RELATION_CONSTRAINTS.RDB$CONSTRAINT_TYPE = 'FOREIGN KEY'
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
                        // Trim removes any padding around the column names before they are joined
                        // with commas.
                        sb.Append(reader.GetName(i).Trim() + (i < reader.FieldCount - 1 ? "," : "\n"));
                    }
                    headerDone = true;
                }

                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // Values are trimmed as well, and interpolation renders DBNull as an empty
                    // string.
                    sb.Append($"{reader.GetValue(i)}".Trim() + (i < reader.FieldCount - 1 ? "," : "\n"));
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure in the query or the read loop returns this message, so the caller gets
            // text rather than an exception.
            return "The foreign key relationships aren't available. There was an error extracting them: " + ex.Message;
        }

        if (sb.Length == 0)
        {
            // With no rows there is no header either, so null means no foreign keys were found.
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
