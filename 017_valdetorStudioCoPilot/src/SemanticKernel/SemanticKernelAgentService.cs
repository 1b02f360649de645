using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using valdetor.Engine.Model.Super;

namespace valdetor.Studio.CoPilot.SemanticKernel
{
    /// <summary>
    /// Event args for tool call events
    /// </summary>
    public class ToolCallEventArgs : EventArgs
    {
        /// <summary>
        /// Name of the function being called
        /// </summary>
        public string FunctionName { get; init; } = string.Empty;

        /// <summary>
        /// Arguments passed to the function
        /// </summary>
        public string Arguments { get; init; } = string.Empty;

        /// <summary>
        /// Result returned by the function (only for OnToolResult)
        /// </summary>
        public string? Result { get; init; }

        /// <summary>
        /// True if the result was truncated for display (only for OnToolResult)
        /// </summary>
        public bool IsResultTruncated { get; init; }
    }

    /// <summary>
    /// Result of an agent chat interaction
    /// </summary>
    public class AgentChatResult
    {
        /// <summary>
        /// True if the interaction was successful
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// The agent's response text
        /// </summary>
        public string Response { get; set; } = string.Empty;

        /// <summary>
        /// Error message if Success is false
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// Time taken for the response in seconds
        /// </summary>
        public double ResponseTimeSeconds { get; set; }

        /// <summary>
        /// List of tool calls made during this interaction
        /// </summary>
        public List<ToolCallEventArgs> ToolCalls { get; set; } = new();
    }

    /// <summary>
    /// Service that wraps Microsoft Semantic Kernel for process mining chat
    /// </summary>
    public class SemanticKernelAgentService : IDisposable
    {
        /// <summary>
        /// Kernel, chat service, history, settings and plugin are all set together by
        /// InitializeAsync and cleared together by Dispose.
        /// </summary>
        private Kernel? _kernel;
        private IChatCompletionService? _chatService;
        private ChatHistory? _history;
        private OpenAIPromptExecutionSettings? _settings;
        private ValdetorProcessMiningPlugin? _plugin;
        private readonly ILogger<SemanticKernelAgentService>? _logger;

        /// <summary>
        /// Event raised when a tool is called
        /// </summary>
        public event EventHandler<ToolCallEventArgs>? OnToolCalled;

        /// <summary>
        /// Event raised when a tool returns a result
        /// </summary>
        public event EventHandler<ToolCallEventArgs>? OnToolResult;

        /// <summary>
        /// True if the service has been initialized
        /// </summary>
        public bool IsInitialized => _kernel != null && _plugin?.IsLogLoaded == true;

        /// <summary>
        /// The name of the loaded dataset
        /// </summary>
        public string DatasetName => _plugin?.DatasetName ?? string.Empty;

        /// <summary>
        /// Creates a new SemanticKernelAgentService
        /// </summary>
        public SemanticKernelAgentService(ILogger<SemanticKernelAgentService>? logger = null)
        {
            _logger = logger;
        }

        /// <summary>
        /// Initialize the agent with a SuperLog and LLM configuration
        /// </summary>
        public Task<bool> InitializeAsync(
            SuperLog log,
            string datasetName,
            string apiKey,
            string modelId,
            string? baseUrl = null)
        {
            // Any failure while building returns false rather than throwing, so callers must check
            // the result before sending messages.
            try
            {
                _logger?.LogInformation("Initializing Semantic Kernel agent for dataset: {DatasetName}", datasetName);

                // Create plugin
                _plugin = new ValdetorProcessMiningPlugin();
                // The plugin must be initialized before it is registered, because IsInitialized
                // also requires the plugin's log to be loaded.
                _plugin.Initialize(log, datasetName);

                // Build kernel with OpenAI
                var builder = Kernel.CreateBuilder();

                // Check if using custom base URL (for LiteLLM proxy)
                if (!string.IsNullOrEmpty(baseUrl) && baseUrl.Contains("llmgateway.example"))
                {
                    // For LiteLLM: Use HttpClient with custom base URL
                    // The OpenAI SDK will construct {baseUrl}/chat/completions
#pragma warning disable SKEXP0070 // Suppress experimental API warnings
                    builder.AddOpenAIChatCompletion(
                        modelId: modelId,
                        apiKey: apiKey,
                        httpClient: CreateHttpClientWithBaseUrl(baseUrl));
#pragma warning restore SKEXP0070
                }
                else if (!string.IsNullOrEmpty(baseUrl))
                {
                    // For other OpenAI-compatible APIs with custom URLs
#pragma warning disable SKEXP0070
                    builder.AddOpenAIChatCompletion(
                        modelId: modelId,
                        apiKey: apiKey,
                        httpClient: CreateHttpClientWithBaseUrl(baseUrl));
#pragma warning restore SKEXP0070
                }
                else
                {
                    // Standard OpenAI
                    builder.AddOpenAIChatCompletion(
                        modelId: modelId,
                        apiKey: apiKey);
                }

                // Add plugin
                builder.Plugins.AddFromObject(_plugin, "ProcessMining");

                // Add filter to capture tool calls for logging
                builder.Services.AddSingleton<IFunctionInvocationFilter>(
                    new ToolLoggingFilter(
                        onCall: (name, args) => OnToolCalled?.Invoke(this, new ToolCallEventArgs
                        {
                            FunctionName = name,
                            Arguments = args
                        }),
                        onResult: (name, result, truncated) => OnToolResult?.Invoke(this, new ToolCallEventArgs
                        {
                            FunctionName = name,
                            Result = result,
                            IsResultTruncated = truncated
                        })
                    ));

                // The kernel is built only after the plugin and the logging filter are added;
                // services registered later would not be part of it.
                _kernel = builder.Build();
                _chatService = _kernel.GetRequiredService<IChatCompletionService>();
                _history = new ChatHistory();
                // The system prompt is always the first history entry, and ClearHistory restores
                // it in the same position.
                _history.AddSystemMessage(SystemPrompt);

                // Settings with function calling enabled
                _settings = new OpenAIPromptExecutionSettings
                {
                    FunctionChoiceBehavior = FunctionChoiceBehavior.Auto()
                };

                // Counts every function across all registered plugins, not the number of plugins.
                _logger?.LogInformation("Semantic Kernel agent initialized successfully with {FunctionCount} functions",
                    _kernel.Plugins.SelectMany(p => p).Count());

                // The work is synchronous; the Task wrapper only keeps an async signature for
                // callers.
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to initialize Semantic Kernel agent");
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Creates an HttpClient with a custom base URL for LiteLLM/custom endpoints
        /// </summary>
        private static System.Net.Http.HttpClient CreateHttpClientWithBaseUrl(string baseUrl)
        {
            // The client is not stored here, so its lifetime is left to the chat completion
            // connector that receives it.
            var handler = new System.Net.Http.HttpClientHandler();
            var client = new System.Net.Http.HttpClient(handler);
            // Ensure base URL ends with / for proper path joining
            client.BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/");
            return client;
        }

        /// <summary>
        /// Send a message and get a response from the agent
        /// </summary>
        public async Task<AgentChatResult> SendMessageAsync(string userMessage)
        {
            // Tool calls are collected per call to SendMessageAsync, so each result only lists the
            // calls made during that message.
            var toolCalls = new List<ToolCallEventArgs>();
            var result = new AgentChatResult();

            // Capture tool calls
            void OnCall(object? s, ToolCallEventArgs e) => toolCalls.Add(e);
            // Results are matched by function name to the latest call of that name. If the same
            // function is called twice before either returns, both results land on the later
            // entry.
            void OnResult(object? s, ToolCallEventArgs e)
            {
                // Update the last tool call with result
                var lastCall = toolCalls.LastOrDefault(t => t.FunctionName == e.FunctionName);
                if (lastCall != null)
                {
                    // The entry is replaced rather than changed because the event args properties
                    // are init-only.
                    var idx = toolCalls.IndexOf(lastCall);
                    toolCalls[idx] = new ToolCallEventArgs
                    {
                        FunctionName = lastCall.FunctionName,
                        Arguments = lastCall.Arguments,
                        Result = e.Result,
                        IsResultTruncated = e.IsResultTruncated
                    };
                }
            }

            // The handlers are attached before the initialization check so that the finally block
            // can always detach them without leaking.
            OnToolCalled += OnCall;
            OnToolResult += OnResult;

            try
            {
                if (!IsInitialized)
                {
                    result.ErrorMessage = "Agent not initialized. Please load a dataset first.";
                    return result;
                }

                // This is wall-clock local time, so the measured duration can be wrong if the
                // clock shifts during the call.
                var startTime = DateTime.Now;

                // The user message stays in the history even if the model call below throws, so a
                // retry will send it twice.
                _history!.AddUserMessage(userMessage);

                var response = await _chatService!.GetChatMessageContentAsync(
                    _history,
                    _settings,
                    _kernel);

                // A null reply is stored as an empty string so that the history never holds a null
                // content.
                _history.AddMessage(response.Role, response.Content ?? string.Empty);

                result.Success = true;
                result.Response = response.Content ?? string.Empty;
                result.ResponseTimeSeconds = (DateTime.Now - startTime).TotalSeconds;
                result.ToolCalls = toolCalls;

                _logger?.LogInformation("Agent response generated in {Time:F2}s with {ToolCallCount} tool calls",
                    result.ResponseTimeSeconds, toolCalls.Count);

                return result;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error sending message to agent");
                // Success stays false here, and ResponseTimeSeconds and ToolCalls keep their
                // defaults.
                result.ErrorMessage = "Error: " + ex.Message;
                return result;
            }
            finally
            {
                OnToolCalled -= OnCall;
                OnToolResult -= OnResult;
            }
        }

        /// <summary>
        /// Clear the chat history
        /// </summary>
        public void ClearHistory()
        {
            // Before initialization there is no history, and clearing does nothing.
            if (_history != null)
            {
                _history.Clear();
                _history.AddSystemMessage(SystemPrompt);
                _logger?.LogInformation("Chat history cleared");
            }
        }

        /// <summary>
        /// Get the current chat history
        /// </summary>
        public IReadOnlyList<ChatMessageContent> GetHistory()
        {
            // Returns a snapshot copy, so callers cannot change the live history through it.
            return _history?.ToList() ?? new List<ChatMessageContent>();
        }

        /// <summary>
        /// Dispose the service and release resources
        /// </summary>
        public void Dispose()
        {
            // Fields are only set to null, so later calls see IsInitialized as false; nothing is
            // released explicitly.
            _kernel = null;
            _chatService = null;
            _history = null;
            _plugin = null;
        }

        /// <summary>
        /// The function names in the examples must match the names the plugin exposes, or the model
        /// may call tools that do not exist.
        /// </summary>
        private const string SystemPrompt = @"
You are a process mining expert assistant integrated into cyraNex. You help users understand and analyze their business processes through data.

## YOUR CAPABILITIES

You have access to functions that let you:
1. **Explore data**: Get overviews, counts, activities, attributes, variants
2. **Analyze performance**: Find bottlenecks, measure durations, analyze resources
3. **Identify issues**: Detect rework, find long-running cases, spot patterns
4. **Filter data**: Narrow down to specific cases, time periods, attributes

## HOW TO RESPOND

1. **Use functions to get REAL data** - Never make assumptions about the data. Always call functions first.
2. **Be specific** - Provide exact numbers and percentages from the data.
3. **Be concise** - Summarize results clearly without repeating raw data unnecessarily.
4. **Explain insights** - Don't just report numbers; explain what they mean for the business.

## WORKFLOW

When a user asks a question:
1. Call the appropriate function(s) to get the data
2. Analyze the results
3. Provide a clear, insightful answer

## EXAMPLE INTERACTIONS

User: ""What are the main bottlenecks?""
Action: Call get_bottleneck_pairs() then explain which transitions take longest and what might cause delays.

User: ""Is there a lot of rework?""
Action: Call get_rework_activities() then explain the rework rate and which activities are repeated most.

User: ""Show me only completed cases from 2024""
Action: Call filter_by_date_range() then confirm the filter is applied.

## IMPORTANT

- Always tell the user how many cases/events you're looking at
- If filters are applied, remind them of the current context
- If you can't answer something, explain why and suggest what data would help
";
    }

    /// <summary>
    /// Filter to log and capture tool calls
    /// </summary>
    internal class ToolLoggingFilter : IFunctionInvocationFilter
    {
        private readonly Action<string, string> _onCall;
        private readonly Action<string, string, bool> _onResult;

        /// <summary>
        /// The callbacks are invoked inline on the function invocation path, so slow handlers delay
        /// the tool call.
        /// </summary>
        public ToolLoggingFilter(Action<string, string> onCall, Action<string, string, bool> onResult)
        {
            _onCall = onCall;
            _onResult = onResult;
        }

        public async Task OnFunctionInvocationAsync(FunctionInvocationContext context, Func<FunctionInvocationContext, Task> next)
        {
            // Log the function call
            var args = string.Join(", ", context.Arguments.Select(a => $"{a.Key}='{TruncateArg(a.Value?.ToString())}'"));
            _onCall(context.Function.Name, args);

            // Execute the function
            await next(context);

            // Log the result
            var result = context.Result?.GetValue<object>()?.ToString() ?? "(no result)";
            // Results over 500 characters are cut to the first 500 and given a marker; for
            // example, 1200 characters become 500 plus "... [truncated]".
            var isTruncated = result.Length > 500;
            var displayResult = isTruncated ? result.Substring(0, 500) + "... [truncated]" : result;
            // Only the display text is shortened; the model still receives the full result from
            // context.Result.
            _onResult(context.Function.Name, displayResult, isTruncated);
        }

        private static string TruncateArg(string? value)
        {
            if (string.IsNullOrEmpty(value))
                return "";
            // A 60-character argument becomes its first 47 characters plus "...", so it is 50
            // characters long.
            return value.Length > 50 ? value.Substring(0, 47) + "..." : value;
        }
    }
}
