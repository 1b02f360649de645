using System.Diagnostics;
using System.Text.Json;
using valdetor.Engine.Model.Super;
using valdetor.SemanticKernel.ProcessMining.Configuration;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using Microsoft.Extensions.DependencyInjection;

namespace valdetor.SemanticKernel.Enrichment.DatasetWizardAgent;

/// <summary>
/// AI agent for dataset configuration analysis.
/// Uses Semantic Kernel with LLM to determine appropriate parameters by analyzing event log data.
/// </summary>
public class DatasetWizardAgent : IDisposable
{
    /// <summary>
    /// This one list is shared with ToolLoggingFilter, which appends to it. The field initializer
    /// runs before the constructor body, so the list already exists when CreateKernel hands it to
    /// the filter. Concurrent steps on one instance would write into the same list.
    /// </summary>
    private readonly List<string> _toolCalls = new();
    private readonly Microsoft.SemanticKernel.Kernel _kernel;
    private readonly ProcessMiningKernelConfig _config;
    private bool _disposed;
    private const string SystemPrompt = """
        You are a dataset configuration assistant for process mining.
        You help determine parameters for enrichment blocks by analyzing the event log data.

        Your job is to:
        1. Use the available tools to understand the data
        2. Make intelligent decisions based on the data
        3. Always respond with valid JSON matching the requested schema

        Important guidelines:
        - Always call the data exploration tools before making decisions
        - Base your decisions on actual data, not assumptions
        - If you cannot determine something with confidence, say so honestly
        - Respond ONLY with JSON - no explanations or commentary outside the JSON
        """;

    // Friendly reason shown to end users whenever the AI service is unavailable
    // (HTTP error, non-JSON response such as HTML, network failure). The
    // wizard UI then falls back to manual entry, so the step is not blocked.
    // Technical detail is preserved separately on the result for diagnostic logging.
    private const string AiServiceUnavailableMessage =
        "AI service is currently unavailable. Please try again, or enter values manually below.";

    /// <summary>
    /// Creates a new DatasetWizardAgent instance.
    /// </summary>
    /// <param name="log">The SuperLog containing the event log data.</param>
    /// <param name="datasetName">The name of the current dataset.</param>
    /// <param name="config">The Semantic Kernel configuration.</param>
    public DatasetWizardAgent(SuperLog log, string datasetName, ProcessMiningKernelConfig config)
    {
        ArgumentNullException.ThrowIfNull(log);
        ArgumentException.ThrowIfNullOrEmpty(datasetName);
        ArgumentNullException.ThrowIfNull(config);

        // _config must be assigned before CreateKernel runs, because AddChatCompletionToBuilder
        // reads the provider settings from it.
        _config = config;
        _kernel = CreateKernel(log, datasetName);
    }

    /// <summary>
    /// Executes a prompt and returns the JSON response from the AI.
    /// </summary>
    /// <param name="stepPrompt">The prompt containing the task and JSON schema for the response.</param>
    /// <param name="cancellationToken">Cancellation token for the async operation.</param>
    /// <returns>A result containing the raw JSON response from the AI.</returns>
    /// <exception cref="ArgumentException">Thrown when stepPrompt is null or empty.</exception>
    public async Task<DatasetWizardAgentResult> ExecuteStepAsync(
        string stepPrompt,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(stepPrompt);

        // The list is cleared so each result reports only the tool calls made during this step.
        // Every result gets a ToList copy, so a later Clear does not empty a result that was
        // already returned.
        _toolCalls.Clear();
        var stopwatch = Stopwatch.StartNew();

        try
        {
            // Get the chat completion service
            var chatService = _kernel.GetRequiredService<IChatCompletionService>();

            // Create chat history with system prompt
            var chatHistory = new ChatHistory();
            chatHistory.AddSystemMessage(SystemPrompt);
            chatHistory.AddUserMessage(stepPrompt);

            // Configure execution settings with automatic function calling
            var executionSettings = new OpenAIPromptExecutionSettings
            {
                FunctionChoiceBehavior = FunctionChoiceBehavior.Auto()
            };

            // Only set temperature for models that support it (reasoning models don't)
            if (_config.SupportsTemperature)
            {
                // The temperature is left unset when SupportsTemperature is false, because sending
                // it to those models is rejected.
                executionSettings.Temperature = 0.1; // Very low for deterministic configuration decisions
            }

            // Invoke the agent
            var response = await chatService.GetChatMessageContentAsync(
                chatHistory,
                executionSettings: executionSettings,
                kernel: _kernel,
                cancellationToken: cancellationToken);

            // The stopwatch stops before parsing, so the elapsed time covers the model round trip,
            // including any automatic tool calls.
            stopwatch.Stop();

            // A null Content is treated as empty, which ExtractJson turns into an empty string and
            // the branch below reports as an unexpected response.
            var content = response.Content ?? string.Empty;

            // Extract JSON from the response (it might contain markdown code blocks)
            var json = ExtractJson(content);
            // This is empty only when the reply is blank or a fenced block holds nothing but
            // whitespace. Any other text passes on, whether or not it parses as JSON.
            if (string.IsNullOrEmpty(json))
            {
                return DatasetWizardAgentResult.Fail(
                    "AI service returned an unexpected response. Please try again, or enter values manually below.",
                    _toolCalls.ToList(),
                    stopwatch.ElapsedMilliseconds) with
                {
                    TechnicalDetails = "Agent response did not contain valid JSON. Response: " + TruncateForDiagnostics(content)
                };
            }

            // Check if the response indicates failure
            if (json.Contains("\"success\": false", StringComparison.OrdinalIgnoreCase) ||
                json.Contains("\"success\":false", StringComparison.OrdinalIgnoreCase))
            {
                // The failure check is a plain text search for "success": false with zero or one
                // space. The JSON is never parsed, so a success field at any nesting depth also
                // matches. The friendly reason comes from the model's own "reason" field when one
                // is found.
                var reason = ExtractReasonFromJson(json);
                return DatasetWizardAgentResult.Fail(
                    reason ?? "AI analysis completed but could not determine the requested information.",
                    _toolCalls.ToList(),
                    stopwatch.ElapsedMilliseconds) with
                {
                    JsonResponse = json,
                    TechnicalDetails = json
                };
            }

            // The returned json has not been validated. When the reply has no fence and no braces,
            // it is the whole trimmed reply.
            return DatasetWizardAgentResult.Ok(json, _toolCalls.ToList(), stopwatch.ElapsedMilliseconds);
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            // Exceptions never escape this method. Every failure becomes a Fail result that
            // carries the tool calls made so far and the elapsed time.
            var (userMessage, technicalDetails) = ClassifyExecutionFailure(ex);
            return DatasetWizardAgentResult.Fail(
                userMessage,
                _toolCalls.ToList(),
                stopwatch.ElapsedMilliseconds) with
            {
                TechnicalDetails = technicalDetails
            };
        }
    }

    /// <summary>
    /// Maps exceptions raised while executing an agent step to a user-friendly message
    /// plus a technical diagnostic string suitable for logging.
    /// </summary>
    /// <remarks>
    /// A common failure mode is the AI endpoint returning an HTML error
    /// page (e.g., reverse proxy 502, gateway timeout) instead of JSON. The Semantic
    /// Kernel parses that back as a response with
    /// <c>JsonException: Invalid character '&lt;'</c>. Such failures get the friendly
    /// unavailable message so the wizard can fall back to manual entry instead of looking broken.
    /// </remarks>
    private static (string UserMessage, string TechnicalDetails) ClassifyExecutionFailure(Exception ex)
    {
        // SK wraps non-2xx responses from the underlying HttpClient as HttpOperationException.
        // The response content is exactly what we want in diagnostic logs.
        if (ex is HttpOperationException httpEx)
        {
            // StatusCode is null when no HTTP response was received, which is logged as "unknown".
            var statusCode = httpEx.StatusCode?.ToString() ?? "unknown";
            var body = TruncateForDiagnostics(httpEx.ResponseContent);
            var technical = $"HttpOperationException (HTTP {statusCode}): {ex.Message} | Response body: {body}";
            return (AiServiceUnavailableMessage, technical);
        }

        // Malformed or non-JSON response body (HTML error page from a misrouted proxy).
        if (ex is JsonException)
        {
            var technical = $"{ex.GetType().FullName}: {ex.Message}. The AI endpoint returned a non-JSON response - typically an HTML error page from a misrouted proxy, auth failure, or upstream outage.";
            return (AiServiceUnavailableMessage, technical);
        }

        // Network-level failures (DNS, connection reset, TLS).
        if (ex is HttpRequestException)
        {
            return (AiServiceUnavailableMessage, $"{ex.GetType().FullName}: {ex.Message}");
        }

        // Timeout
        if (ex is TaskCanceledException or OperationCanceledException)
        {
            // TaskCanceledException derives from OperationCanceledException. Any cancellation,
            // including one requested through the caller's token, gets the timeout message.
            return ("AI service timed out. Please try again, or enter values manually below.",
                $"{ex.GetType().FullName}: {ex.Message}");
        }

        // Anything else - surface the underlying message to the user and keep
        // the exception type in the technical details so support can identify it.
        return ($"Agent execution failed: {ex.Message}", $"{ex.GetType().FullName}: {ex.Message}");
    }

    private static string TruncateForDiagnostics(string? content)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return "(empty)";
        }

        // Diagnostics keep at most 500 characters after trimming. For example, an 800-character
        // body becomes its first 500 characters followed by "... (truncated)", and a blank body
        // becomes "(empty)".
        const int maxLength = 500;
        var trimmed = content.Trim();
        return trimmed.Length <= maxLength ? trimmed : trimmed[..maxLength] + "... (truncated)";
    }

    private static string? ExtractReasonFromJson(string json)
    {
        // Simple extraction of the "reason" field from the JSON
        try
        {
            var reasonKey = "\"reason\"";
            // The first case-insensitive "reason" anywhere in the text is used, even if it appears
            // inside a value.
            var reasonIndex = json.IndexOf(reasonKey, StringComparison.OrdinalIgnoreCase);
            if (reasonIndex < 0)
            {
                return null;
            }

            var colonIndex = json.IndexOf(':', reasonIndex + reasonKey.Length);
            if (colonIndex < 0)
            {
                return null;
            }

            var quoteStart = json.IndexOf('"', colonIndex + 1);
            if (quoteStart < 0)
            {
                return null;
            }

            // Find the closing quote (handle escaped quotes)
            var quoteEnd = quoteStart + 1;
            while (quoteEnd < json.Length)
            {
                // A quote directly after a backslash counts as escaped. If no closing quote is
                // found, quoteEnd ends at json.Length and the reason runs to the end of the text.
                if (json[quoteEnd] == '"' && json[quoteEnd - 1] != '\\')
                {
                    break;
                }
                quoteEnd++;
            }

            if (quoteEnd > quoteStart)
            {
                // For example, the value No \"date\" column\n yields: No "date" column. Escaped
                // newlines become spaces and escaped carriage returns are dropped.
                var reason = json.Substring(quoteStart + 1, quoteEnd - quoteStart - 1);
                // Unescape basic escape sequences
                reason = reason.Replace("\\\"", "\"").Replace("\\n", " ").Replace("\\r", "");
                return string.IsNullOrWhiteSpace(reason) ? null : reason;
            }

            return null;
        }
        catch
        {
            // Any failure yields null so the caller falls back to its generic reason text.
            return null;
        }
    }

    /// <summary>
    /// The order is: a json-tagged fence first, then any fence, then the span from the first "{" to
    /// the last "}". For example, "Here:\n{\"a\":1}\nDone" yields {"a":1}.
    /// </summary>
    private static string ExtractJson(string content)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return string.Empty;
        }

        // Check for JSON in markdown code block first
        var jsonStart = content.IndexOf("```json", StringComparison.OrdinalIgnoreCase);
        if (jsonStart >= 0)
        {
            jsonStart = content.IndexOf('\n', jsonStart) + 1;
            var jsonEnd = content.IndexOf("```", jsonStart);
            if (jsonEnd > jsonStart)
            {
                return content.Substring(jsonStart, jsonEnd - jsonStart).Trim();
            }
        }

        // Check for JSON in generic code block
        jsonStart = content.IndexOf("```");
        if (jsonStart >= 0)
        {
            jsonStart = content.IndexOf('\n', jsonStart) + 1;
            var jsonEnd = content.IndexOf("```", jsonStart);
            if (jsonEnd > jsonStart)
            {
                return content.Substring(jsonStart, jsonEnd - jsonStart).Trim();
            }
        }

        // Try to find raw JSON object
        var braceStart = content.IndexOf('{');
        // LastIndexOf keeps nested objects whole. If the reply contains two separate objects, the
        // text between them is included as well.
        var braceEnd = content.LastIndexOf('}');
        if (braceStart >= 0 && braceEnd > braceStart)
        {
            return content.Substring(braceStart, braceEnd - braceStart + 1).Trim();
        }

        // Return as-is if it looks like JSON already
        return content.Trim();
    }

    private Microsoft.SemanticKernel.Kernel CreateKernel(SuperLog log, string datasetName)
    {
        var builder = Microsoft.SemanticKernel.Kernel.CreateBuilder();

        // Configure the chat completion service based on provider type
        AddChatCompletionToBuilder(builder);

        // Add tool logging filter
        builder.Services.AddSingleton<IFunctionInvocationFilter>(new ToolLoggingFilter(_toolCalls));

        // Plugins are added to the built kernel's collection after Build, while the filter must be
        // registered on the builder's services before Build.
        var kernel = builder.Build();

        // Register plugins for the agent
        kernel.Plugins.AddFromObject(new DatasetWizardPlugin(log, datasetName), "DatasetWizard");
        kernel.Plugins.AddFromObject(new IndustryStandardsPlugin(), "IndustryStandards");

        return kernel;
    }

    private void AddChatCompletionToBuilder(IKernelBuilder builder)
    {
        switch (_config.Provider)
        {
            case SemanticKernelProviderType.AzureOpenAI:
                if (string.IsNullOrEmpty(_config.AzureEndpoint))
                {
                    throw new InvalidOperationException("Azure OpenAI endpoint is required. Please configure it in Settings.");
                }
                // When no deployment name is configured, the model id is used as the Azure
                // deployment name.
                builder.AddAzureOpenAIChatCompletion(
                    deploymentName: _config.AzureDeploymentName ?? _config.ModelId,
                    endpoint: _config.AzureEndpoint,
                    apiKey: _config.ApiKey);
                break;

            case SemanticKernelProviderType.OpenAICompatible:
                if (string.IsNullOrEmpty(_config.ProxyBaseUrl))
                {
                    throw new InvalidOperationException("Proxy base URL is required for OpenAI-compatible providers.");
                }
                var httpClient = CreateHttpClientWithBaseUrl(_config.ProxyBaseUrl);
                builder.AddOpenAIChatCompletion(
                    modelId: _config.ModelId,
                    apiKey: _config.ApiKey,
                    httpClient: httpClient);
                break;

            case SemanticKernelProviderType.OpenAI:
            // Any unrecognised provider value is treated as plain OpenAI.
            default:
                builder.AddOpenAIChatCompletion(
                    modelId: _config.ModelId,
                    apiKey: _config.ApiKey);
                break;
        }
    }

    private static HttpClient CreateHttpClientWithBaseUrl(string baseUrl)
    {
        var httpClient = new HttpClient();
        // The trailing slash is normalised so that bases ending in "/v1" and "/v1/" both end in
        // "/v1/". This matters because relative request paths resolve under the last path segment
        // only when the base ends with a slash.
        httpClient.BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/");
        return httpClient;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Protected dispose method for derived classes.
    /// </summary>
    /// <param name="disposing">True if called from Dispose(), false if called from finalizer.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        // Nothing is released here. The flag only makes repeated Dispose calls return early.
        _disposed = true;
    }

    /// <summary>
    /// Filter to log tool/function calls for debugging.
    /// </summary>
    private class ToolLoggingFilter : IFunctionInvocationFilter
    {
        private readonly List<string> _toolCalls;

        public ToolLoggingFilter(List<string> toolCalls)
        {
            _toolCalls = toolCalls;
        }

        public async Task OnFunctionInvocationAsync(
            FunctionInvocationContext context,
            Func<FunctionInvocationContext, Task> next)
        {
            // Each argument value is cut to 50 characters. For example, a 120-character value is
            // logged as its first 50 characters plus "...", and a null value prints as an empty
            // string after "=".
            var argsString = string.Join(", ", context.Arguments.Select(a => $"{a.Key}={TruncateArg(a.Value?.ToString())}"));
            var callRecord = $"{context.Function.PluginName}.{context.Function.Name}({argsString})";
            // The call is recorded before next runs, so a tool call that throws still appears in
            // the result.
            _toolCalls.Add(callRecord);

            await next(context);
        }

        private static string? TruncateArg(string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return value.Length > 50 ? value[..50] + "..." : value;
        }
    }
}
