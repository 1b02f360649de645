using Microsoft.Extensions.DependencyInjection;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using valdetor.SemanticKernel.Enrichment.Configuration;
using valdetor.SemanticKernel.Enrichment.Context;
using valdetor.SemanticKernel.Enrichment.Plugins;
using valdetor.Llm.Base;
using static valdetor.Llm.Base.ToolCallReportingFilter;

namespace valdetor.SemanticKernel.Enrichment.Agents;

/// <summary>
/// The enrichment teammate: the triage agent picks the specialist a message goes to (data explorer,
/// enrichment builder or help, as EnrichmentAgentPrompts.Triage lays down) and that specialist
/// answers with its prompt and plugins, which the model calls as tools on the enrichment context.
/// </summary>
public partial class EnrichmentAgentOrchestrator : IDisposable
{
    private const string TriageAgentName = "TriageAgent";
    private const string DataExplorerAgentName = "DataExplorerAgent";
    private const string BuilderAgentName = "EnrichmentBuilderAgent";
    private const string HelpAgentName = "HelpAgent";

    private static readonly string[] Specialists = { DataExplorerAgentName, BuilderAgentName, HelpAgentName };

    private readonly IEnrichmentContext _context;
    private readonly EnrichmentKernelConfig _config;
    private readonly Dictionary<string, Kernel> _kernels = new();
    private List<string> _toolCalls = new();
    private bool _disposed;

    /// <summary>
    /// Raised for routing ("Agent", naming the specialist), each tool call and result, and errors.
    /// </summary>
    public event Action<EnrichmentAgentLogEntry>? OnLogEntry;

    public EnrichmentAgentOrchestrator(IEnrichmentContext context, EnrichmentKernelConfig config)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _config = config ?? throw new ArgumentNullException(nameof(config));
    }

    /// <summary>
    /// Answers one user message. Earlier plain user and assistant turns of chatHistory (the last 10)
    /// are carried over; errors come back as a failed result, not as exceptions.
    /// </summary>
    public async Task<EnrichmentAgentResult> InvokeAsync(string userMessage, ChatHistory? chatHistory = null, CancellationToken cancellationToken = default)
    {
        var agentName = TriageAgentName;
        try
        {
            agentName = await TriageAsync(userMessage, cancellationToken);
            Log("Agent", $"Processing: \"{Truncate(userMessage, 80)}\"", agentName);

            var dataContext = _context.GetStateSummary();
            var history = new ChatHistory();
            history.AddSystemMessage(agentName switch
            {
                BuilderAgentName => EnrichmentAgentPrompts.Builder(dataContext),
                HelpAgentName => EnrichmentAgentPrompts.Help,
                _ => EnrichmentAgentPrompts.DataExplorer(dataContext)
            });
            if (chatHistory != null)
            {
                foreach (var msg in chatHistory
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
            settings.FunctionChoiceBehavior = FunctionChoiceBehavior.Auto();
            var reply = await kernel.GetRequiredService<IChatCompletionService>()
                .GetChatMessageContentAsync(history, settings, kernel, cancellationToken);

            var text = string.IsNullOrWhiteSpace(reply.Content) ? "I couldn't generate a response." : reply.Content;
            Log("Response", $"Response generated ({text.Length} chars)", agentName);
            return new EnrichmentAgentResult { AgentName = agentName, Response = text, ToolCalls = _toolCalls, Success = true };
        }
        catch (Exception ex)
        {
            Log("Error", ex.Message, agentName);
            return new EnrichmentAgentResult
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
    /// The triage prompt has the model name the specialist to transfer to. A reply naming none of
    /// them goes to the data explorer, the prompt's default when unclear.
    /// </summary>
    private async Task<string> TriageAsync(string userMessage, CancellationToken cancellationToken)
    {
        var history = new ChatHistory();
        history.AddSystemMessage(EnrichmentAgentPrompts.Triage);
        history.AddUserMessage(userMessage);

        var kernel = KernelFor(TriageAgentName);
        var reply = await kernel.GetRequiredService<IChatCompletionService>()
            .GetChatMessageContentAsync(history, Settings(), kernel, cancellationToken);

        var chosen = Specialists.FirstOrDefault(a => reply.Content?.Contains(a, StringComparison.OrdinalIgnoreCase) == true);
        if (chosen == null)
        {
            Log("Routing", $"Triage reply named no agent (\"{Truncate(reply.Content, 80)}\"); using {DataExplorerAgentName}", TriageAgentName);
            return DataExplorerAgentName;
        }
        return chosen;
    }

    private OpenAIPromptExecutionSettings Settings()
    {
        var settings = new OpenAIPromptExecutionSettings();
        if (_config.SupportsTemperature)
            settings.Temperature = 0.3;
        return settings;
    }

    /// <summary>
    /// One kernel per agent, built on first use with that agent's plugins; the triage kernel has none.
    /// </summary>
    private Kernel KernelFor(string agentName)
    {
        if (_kernels.TryGetValue(agentName, out var kernel))
            return kernel;

        var builder = Kernel.CreateBuilder();
        switch (_config.Provider)
        {
            case EnrichmentProviderType.AzureOpenAI:
                if (string.IsNullOrEmpty(_config.AzureEndpoint))
                    throw new InvalidOperationException("Azure OpenAI endpoint is required. Please configure it in Settings.");
                builder.AddAzureOpenAIChatCompletion(
                    deploymentName: _config.AzureDeploymentName ?? _config.ModelId,
                    endpoint: _config.AzureEndpoint,
                    apiKey: _config.ApiKey);
                break;

            case EnrichmentProviderType.OpenAICompatible:
                if (string.IsNullOrEmpty(_config.ProxyBaseUrl))
                    throw new InvalidOperationException("Proxy base URL is required for OpenAI-compatible providers.");
                builder.AddOpenAIChatCompletion(
                    modelId: _config.ModelId,
                    apiKey: _config.ApiKey,
                    httpClient: new HttpClient { BaseAddress = new Uri(_config.ProxyBaseUrl.TrimEnd('/') + "/") });
                break;

            case EnrichmentProviderType.OpenAI:
            default:
                builder.AddOpenAIChatCompletion(modelId: _config.ModelId, apiKey: _config.ApiKey);
                break;
        }
        builder.Services.AddSingleton<IFunctionInvocationFilter>(ToolFilter(agentName));
        kernel = builder.Build();

        switch (agentName)
        {
            case DataExplorerAgentName:
                kernel.Plugins.AddFromObject(new DataExplorerPlugin(_context), "DataExplorer");
                break;
            case BuilderAgentName:
                kernel.Plugins.AddFromObject(new DataExplorerPlugin(_context), "DataExplorer");
                AddBuilderPlugin(kernel);
                break;
            case HelpAgentName:
                kernel.Plugins.AddFromObject(new EnrichmentHelpPlugin(), "EnrichmentHelp");
                break;
        }

        _kernels[agentName] = kernel;
        return kernel;
    }

    /// <summary>
    /// Adds the enrichment builder plugin (EnrichmentAgentOrchestrator.Builder.cs).
    /// </summary>
    partial void AddBuilderPlugin(Kernel kernel);

    private void Log(string category, string message, string? agent = null)
    {
        OnLogEntry?.Invoke(EnrichmentAgentLogEntry.Create(category, message, agent));
    }

    /// <summary>Collects and logs every tool call of the agent, and its result.</summary>
    private ToolCallReportingFilter ToolFilter(string agentName) => new(
        (_, call) =>
        {
            _toolCalls.Add(call);
            Log("Tool Call", call, agentName);
        },
        result => Log("Tool Result", Truncate(result, 300), agentName));

    public void Dispose()
    {
        if (_disposed)
            return;
        _kernels.Clear();
        _disposed = true;
        GC.SuppressFinalize(this);
    }
}
