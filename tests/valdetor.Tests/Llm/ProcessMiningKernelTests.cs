using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using Stubs.OpenAiCompatible;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.SemanticKernel.ProcessMining.Agents;
using valdetor.SemanticKernel.ProcessMining.Configuration;
using valdetor.SemanticKernel.ProcessMining.Context;
using valdetor.SemanticKernel.ProcessMining.Services;
using valdetor.Tests.Database;
using valdetor.Tests.Discovery;

namespace valdetor.Tests.Llm;

public class ProcessMiningKernelTests
{
    private sealed class Calls(List<string> seen) : IFunctionInvocationFilter
    {
        public async Task OnFunctionInvocationAsync(FunctionInvocationContext context, Func<FunctionInvocationContext, Task> next)
        {
            seen.Add(context.Function.Name);
            await next(context);
        }
    }

    private static ProcessMiningContext Loaded()
    {
        var context = new ProcessMiningContext();
        context.Initialize(ProcessMapWorkerTests.BuildLog("abc", "ac", "abbc"), "orders");
        return context;
    }

    private static async Task<string> Turn(OpenAiCompatibleServer server, string function, string userText, List<string> seen)
    {
        var context = Loaded();
        var kernel = new ProcessMiningKernelBuilder().BuildKernelFromPreset(
            CopilotPresets.MinimalCopilot, context, "gpt-4o", "local-key", server.BaseUrl, new Calls(seen));
        var history = new ChatHistory();
        history.AddUserMessage(userText);
        var settings = new OpenAIPromptExecutionSettings
        {
            FunctionChoiceBehavior = FunctionChoiceBehavior.Auto(new[] { kernel.Plugins["DataQuestions"][function] })
        };
        var reply = await kernel.GetRequiredService<IChatCompletionService>().GetChatMessageContentAsync(history, settings, kernel);
        return reply.Content;
    }

    [Fact]
    public async Task Chat_turn_calls_a_data_question_on_the_loaded_log_and_answers_with_its_result()
    {
        using var server = new OpenAiCompatibleServer();
        var seen = new List<string>();
        var answer = await Turn(server, "get_cases_with_activity", "activityName=b", seen);
        Assert.Equal("Cases containing 'b': 2 out of 3 (66.7%)", answer);
        Assert.Equal(new[] { "get_cases_with_activity" }, seen);
        Assert.Equal(2, server.Requests.Count);
        Assert.Equal("tool", server.Requests[1]["messages"]!.AsArray()[^1]!["role"]!.GetValue<string>());
    }

    [Fact]
    public async Task Tool_call_with_an_empty_required_argument_is_refused_and_the_refusal_goes_back()
    {
        using var server = new OpenAiCompatibleServer();
        var answer = await Turn(server, "analyze_causal_drivers", "outcomeColumn=Activity outcomeValue=\"\"", new List<string>());
        Assert.Equal("Error: outcomeValue is required.", answer);
    }

    [Fact]
    public void Preset_decides_the_plugins_and_a_compatible_provider_needs_its_url()
    {
        var builder = new ProcessMiningKernelBuilder();
        var kernel = builder.BuildKernelFromPreset(CopilotPresets.DashboardCopilot, new ProcessMiningContext(), "gpt-4o", "k", "http://127.0.0.1:9/v1/");
        Assert.Equal(new[] { "DataQuestions", "Discovery", "Help" }, kernel.Plugins.Select(p => p.Name));
        var compatible = CopilotPresets.MinimalCopilot;
        compatible.Provider = SemanticKernelProviderType.OpenAICompatible;
        Assert.Throws<InvalidOperationException>(() => builder.BuildKernel(compatible, new ProcessMiningContext()));
    }

    private static async Task<SemanticKernelConfigurationResult> TenantConfig(SqliteTestDatabase db, string? baseUrl)
    {
        var tenant = await db.AsSystem().Tenants.AddTenantAsync("Acme", "Acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        if (baseUrl != null)
        {
            var provider = db.AsSystem().LlmProviders.Add(new TblLlmProvider
            {
                LlmProviderId = Guid.NewGuid(), TenantId = tenant.TenantId, ProviderName = "Local", ProviderType = "OpenAI",
                ApiKey = "local-key", BaseUrl = baseUrl, IsActive = true, IsDefault = true, DateCreated = DateTime.UtcNow
            });
            db.AsSystem().LlmModels.Add(new TblLlmModel
            {
                LlmModelId = Guid.NewGuid(), LlmProviderId = provider.LlmProviderId, ModelId = "gpt-4o", DisplayName = "GPT-4o",
                ProviderModelName = "gpt-4o", IsActive = true, IsDefault = true, DateCreated = DateTime.UtcNow
            });
        }
        return await new SemanticKernelConfigurationService(new ValdetorDbService(db.AsSystem())).GetConfigurationAsync(tenant.TenantId);
    }

    [Fact]
    public async Task Tenant_settings_drive_an_orchestrator_turn_that_runs_a_data_tool_and_answers_with_its_result()
    {
        using var db = new SqliteTestDatabase();
        using var server = new OpenAiCompatibleServer();
        var settings = await TenantConfig(db, server.BaseUrl);
        Assert.True(settings.Success, settings.ErrorMessage);
        Assert.Equal(SemanticKernelProviderType.OpenAICompatible, settings.Config!.Provider);
        Assert.False(settings.IsCloudMode);
        var results = new List<string>();
        settings.Config.EnableDiscovery = false;
        using var orchestrator = new ProcessMiningAgentOrchestrator(Loaded(), settings.Config, onToolResult: results.Add);
        var result = await orchestrator.InvokeAsync("how many cases", preferredAgent: AgentType.DataAnalyst);
        Assert.True(result.Success);
        Assert.Equal("DataAnalystAgent", result.AgentName);
        Assert.StartsWith("DataQuestions.", Assert.Single(result.ToolCalls));
        Assert.Equal(Assert.Single(results), result.Response);
        Assert.Equal("gpt-4o", server.Requests[0]["model"]!.GetValue<string>());
    }

    [Fact]
    public async Task A_tenant_without_its_own_models_and_no_server_settings_gets_a_reason_and_no_configuration()
    {
        using var db = new SqliteTestDatabase();
        var settings = await TenantConfig(db, null);
        Assert.False(settings.Success);
        Assert.Null(settings.Config);
        Assert.False(string.IsNullOrEmpty(settings.ErrorMessage));
    }

    [Fact]
    public async Task Triage_reply_naming_no_agent_falls_back_to_the_data_analyst_and_a_named_agent_is_followed()
    {
        using var server = new OpenAiCompatibleServer();
        var switches = new List<string>();
        using var orchestrator = new ProcessMiningAgentOrchestrator(Loaded(),
            CopilotPresets.DashboardCopilot.WithLlmSettings("gpt-4o", "local-key", server.BaseUrl), onAgentSwitch: switches.Add);
        Assert.Equal("DataAnalystAgent", (await orchestrator.InvokeAsync("hello there")).AgentName);
        Assert.Null(server.Requests[0]["tools"]);
        Assert.Equal("HelpAgent", (await orchestrator.InvokeAsync("HelpAgent: what is rework")).AgentName);
        Assert.Equal(new[] { "DataAnalystAgent", "HelpAgent" }, switches);
    }
}
