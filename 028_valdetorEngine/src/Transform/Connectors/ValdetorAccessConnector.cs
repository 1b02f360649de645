/*
 * Connects the transform engine to Microsoft Access through OLE DB and hands the base class OLE DB
 * connection, command and adapter objects. ExecuteToDataTable opens the shared Connection, fills a
 * new DataTable with up to maxRows rows, and closes the connection in a finally block once the
 * open has succeeded. CreateCopilotJoinInformation reads the relationship system tables and
 * returns them as comma-separated text under a header line. It returns an error message instead if
 * the read fails, and null if there are no rows.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Text;

namespace valdetor.Engine.Transform.Connectors;

public class ValdetorAccessConnector : ValdetorTransformConnectorBase
{
    /// <summary>
    /// Hides the base class's ConstantName, and the ConnectorName override returns this value.
    /// </summary>
    public new const string ConstantName = "MSACCESS";
    protected override string ConnectorName => ConstantName;

    public ValdetorAccessConnector(string connectionString) : base(connectionString)
    {
    }

    protected override DbConnection CreateConnection()
    {
        return new OleDbConnection(ConnectionString);
    }

    protected override DbCommand CreateCommand(string query, IDbConnection connection)
    {
        // The cast needs an OleDbConnection, and any other connection type throws
        // InvalidCastException.
        return new OleDbCommand(query, (OleDbConnection)connection);
    }

    protected override DbDataAdapter CreateDataAdapter(IDbCommand command)
    {
        return new OleDbDataAdapter((OleDbCommand)command);
    }

    public override DataTable ExecuteToDataTable(string query, int maxRows)
    {
        DataTable data = new DataTable();
        // The open happens before the try, so if opening throws, CloseConnection is not reached.
        OpenConnection();

        try
        {
            using (OleDbCommand command = new OleDbCommand(query, Connection as OleDbConnection))
            using (OleDbDataAdapter adapter = new OleDbDataAdapter(command))
            {
                // Starts at record 0 and keeps at most maxRows rows; ADO.NET treats a maxRows of 0
                // as no limit.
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
Write MS Access SQL Queries
";
    }

    protected override string CreateCopilotJoinInformation()
    {
        // Resolves the table ids in MSysRelationships to names through MSysObjects. The header
        // comes out as
        // ForeignKey,ParentTable,ReferencedTable,ParentColumnName,ReferencedColumnName.
        string sql = @"SELECT 
    MSysObjects.Name AS ForeignKey,
    MSysObjects_1.Name AS ParentTable,
    MSysObjects_2.Name AS ReferencedTable,
    MSysRelationships.ForeignName AS ParentColumnName,
    MSysRelationships.PrimaryName AS ReferencedColumnName
FROM 
    MSysRelationships 
INNER JOIN 
    MSysObjects ON MSysRelationships.ForeignTable = MSysObjects.Id 
INNER JOIN 
    MSysObjects AS MSysObjects_1 ON MSysRelationships.ForeignTable = MSysObjects_1.Id 
INNER JOIN 
    MSysObjects AS MSysObjects_2 ON MSysRelationships.PrimaryTable = MSysObjects_2.Id 
ORDER BY 
    ParentTable, ForeignKey;";

        StringBuilder sb = new StringBuilder();
        try
        {
            using IDataReader reader = ExecuteReader(sql);

            bool headerDone = false;
            while (reader.Read())
            {
                // The header is written from the first row's reader, so a result with no rows
                // leaves sb empty.
                if (!headerDone)
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        sb.Append(reader.GetName(i).Trim() + (i < reader.FieldCount - 1 ? "," : "\n"));
                    }
                    headerDone = true;
                }

                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // Interpolation turns DBNull into an empty string. Every field except the last
                    // is followed by a comma, so five fields give four commas and one newline.
                    sb.Append($"{reader.GetValue(i)}".Trim() + (i < reader.FieldCount - 1 ? "," : "\n"));
                }
            }
        }
        catch (Exception ex)
        {
            // A failure in the query or the read loop comes back as readable text, not as an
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
