/*
 * Connects the transform engine to IBM Db2 through the IBM.Data.Db2 provider and supplies the base
 * class with Db2 connection, command and adapter objects. ExecuteToDataTable opens the shared
 * Connection, fills a new DataTable up to maxRows rows and closes the connection in a finally
 * block. CreateCopilotJoinInformation queries the SYSCAT catalog for foreign keys. It returns them
 * as a header line plus one comma-separated line per key column.
 */
using System;
using System.Data;
using System.Data.Common;
using IBM.Data.Db2;
using System.Text;

namespace valdetor.Engine.Transform.Connectors;

public class ValdetorDb2Connector : ValdetorTransformConnectorBase
{
    public new const string ConstantName = "DB2";
    protected override string ConnectorName => ConstantName;

    public ValdetorDb2Connector(string connectionString) : base(connectionString)
    {
    }

    protected override DbConnection CreateConnection()
    {
        return new DB2Connection(ConnectionString);
    }

    protected override DbCommand CreateCommand(string query, IDbConnection connection)
    {
        // The cast needs a DB2Connection, and any other connection type throws
        // InvalidCastException.
        return new DB2Command(query, (DB2Connection)connection);
    }

    protected override DbDataAdapter CreateDataAdapter(IDbCommand command)
    {
        return new DB2DataAdapter((DB2Command)command);
    }

    public override DataTable ExecuteToDataTable(string query, int maxRows)
    {
        DataTable data = new DataTable();
        // The open is outside the try, so if opening throws, CloseConnection is not reached.
        OpenConnection();

        try
        {
            // Builds the command straight from Connection rather than through CreateCommand. The
            // using blocks dispose the adapter first, then the command.
            using (DB2Command command = new DB2Command(query, Connection as DB2Connection))
            using (DB2DataAdapter adapter = new DB2DataAdapter(command))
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
Write DB2 SQL Queries


";
    }

    protected override string CreateCopilotJoinInformation()
    {
        // Joins SYSCAT.REFERENCES to SYSCAT.KEYCOLUSE for the foreign key and the parent key, giving
        // one row per key column. ORDER BY keeps each table's keys together.
        string sql = @"SELECT 
    R.CONSTNAME AS ForeignKey,
    P.TABNAME AS ParentTable,
    P.COLNAME AS ParentColumnName,
    R.REFTABNAME AS ReferencedTable,
    K.COLNAME AS ReferencedColumnName
FROM 
    SYSCAT.REFERENCES AS R
INNER JOIN 
    SYSCAT.KEYCOLUSE AS P ON R.CONSTNAME = P.CONSTNAME
INNER JOIN 
    SYSCAT.KEYCOLUSE AS K ON R.REFKEYNAME = K.CONSTNAME
        AND R.REFTABSCHEMA = K.TABSCHEMA
        AND R.REFTABNAME = K.TABNAME
        AND P.COLSEQ = K.COLSEQ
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
                        // Names are written untrimmed, in the SELECT's column order, and the
                        // header appears only once, before the first row's values.
                        sb.Append(reader.GetName(i) + (i < reader.FieldCount - 1 ? "," : "\n"));
                    }
                    headerDone = true;
                }

                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // DBNull.ToString() yields an empty string, so a null column shows as nothing
                    // between two commas.
                    sb.Append(reader.GetValue(i).ToString() + (i < reader.FieldCount - 1 ? "," : "\n"));
                }
            }
        }
        catch (Exception ex)
        {
            return "The foreign key relationships aren't available. There was an error extracting them: " + ex.Message;
        }

        // An empty builder means the query returned no rows, which is reported as null rather than
        // as an empty block.
        if (sb.Length == 0)
        {
            return null;
        }
        else
        {
            StringBuilder returnValue = new StringBuilder();
            returnValue.AppendLine("These are the foreign relationships in the database:");
            returnValue.AppendLine();
            // AppendLine adds a terminator after the builder's own trailing newline, which leaves
            // one blank line at the end.
            returnValue.AppendLine(sb.ToString());
            return returnValue.ToString();
        }
    }
}
