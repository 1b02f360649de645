/*
 * Runs one conversational assistant for automated actions by sending a rebuilt chat history to a
 * chat completion service that can call plugin functions on its own. The constructor builds one
 * kernel: it picks the chat service from the configured provider, registers a tool-logging filter,
 * adds four plugins, and relays the plugins' events out through this class's events. Each
 * InvokeAsync call rebuilds the system prompt from the live context state and copies a filtered
 * tail of the caller's history. It appends the user message when needed, and it returns a result
 * object instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.Agents;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using valdetor.SemanticKernel.Actions.Context;
using valdetor.SemanticKernel.Actions.Configuration;
using valdetor.SemanticKernel.Actions.Plugins;

namespace valdetor.SemanticKernel.Actions.Agents
{
    /// <summary>
    /// Agent Orchestrator for the Actions Teammate.
    /// Guides users through creating automated actions via conversational configuration.
    /// Uses direct ChatCompletionAgent instead of AgentGroupChat for single-agent chat (better for ActionsFlow).
    /// </summary>
    public class ActionsAgentOrchestrator : IDisposable
    {
        /// <summary>
        /// Shared with every plugin, so state changed by a tool call shows up in the next prompt's
        /// summary.
        /// </summary>
        private readonly ActionsContext _context;
        private readonly ActionsKernelConfig _config;
        private readonly Kernel _builderKernel;
        /// <summary>
        /// Its instructions come from the state summary taken at construction time.
        /// </summary>
        private readonly ChatCompletionAgent _builderAgent;
        /// <summary>
        /// Set by Dispose so that a repeated call returns at once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Event raised when detailed diagnostic logging is available.
        /// </summary>
        public event Action<ActionsAgentLogEntry>? OnLogEntry;

        /// <summary>
        /// Event raised when an action is created, passing the action ID.
        /// </summary>
        public event Action<Guid>? OnActionCreated;

        /// <summary>
        /// Event raised when an action is updated.
        /// </summary>
        public event Action? OnActionUpdated;

        /// <summary>
        /// Event raised when an action is deleted.
        /// </summary>
        public event Action? OnActionDeleted;

        /// <summary>
        /// Does nothing when no one has subscribed to OnLogEntry.
        /// </summary>
        private void Log(string category, string message, string? agent = null)
        {
            OnLogEntry?.Invoke(ActionsAgentLogEntry.Create(category, message, agent));
        }

        /// <summary>
        /// Creates a new Actions orchestrator.
        /// </summary>
        /// <param name="context">The Actions context for this project</param>
        /// <param name="config">The kernel configuration</param>
        public ActionsAgentOrchestrator(ActionsContext context, ActionsKernelConfig config)
        {
            // Both checks must run before CreateKernelWithPlugins, which reads _config and passes
            // _context to each plugin.
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _config = config ?? throw new ArgumentNullException(nameof(config));

            // Create builder kernel with plugins
            _builderKernel = CreateKernelWithPlugins();

            // Create the builder agent directly (bypassing AgentGroupChat)
            var dataSummary = _context.GetStateSummary();

            // These instructions are fixed once built; InvokeAsync writes its own system message
            // on every call, so later state changes still reach the model.
            _builderAgent = new ChatCompletionAgent
            {
                Name = "ActionsBuilderAgent",
                Description = "Helps users create automated actions through conversational configuration.",
                Instructions = GetInstructions(dataSummary),
                Kernel = _builderKernel,
            };
        }

        /// <summary>
        /// Invokes the Actions agent directly without AgentGroupChat.
        /// This provides single-agent chat that is better suited for ActionsFlow.
        /// </summary>
        public async Task<ActionsAgentResult> InvokeAsync(
            string userMessage,
            ChatHistory? chatHistory = null,
            CancellationToken cancellationToken = default)
        {
            // Any exception from the steps below, including an OperationCanceledException from the
            // token, becomes a result with Success false rather than escaping to the caller.
            try
            {
                // Only the first 80 characters are logged; a 120-character message logs 80
                // characters followed by "...".
                Log("Agent", $"Processing: \"{TruncateForLog(userMessage, 80)}\"", "ActionsBuilderAgent");

                // Build chat history for the agent with system message
                var agentChatHistory = new ChatHistory();

                // Add system message with current context
                var dataSummary = _context.GetStateSummary();
                // Rebuilt on every call, so an action started by a tool call on the previous turn
                // appears in this prompt.
                agentChatHistory.AddSystemMessage(GetInstructions(dataSummary));

                // Add previous conversation history (last 10 messages)
                if (chatHistory != null && chatHistory.Count > 0)
                {
                    // Caller system messages are dropped so only the fresh prompt leads the
                    // history. Tool results and assistant messages that carry function calls are
                    // dropped together, so no call is sent without its result. The filter runs
                    // before TakeLast. For example, 25 messages with 6 removed leave 19, and only
                    // the last 10 of those are kept.
                    var historyMessages = chatHistory
                        .Where(m => m.Role != AuthorRole.System)
                        .Where(m => m.Role != AuthorRole.Tool)
                        .Where(m => !(m.Role == AuthorRole.Assistant && m.Items.OfType<FunctionCallContent>().Any()))
                        .TakeLast(10)
                        .ToList();

                    foreach (var msg in historyMessages)
                    {
                        agentChatHistory.Add(msg);
                    }
                }

                // Add current user message if not already in history
                var lastUserMessage = agentChatHistory.LastOrDefault();
                // This skips a duplicate when the caller's history already ends with this exact
                // text. It compares against the final turn of the copied history only, so a
                // repeated question that follows a reply is still sent. It also appends the message
                // when the history was null or empty.
                if (lastUserMessage?.Role != AuthorRole.User || lastUserMessage.Content != userMessage)
                {
                    agentChatHistory.AddUserMessage(userMessage);
                }

                var toolCalls = new List<string>();

                // Use the kernel directly to get a response with function calling enabled
                var chatCompletionService = _builderKernel.GetRequiredService<IChatCompletionService>();

                // Auto lets the model call any function in the kernel's plugins; each call goes
                // through ToolLoggingFilter.
                var executionSettings = new OpenAIPromptExecutionSettings
                {
                    FunctionChoiceBehavior = FunctionChoiceBehavior.Auto()
                };
                // When unsupported, temperature is left unset and the provider's default applies.
                if (_config.SupportsTemperature)
                {
                    executionSettings.Temperature = 0.3;
                }

                // With automatic function choice and the kernel passed in, tool calls are run
                // during this await, and the message returned is the model's final reply.
                var response = await chatCompletionService.GetChatMessageContentAsync(
                    agentChatHistory,
                    executionSettings: executionSettings,
                    kernel: _builderKernel,
                    cancellationToken: cancellationToken);

                // A null content becomes fallback text, so a successful result never carries a
                // null Response.
                var evalResponse = response.Content ?? "I couldn't generate a response.";
                Log("Agent", $"Response generated ({evalResponse.Length} chars)", "ActionsBuilderAgent");

                return new ActionsAgentResult
                {
                    AgentName = "ActionsBuilderAgent",
                    Response = evalResponse,
                    ToolCalls = toolCalls,
                    Success = true
                };
            }
            catch (Exception ex)
            {
                // No agent name is passed, so the entry is logged without one.
                Log("Error", ex.Message);

                // The exception text goes both into the user-visible Response and into
                // ErrorMessage.
                return new ActionsAgentResult
                {
                    AgentName = "ActionsBuilderAgent",
                    Response = $"An error occurred: {ex.Message}",
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Builds agent instructions combining base knowledge with live data context.
        /// </summary>
        private string GetInstructions(string dataContext)
        {
            // When no action has been started, this is empty and the prompt ends with the data
            // context alone.
            var stateSection = _context.CurrentActionState.IsStarted
                ? $"\n\nCURRENT ACTION IN PROGRESS:\n{_context.CurrentActionState.GetSummary()}"
                : "";

            // This is a verbatim interpolated string: any literal brace would need doubling, and a
            // double quote would need writing twice, which is why the sample user lines use single
            // quotes.
            return $@"You are the Actions AI Teammate for valdetor Studio, helping users create and manage automated actions through a conversational interface.

## Your Role
You can help users:
1. **Create new actions** - Guide through step-by-step configuration
2. **View existing actions** - Show action details, status, and execution history
3. **Edit actions** - Rename, update description, or modify settings
4. **Enable/Disable actions** - Control whether actions run on schedule
5. **Delete actions** - Remove actions that are no longer needed
6. **Run actions manually** - Execute an action immediately
7. **Review execution history** - Check when actions ran and their results

## Available Action Types

### Report Actions (Require Dataset + Recipients)
1. **AI Insights Report** - Comprehensive process analysis with 9 sections (metrics, bottlenecks, variants, trends)
2. **AI Automatic Report** - Operational insights with AI-generated executive summaries (requires language)
3. **AI Process Analyst Report** - Executive improvement recommendations with impact/effort analysis (requires language)
4. **AI GRC Report** - Compliance violations and risk assessment (requires language)
5. **AI SOP Framework** - Standard Operating Procedure document generation (requires language + process name)

### Email Actions
6. **Error & Warning Report Email** - Monitor notebooks for errors/warnings (requires recipients only)
7. **Grid Email** - Send specific data tables to stakeholders (requires dataset + recipients + notebook/block selection)

### Code/Automation Actions
8. **Python Script** - Run custom Python code (requires script code)
9. **Run Data Designer Project** - Execute ETL workflows (requires Data Designer project selection)

## Conversation Flow

### For Creating Actions:
1. **Understand the goal**: Ask what the user wants to accomplish if not clear
2. **Suggest action type**: Recommend the best action type for their need
3. **Gather required info**: Ask for each required field one at a time
4. **Confirm and create**: Summarize the configuration and create when ready

### For Managing Actions:
1. **Identify the action**: Use list_all_actions to show options, or get_action_details for a specific one
2. **Confirm the operation**: Before deleting or making changes, confirm with the user
3. **Execute and report**: Perform the action and show the result

## Important Guidelines

- **Be conversational**: Don't dump all options at once. Guide the user naturally.
- **Show available options**: When asking for datasets/users, list what's available
- **One question at a time**: Don't overwhelm with multiple fields at once
- **Summarize before creating**: Always confirm the full configuration before creating
- **Handle partial info**: If user provides multiple pieces of info, acknowledge all of them
- **Confirm destructive operations**: Always ask before deleting or disabling actions
- **Show action status**: The right panel shows the actions list - refer users to it

## Grid Email Notebook Selection
For Grid Email actions, users can attach calculator blocks from notebooks:
1. Use get_all_notebooks to show available notebooks
2. Use search_notebooks to find specific notebooks
3. Use get_calculator_blocks to show attachable blocks in a notebook

## Response Style

- Be helpful and concise
- Use markdown formatting for clarity
- When showing lists, keep them brief (top 5 items with '...' if more)
- Always tell the user what's still needed before they can create the action
- When managing actions, show current status and next steps

## Example Interactions

### Creating:
User: 'I want to set up a weekly insights report'
-> Suggest AI Insights Report, ask which dataset to use

User: 'Send it to John and the banking dataset'
-> Acknowledge both, set dataset and recipient, show what's complete

### Managing:
User: 'Show me my actions'
-> Use list_all_actions to display all actions with status

User: 'Disable the weekly report'
-> Find the action, confirm with user, then disable it

User: 'Run the error report now'
-> Find the action, trigger execution, report status

User: 'Why did my action fail?'
-> Use get_action_execution_history to check recent runs

## Current Project Context
{dataContext}{stateSection}";
        }

        /// <summary>
        /// Null or empty input comes back unchanged. Text at or under maxLength is returned as is.
        /// Longer text keeps maxLength characters plus "...", so the result is at most maxLength +
        /// 3 long.
        /// </summary>
        private static string? TruncateForLog(string? text, int maxLength = 100)
        {
            if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
                return text;
            return text[..maxLength] + "...";
        }

        /// <summary>
        /// Adds the appropriate chat completion service to the builder based on configuration.
        /// </summary>
        private void AddChatCompletionToBuilder(IKernelBuilder builder)
        {
            // Runs inside the constructor, so a missing setting throws InvalidOperationException
            // from new ActionsAgentOrchestrator rather than from InvokeAsync.
            switch (_config.Provider)
            {
                case ActionsProviderType.AzureOpenAI:
                    // A null or empty endpoint both fail here.
                    if (string.IsNullOrEmpty(_config.AzureEndpoint))
                    {
                        throw new InvalidOperationException(
                            "Azure OpenAI endpoint is required. Please configure it in Settings.");
                    }
                    // The deployment name falls back to ModelId only when it is null; an empty
                    // string is passed through as is.
                    builder.AddAzureOpenAIChatCompletion(
                        deploymentName: _config.AzureDeploymentName ?? _config.ModelId,
                        endpoint: _config.AzureEndpoint,
                        apiKey: _config.ApiKey);
                    break;

                case ActionsProviderType.OpenAICompatible:
                    // A null or empty proxy URL fails before any client is built.
                    if (string.IsNullOrEmpty(_config.ProxyBaseUrl))
                    {
                        throw new InvalidOperationException(
                            "Proxy base URL is required for OpenAI-compatible providers.");
                    }
                    // The custom HttpClient's base address sends requests to the proxy instead of
                    // the default OpenAI endpoint.
                    builder.AddOpenAIChatCompletion(
                        modelId: _config.ModelId,
                        apiKey: _config.ApiKey,
                        httpClient: CreateHttpClientWithBaseUrl(_config.ProxyBaseUrl));
                    break;

                case ActionsProviderType.OpenAI:
                // Any enum value not matched above also uses the plain OpenAI connector.
                default:
                    builder.AddOpenAIChatCompletion(
                        modelId: _config.ModelId,
                        apiKey: _config.ApiKey);
                    break;
            }
        }

        /// <summary>
        /// Creates a kernel with the Actions plugins.
        /// </summary>
        private Kernel CreateKernelWithPlugins()
        {
            var builder = Kernel.CreateBuilder();

            // Add chat completion service based on configuration
            AddChatCompletionToBuilder(builder);

            // Add tool invocation logging filter
            builder.Services.AddSingleton<IFunctionInvocationFilter>(
                new ToolLoggingFilter(entry => OnLogEntry?.Invoke(entry)));

            // The filter was registered in the services before Build, which is why the built
            // kernel runs it. Its lambda reads OnLogEntry at call time, so handlers added after
            // construction still get tool logs.
            var kernel = builder.Build();

            // Add the Actions explorer plugin
            kernel.Plugins.AddFromObject(
                new ActionsExplorerPlugin(_context),
                "ActionsExplorer");

            // Add the Actions data plugin (enhanced search tools)
            kernel.Plugins.AddFromObject(
                new ActionsDataPlugin(_context),
                "ActionsData");

            // Add the Actions builder plugin
            var builderPlugin = new ActionsBuilderPlugin(_context);
            // The lambda looks up OnActionCreated when the plugin fires, so subscribers added
            // after construction are reached.
            builderPlugin.OnActionCreated += (actionId) => OnActionCreated?.Invoke(actionId);
            // The second argument is the plugin name, shown before the function name in the
            // tool-call log.
            kernel.Plugins.AddFromObject(
                builderPlugin,
                "ActionsBuilder");

            // Add the Actions manager plugin
            var managerPlugin = new ActionsManagerPlugin(_context);
            // Both relays read this class's events at fire time, as with OnActionCreated.
            managerPlugin.OnActionUpdated += () => OnActionUpdated?.Invoke();
            managerPlugin.OnActionDeleted += () => OnActionDeleted?.Invoke();
            kernel.Plugins.AddFromObject(
                managerPlugin,
                "ActionsManager");

            return kernel;
        }

        private static System.Net.Http.HttpClient CreateHttpClientWithBaseUrl(string baseUrl)
        {
            var client = new System.Net.Http.HttpClient();
            client.BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/");
            return client;
        }

        /// <summary>
        /// Releases nothing beyond setting the flag; SuppressFinalize follows the standard dispose
        /// pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Derived classes can override this; _disposed keeps repeated calls from running it twice.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            _disposed = true;
        }

        /// <summary>
        /// Filter that logs all plugin/tool invocations for diagnostic display.
        /// </summary>
        private class ToolLoggingFilter : IFunctionInvocationFilter
        {
            /// <summary>
            /// May be null, in which case every log step in the filter is skipped.
            /// </summary>
            private readonly Action<ActionsAgentLogEntry>? _onLogEntry;

            public ToolLoggingFilter(Action<ActionsAgentLogEntry>? onLogEntry)
            {
                _onLogEntry = onLogEntry;
            }

            /// <summary>
            /// Wraps every plugin function the model calls. The call is logged before next, and the
            /// result after it. If next throws, the exception propagates and no result entry is
            /// logged.
            /// </summary>
            public async Task OnFunctionInvocationAsync(
                FunctionInvocationContext context,
                Func<FunctionInvocationContext, Task> next)
            {
                // Log the tool call with arguments
                var args = string.Join(", ", context.Arguments.Select(a => $"{a.Key}={TruncateArg(a.Value?.ToString())}"));
                // Formatted as PluginName.FunctionName(key=value, ...), with each value cut by
                // TruncateArg.
                var toolCallLog = $"{context.Function.PluginName}.{context.Function.Name}({args})";
                _onLogEntry?.Invoke(ActionsAgentLogEntry.Create(
                    "Tool Call",
                    toolCallLog));

                await next(context);

                // Log the tool result
                var result = context.Result?.GetValue<object>()?.ToString() ?? "(no result)";
                // Results of 300 characters or fewer are logged whole.
                var truncatedResult = result;
                if (result.Length > 300)
                {
                    // The cut is moved back to the last newline only when that newline lies past
                    // index 150. A newline at 220 keeps 220 characters; a newline at 90 keeps all
                    // 300. Either way, "... [truncated]" is added.
                    var cutPoint = result.Substring(0, 300);
                    var lastNewline = cutPoint.LastIndexOf('\n');
                    if (lastNewline > 150) cutPoint = cutPoint.Substring(0, lastNewline);
                    truncatedResult = cutPoint + "... [truncated]";
                }
                _onLogEntry?.Invoke(ActionsAgentLogEntry.Create(
                    "Tool Result",
                    truncatedResult));
            }

            private static string? TruncateArg(string? value)
            {
                if (string.IsNullOrEmpty(value)) return value;
                // Values longer than 50 characters keep 50 plus "..."; null and empty values
                // return unchanged.
                return value.Length > 50 ? value[..50] + "..." : value;
            }
        }
    }
}
