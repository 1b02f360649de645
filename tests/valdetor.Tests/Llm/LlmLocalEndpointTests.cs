using System.Text.Json.Nodes;
using Stubs.OpenAiCompatible;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Exceptions;
using valdetor.Engine.Llm.Models;
using valdetor.SemanticKernel.PiInfo.Plugins;

namespace valdetor.Tests.Llm;

public class LlmLocalEndpointTests
{
    private static LLMService Service(OpenAiCompatibleServer server) =>
        new(new LLMConfigurationBuilder().AddOpenAI("local-key", server.BaseUrl).Build());

    private static LLMRequest Ask(string modelId, string text, LLMOptions options = null) => new()
    {
        ModelId = modelId,
        Messages = { new LLMMessage { Role = LLMMessageRole.User, Content = text } },
        Options = options
    };

    [Fact]
    public async Task Chat_completion_goes_through_LLMService_to_the_configured_endpoint()
    {
        using var server = new OpenAiCompatibleServer();
        var response = await Service(server).SendAsync(Ask("gpt-4o", "name the three busiest activities"));

        Assert.Equal("name the three busiest activities", response.Content);
        Assert.Equal("gpt-4o", response.ModelId);
        // the configured id is sent as the provider's pinned model name
        Assert.Equal("gpt-4o-2024-11-20", server.Requests.Single()["model"]!.GetValue<string>());
        Assert.True(response.Usage.TotalTokens > 0);
    }

    [Fact]
    public async Task Unknown_model_id_is_refused_before_any_call()
    {
        using var server = new OpenAiCompatibleServer();
        await Assert.ThrowsAsync<ModelNotFoundException>(() => Service(server).SendAsync(Ask("no-such-model", "hi")));
        Assert.Empty(server.Requests);
    }

    [Fact]
    public async Task Options_a_model_does_not_support_are_not_sent()
    {
        using var server = new OpenAiCompatibleServer();
        var config = new LLMConfigurationBuilder().AddOpenAI("local-key", server.BaseUrl).Build();
        config.Models.Add(new LLMModel { ModelId = "no-temp", ProviderId = "openai", ProviderModelName = "no-temp", Capabilities = new ModelCapabilities { SupportsTopP = true } });
        var service = new LLMService(config);

        await service.SendAsync(Ask("no-temp", "a", new LLMOptions { Temperature = 0.5f, TopP = 0.9f }));
        await service.SendAsync(Ask("gpt-4o", "b", new LLMOptions { Temperature = 0.5f }));

        Assert.Null(server.Requests[0]["temperature"]);
        Assert.NotNull(server.Requests[0]["top_p"]);
        Assert.NotNull(server.Requests[1]["temperature"]);
    }

    [Fact]
    public async Task Tool_calls_come_back_through_LLMService_and_the_tool_result_is_answered()
    {
        using var server = new OpenAiCompatibleServer();
        var service = Service(server);
        var tool = new LLMTool { Function = { Name = "lookup_case", Description = "Find a case", Parameters = new() { ["type"] = "object", ["properties"] = new Dictionary<string, object> { ["caseId"] = new Dictionary<string, object> { ["type"] = "string" } } } } };
        var request = Ask("gpt-4o", "caseId=C-17", new LLMOptions { Tools = new() { tool } });

        var first = await service.SendAsync(request);
        var call = Assert.Single(first.ToolCalls);
        Assert.Equal("lookup_case", call.Function.Name);
        Assert.Equal("C-17", JsonNode.Parse(call.Function.Arguments)!["caseId"]!.GetValue<string>());

        request.Messages.Add(new LLMMessage { Role = LLMMessageRole.Assistant, ToolCalls = first.ToolCalls });
        request.Messages.Add(new LLMMessage { Role = LLMMessageRole.Tool, ToolCallId = call.Id, Content = "case C-17 has 4 events" });
        var second = await service.SendAsync(request);
        Assert.Equal("case C-17 has 4 events", second.Content);
    }

    [Fact]
    public void Roi_plugin_refuses_a_zero_cost()
    {
        Assert.StartsWith("Error", new RoiCalculatorPlugin().CalculateRoi(1000, 0));
    }
}
