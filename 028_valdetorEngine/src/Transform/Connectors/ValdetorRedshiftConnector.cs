/*
 * Connects the transform engine to Amazon Redshift using the Npgsql provider, with the same
 * connection, command and adapter types as the PostgreSQL connector. ExecuteToDataTable opens the
 * shared Connection, loads at most maxRows rows into a new DataTable and closes the connection in
 * a finally block. CreateCopilotJoinInformation lists foreign keys from pg_constraint together
 * with their column pairs. It returns them as headed comma-separated text, as an error message if
 * the read fails, or as null.
 */
using System;
using System.Data;
using System.Data.Common;
using Npgsql;
using System.Text;

namespace valdetor.Engine.Transform.Connectors;

public class ValdetorRedshiftConnector : ValdetorTransformConnectorBase
{
    public new const string ConstantName = "REDSHIFT";
    protected override string ConnectorName => ConstantName;

    public ValdetorRedshiftConnector(string connectionString) : base(connectionString)
    {
    }

    protected override DbConnection CreateConnection()
    {
        return new NpgsqlConnection(ConnectionString);
    }

    protected override DbCommand CreateCommand(string query, IDbConnection connection)
    {
        return new NpgsqlCommand(query, (NpgsqlConnection)connection);
    }

    protected override DbDataAdapter CreateDataAdapter(IDbCommand command)
    {
        return new NpgsqlDataAdapter((NpgsqlCommand)command);
    }

    public override DataTable ExecuteToDataTable(string query, int maxRows)
    {
        DataTable data = new DataTable();
        // The open is outside the try, so if opening throws, CloseConnection is not reached.
        OpenConnection();

        try
        {
            using (NpgsqlCommand command = new NpgsqlCommand(query, Connection as NpgsqlConnection))
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(command))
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
Write Redshift SQL Queries
";
    }

    protected override string CreateCopilotJoinInformation()
    {
        // Both pg_attribute joins first accept any column listed in conkey or confkey. The EXISTS
        // test then keeps only pairs that sit at the same array position n. For conkey {2,3} and
        // confkey {1,4}, the pairs (2,1) and (3,4) survive, while (2,4) and (3,1) are dropped. The
        // header reads
        // ForeignKey,ReferencedTable,ReferencedColumnName,ParentTable,ParentColumnName.
        string sql = @"SELECT 
    conname AS ForeignKey,
    confrelid::regclass AS ReferencedTable,
    af.attname AS ReferencedColumnName,
    conrelid::regclass AS ParentTable,
    a.attname AS ParentColumnName
FROM 
    pg_constraint AS c 
JOIN 
    pg_attribute AS a ON a.attnum = ANY(c.conkey) AND a.attrelid = c.conrelid
JOIN 
    pg_attribute AS af ON af.attnum = ANY(c.confkey) AND af.attrelid = c.confrelid
        AND EXISTS (SELECT 1 FROM generate_series(1, array_upper(c.conkey, 1)) AS k(n) WHERE c.conkey[k.n] = a.attnum AND c.confkey[k.n] = af.attnum)
WHERE 
    c.contype = 'f'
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
                        // Header names are trimmed before they are joined with commas, and so are
                        // the values below.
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

        // An empty builder means no rows, which is reported as null.
        if (sb.Length == 0)
        {
            return null;
        }
        else
        {
            StringBuilder returnValue = new StringBuilder();
            returnValue.AppendLine("These are the foreign relationships in the database:");
            returnValue.AppendLine();
            // The builder already ends in a newline, so AppendLine leaves a blank last line.
            returnValue.AppendLine(sb.ToString());
            return returnValue.ToString();
        }
    }
}
