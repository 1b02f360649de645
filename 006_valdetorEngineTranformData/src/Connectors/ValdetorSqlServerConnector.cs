using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.Data.SqlClient;
using valdetor.Engine.Transform.Connectors;

namespace valdetor.Engine.Tranform.Connectors.SqlServer;

/// <summary>
/// Microsoft SQL Server connector (Microsoft.Data.SqlClient). Queries are T-SQL.
/// </summary>
public class ValdetorSqlServerConnector : ValdetorTransformConnectorBase
{
    public const string ConstantName = "SQLSERVER";

    public ValdetorSqlServerConnector(string connectionString) : base(connectionString)
    {
    }

    protected override string ConnectorName => ConstantName;

    protected override DbConnection CreateConnection()
    {
        return new SqlConnection(ConnectionString);
    }

    protected override DbCommand CreateCommand(string query, IDbConnection connection)
    {
        return new SqlCommand(query, (SqlConnection)connection);
    }

    protected override DbDataAdapter CreateDataAdapter(IDbCommand command)
    {
        return new SqlDataAdapter((SqlCommand)command);
    }

    public override DataTable ExecuteToDataTable(string query, int maxRows)
    {
        var table = new DataTable();
        try
        {
            OpenConnection();
            using (var command = new SqlCommand(query, Connection as SqlConnection) { CommandTimeout = CommandTimeout })
            using (var adapter = new SqlDataAdapter(command))
            {
                // A maxRows of 0 reads all rows.
                adapter.Fill(0, maxRows, table);
            }
        }
        finally
        {
            CloseConnection();
        }
        return table;
    }

    public override string GetLlmInstructions()
    {
        return @"
Write Microsoft SQL Server (T-SQL) Queries


";
    }

    /// <summary>
    /// One line per foreign key column: ForeignKey,ReferencedTable,ReferencedColumnName,ParentTable,ParentColumnName.
    /// </summary>
    protected override string? CreateCopilotJoinInformation()
    {
        string sql = @"SELECT
    fk.name AS ForeignKey,
    OBJECT_NAME(fkc.referenced_object_id) AS ReferencedTable,
    rc.name AS ReferencedColumnName,
    OBJECT_NAME(fkc.parent_object_id) AS ParentTable,
    pc.name AS ParentColumnName
FROM sys.foreign_keys AS fk
JOIN sys.foreign_key_columns AS fkc ON fkc.constraint_object_id = fk.object_id
JOIN sys.columns AS pc ON pc.object_id = fkc.parent_object_id AND pc.column_id = fkc.parent_column_id
JOIN sys.columns AS rc ON rc.object_id = fkc.referenced_object_id AND rc.column_id = fkc.referenced_column_id
ORDER BY ParentTable, ForeignKey;";

        var sb = new StringBuilder();
        try
        {
            using IDataReader reader = ExecuteReader(sql);
            sb.AppendLine("ForeignKey,ReferencedTable,ReferencedColumnName,ParentTable,ParentColumnName");
            int rows = 0;
            while (reader.Read())
            {
                sb.AppendLine($"{reader[0]},{reader[1]},{reader[2]},{reader[3]},{reader[4]}");
                rows++;
            }
            return rows == 0 ? null : sb.ToString();
        }
        catch (Exception ex)
        {
            return "Error retrieving foreign keys: " + ex.Message;
        }
    }
}
