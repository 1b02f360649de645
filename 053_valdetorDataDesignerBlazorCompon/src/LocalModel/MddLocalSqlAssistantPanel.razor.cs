/*
 * Blazor panel that loads a local language model and runs a streaming SQL chat assistant against
 * the active project's data source. On initialization it resolves the model folder under the
 * project's ETL directory, loads the model on a background thread, and builds a context and an
 * assistant from the project and its connector. Each sent question is added to the message list,
 * and the assistant's streamed events fill in one reply bubble as they arrive. The `_isReady`,
 * `_isLoadingModel` and `_isGenerating` flags drive the status badge, placeholders and disabled
 * controls in the hand-built render tree. Dispose cancels any running request and releases the
 * assistant, model service and context.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Microsoft.SemanticKernel.ChatCompletion;
using valdetor.Engine.Transform.Connectors;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.LocalLlm;
using valdetor.SemanticKernel.DataDesigner.Agents;
using valdetor.SemanticKernel.DataDesigner.Context;

namespace valdetor.DataDesigner.Blazor.Components.LocalModel
{
    public class MddLocalSqlAssistantPanel : ComponentBase, IDisposable
    {
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] private ILoggerFactory LoggerFactory { get; set; } = null!;
        [Inject] private ILogger<MddLocalSqlAssistantPanel> Logger { get; set; } = null!;
        [Inject] private MddProjectState ProjectState { get; set; } = null!;

        /// <summary>
        /// Its ModelDirectory is set in OnInitializedAsync, and IsModelAvailable is checked only
        /// after that.
        /// </summary>
        private LocalLlmConfig _config = new LocalLlmConfig();
        private LocalLlmService? _llmService;
        private LocalSqlAssistant? _assistant;
        private DataDesignerContext? _context;
        /// <summary>
        /// One history object is passed to every RunAsync call, so all turns in the panel's
        /// lifetime share it.
        /// </summary>
        private ChatHistory _history = new ChatHistory();
        private List<ChatMessage> _messages = new List<ChatMessage>();
        private string _userInput = string.Empty;
        private bool _isReady;
        private bool _isLoadingModel;
        private bool _isGenerating;
        /// <summary>
        /// Set by Dispose and checked after the model load returns, because the component can be
        /// disposed while the load is still running.
        /// </summary>
        private bool _disposed;
        private ElementReference _messagesRef;
        private ElementReference _inputRef;
        /// <summary>
        /// Replaced for each request, so Dispose only cancels the request currently streaming.
        /// </summary>
        private CancellationTokenSource? _cts;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // If the path getter throws InvalidOperationException, initialization stops and
                // all three flags stay false, so the panel shows "Model not loaded".
                _config.ModelDirectory = Path.Combine(ProjectState.ETLDirectoryPath, "Models");
            }
            catch (InvalidOperationException)
            {
                Logger.LogWarning("Tenant not selected, cannot locate model directory");
                return;
            }

            if (!_config.IsModelAvailable)
            {
                Logger.LogInformation("Local model not available");
                return;
            }

            _isLoadingModel = true;
            // Forces a render before the long await so the loading badge and progress ring appear
            // while the model loads.
            StateHasChanged();

            try
            {
                _llmService = new LocalLlmService(_config, LoggerFactory.CreateLogger<LocalLlmService>());

                // Loading runs on a pool thread so the component's synchronization context is not
                // blocked for the length of the load.
                await Task.Run(() =>
                {
                    _llmService.LoadModel();
                });

                // Without this check, a panel disposed mid-load would create a context and
                // assistant that nothing disposes.
                if (_disposed) return;

                // Initialize DataDesignerContext
                _context = new DataDesignerContext();
                InitializeContext();

                _assistant = new LocalSqlAssistant(_context, _llmService, entry =>
                {
                    Logger.LogInformation("[{Category}] {Message}", entry.Category, entry.Message);
                });

                _isReady = true;
                Logger.LogInformation("Local SQL assistant ready");
            }
            catch (Exception ex)
            {
                // Any failure after the service is created disposes and clears it, and `_isReady`
                // stays false. The finally block then clears the loading flag, so the next render
                // shows the not-loaded state.
                Logger.LogError(ex, "Failed to initialize local SQL assistant");
                _llmService?.Dispose();
                _llmService = null;
            }
            finally
            {
                _isLoadingModel = false;
            }
        }

        /// <summary>
        /// Leaves the context uninitialized when there is no active project. A connector that fails
        /// to build is logged and passed as null, so the assistant still starts without one.
        /// </summary>
        private void InitializeContext()
        {
            if (_context == null) return;

            var project = ProjectState.ActiveProject;
            if (project == null) return;

            var transformProject = project.GetTransformProject();
            var dataSourceName = transformProject?.DataSourceName;

            ValdetorTransformConnectorBase? connector = null;
            try
            {
                connector = project.GetConnector(transformProject);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Could not create connector for project");
            }

            _context.Initialize(project.CurrentProjectDirectoryPath, connector, dataSourceName);
        }

        /// <summary>
        /// Shift+Enter falls through, so the textarea keeps its newline. The checks repeat
        /// SendMessage's guard so a blocked send does no work.
        /// </summary>
        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter" && !e.ShiftKey && !_isGenerating && !string.IsNullOrWhiteSpace(_userInput))
            {
                await SendMessage();
            }
        }

        /// <summary>
        /// Sends the trimmed input and streams the assistant's answer into one reply bubble. The
        /// guard rejects sends while not ready, while another reply is generating, or when the
        /// input is blank.
        /// </summary>
        private async Task SendMessage()
        {
            if (!_isReady || _assistant == null || _isGenerating || string.IsNullOrWhiteSpace(_userInput))
                return;

            var userMessage = _userInput.Trim();
            _userInput = string.Empty;
            // The flag is set before the first await so a second Enter or click during this send
            // is rejected by the guard.
            _isGenerating = true;

            _messages.Add(new ChatMessage { Content = userMessage, IsUser = true });
            await InvokeAsync(StateHasChanged);
            await ScrollToBottom();

            // The previous request's source has finished by now, since `_isGenerating` blocks
            // overlap, so it is disposed before being replaced.
            _cts?.Dispose();
            _cts = new CancellationTokenSource();

            // Added empty before streaming starts. ChatMessage is a reference type, so appending
            // to this instance changes the bubble already in `_messages`.
            var assistantMsg = new ChatMessage { Content = string.Empty, IsUser = false };
            _messages.Add(assistantMsg);

            try
            {
                await foreach (var evt in _assistant.RunAsync(userMessage, _history, _cts.Token))
                {
                    switch (evt)
                    {
                        // Chunks accumulate in order. For example, "SELECT", " *" and " FROM t"
                        // give "SELECT * FROM t", and each chunk triggers a render and a scroll.
                        case TextChunkEvent textChunk:
                            assistantMsg.Content += textChunk.Text;
                            await InvokeAsync(StateHasChanged);
                            await ScrollToBottom();
                            break;
                        case ErrorEvent error:
                            // Replaces any partial text. Streaming is not stopped here, so later
                            // chunks are appended after the error text.
                            assistantMsg.Content = $"Error: {error.Message}";
                            break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation comes from Dispose cancelling `_cts`. The partial answer is kept
                // and the marker is appended on a new line.
                assistantMsg.Content += "\n[Cancelled]";
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error in local SQL assistant");
                assistantMsg.Content = $"Error: {ex.Message}";
            }
            finally
            {
                // Runs on success, error and cancellation alike, so the input and send button are
                // always re-enabled.
                _isGenerating = false;
                await InvokeAsync(StateHasChanged);
                await ScrollToBottom();
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Enter without Shift sends, so its default newline is suppressed in the browser.
            if (firstRender)
            {
                try
                {
                    await JSRuntime.InvokeVoidAsync("mddKeyboardShortcuts.preventEnterNewline", _inputRef);
                }
                catch { }
            }
        }

        /// <summary>
        /// Scrolls the first element with the class tw-overflow-y-auto, which here is the message
        /// list, to a y offset far beyond any realistic height. Errors are swallowed so scrolling
        /// can never fail a send.
        /// </summary>
        private async Task ScrollToBottom()
        {
            try
            {
                await JSRuntime.InvokeVoidAsync("eval",
                    "document.querySelector('.tw-overflow-y-auto')?.scrollTo(0, 999999)");
            }
            catch { }
        }

        /// <summary>
        /// Safe to call twice because of the `_disposed` check. Cancelling first stops a streaming
        /// RunAsync before the assistant and model service it uses are disposed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _cts?.Cancel();
            _cts?.Dispose();
            _assistant?.Dispose();
            _llmService?.Dispose();
            _context?.Dispose();
        }

        /// <summary>
        /// Sequence numbers are fixed per source position rather than computed, so Blazor's diff
        /// can match elements across renders. Numbers repeated inside the message loop are expected
        /// for items emitted by a loop.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-bg-neutral-900 tw-text-neutral-100");

            // Header with title and model status
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 tw-border-b tw-border-neutral-700");
            builder.AddMarkupContent(4,
                "<div class=\"tw-flex tw-items-center tw-gap-3\"><i class=\"fas fa-microchip tw-text-purple-400\"></i>\r\n" +
                "            <span class=\"tw-text-sm tw-font-semibold\">Local SQL Assistant</span></div>\r\n        ");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex tw-items-center tw-gap-2");
            // Ready is checked before loading. The finally block in OnInitializedAsync clears the
            // loading flag, so at most one of the two is true after initialization.
            if (_isReady)
            {
                builder.AddMarkupContent(7, "<span class=\"tw-text-xs tw-px-2 tw-py-0.5 tw-rounded tw-bg-green-600/30 tw-text-green-300\">Local Model Loaded</span>");
            }
            else if (_isLoadingModel)
            {
                builder.AddMarkupContent(8, "<span class=\"tw-text-xs tw-px-2 tw-py-0.5 tw-rounded tw-bg-yellow-600/30 tw-text-yellow-300\">Loading model...</span>");
            }
            else
            {
                builder.AddMarkupContent(9, "<span class=\"tw-text-xs tw-px-2 tw-py-0.5 tw-rounded tw-bg-red-600/30 tw-text-red-300\">Model not loaded</span>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n\r\n    ");

            // Message list
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-flex-1 tw-overflow-y-auto tw-p-4 tw-space-y-4");
            builder.AddElementReferenceCapture(13, value => _messagesRef = value);
            // Exactly one placeholder shows: not loaded, loading, or, once ready, an
            // empty-conversation hint when no messages exist. Messages render after it in every
            // case.
            if (!_isReady && !_isLoadingModel)
            {
                builder.AddMarkupContent(14,
                    "<div class=\"tw-text-center tw-py-10\"><i class=\"fas fa-microchip tw-text-neutral-600 tw-text-4xl tw-mb-4\"></i>\r\n" +
                    "                <p class=\"tw-text-neutral-400 tw-text-sm\">Local model is not loaded.</p>\r\n" +
                    "                <p class=\"tw-text-neutral-500 tw-text-xs tw-mt-1\">Go to the Local Model Setup page to import and load a model.</p></div>");
            }
            else if (_isLoadingModel)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "tw-text-center tw-py-10");
                builder.OpenComponent<MddProgressRing>(17);
                builder.AddComponentParameter(18, "Size", 24);
                builder.AddComponentParameter(19, "CssClass", "tw-text-purple-400");
                builder.CloseComponent();
                builder.AddMarkupContent(20, "\r\n                ");
                builder.AddMarkupContent(21, "<p class=\"tw-text-neutral-400 tw-text-sm tw-mt-4\">Loading model into memory...</p>\r\n                ");
                builder.AddMarkupContent(22, "<p class=\"tw-text-neutral-500 tw-text-xs tw-mt-1\">This may take a minute. The model uses ~8 GB of RAM.</p>");
                builder.CloseElement();
            }
            else if (_messages.Count == 0)
            {
                builder.AddMarkupContent(23,
                    "<div class=\"tw-text-center tw-py-10\"><i class=\"fas fa-database tw-text-neutral-600 tw-text-4xl tw-mb-4\"></i>\r\n" +
                    "                <p class=\"tw-text-neutral-400 tw-text-sm\">Ask me to write SQL queries.</p>\r\n" +
                    "                <p class=\"tw-text-neutral-500 tw-text-xs tw-mt-1\">I have your database schema loaded and can help you write queries. No cloud services used.</p></div>");
            }

            foreach (var message in _messages)
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "tw-flex " + (message.IsUser ? "tw-justify-end" : "tw-justify-start"));
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "tw-max-w-[80%] tw-rounded-lg tw-px-4 tw-py-3 tw-text-sm " +
                    (message.IsUser ? "tw-bg-blue-600/30 tw-text-blue-100" : "tw-bg-neutral-800 tw-text-neutral-200"));
                // A pre element with pre-wrap keeps the newlines and indentation of generated SQL
                // while still wrapping long lines.
                builder.OpenElement(28, "pre");
                builder.AddAttribute(29, "class", "tw-whitespace-pre-wrap tw-font-sans tw-m-0");
                builder.AddContent(30, message.Content);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The spinner shows for the whole request, after the reply bubble, even while chunks
            // are already filling that bubble.
            if (_isGenerating)
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "tw-flex tw-justify-start");
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "tw-flex tw-items-center tw-gap-2 tw-bg-neutral-800 tw-rounded-lg tw-px-4 tw-py-3");
                builder.OpenComponent<MddProgressRing>(35);
                builder.AddComponentParameter(36, "Size", 14);
                builder.AddComponentParameter(37, "CssClass", "tw-text-purple-400");
                builder.CloseComponent();
                builder.AddMarkupContent(38, "\r\n                    ");
                builder.AddMarkupContent(39, "<span class=\"tw-text-sm tw-text-neutral-400\">Generating SQL...</span>");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(40, "\r\n\r\n    ");

            // Input area
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "tw-border-t tw-border-neutral-700 tw-p-3");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "tw-flex tw-gap-2");

            builder.OpenElement(45, "textarea");
            builder.AddAttribute(46, "class", "tw-flex-1 tw-bg-neutral-800 tw-border tw-border-neutral-600 tw-rounded-lg tw-px-3 tw-py-2 tw-text-sm tw-text-neutral-100 tw-resize-none focus:tw-outline-none focus:tw-border-purple-500 tw-placeholder-neutral-500");
            builder.AddAttribute(47, "rows", "2");
            builder.AddAttribute(48, "placeholder", _isReady ? "Ask a SQL question..." : "Load the local model first...");
            // Disabled while not ready or while generating, so no new text can be typed during a
            // reply.
            builder.AddAttribute(49, "disabled", !_isReady || _isGenerating);
            builder.AddAttribute(50, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddAttribute(51, "aria-label", "SQL question input");
            // Together with the oninput binder and SetUpdatesAttributeName below, this forms
            // two-way binding: the DOM value is written from `_userInput`, and Blazor treats
            // "value" as updated by the input event.
            builder.AddAttribute(52, "value", BindConverter.FormatValue(_userInput));
            // _userInput changes when the textarea raises input, so it is current on each keystroke.
            // The send button's disabled state reflects the current value.
            builder.AddAttribute(53, "oninput", EventCallback.Factory.CreateBinder(this, value => _userInput = value, _userInput));
            builder.SetUpdatesAttributeName("value");
            builder.AddElementReferenceCapture(61, reference => _inputRef = reference);
            builder.CloseElement();
            builder.AddMarkupContent(54, "\r\n            ");

            builder.OpenElement(55, "button");
            builder.AddAttribute(56, "class", "tw-px-4 tw-py-2 tw-bg-purple-600 hover:tw-bg-purple-500 tw-text-white tw-rounded-lg tw-text-sm tw-font-medium tw-transition-colors disabled:tw-opacity-50 disabled:tw-cursor-not-allowed");
            // Also disabled for whitespace-only input, matching the blank check in SendMessage.
            builder.AddAttribute(57, "disabled", !_isReady || _isGenerating || string.IsNullOrWhiteSpace(_userInput));
            builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendMessage));
            builder.AddAttribute(59, "aria-label", "Send message");
            builder.AddMarkupContent(60, "<i class=\"fas fa-paper-plane\"></i>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Content is mutable so a streamed reply can grow in place. IsUser is required and
        /// init-only, so every message fixes its side when created.
        /// </summary>
        private class ChatMessage
        {
            public string Content { get; set; } = string.Empty;
            public required bool IsUser { get; init; }
        }
    }
}
