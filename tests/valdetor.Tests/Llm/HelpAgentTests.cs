using Microsoft.SemanticKernel.ChatCompletion;
using Stubs.OpenAiCompatible;
using valdetor.SemanticKernel.Help.Agents;
using valdetor.SemanticKernel.Help.Configuration;

namespace valdetor.Tests.Llm;

public class HelpAgentTests
{
    private static HelpKernelConfig Config(string url) => new()
    {
        Provider = HelpProviderType.OpenAICompatible,
        ProxyBaseUrl = url,
        ModelId = "gpt-4o",
        ApiKey = "local-key"
    };

    [Fact]
    public async Task Help_teammate_answers_a_question_with_its_concept_tool()
    {
        using var server = new OpenAiCompatibleServer();
        using var agent = new HelpAgentOrchestrator(Config(server.BaseUrl));
        var log = new List<HelpAgentLogEntry>();
        agent.OnLogEntry += log.Add;

        var history = new ChatHistory();
        history.AddUserMessage("earlier question");
        history.AddAssistantMessage("earlier answer");
        var result = await agent.InvokeAsync("concept: variant", history);

        Assert.True(result.Success);
        Assert.Equal("HelpAgent", result.AgentName);
        Assert.Contains("unique sequence of activities", result.Response);
        Assert.Contains(log, e => e.Category == "Tool Call" && e.Message.StartsWith("Help.explain_concept(concept=variant"));
        var sent = server.Requests[0]["messages"]!.AsArray();
        Assert.Equal(HelpAgentPrompts.Help, sent[0]!["content"]!.GetValue<string>());
        Assert.Equal(4, sent.Count);
    }

    [Fact]
    public void Compatible_provider_without_an_endpoint_is_refused()
    {
        Assert.Throws<InvalidOperationException>(() => new HelpAgentOrchestrator(Config(null)));
    }

    [Fact]
    public async Task An_unreachable_endpoint_gives_a_failed_result()
    {
        string url;
        using (var server = new OpenAiCompatibleServer()) url = server.BaseUrl;
        using var agent = new HelpAgentOrchestrator(Config(url));

        var result = await agent.InvokeAsync("concept: case");

        Assert.False(result.Success);
        Assert.NotNull(result.ErrorMessage);
    }
}
