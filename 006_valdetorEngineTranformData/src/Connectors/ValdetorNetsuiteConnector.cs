using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using valdetor.Engine.Transform.Connectors;

namespace valdetor.Engine.Transform.Netsuite;

/// <summary>
/// NetSuite connector: SuiteAnalytics Connect through its ODBC driver, named in the connection string
/// (a DSN or a Driver entry). Identifiers are quoted with double quotes, as NetSuite's SQL-92 wants.
/// </summary>
public class ValdetorNetsuiteConnector : ValdetorTransformConnectorBase
{
    public const string ConstantName = "NETSUITE";

    public ValdetorNetsuiteConnector(string connectionString) : base(connectionString)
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
        var table = new DataTable();
        try
        {
            OpenConnection();
            using (var command = new OdbcCommand(query, Connection as OdbcConnection) { CommandTimeout = CommandTimeout })
            using (var adapter = new OdbcDataAdapter(command))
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

    public override DataTable GetTableData(string tableName, int maxRows)
    {
        var query = "SELECT * FROM \"" + tableName?.Replace("\"", "\"\"") + "\"";
        return ExecuteToDataTable(query, maxRows);
    }

    public override string GetLlmInstructions()
    {
        return @"
Write NetSuite SuiteAnalytics Connect (SQL-92) Queries. Quote table and column names with double quotes.


";
    }
}
