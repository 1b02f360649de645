using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using valdetor.Engine.Model.Super;
using valdetor.SemanticKernel.ProcessMining.Configuration;
using valdetor.SemanticKernel.ProcessMining.Context;
using valdetor.SemanticKernel.ProcessMining.Plugins;
using valdetor.SemanticKernel.ProcessMining.Services;
using valdetor.Llm.Base;
using static valdetor.Llm.Base.ToolCallReportingFilter;

namespace valdetor.SemanticKernel.ProcessMining.Agents;

/// <summary>
/// The process mining teammate: a triage step picks the specialist for a message (data analyst,
/// notebook builder or help) unless the caller names one, and the specialist answers with the
/// plugins of its kind, which the model calls as tools on the loaded context.
/// </summary>
public class ProcessMiningAgentOrchestrator : IDisposable
{
    public const string TriageAgentName = "TriageAgent";
    public const string DataAnalystAgentName = "DataAnalystAgent";
    public const string BuilderAgentName = "BuilderAgent";
    public const string HelpAgentName = "HelpAgent";

    private readonly IProcessMiningContext _context;
    private readonly ProcessMiningKernelConfig _config;
    private readonly Action<string>? _onAgentSwitch;
    private readonly Action<string>? _onToolCall;
    private readonly Action<string>? _onToolResult;
    private readonly Guid? _tenantId;
    private readonly Func<Guid, Task<SuperLog>>? _logLoader;
    private readonly IProcessMiningKernelBuilder _kernelBuilder = new ProcessMiningKernelBuilder();
    private readonly Dictionary<string, Kernel> _kernels = new();
    private List<string> _toolCalls = new();
    private string _dataContext;
    private bool _disposed;

    /// <summary>
    /// Raised for routing, each tool call and result, each reply and each error.
    /// </summary>
    public event Action<AgentLogEntry>? OnLogEntry;

    /// <param name="tenantId">With logLoader, gives the data analyst the tenant's projects and datasets.</param>
    /// <param name="logLoader">Loads a dataset's log by its id.</param>
    public ProcessMiningAgentOrchestrator(
        IProcessMiningContext context,
        ProcessMiningKernelConfig config,
        Action<string>? onAgentSwitch = null,
        Action<string>? onToolCall = null,
        Action<string>? onToolResult = null,
        Guid? tenantId = null,
        Func<Guid, Task<SuperLog>>? logLoader = null)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _onAgentSwitch = onAgentSwitch;
        _onToolCall = onToolCall;
        _onToolResult = onToolResult;
        _tenantId = tenantId;
        _logLoader = logLoader;
        _dataContext = _context.GetStateSummary();
    }

    /// <summary>
    /// Re-reads the context summary the agents are given, after the data or the blocks changed.
    /// </summary>
    public void RefreshAgentContext()
    {
        _dataContext = _context.GetStateSummary();
        Log("Context", "Agent context refreshed");
    }

    /// <summary>
    /// Answers one user message. Earlier plain user and assistant turns of previousHistory (the last
    /// 10) are carried over; errors come back as a failed result, not as exceptions.
    /// </summary>
    public async Task<AgentInvocationResult> InvokeAsync(
        string userMessage,
        ChatHistory? previousHistory = null,
        AgentType? preferredAgent = null,
        CancellationToken cancellationToken = default)
    {
        var agentName = TriageAgentName;
        try
        {
            agentName = preferredAgent switch
            {
                AgentType.DataAnalyst => DataAnalystAgentName,
                AgentType.Builder => BuilderAgentName,
                _ => await TriageAsync(userMessage, cancellationToken)
            };
            _onAgentSwitch?.Invoke(agentName);
            Log("Agent", $"Processing: \"{Truncate(userMessage, 80)}\"", agentName);

            var history = new ChatHistory();
            history.AddSystemMessage(_config.SystemPrompt ?? Instructions(agentName));
            if (previousHistory != null)
            {
                foreach (var msg in previousHistory
                    .Where(m => m.Role == AuthorRole.User || m.Role == AuthorRole.Assistant)
                    .Where(m => !m.Items.OfType<FunctionCallContent>().Any())
                    .TakeLast(10))
                {
                    history.Add(msg);
                }
            }
            if (history[^1].Role != AuthorRole.User || history[^1].Content != userMessage)
                history.AddUserMessage(userMessage);

            _toolCalls = new List<string>();
            var kernel = KernelFor(agentName);
            var settings = Settings();
            if (_config.EnableAutoFunctionCalling)
                settings.FunctionChoiceBehavior = FunctionChoiceBehavior.Auto();

            var reply = await kernel.GetRequiredService<IChatCompletionService>()
                .GetChatMessageContentAsync(history, settings, kernel, cancellationToken);

            var text = string.IsNullOrWhiteSpace(reply.Content) ? "I couldn't generate a response." : reply.Content;
            Log("Agent", $"Response generated ({text.Length} chars)", agentName);
            return new AgentInvocationResult { AgentName = agentName, Response = text, ToolCalls = _toolCalls, Success = true };
        }
        catch (Exception ex)
        {
            Log("Error", ex.Message, agentName);
            return new AgentInvocationResult
            {
                AgentName = agentName,
                Response = $"An error occurred: {ex.Message}",
                ToolCalls = _toolCalls,
                Success = false,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Asks the model which enabled specialist should answer. A reply that names none of them
    /// (empty or malformed) sends the message to the data analyst.
    /// </summary>
    private async Task<string> TriageAsync(string userMessage, CancellationToken cancellationToken)
    {
        var agents = EnabledAgents();
        var history = new ChatHistory();
        history.AddSystemMessage(
            "You route questions about a process mining dataset to one specialist. " +
            "Reply with exactly one of these names and nothing else:\n" +
            string.Join("\n", agents.Select(a => $"{a}: {Description(a)}")));
        history.AddUserMessage(userMessage);

        var kernel = KernelFor(TriageAgentName);
        var reply = await kernel.GetRequiredService<IChatCompletionService>()
            .GetChatMessageContentAsync(history, Settings(), kernel, cancellationToken);

        var chosen = agents.FirstOrDefault(a => reply.Content?.Contains(a, StringComparison.OrdinalIgnoreCase) == true);
        if (chosen == null)
        {
            Log("Routing", $"Triage reply named no agent (\"{Truncate(reply.Content, 80)}\"); using {DataAnalystAgentName}", TriageAgentName);
            return DataAnalystAgentName;
        }
        Log("Routing", $"Routing to {chosen}", TriageAgentName);
        return chosen;
    }

    private List<string> EnabledAgents()
    {
        var agents = new List<string> { DataAnalystAgentName };
        if (_config.EnableBuilder)
            agents.Add(BuilderAgentName);
        if (_config.EnableHelp)
            agents.Add(HelpAgentName);
        return agents;
    }

    private static string Description(string agentName) => agentName switch
    {
        DataAnalystAgentName => "answers questions about the data: activities, cases, variants, durations, rework, resources",
        BuilderAgentName => "adds, changes or removes filters and calculator blocks in the notebook",
        HelpAgentName => "explains process mining concepts and how to use valdetor",
        _ => agentName
    };

    private string Instructions(string agentName) =>
        $"You are the {agentName} of the valdetor process mining teammate; you {Description(agentName)}. " +
        "Use the tools to read the data rather than guessing, and answer briefly with the figures they return." +
        $"\n\n## Current data\n{_dataContext}";

    private OpenAIPromptExecutionSettings Settings()
    {
        var settings = new OpenAIPromptExecutionSettings();
        if (_config.SupportsTemperature)
            settings.Temperature = 0.3;
        return settings;
    }

    /// <summary>
    /// One kernel per agent, built on first use with that agent's plugins out of the enabled ones.
    /// </summary>
    private Kernel KernelFor(string agentName)
    {
        if (_kernels.TryGetValue(agentName, out var kernel))
            return kernel;

        var config = new ProcessMiningKernelConfig
        {
            ModelId = _config.ModelId,
            ApiKey = _config.ApiKey,
            ProxyBaseUrl = _config.ProxyBaseUrl,
            Provider = _config.Provider,
            AzureDeploymentName = _config.AzureDeploymentName,
            AzureEndpoint = _config.AzureEndpoint,
            SupportsTemperature = _config.SupportsTemperature,
            EnableDataQuestions = agentName == DataAnalystAgentName && _config.EnableDataQuestions,
            EnableDiscovery = (agentName is DataAnalystAgentName or BuilderAgentName) && _config.EnableDiscovery,
            EnableBuilder = agentName == BuilderAgentName && _config.EnableBuilder,
            EnableHelp = agentName == HelpAgentName && _config.EnableHelp
        };
        kernel = _kernelBuilder.BuildKernel(config, _context, ToolFilter(agentName));
        if (agentName == DataAnalystAgentName && _tenantId.HasValue && _logLoader != null)
            kernel.Plugins.AddFromObject(new ProjectPlugin(_context, _tenantId.Value, _logLoader), "Project");

        _kernels[agentName] = kernel;
        return kernel;
    }

    private void Log(string category, string message, string? agent = null)
    {
        OnLogEntry?.Invoke(AgentLogEntry.Create(category, message, agent));
    }

    /// <summary>Collects, logs and hands on every tool call of the agent, and its result.</summary>
    private ToolCallReportingFilter ToolFilter(string agentName) => new(
        (_, call) =>
        {
            _toolCalls.Add(call);
            Log("Tool Call", call, agentName);
            _onToolCall?.Invoke(call);
        },
        result =>
        {
            Log("Tool Result", Truncate(result, 300), agentName);
            _onToolResult?.Invoke(result);
        });

    public void Dispose()
    {
        if (_disposed)
            return;
        _kernels.Clear();
        _disposed = true;
        GC.SuppressFinalize(this);
    }
}
