using System.Text.Json.Nodes;
using Stubs.OpenAiCompatible;
using valdetor.SemanticKernel.PiInfo.Agents;
using valdetor.SemanticKernel.PiInfo.Configuration;

namespace valdetor.Tests.Llm;

public class PiInfoTeammateTests
{
    [Fact]
    public async Task QnA_teammate_runs_the_roi_plugin_through_a_tool_call_and_answers_with_its_result()
    {
        using var server = new OpenAiCompatibleServer();
        var config = new PiInfoKernelConfig { Provider = PiInfoProviderType.OpenAICompatible, ProxyBaseUrl = server.BaseUrl, ModelId = "gpt-4o", ApiKey = "local-key" };
        using var teammate = new PiInfoTeammateOrchestrator(config, PiInfoTeammateMode.QnA);
        var log = new List<PiInfoTeammateLogEntry>();
        teammate.OnLogEntry += log.Add;

        var result = await teammate.InvokeAsync("annualSavings=40000 implementationCost=60000 years=3");

        Assert.True(result.Success);
        Assert.Equal("PiInfoTeammateAgent", result.AgentName);
        var roi = JsonNode.Parse(result.Response)!;
        Assert.Equal(100, roi["ROIPercent"]!.GetValue<double>());
        Assert.Equal(18, roi["PaybackMonths"]!.GetValue<double>());
        Assert.Contains(log, e => e.Category == "Tool Call" && e.Message.StartsWith("RoiCalculator.calculate_roi("));
        // the plugin's result went back to the endpoint as a tool message
        Assert.Equal("tool", server.Requests.Last()["messages"]!.AsArray().Last()!["role"]!.GetValue<string>());
        // no search proxy configured: no web search tools are offered
        Assert.DoesNotContain(server.Requests[0]["tools"]!.AsArray(), t => t!["function"]!["name"]!.GetValue<string>().StartsWith("WebSearch"));
    }
}
