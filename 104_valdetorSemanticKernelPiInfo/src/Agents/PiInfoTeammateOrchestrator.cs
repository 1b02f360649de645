using Microsoft.Extensions.DependencyInjection;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using valdetor.SemanticKernel.PiInfo.Configuration;
using valdetor.SemanticKernel.PiInfo.Plugins;
using valdetor.SemanticKernel.PiInfo.Workflows;
using valdetor.WebSearch;
using valdetor.Llm.Base;
using static valdetor.Llm.Base.ToolCallReportingFilter;

namespace valdetor.SemanticKernel.PiInfo.Agents;

/// <summary>
/// The PI Info teammate. In QnA mode it answers questions on process mining value with the ROI calculators
/// (and web search when a search proxy is configured). In Builder mode it keeps one Business Case Builder
/// workflow across turns: the system prompt is rebuilt from the workflow state on every call, the workflow
/// plugin advances its gates and the document plugin writes the business case.
/// </summary>
public class PiInfoTeammateOrchestrator : IDisposable
{
    private const string AgentName = "PiInfoTeammateAgent";

    private const string QnAPrompt = """
        You are a process mining business case consultant. Answer questions about the value of process
        mining: typical savings, cycle time and rework reductions, ROI and payback.

        - Use calculate_roi, estimate_savings, calculate_payback_period and estimate_fte_savings for every
          figure you give; never work numbers out yourself.
        - When web search is available, back claims with benchmarks and cite their URLs.
        - Use conservative estimates and ranges, and keep answers concise.
        - For a full business case, suggest switching to the Business Case Builder.
        """;

    private readonly PiInfoKernelConfig _config;
    private readonly PiInfoTeammateMode _mode;
    private readonly WorkflowConfig? _workflow;
    private readonly Kernel _kernel;
    private bool _disposed;

    public event Action<PiInfoTeammateLogEntry>? OnLogEntry;

    /// <summary>Raised in Builder mode when a gate is completed: the finished gate's name and the progress in percent.</summary>
    public event Action<string, int>? OnWorkflowProgress;

    /// <summary>Raised in Builder mode with the business case document (markdown) once it is generated.</summary>
    public event Action<string>? OnDocumentGenerated;

    public PiInfoTeammateOrchestrator(PiInfoKernelConfig config, PiInfoTeammateMode mode)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _mode = mode;
        if (mode == PiInfoTeammateMode.Builder)
            _workflow = BusinessCaseBuilderWorkflow.Create();
        _kernel = CreateKernelWithPlugins();
    }

    /// <summary>
    /// Answers one user message. Earlier plain user and assistant turns of chatHistory (the last 10) are
    /// carried over; errors come back as a failed result, not as exceptions.
    /// </summary>
    public async Task<PiInfoTeammateResult> InvokeAsync(string userMessage, ChatHistory? chatHistory = null, CancellationToken cancellationToken = default)
    {
        try
        {
            Log("Agent", $"Processing ({_mode}): \"{Truncate(userMessage, 80)}\"", AgentName);

            var history = new ChatHistory();
            history.AddSystemMessage(_workflow != null ? BusinessCaseBuilderWorkflow.GetSystemPrompt(_workflow) : QnAPrompt);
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

            var settings = new OpenAIPromptExecutionSettings { FunctionChoiceBehavior = FunctionChoiceBehavior.Auto() };
            if (_config.SupportsTemperature)
                settings.Temperature = 0.3;

            var reply = await _kernel.GetRequiredService<IChatCompletionService>()
                .GetChatMessageContentAsync(history, settings, _kernel, cancellationToken);

            var text = reply.Content ?? "I couldn't generate a response.";
            Log("Agent", $"Response generated ({text.Length} chars)", AgentName);
            return new PiInfoTeammateResult { AgentName = AgentName, Response = text, Success = true };
        }
        catch (Exception ex)
        {
            Log("Error", ex.Message, AgentName);
            return new PiInfoTeammateResult
            {
                AgentName = AgentName,
                Response = $"An error occurred: {ex.Message}",
                Success = false,
                ErrorMessage = ex.Message
            };
        }
    }

    private Kernel CreateKernelWithPlugins()
    {
        var builder = Kernel.CreateBuilder();
        switch (_config.Provider)
        {
            case PiInfoProviderType.AzureOpenAI:
                if (string.IsNullOrEmpty(_config.AzureEndpoint))
                    throw new InvalidOperationException("Azure OpenAI endpoint is required. Please configure it in Settings.");
                builder.AddAzureOpenAIChatCompletion(
                    deploymentName: _config.AzureDeploymentName ?? _config.ModelId,
                    endpoint: _config.AzureEndpoint,
                    apiKey: _config.ApiKey);
                break;

            case PiInfoProviderType.OpenAICompatible:
                if (string.IsNullOrEmpty(_config.ProxyBaseUrl))
                    throw new InvalidOperationException("Proxy base URL is required for OpenAI-compatible providers.");
                builder.AddOpenAIChatCompletion(
                    modelId: _config.ModelId,
                    apiKey: _config.ApiKey,
                    httpClient: new HttpClient { BaseAddress = new Uri(_config.ProxyBaseUrl.TrimEnd('/') + "/") });
                break;

            case PiInfoProviderType.OpenAI:
            default:
                builder.AddOpenAIChatCompletion(modelId: _config.ModelId, apiKey: _config.ApiKey);
                break;
        }

        builder.Services.AddSingleton<IFunctionInvocationFilter>(new ToolCallReportingFilter((_, call) => Log("Tool Call", call, AgentName), result => Log("Tool Result", Truncate(result, 300), AgentName)));
        var kernel = builder.Build();

        if (_workflow != null)
        {
            var workflowPlugin = new PiInfoWorkflowPlugin(_workflow);
            workflowPlugin.OnGateAdvanced += (gate, progress) => OnWorkflowProgress?.Invoke(gate, progress);
            kernel.Plugins.AddFromObject(workflowPlugin, "Workflow");
        }

        kernel.Plugins.AddFromObject(new RoiCalculatorPlugin(), "RoiCalculator");

        // Web search goes through the platform's search proxy, which needs its URL and the licence key.
        if (!string.IsNullOrEmpty(_config.WebSearchProxyUrl) && !string.IsNullOrEmpty(_config.LicenseKey))
            kernel.Plugins.AddFromObject(new WebSearchPlugin(new WebSearchClient(_config.WebSearchProxyUrl, _config.LicenseKey)), "WebSearch");

        if (_workflow != null)
        {
            var documentPlugin = new BusinessCaseDocumentPlugin();
            documentPlugin.OnDocumentGenerated += document => OnDocumentGenerated?.Invoke(document);
            kernel.Plugins.AddFromObject(documentPlugin, "BusinessCase");
        }

        return kernel;
    }

    private void Log(string category, string message, string? agent = null)
    {
        OnLogEntry?.Invoke(PiInfoTeammateLogEntry.Create(category, message, agent));
    }

    public void Dispose()
    {
        _disposed = true;
        GC.SuppressFinalize(this);
    }

    /// <summary>The Builder mode's business-case workflow; null in Q&amp;A mode.</summary>
    public WorkflowConfig? Workflow => _workflow;

    public string GetWorkflowProgress() => _workflow?.ProgressDisplay ?? string.Empty;

    public int GetProgressPercentage() => _workflow?.ProgressPercentage ?? 0;
}
