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
