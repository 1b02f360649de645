/*
 * Connects the transform engine to Snowflake through Snowflake.Data.Client and supplies the base
 * class with Snowflake connection, command and adapter objects. ExecuteToDataTable and
 * GetTablesSchema both throw if Connection is still null after OpenConnection. GetTablesSchema
 * lists tables by running SHOW TABLES through ExecuteToDataTable.
 */
using System;
using System.Data;
using System.Data.Common;
using Snowflake.Data.Client;

namespace valdetor.Engine.Transform.Connectors;

public class ValdetorSnowflakeServerConnector : ValdetorTransformConnectorBase
{
    public new const string ConstantName = "SNOWFLAKE";
    protected override string ConnectorName => ConstantName;

    public ValdetorSnowflakeServerConnector(string connectionString) : base(connectionString)
    {
    }

    protected override DbConnection CreateConnection()
    {
        return new SnowflakeDbConnection(ConnectionString);
    }

    protected override DbCommand CreateCommand(string query, IDbConnection connection)
    {
        // This provider's command constructor takes the connection first and the query second.
        return new SnowflakeDbCommand((SnowflakeDbConnection)connection, query);
    }

    protected override DbDataAdapter CreateDataAdapter(IDbCommand command)
    {
        return new SnowflakeDbDataAdapter((SnowflakeDbCommand)command);
    }

    public override DataTable ExecuteToDataTable(string query, int maxRows)
    {
        DataTable data = new DataTable();
        OpenConnection();

        if (Connection == null)
        {
            throw new ArgumentNullException("connection == null");
        }

        try
        {
            using (SnowflakeDbCommand command = new SnowflakeDbCommand((SnowflakeDbConnection)Connection, query))
            using (SnowflakeDbDataAdapter adapter = new SnowflakeDbDataAdapter(command))
            {
                // When Connection is null, the exception is thrown before the try, so
                // CloseConnection is skipped in that case.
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
Write Snowflake Queries


";
    }

    public override DataTable GetTablesSchema()
    {
        OpenConnection();

        if (Connection == null)
        {
            throw new ArgumentNullException("connection == null");
        }

        // Caps the listing at 100000 rows. ExecuteToDataTable opens and closes the connection
        // itself.
        return ExecuteToDataTable("SHOW TABLES", 100000);
    }

    public override DataTable GetColumnsSchema(string tableName)
    {
        // Adds nothing to the base behaviour.
        return base.GetColumnsSchema(tableName);
    }
}
