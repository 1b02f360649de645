/*
 * Connects the transform engine to an ODBC data source through System.Data.Odbc and supplies the
 * base class with Odbc connection, command and adapter objects. ExecuteToDataTable fills a new
 * DataTable with up to maxRows rows. CreateCopilotJoinInformation returns null, so this connector
 * produces no foreign-key text.
 */
using System.Data;
using System.Data.Common;
using System.Data.Odbc;

namespace valdetor.Engine.Transform.Connectors;

public class ValdetorOdbcConnector : ValdetorTransformConnectorBase
{
    new public const string ConstantName = "ODBC";

    public ValdetorOdbcConnector(string connectionString) : base(connectionString)
    {
    }

    protected override string ConnectorName => ConstantName;

    protected override DbConnection CreateConnection()
    {
        return new OdbcConnection(ConnectionString);
    }
    protected override DbCommand CreateCommand(string query, IDbConnection connection)
    {
        return new OdbcCommand(query, (OdbcConnection)connection);
    }

    protected override DbDataAdapter CreateDataAdapter(IDbCommand command)
    {
        return new OdbcDataAdapter((OdbcCommand)command);
    }

    public override DataTable ExecuteToDataTable(string query, int maxRows)
    {
        DataTable data = new DataTable();
        try
        {
            // The open is inside the try, so CloseConnection runs even when the open itself
            // throws.
            OpenConnection();

            using (OdbcCommand command = new OdbcCommand(query, Connection as OdbcConnection))
            using (OdbcDataAdapter adapter = new OdbcDataAdapter(command))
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
Write ODBC Sql Queries


";
    }

    protected override string CreateCopilotJoinInformation()
    {
        // Returns null, the same value the other connectors return when they find no
        // relationships.
        return null;
    }



}
