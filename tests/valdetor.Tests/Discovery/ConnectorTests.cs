using Npgsql;
using valdetor.Engine.Transform.Connectors;

namespace valdetor.Tests.Discovery;

public class ConnectorTests
{
    // Port 1 on this machine has no server, so every open is refused.
    private const string Unreachable = "Host=127.0.0.1;Port=1;Database=erp;Username=reader;Password=x;Timeout=3";

    [Fact]
    public void QueryOnUnreachableServerThrowsTheProvidersError()
    {
        using var connector = new ValdetorPostgreSqlConnector(Unreachable);

        var error = Assert.ThrowsAny<NpgsqlException>(() => connector.ExecuteToDataTable("SELECT 1", 10));

        Assert.Contains("127.0.0.1", error.ToString());
        Assert.False(connector.IsOpen());
    }

    [Fact]
    public void CopilotMessagesCarryTheErrorsInsteadOfThrowing()
    {
        using var connector = new ValdetorPostgreSqlConnector(Unreachable);

        var messages = connector.CreateCopilotSchemaMessages(new[] { "orders" });

        Assert.Equal(3, messages.Length);
        Assert.Equal(connector.GetLlmInstructions(), messages[0]);
        Assert.Equal("Error retrieving schema for table orders", messages[1]);
        Assert.StartsWith("The foreign key relationships aren't available. There was an error extracting them: ", messages[2]);
    }
}

public class SqliteConnectorTests
{
    [Fact]
    public void ReadsATableFromASqliteFileUpToMaxRows()
    {
        var file = Path.Combine(Path.GetTempPath(), $"connector-{Guid.NewGuid():N}.db");
        try
        {
            using (var connection = new System.Data.SQLite.SQLiteConnection($"Data Source={file}"))
            {
                connection.Open();
                using var command = new System.Data.SQLite.SQLiteCommand(
                    "CREATE TABLE orders(id INTEGER, vendor TEXT); INSERT INTO orders VALUES (1,'Acme'),(2,'Bolt'),(3,'Core');", connection);
                command.ExecuteNonQuery();
            }

            using var connector = new ValdetorSQLiteConnector($"Data Source={file}");

            var all = connector.ExecuteToDataTable("SELECT id, vendor FROM orders ORDER BY id", 0);
            var firstTwo = connector.ExecuteToDataTable("SELECT id, vendor FROM orders ORDER BY id", 2);

            Assert.Equal(new[] { "Acme", "Bolt", "Core" }, all.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["vendor"]));
            Assert.Equal(2, firstTwo.Rows.Count);
            Assert.False(connector.IsOpen());
        }
        finally
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            File.Delete(file);
        }
    }

    [Fact]
    public void AQueryTheDatabaseRejectsLeavesNoConnectionOpen()
    {
        var file = Path.Combine(Path.GetTempPath(), $"connector-{Guid.NewGuid():N}.db");
        try
        {
            using var connector = new ValdetorSQLiteConnector($"Data Source={file}");

            Assert.ThrowsAny<System.Data.SQLite.SQLiteException>(() => connector.ExecuteReader("SELECT id FROM orders"));

            Assert.False(connector.IsOpen());
        }
        finally
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            File.Delete(file);
        }
    }
}

public class PostgreSqlConnectorTests
{
    // The local PostgreSQL server that .ci/run installs and starts (README: "Build and test").
    private const string Local = "Host=127.0.0.1;Port=5432;Database=postgres;Username=postgres;Password=postgres;Timeout=5";

    [Fact]
    public void ReadsATableFromTheLocalServerUpToMaxRows()
    {
        var table = $"orders_{Guid.NewGuid():N}";
        using (var connection = new NpgsqlConnection(Local))
        {
            connection.Open();
            using var create = new NpgsqlCommand($"CREATE TABLE {table}(id int, vendor text); INSERT INTO {table} VALUES (1,'Acme'),(2,'Bolt'),(3,'Core');", connection);
            create.ExecuteNonQuery();
        }

        try
        {
            using var connector = new ValdetorPostgreSqlConnector(Local);

            var all = connector.ExecuteToDataTable($"SELECT id, vendor FROM {table} ORDER BY id", 0);
            var firstTwo = connector.ExecuteToDataTable($"SELECT id, vendor FROM {table} ORDER BY id", 2);

            Assert.Equal(new[] { "Acme", "Bolt", "Core" }, all.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["vendor"]));
            Assert.Equal(2, firstTwo.Rows.Count);
            Assert.Contains(table, connector.ListTableNames());
        }
        finally
        {
            using var connection = new NpgsqlConnection(Local);
            connection.Open();
            using var drop = new NpgsqlCommand($"DROP TABLE {table}", connection);
            drop.ExecuteNonQuery();
        }
    }
}
