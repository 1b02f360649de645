/*
 * Connects the transform engine to SAP HANA through ODBC and supplies the base class with Odbc
 * connection, command and adapter objects. ExecuteToDataTable fills a new DataTable with up to
 * maxRows rows, and CreateCopilotJoinInformation returns null. GetTableData builds a quoted SELECT
 * * for a single table.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;


namespace valdetor.Engine.Transform.Connectors;

public class ValdetorSapHanaConnector : ValdetorTransformConnectorBase
{
    new public const string ConstantName = "SAPHANA";

    public ValdetorSapHanaConnector(string connectionString) : base(connectionString)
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
            // The open is inside the try, so CloseConnection runs even when the open throws.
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
Write SAP Hana SQLScript

";
    }

    protected override string CreateCopilotJoinInformation()
    {
        return null;
    }


    public override DataTable GetTableData(string tableName, int maxRows)
    {
        // Embedded double quotes are doubled, so a name like my"tab becomes "my""tab" and stays
        // one quoted identifier with its case kept. A null name leaves the quotes empty.
        string sql = "SELECT * FROM \"" + tableName?.Replace("\"", "\"\"") + "\"";
        return ExecuteToDataTable(sql, maxRows);
    }


}
