using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using Stubs.OpenAiCompatible;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.SemanticKernel.ProcessMining.Configuration;
using valdetor.SemanticKernel.ProcessMining.Context;
using valdetor.SemanticKernel.ProcessMining.Services;
using valdetor.Tests.Discovery;

namespace valdetor.Tests.Llm;

public class BuilderPluginKernelTests
{
    private static async Task<string> Turn(OpenAiCompatibleServer server, IProcessMiningContext context, string function, string userText)
    {
        var config = CopilotPresets.MinimalCopilot;
        config.EnableBuilder = true;
        var kernel = new ProcessMiningKernelBuilder().BuildKernelFromPreset(config, context, "gpt-4o", "local-key", server.BaseUrl);
        var history = new ChatHistory();
        history.AddUserMessage(userText);
        var settings = new OpenAIPromptExecutionSettings
        {
            FunctionChoiceBehavior = FunctionChoiceBehavior.Auto(new[] { kernel.Plugins["Builder"][function] })
        };
        var reply = await kernel.GetRequiredService<IChatCompletionService>().GetChatMessageContentAsync(history, settings, kernel);
        return reply.Content!;
    }

    private static ProcessMiningContext Loaded(params string[] traces)
    {
        var context = new ProcessMiningContext();
        context.Initialize(ProcessMapWorkerTests.BuildLog(traces.Length > 0 ? traces : new[] { "abc", "ac", "abbc" }), "orders");
        return context;
    }

    [Fact]
    public async Task Builder_call_in_a_chat_turn_adds_a_filter_block_that_narrows_the_view()
    {
        using var server = new OpenAiCompatibleServer();
        var context = Loaded();
        var answer = await Turn(server, context, "add_filter_by_activity", "activityName=b mode=must_not_contain");
        Assert.StartsWith("[+] Filter added: Without activity: 'b'", answer);
        var block = Assert.Single(context.BlockStack);
        Assert.Equal("Filter", block.Type);
        Assert.Equal(1, context.CaseCount);
        Assert.Equal(3, context.OriginalCaseCount);
    }

    [Fact]
    public async Task Builder_call_naming_an_unknown_activity_is_refused_and_the_notebook_stays_unchanged()
    {
        using var server = new OpenAiCompatibleServer();
        var context = Loaded();
        var answer = await Turn(server, context, "add_filter_by_activity", "activityName=z");
        Assert.StartsWith("Error: Activity 'z' not found.", answer);
        Assert.Empty(context.BlockStack);
        Assert.Equal(3, context.CaseCount);
    }

    [Fact]
    public async Task Attribute_filter_reads_its_compare_method_from_the_registry_and_refuses_an_unknown_one()
    {
        using var server = new OpenAiCompatibleServer();
        var context = Loaded();
        await Turn(server, context, "add_filter_by_attribute", "attributeName=CaseId compareMethod=IsOneOf value=C0 additionalValues=C2");
        Assert.Equal(2, context.CaseCount);
        var answer = await Turn(server, context, "add_filter_by_attribute", "attributeName=CaseId compareMethod=Near value=C0");
        Assert.Contains("Unknown comparison method", answer);
        Assert.Single(context.BlockStack);
    }

    [Fact]
    public async Task Top_variants_count_is_read_as_a_number_of_variants()
    {
        using var server = new OpenAiCompatibleServer();
        var context = Loaded("abc", "abc", "ac");
        await Turn(server, context, "add_filter_top_variants", "count=1");
        Assert.Equal(2, context.CaseCount);
    }

    [Fact]
    public async Task Builder_call_adds_a_calculator_block_that_runs_in_the_notebook_and_a_modify_retitles_and_reruns_it()
    {
        using var server = new OpenAiCompatibleServer();
        var log = ProcessMapWorkerTests.BuildLog("abc", "ac", "abbc");
        var context = new WebProcessMiningContext(log, "orders");
        var notebook = new ValdetorNotebook("orders", new BufferBlock { OutputCaseView = log.CaseView });
        context.InitializeNotebook(notebook);
        var answer = await Turn(server, context, "add_calculator_block", "calculatorType=case_count settingsJson={} title=Cases");
        Assert.StartsWith("[+] Calculator block added: Cases", answer);
        var block = Assert.Single(notebook.Blocks.OfType<CalculatorBlock>());
        Assert.Equal(3, (int)block.OutputData.SingleValue);
        block.OutputData = null;
        var modified = await ((IProcessMiningContext)context).ModifyCalculatorBlockAsync("casecount", "Orders", "");
        Assert.False(modified.HasError, modified.ErrorMessage);
        Assert.Equal("Orders", block.Title);
        Assert.Equal(3, (int)block.OutputData.SingleValue);
    }

    [Fact]
    public async Task A_filter_added_after_a_removed_one_narrows_the_view_by_itself_alone()
    {
        var log = ProcessMapWorkerTests.BuildLog("abc", "ac", "abbc");
        var context = new WebProcessMiningContext(log, "orders");
        context.InitializeNotebook(new ValdetorNotebook("orders", new BufferBlock { OutputCaseView = log.CaseView }));
        var threeOrMore = await context.AddFilterBlockAsync(new FilterEventCountPerCase(3, int.MaxValue), "Event count >= 3", "{}");
        Assert.True(context.RemoveBlock(threeOrMore.BlockId.ToString()));

        var exactlyTwo = await context.AddFilterBlockAsync(new FilterEventCountPerCase(2, 2), "Event count: 2 to 2", "{}");

        Assert.Equal((3, 1), (exactlyTwo.CasesBefore, exactlyTwo.CasesAfter));
        Assert.Equal(1, context.CaseCount);
    }

    [Fact]
    public async Task Modify_calculator_changes_the_newest_matching_calculator_block_and_refuses_an_unknown_type()
    {
        IProcessMiningContext context = Loaded();
        context.AddBlock(new NotebookBlock { Type = "Calculator", OperatorName = "CalculatorReworkGeneric", DisplayName = "Rework", Settings = "{}" });
        var changed = await context.ModifyCalculatorBlockAsync("rework", "Rework by team", "");
        Assert.False(changed.HasError, changed.ErrorMessage);
        Assert.Equal("Rework by team", context.BlockStack[0].DisplayName);
        Assert.Equal("{}", context.BlockStack[0].Settings);
        Assert.True((await context.ModifyCalculatorBlockAsync("variants", "", "{}")).HasError);
    }
}
