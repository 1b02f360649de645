using Stubs.OpenAiCompatible;
using valdetor.SemanticKernel.Enrichment.Agents;
using valdetor.SemanticKernel.Enrichment.Configuration;
using valdetor.SemanticKernel.Enrichment.Context;

namespace valdetor.Tests.Llm;

public class EnrichmentAgentTests
{
    [Fact]
    public async Task Triage_follows_the_named_specialist_and_an_unclear_reply_goes_to_the_data_explorer_whose_tool_answers()
    {
        using var server = new OpenAiCompatibleServer();
        var switches = new List<string>();
        using var orchestrator = new EnrichmentAgentOrchestrator(new EnrichmentContext(), new EnrichmentKernelConfig
        {
            ModelId = "gpt-4o", ApiKey = "local-key", Provider = EnrichmentProviderType.OpenAICompatible, ProxyBaseUrl = server.BaseUrl
        });
        orchestrator.OnLogEntry += e => { if (e.Category == "Agent") switches.Add(e.AgentName!); };

        var explorer = await orchestrator.InvokeAsync("hello there");
        Assert.True(explorer.Success);
        Assert.StartsWith("DataExplorer.", Assert.Single(explorer.ToolCalls));
        Assert.Equal("No data loaded. Please ensure data is loaded first.", explorer.Response);

        var help = await orchestrator.InvokeAsync("HelpAgent: what is activity folding");
        Assert.Equal(new[] { "DataExplorerAgent", "HelpAgent" }, switches);
        Assert.StartsWith("EnrichmentHelp.", Assert.Single(help.ToolCalls));
    }
}
