using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using valdetor.DataDesigner.Common.Database;
using valdetor.SemanticKernel.DataDesigner.Configuration;
using valdetor.SemanticKernel.DataDesigner.Context;
using valdetor.SemanticKernel.DataDesigner.Plugins;
using valdetor.SemanticKernel.ProcessMining.Agents;
using valdetor.Llm.Base;
using static valdetor.Llm.Base.ToolCallReportingFilter;

namespace valdetor.SemanticKernel.DataDesigner.Agents;

/// <summary>
/// One agent for every data-designer mode: a kernel with the data-designer plugins over the given
/// context, a system prompt chosen by mode and phase (or CustomSystemPrompt), and automatic tool
/// calls that are reported through the log callback.
/// </summary>
public class DataDesignerUnifiedAgent : IDisposable
{
    private const string AgentName = "DataDesigner";

    private readonly IDataDesignerContext _context;
    private readonly DataDesignerKernelConfig _config;
    private readonly AgentMode _mode;
    private readonly Action<AgentLogEntry>? _onLogEntry;
    private readonly Kernel _kernel;

    /// <summary>When set, replaces the prompt chosen by mode and phase.</summary>
    public string? CustomSystemPrompt { get; set; }

    /// <summary>True: the kernel runs the tools the model asks for. False: the calls are only reported.</summary>
    public bool AutonomousMode { get; set; }

    public DataDesignerUnifiedAgent(
        IDataDesignerContext context,
        DataDesignerKernelConfig config,
        AgentMode mode,
        Func<ValdetorDataDesignerDatabase> getDatabaseFunc,
        Action<AgentLogEntry>? onLogEntry = null,
        Action<Kernel>? configurePlugins = null)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _mode = mode;
        _onLogEntry = onLogEntry;
        _kernel = CreateKernel();

        // run_query comes first: every mode can look at the data.
        _kernel.Plugins.AddFromObject(new QueryPlugin(context), "Query");
        _kernel.Plugins.AddFromObject(new DatasourcePlugin(context, getDatabaseFunc), "Datasource");
        _kernel.Plugins.AddFromObject(new TableFilterPlugin(context), "TableFilter");
        _kernel.Plugins.AddFromObject(new ValidationPlugin(context), "Validation");
        if (mode != AgentMode.Database)
        {
            _kernel.Plugins.AddFromObject(new ScriptPlugin(context, getDatabaseFunc), "Script");
            _kernel.Plugins.AddFromObject(new ConfigurationPlugin(context), "Configuration");
            if (mode == AgentMode.ETL)
                _kernel.Plugins.AddFromObject(new PlanPlugin(context), "Plan");
        }
        configurePlugins?.Invoke(_kernel);
    }

    public async Task<UnifiedAgentResult> InvokeAsync(
        string userMessage,
        ChatHistory conversationHistory,
        AgentPhase phase,
        string? planContent,
        CancellationToken cancellationToken = default)
    {
        var stopwatch = Stopwatch.StartNew();
        var result = new UnifiedAgentResult();
        var toolLog = new List<string>();
        try
        {
            Log("Agent", $"Processing ({_mode}, {phase}): \"{Truncate(userMessage, 80)}\"");

            var history = new ChatHistory();
            history.AddSystemMessage(CustomSystemPrompt ?? GetSystemPrompt(phase, planContent));
            foreach (var msg in conversationHistory.Where(m => m.Role == AuthorRole.User || m.Role == AuthorRole.Assistant)
                         .Where(m => !string.IsNullOrEmpty(m.Content)))
            {
                history.Add(msg);
            }
            history.AddUserMessage(userMessage);

            var settings = new OpenAIPromptExecutionSettings
            {
                FunctionChoiceBehavior = FunctionChoiceBehavior.Auto(autoInvoke: AutonomousMode)
            };
            if (_config.SupportsTemperature)
                settings.Temperature = 0.2;

            var filter = new ToolCallReportingFilter((name, call) => { toolLog.Add(name); Log("Tool Call", call); }, result => Log("Tool Result", Truncate(result, 300)));
            _kernel.FunctionInvocationFilters.Add(filter);
            ChatMessageContent reply;
            try
            {
                reply = await _kernel.GetRequiredService<IChatCompletionService>()
                    .GetChatMessageContentAsync(history, settings, _kernel, cancellationToken);
            }
            finally
            {
                _kernel.FunctionInvocationFilters.Remove(filter);
            }

            // Calls the model asked for but that were not run (AutonomousMode off); a call to a
            // function the kernel does not hold is no tool call.
            foreach (var call in reply.Items.OfType<FunctionCallContent>()
                         .Where(c => _kernel.Plugins.TryGetFunction(c.PluginName, c.FunctionName, out _)))
                toolLog.Add($"{call.PluginName}.{call.FunctionName}");

            if (reply.Metadata?.TryGetValue("Usage", out var usageObj) == true && usageObj is OpenAI.Chat.ChatTokenUsage usage)
            {
                result.PromptTokens = usage.InputTokenCount;
                result.CompletionTokens = usage.OutputTokenCount;
                result.TotalTokens = usage.TotalTokenCount;
            }

            result.ToolCalls = toolLog;
            result.TotalToolCalls = toolLog.Count;
            if (string.IsNullOrWhiteSpace(reply.Content) && toolLog.Count == 0)
            {
                result.Success = false;
                result.ErrorMessage = "The model returned an empty response.";
                Log("Error", result.ErrorMessage);
            }
            else
            {
                result.Response = reply.Content ?? string.Empty;
                conversationHistory.AddUserMessage(userMessage);
                conversationHistory.AddAssistantMessage(result.Response);
                Log("Agent", $"Response generated ({result.Response.Length} chars, {toolLog.Count} tool calls)");
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            result.Success = false;
            result.ErrorMessage = ex.Message;
            result.ToolCalls = toolLog;
            result.TotalToolCalls = toolLog.Count;
            Log("Error", ex.Message);
        }
        result.Duration = stopwatch.Elapsed;
        return result;
    }

    private string GetSystemPrompt(AgentPhase phase, string? planContent)
    {
        var summary = _context.GetContextSummary();
        return _mode switch
        {
            AgentMode.Database => DataDesignerAgentPrompts.GetDatabaseAssistantPrompt(summary),
            AgentMode.EventLog => DataDesignerAgentPrompts.EventLogBuilder(summary),
            _ when phase == AgentPhase.Executing && !string.IsNullOrWhiteSpace(planContent)
                => DataDesignerAgentPrompts.GetExecutionPhasePrompt(planContent, summary, _config.UseErpKnowledge),
            _ => DataDesignerAgentPrompts.GetPlanningPhasePrompt(summary, _config.UseErpKnowledge)
        };
    }

    private Kernel CreateKernel()
    {
        var builder = Kernel.CreateBuilder();
        switch (_config.Provider)
        {
            case SemanticKernelProviderType.AzureOpenAI:
                if (string.IsNullOrEmpty(_config.AzureEndpoint))
                    throw new InvalidOperationException("Azure OpenAI endpoint is required.");
                builder.AddAzureOpenAIChatCompletion(
                    deploymentName: _config.AzureDeploymentName ?? _config.ModelId,
                    endpoint: _config.AzureEndpoint,
                    apiKey: _config.ApiKey);
                break;
            case SemanticKernelProviderType.ValdetorProxy:
                if (string.IsNullOrEmpty(_config.ProxyBaseUrl))
                    throw new InvalidOperationException("Proxy base URL is required for the valdetor proxy.");
                builder.AddOpenAIChatCompletion(
                    modelId: _config.ModelId,
                    apiKey: _config.ApiKey,
                    httpClient: new HttpClient { BaseAddress = new Uri(_config.ProxyBaseUrl.TrimEnd('/') + "/") });
                break;
            case SemanticKernelProviderType.Local:
                throw new InvalidOperationException("The local model has no kernel; use LocalSqlAssistant.");
            default:
                builder.AddOpenAIChatCompletion(modelId: _config.ModelId, apiKey: _config.ApiKey);
                break;
        }
        return builder.Build();
    }

    private void Log(string category, string message)
    {
        _onLogEntry?.Invoke(AgentLogEntry.Create(category, message, AgentName));
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
