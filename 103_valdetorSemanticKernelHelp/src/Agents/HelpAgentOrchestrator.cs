using Microsoft.Extensions.DependencyInjection;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using valdetor.SemanticKernel.Enrichment.Plugins;
using valdetor.SemanticKernel.Help.Configuration;
using valdetor.SemanticKernel.ProcessMining.Plugins;
using valdetor.Llm.Base;
using static valdetor.Llm.Base.ToolCallReportingFilter;

namespace valdetor.SemanticKernel.Help.Agents;

/// <summary>
/// The Help teammate: answers questions about process mining and valdetor with the Help prompt and the
/// help plugins (concepts, quick start, available functions, filter, calculator and enrichment operator
/// lists), which the model calls as tools through the kernel.
/// </summary>
public class HelpAgentOrchestrator : IDisposable
{
    private const string AgentName = "HelpAgent";

    private readonly HelpKernelConfig _config;
    private readonly Kernel _kernel;
    private bool _disposed;

    /// <summary>
    /// Raised for each request, tool call, tool result and error.
    /// </summary>
    public event Action<HelpAgentLogEntry>? OnLogEntry;

    public HelpAgentOrchestrator(HelpKernelConfig config)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _kernel = CreateKernelWithPlugins();
    }

    /// <summary>
    /// Answers one user message. Earlier plain user and assistant turns of chatHistory (the last 10)
    /// are carried over; errors come back as a failed result, not as exceptions.
    /// </summary>
    public async Task<HelpAgentResult> InvokeAsync(string userMessage, ChatHistory? chatHistory = null, CancellationToken cancellationToken = default)
    {
        try
        {
            Log("Agent", $"Processing: \"{Truncate(userMessage, 80)}\"", AgentName);

            var history = new ChatHistory();
            history.AddSystemMessage(HelpAgentPrompts.Help);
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
            return new HelpAgentResult { AgentName = AgentName, Response = text, Success = true };
        }
        catch (Exception ex)
        {
            Log("Error", ex.Message, AgentName);
            return new HelpAgentResult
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
            case HelpProviderType.AzureOpenAI:
                if (string.IsNullOrEmpty(_config.AzureEndpoint))
                    throw new InvalidOperationException("Azure OpenAI endpoint is required. Please configure it in Settings.");
                builder.AddAzureOpenAIChatCompletion(
                    deploymentName: _config.AzureDeploymentName ?? _config.ModelId,
                    endpoint: _config.AzureEndpoint,
                    apiKey: _config.ApiKey);
                break;

            case HelpProviderType.OpenAICompatible:
                if (string.IsNullOrEmpty(_config.ProxyBaseUrl))
                    throw new InvalidOperationException("Proxy base URL is required for OpenAI-compatible providers.");
                builder.AddOpenAIChatCompletion(
                    modelId: _config.ModelId,
                    apiKey: _config.ApiKey,
                    httpClient: new HttpClient { BaseAddress = new Uri(_config.ProxyBaseUrl.TrimEnd('/') + "/") });
                break;

            case HelpProviderType.OpenAI:
            default:
                builder.AddOpenAIChatCompletion(modelId: _config.ModelId, apiKey: _config.ApiKey);
                break;
        }

        builder.Services.AddSingleton<IFunctionInvocationFilter>(new ToolCallReportingFilter((_, call) => Log("Tool Call", call, AgentName), result => Log("Tool Result", Truncate(result, 300), AgentName)));

        var kernel = builder.Build();
        kernel.Plugins.AddFromObject(new HelpPlugin(), "Help");
        kernel.Plugins.AddFromObject(new EnrichmentHelpPlugin(), "EnrichmentHelp");
        return kernel;
    }

    private void Log(string category, string message, string? agent = null)
    {
        OnLogEntry?.Invoke(HelpAgentLogEntry.Create(category, message, agent));
    }

    public void Dispose()
    {
        _disposed = true;
        GC.SuppressFinalize(this);
    }
}
