/*
 * Connects the transform engine to PostgreSQL through Npgsql and supplies the base class with
 * Npgsql connection, command and adapter objects. ExecuteToDataTable opens the shared Connection,
 * fills a new DataTable with at most maxRows rows and closes the connection in a finally block.
 * CreateCopilotJoinInformation reads foreign keys from pg_constraint and pg_attribute. It returns
 * them as comma-separated lines under a header, as an error message if the read fails, or as null
 * when none exist.
 */
using System;
using System.Data;
using System.Data.Common;
using Npgsql;
using System.Text;

namespace valdetor.Engine.Transform.Connectors;

public class ValdetorPostgreSqlConnector : ValdetorTransformConnectorBase
{
    public new const string ConstantName = "POSTGRESQL";
    protected override string ConnectorName => ConstantName;

    public ValdetorPostgreSqlConnector(string connectionString) : base(connectionString)
    {
    }

    protected override DbConnection CreateConnection()
    {
        return new NpgsqlConnection(ConnectionString);
    }

    protected override DbCommand CreateCommand(string query, IDbConnection connection)
    {
        // The cast needs an NpgsqlConnection, and any other connection type throws
        // InvalidCastException.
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
                // The table starts with no columns, so Fill creates them from the result's schema.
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
Write PostgreSQL Queries
";
    }

    protected override string CreateCopilotJoinInformation()
    {
        // contype 'f' selects foreign keys, and the same subscript k of conkey and confkey pairs each
        // constrained column with its referenced column. The ::regclass casts print table names, schema-qualified when
        // the schema is off the search_path. Because ReferencedTable precedes ParentTable in the
        // SELECT, the header reads
        // ForeignKey,ReferencedTable,ReferencedColumnName,ParentTable,ParentColumnName.
        string sql = @"SELECT 
    conname AS ForeignKey,
    confrelid::regclass AS ReferencedTable,
    af.attname AS ReferencedColumnName,
    conrelid::regclass AS ParentTable,
    a.attname AS ParentColumnName
FROM 
    pg_constraint AS c 
CROSS JOIN 
    generate_subscripts(c.conkey, 1) AS k
JOIN 
    pg_attribute AS a ON a.attnum = c.conkey[k] AND a.attrelid = c.conrelid
JOIN 
    pg_attribute AS af ON af.attnum = c.confkey[k] AND af.attrelid = c.confrelid
WHERE 
    c.contype = 'f'
ORDER BY
    ParentTable, ForeignKey;";

        StringBuilder sb = new StringBuilder();

        try
        {
            using IDataReader reader = ExecuteReader(sql);

            // This flag is set once the header is written, so the column names appear only above
            // the first data row. Zero rows means no header at all.
            bool headerDone = false;
            while (reader.Read())
            {
                if (!headerDone)
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        sb.Append(reader.GetName(i) + (i < reader.FieldCount - 1 ? "," : "\n"));
                    }
                    headerDone = true;
                }

                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // Each key column produces its own line, so a foreign key over three columns
                    // yields three lines that differ only in their column names.
                    sb.Append(reader.GetValue(i).ToString() + (i < reader.FieldCount - 1 ? "," : "\n"));
                }
            }
        }
        catch (Exception ex)
        {
            return "The foreign key relationships aren't available. There was an error extracting them: " + ex.Message;
        }

        if (sb.Length == 0)
        {
            // Null here means the query found no foreign keys.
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
