using Microsoft.Data.Sqlite;
using Microsoft.SemanticKernel.ChatCompletion;
using Stubs.OpenAiCompatible;
using valdetor.DataDesigner.Common.Database;
using valdetor.Engine.TranformData;
using valdetor.SemanticKernel.DataDesigner.Agents;
using valdetor.SemanticKernel.DataDesigner.Configuration;
using valdetor.SemanticKernel.DataDesigner.Context;
using valdetor.SemanticKernel.ProcessMining.Agents;

namespace valdetor.Tests.Llm;

public class DataDesignerAgentTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("dd-agent").FullName;
    private readonly DataDesignerContext _context = new();
    private readonly OpenAiCompatibleServer _server = new();
    private readonly List<AgentLogEntry> _log = new();

    public DataDesignerAgentTests()
    {
        var shop = Path.Combine(_dir, "shop.db");
        using (var con = new SqliteConnection($"Data Source={shop};Pooling=False"))
        {
            con.Open();
            using var cmd = con.CreateCommand();
            cmd.CommandText = "CREATE TABLE customer (id INTEGER PRIMARY KEY, name TEXT); INSERT INTO customer VALUES (1,'Ada'),(2,'Bert');";
            cmd.ExecuteNonQuery();
        }
        _context.SetConnector(ValdetorTransformConnectorFactory.GetTransformConnector("SQLITE", $"Data Source={shop};Pooling=False", 30), "shop");
    }

    private DataDesignerUnifiedAgent Agent() =>
        new(_context,
            new DataDesignerKernelConfig { Provider = SemanticKernelProviderType.ValdetorProxy, ProxyBaseUrl = _server.BaseUrl, ModelId = "gpt-4o", ApiKey = "local-key" },
            AgentMode.Database,
            () => new ValdetorDataDesignerDatabase(Path.Combine(_dir, "tenant.db")),
            _log.Add)
        { AutonomousMode = true };

    [Fact]
    public async Task Database_agent_answers_with_a_query_run_on_the_connected_schema()
    {
        using var agent = Agent();
        var history = new ChatHistory();

        var result = await agent.InvokeAsync("query: \"SELECT name FROM customer ORDER BY name\"", history, AgentPhase.Planning, null);

        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(new[] { "Query.run_query" }, result.ToolCalls);
        Assert.Contains("Query Result (2 rows)", result.Response);
        Assert.Contains("Ada", result.Response);
        Assert.Contains("Bert", result.Response);
        Assert.True(result.TotalTokens > 0);
        Assert.Equal(2, history.Count);
        var system = _server.Requests[0]["messages"]![0]!["content"]!.GetValue<string>();
        Assert.Contains("## Database Assistant", system);
        Assert.Contains("Data source: shop", system);
        Assert.Contains(_log, e => e.Category == "Tool Call" && e.Message.StartsWith("Query.run_query(query=SELECT name"));
    }

    [Fact]
    public async Task A_write_query_without_confirmation_is_not_run()
    {
        using var agent = Agent();

        var result = await agent.InvokeAsync("query: \"DROP TABLE customer\"", new ChatHistory(), AgentPhase.Planning, null);

        Assert.True(result.Success);
        Assert.DoesNotContain("Query Result", result.Response);
        Assert.Equal(2, _context.Connector!.ExecuteToDataTable("SELECT * FROM customer", 10).Rows.Count);
    }

    [Fact]
    public async Task An_empty_reply_is_a_failed_result()
    {
        // Without tools the endpoint echoes the message, so a blank message gives a blank reply.
        using var noTools = new DataDesignerUnifiedAgent(_context,
            new DataDesignerKernelConfig { Provider = SemanticKernelProviderType.ValdetorProxy, ProxyBaseUrl = _server.BaseUrl, ModelId = "gpt-4o", ApiKey = "k" },
            AgentMode.Database, () => null!, null, k => k.Plugins.Clear())
        { CustomSystemPrompt = "x" };

        var result = await noTools.InvokeAsync(" ", new ChatHistory(), AgentPhase.Planning, null);

        Assert.False(result.Success);
        Assert.Equal("The model returned an empty response.", result.ErrorMessage);
    }

    public void Dispose()
    {
        _context.Dispose();
        _server.Dispose();
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }
}
