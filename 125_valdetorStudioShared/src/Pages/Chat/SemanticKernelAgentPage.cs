/*
 * Defines Blazor components whose markup is built by hand with RenderTreeBuilder instead of Razor.
 * TeamsBotTestPage is a chat tester for tenant admins. After its first render it posts the tenant,
 * user and a short conversation id to an auto-connect endpoint on the same host. Each later
 * message is posted with that same conversation id to a test endpoint, and the JSON reply is
 * parsed into a chat entry. The page's state lives in the message list, the input text and the
 * loading flag; every change to them is followed by StateHasChanged and, when sending, by a
 * JavaScript scroll to the newest entry. The other two classes are an empty class and a page that
 * renders a fixed notice.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.Services;
using valdetor.Studio.Shared.Layout;

namespace valdetor.Studio.Shared.Pages.Chat
{
    /// <summary>
    /// Declares no members, no base type and no attributes, so it is neither rendered nor routed.
    /// </summary>
    public class SemanticKernelAgentPage
    {
    }

    /// <summary>
    /// Blazor page for testing the Teams Bot without a real Teams client.
    /// </summary>
    [Authorize(Policy = "TenantAdminPolicy")]
    [Layout(typeof(ValdetorLayout))]
    [Route("/teamsbot/test")]
    public class TeamsBotTestPage : ComponentBase
    {
        /// <summary>
        /// Emitted as raw markup at the top of every render. Every selector is scoped under
        /// .bot-rich-response, and only the div holding a bot's HTML reply gets that class, so the
        /// rules style only server-supplied HTML and nothing else on the page.
        /// </summary>
        private const string ResponseStyles = """
            <style>
                .bot-rich-response h1, .bot-rich-response h2, .bot-rich-response h3 {
                    font-weight: 600;
                    margin-top: 0.75rem;
                    margin-bottom: 0.5rem;
                    color: var(--headertext);
                }
                .bot-rich-response h1 { font-size: 1.25rem; }
                .bot-rich-response h2 { font-size: 1.1rem; }
                .bot-rich-response h3 { font-size: 1rem; }
                .bot-rich-response p { margin-bottom: 0.5rem; line-height: 1.6; }
                .bot-rich-response ul, .bot-rich-response ol {
                    margin-left: 1.25rem;
                    margin-bottom: 0.5rem;
                }
                .bot-rich-response li { margin-bottom: 0.25rem; line-height: 1.5; }
                .bot-rich-response strong { font-weight: 600; color: var(--headertext); }
                .bot-rich-response table {
                    width: 100%;
                    border-collapse: collapse;
                    margin: 0.75rem 0;
                    font-size: 0.85rem;
                }
                .bot-rich-response th {
                    background-color: var(--primary);
                    color: white;
                    padding: 0.5rem 0.75rem;
                    text-align: left;
                    font-weight: 600;
                }
                .bot-rich-response td {
                    padding: 0.4rem 0.75rem;
                    border-bottom: 1px solid #e5e7eb;
                }
                .bot-rich-response tr:nth-child(even) { background-color: #f9fafb; }
                .bot-rich-response tr:hover { background-color: #f3f4f6; }
                .bot-rich-response code {
                    background-color: #f3f4f6;
                    padding: 0.15rem 0.4rem;
                    border-radius: 0.25rem;
                    font-size: 0.85em;
                }
                .bot-rich-response blockquote {
                    border-left: 3px solid var(--primary);
                    padding-left: 0.75rem;
                    margin: 0.5rem 0;
                    color: #6b7280;
                }
            </style>

            """;

        /// <summary>
        /// May be null; AutoConnectAsync then treats both tenant and user as Guid.Empty, which
        /// blocks the connection.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState? ApplicationState { get; set; }

        [Inject]
        public required NavigationManager NavigationManager { get; set; }

        [Inject]
        public required ILogger<TeamsBotTestPage> Log { get; set; }

        /// <summary>
        /// Messages are displayed in insertion order, and entries are only ever appended. The list
        /// belongs to this component instance, so a new instance starts empty.
        /// </summary>
        private readonly List<ChatMessage> _messages = new();
        private string _inputText = string.Empty;
        /// <summary>
        /// While true, the input and the Send button are disabled and a "Thinking..." bubble is
        /// rendered.
        /// </summary>
        private bool _isLoading;
        private bool _isConnected;
        /// <summary>
        /// Holds the tenantName from a successful auto-connect, or "your tenant" when the reply has
        /// no such property.
        /// </summary>
        private string? _connectedTenantName;
        /// <summary>
        /// Format "N" gives 32 hex digits with no dashes, and the first 8 are kept, for example
        /// "3f2a9c1e". The value is fixed for the life of the instance and is sent in both the
        /// auto-connect request and every message request.
        /// </summary>
        private readonly string _conversationId = Guid.NewGuid().ToString("N")[..8];
        /// <summary>
        /// Captured at render time; scrolling finds the container through its data-chat-scroll
        /// attribute instead.
        /// </summary>
        private ElementReference _chatContainer;

        [Inject]
        public required Microsoft.JSInterop.IJSRuntime JsRuntime { get; set; }

        /// <summary>
        /// firstRender is true only once per instance, so auto-connect runs once, after the page is
        /// already visible. Its state changes therefore need explicit StateHasChanged calls to
        /// show.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await AutoConnectAsync();
            }
        }

        private async Task AutoConnectAsync()
        {
            // Either lookup falls back to Guid.Empty when ApplicationState is null. Only an empty
            // tenant stops the connection; an empty user id is still sent.
            var tenantId = ApplicationState?.GetCurrentTenantId() ?? Guid.Empty;
            var userId = ApplicationState?.GetCurrentUserId() ?? Guid.Empty;

            // No request is made; the guidance text becomes the only message.
            if (tenantId == Guid.Empty)
            {
                _messages.Add(new ChatMessage { IsUser = false, Content = "Please select a tenant first, then come back to this page." });
                await InvokeAsync(StateHasChanged);
                return;
            }

            // The first render runs before this point, so this extra render is what makes the
            // "Thinking..." bubble appear during the request.
            _isLoading = true;
            await InvokeAsync(StateHasChanged);

            try
            {
                var baseUrl = NavigationManager.BaseUri.TrimEnd('/');
                using var httpClient = new HttpClient();
                // With default System.Text.Json settings the anonymous type's member names are
                // kept as written, giving the JSON keys tenantId, userId and conversationId.
                var content = new StringContent(
                    JsonSerializer.Serialize(new { tenantId, userId, conversationId = _conversationId }),
                    Encoding.UTF8,
                    "application/json");

                // The HTTP status is not checked. The body is parsed whatever it is, so a non-JSON
                // error page throws in JsonDocument.Parse and ends in the catch below.
                var response = await httpClient.PostAsync($"{baseUrl}/api/messages/auto-connect", content);
                var responseBody = await response.Content.ReadAsStringAsync();

                using var doc = JsonDocument.Parse(responseBody);
                var root = doc.RootElement;

                // A connection counts only when "success" exists and is JSON true. A non-boolean
                // value makes GetBoolean throw, which is reported as a connection error.
                if (root.TryGetProperty("success", out var connected) && connected.GetBoolean())
                {
                    _isConnected = true;
                    _connectedTenantName = root.TryGetProperty("tenantName", out var tn)
                        ? tn.GetString()
                        : "your tenant";

                    _messages.Add(new ChatMessage
                    {
                        IsUser = false,
                        Content = $"Connected to **{_connectedTenantName}**. Ask me about your projects and data!"
                    });
                }
                else
                {
                    // Any other reply shows the server's "error" text, or "Unknown error" when
                    // that property is absent.
                    var error = root.TryGetProperty("error", out var errProp) ? errProp.GetString() : "Unknown error";
                    _messages.Add(new ChatMessage { IsUser = false, Content = $"Auto-connect failed: {error}" });
                }
            }
            catch (Exception ex)
            {
                // Network failures, parse failures and property type errors all arrive here. They
                // are logged and the exception message is shown in the chat.
                Log.LogError(ex, "Error auto-connecting Teams Bot test page");
                _messages.Add(new ChatMessage { IsUser = false, Content = $"Connection error: {ex.Message}" });
            }
            finally
            {
                // Runs on every path, including the early-success and exception paths, so the
                // input is never left disabled after the attempt.
                _isLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Enter sends only when no request is in flight and the box holds non-blank text; every
        /// other key is ignored. _inputText is already current because the oninput binder updates
        /// it on each keystroke.
        /// </summary>
        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter" && !_isLoading && !string.IsNullOrWhiteSpace(_inputText))
            {
                await SendMessageAsync();
            }
        }

        /// <summary>
        /// Shared by the Enter key and the Send button. It appends the user's bubble, posts the
        /// text, then appends the parsed reply or an error bubble.
        /// </summary>
        private async Task SendMessageAsync()
        {
            // The blank check is repeated here because this method is also the button's handler.
            var message = _inputText.Trim();
            if (string.IsNullOrWhiteSpace(message))
                return;

            // The box is cleared and the user's bubble appended before the request, so both show
            // at once instead of after the reply.
            _inputText = string.Empty;
            _messages.Add(new ChatMessage { IsUser = true, Content = message });
            _isLoading = true;
            await InvokeAsync(StateHasChanged);
            // Scrolls after the render so the new bubble is already in the DOM.
            await ScrollToBottomAsync();

            try
            {
                var baseUrl = NavigationManager.BaseUri.TrimEnd('/');
                using var httpClient = new HttpClient();
                // Only the trimmed text and the conversation id are sent; tenant and user go only
                // in the auto-connect request.
                var content = new StringContent(
                    JsonSerializer.Serialize(new { message, conversationId = _conversationId }),
                    Encoding.UTF8,
                    "application/json");

                // The status code is not checked; ParseResponse deals with whatever body comes
                // back.
                var response = await httpClient.PostAsync($"{baseUrl}/api/messages/test", content);
                var responseBody = await response.Content.ReadAsStringAsync();

                // ParseResponse catches its own parse errors, so exceptions reaching the catch
                // here come from the HTTP call or from reading the body.
                var botReply = ParseResponse(responseBody);
                _messages.Add(botReply);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error sending message to bot test endpoint");
                _messages.Add(new ChatMessage { IsUser = false, Content = $"Error: {ex.Message}" });
            }
            finally
            {
                // Always re-enables input and scrolls again so the reply or error bubble is
                // brought into view.
                _isLoading = false;
                await InvokeAsync(StateHasChanged);
                await ScrollToBottomAsync();
            }
        }

        /// <summary>
        /// Maps the endpoint's JSON to a bot message without throwing. For example,
        /// {"response":"Hi","agentName":"Data"} gives Content "Hi", Agent "Data" and Html null. A
        /// plain-text body such as "Bad Gateway" fails to parse and is shown as is.
        /// </summary>
        private static ChatMessage ParseResponse(string responseBody)
        {
            try
            {
                using var doc = JsonDocument.Parse(responseBody);
                var root = doc.RootElement;

                // Check for error response
                if (root.TryGetProperty("error", out var errorProp))
                {
                    // An "error" property wins even if "response" is also present.
                    return new ChatMessage
                    {
                        IsUser = false,
                        Content = $"Error: {errorProp.GetString()}"
                    };
                }

                // A missing "response" yields "Unexpected response format", while a JSON null
                // yields "No response".
                var text = root.TryGetProperty("response", out var textProp)
                    ? textProp.GetString() ?? "No response"
                    : "Unexpected response format";

                var agent = root.TryGetProperty("agentName", out var agentProp)
                    ? agentProp.GetString()
                    : null;

                // Optional; when it is non-empty the renderer shows this HTML instead of Content.
                var html = root.TryGetProperty("responseHtml", out var htmlProp)
                    ? htmlProp.GetString()
                    : null;

                return new ChatMessage
                {
                    IsUser = false,
                    Content = text,
                    Html = html,
                    Agent = agent
                };
            }
            catch
            {
                // Reached on invalid JSON, and also when the root is not an object (TryGetProperty
                // then throws) or when a property is not a string. In those cases the raw body is
                // shown as plain text.
                return new ChatMessage { IsUser = false, Content = responseBody };
            }
        }

        /// <summary>
        /// The 50 ms delay lets the preceding render reach the DOM first. Scrolling to y = 999999
        /// relies on the browser clamping the offset to the real maximum, so it lands at the
        /// bottom. The optional chaining makes a missing element a no-op, and the catch swallows
        /// any interop failure.
        /// </summary>
        private async Task ScrollToBottomAsync()
        {
            try
            {
                await Task.Delay(50);
                await JsRuntime.InvokeVoidAsync("eval",
                    $@"document.querySelector('[data-chat-scroll]')?.scrollTo(0, 999999)");
            }
            catch
            {
                // Scroll may fail if element not found
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals per call site. Inside the loop every message reuses
        /// 12–41, so the diff matches messages by position. That works because the list only grows
        /// at its end.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, ResponseStyles);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "tw-flex tw-flex-col tw-h-full tw-bg-background");

            builder.AddMarkupContent(3,
                "<div class=\"tw-px-8 tw-pt-6 tw-pb-4 tw-flex tw-items-center tw-space-x-3 tw-flex-shrink-0\">" +
                "<h2 class=\"tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext\">Teams Bot Tester</h2>\n" +
                "<span class=\"tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full tw-bg-purple-100 tw-text-purple-800 tw-border tw-border-purple-200\">Alpha</span>" +
                "</div>\n");

            builder.AddMarkupContent(4,
                "<div class=\"tw-px-8 tw-pb-4 tw-flex-shrink-0\">" +
                "<div class=\"tw-rounded-lg tw-border tw-border-gray-200 tw-p-4\" style=\"background-color: #E6E8F7;\">" +
                "<p class=\"tw-text-sm tw-text-gray-700\">Test the Teams Bot without needing Microsoft Teams. Ask about your projects and data naturally.</p>" +
                "</div></div>\n");

            // Scrollable message area: it takes the remaining height and scrolls vertically. Its
            // data-chat-scroll attribute is the hook that ScrollToBottomAsync queries.
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex-1 tw-overflow-y-auto tw-px-8 tw-pb-4");
            builder.AddAttribute(7, "data-chat-scroll");
            builder.AddElementReferenceCapture(8, value => _chatContainer = value);

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "tw-max-w-4xl tw-mx-auto tw-space-y-4");

            // Shown only while the list is empty, which in practice means before auto-connect adds
            // its first message.
            if (_messages.Count == 0)
            {
                builder.AddMarkupContent(11,
                    "<div class=\"tw-flex tw-items-center tw-justify-center tw-h-full tw-text-bodytext tw-text-sm\">" +
                    "Type a message below to start chatting with the bot.</div>");
            }

            foreach (var message in _messages)
            {
                // User text goes through AddContent, so it is HTML-escaped, and pre-wrap keeps its
                // line breaks.
                if (message.IsUser)
                {
                    builder.OpenElement(12, "div");
                    builder.AddAttribute(13, "class", "tw-flex tw-justify-end");
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "tw-bg-primary tw-text-white tw-rounded-lg tw-px-4 tw-py-2 tw-max-w-xl");

                    builder.OpenElement(16, "p");
                    builder.AddAttribute(17, "class", "tw-text-sm tw-whitespace-pre-wrap");
                    builder.AddContent(18, message.Content);
                    builder.CloseElement();

                    builder.AddMarkupContent(19, "\n");

                    builder.OpenElement(20, "p");
                    builder.AddAttribute(21, "class", "tw-text-xs tw-opacity-70 tw-mt-1 tw-text-right");
                    // Shows the creation time in 24-hour form, for example 14:05.
                    builder.AddContent(22, message.Timestamp.ToString("HH:mm"));
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "class", "tw-flex tw-justify-start");
                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "tw-bg-containerwrapper tw-border tw-border-gray-200 tw-rounded-lg tw-px-4 tw-py-2 tw-max-w-2xl");

                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "tw-flex tw-items-center tw-space-x-2 tw-mb-1");
                    builder.AddMarkupContent(29, "<span class=\"tw-text-xs tw-font-semibold tw-text-primary\">valdetor Bot</span>");
                    // The agent badge appears only when the reply carried a non-empty agentName.
                    if (!string.IsNullOrEmpty(message.Agent))
                    {
                        builder.OpenElement(30, "span");
                        builder.AddAttribute(31, "class", "tw-text-xs tw-px-2 tw-py-0.5 tw-rounded tw-bg-green-100 tw-text-green-700");
                        builder.AddContent(32, message.Agent);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // MarkupString inserts the HTML without escaping, styled by ResponseStyles.
                    // Otherwise Content is shown as escaped plain text, so markdown such as
                    // **bold** appears literally.
                    if (!string.IsNullOrEmpty(message.Html))
                    {
                        builder.OpenElement(33, "div");
                        builder.AddAttribute(34, "class", "tw-text-sm tw-text-bodytext bot-rich-response");
                        builder.AddContent(35, new MarkupString(message.Html));
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(36, "p");
                        builder.AddAttribute(37, "class", "tw-text-sm tw-text-bodytext tw-whitespace-pre-wrap");
                        builder.AddContent(38, message.Content);
                        builder.CloseElement();
                    }

                    builder.OpenElement(39, "p");
                    builder.AddAttribute(40, "class", "tw-text-xs tw-text-bodytext tw-opacity-50 tw-mt-1");
                    builder.AddContent(41, message.Timestamp.ToString("HH:mm"));
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            // The indicator sits after the last message inside the list container, so it scrolls
            // with the conversation.
            if (_isLoading)
            {
                builder.AddMarkupContent(42,
                    "<div class=\"tw-flex tw-justify-start\">" +
                    "<div class=\"tw-bg-containerwrapper tw-border tw-border-gray-200 tw-rounded-lg tw-px-4 tw-py-3\">" +
                    "<span class=\"tw-text-sm tw-text-bodytext\">Thinking...</span></div></div>");
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(43, "\n");

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "tw-px-8 tw-py-4 tw-flex-shrink-0 tw-border-t tw-border-gray-200");
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "tw-max-w-4xl tw-mx-auto tw-flex tw-space-x-3");

            builder.OpenElement(48, "input");
            builder.AddAttribute(49, "type", "text");
            builder.AddAttribute(50, "class", "tw-flex-1 tw-px-4 tw-py-3 tw-border tw-border-gray-300 tw-rounded-lg tw-text-sm tw-text-bodytext tw-bg-background focus:tw-outline-none focus:tw-ring-2 focus:tw-ring-primary focus:tw-border-transparent");
            builder.AddAttribute(51, "placeholder", "Type a message...");
            builder.AddAttribute(52, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddAttribute(53, "disabled", _isLoading);
            builder.AddAttribute(54, "aria-label", "Bot message input");
            // Together with the next two calls this reproduces @bind with the oninput event. The
            // value comes from _inputText, each keystroke writes back, and SetUpdatesAttributeName
            // tells the renderer that the browser changes "value". That is how clearing _inputText
            // empties the box on the next render.
            builder.AddAttribute(55, "value", BindConverter.FormatValue(_inputText));
            builder.AddAttribute(56, "oninput", EventCallback.Factory.CreateBinder(this, value => _inputText = value!, _inputText));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(57, "\n");

            builder.OpenElement(58, "button");
            builder.AddAttribute(59, "type", "button");
            // Uses the parameterless Func<Task> overload, so the MouseEventArgs are ignored and
            // SendMessageAsync runs as is.
            builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendMessageAsync));
            // Matches the guards in HandleKeyDown and SendMessageAsync, so the button can't fire
            // during a request or on blank input.
            builder.AddAttribute(61, "disabled", _isLoading || string.IsNullOrWhiteSpace(_inputText));
            builder.AddAttribute(62, "class", "tw-bg-primary tw-text-white tw-px-6 tw-py-3 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-primary/90 focus:tw-outline-none disabled:tw-opacity-50");
            builder.AddAttribute(63, "aria-label", "Send message");
            builder.AddMarkupContent(64, "Send");
            builder.CloseElement();

            // Closes the inner flex row, the input bar, and then the outer page column opened at
            // sequence 1.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Timestamp defaults to the moment of creation. Html and Agent are set only by
        /// ParseResponse.
        /// </summary>
        private class ChatMessage
        {
            public string Content { get; set; } = string.Empty;
            public bool IsUser { get; set; }
            public DateTime Timestamp { get; set; } = DateTime.Now;
            public string? Html { get; set; }
            public string? Agent { get; set; }
        }
    }

    [Authorize(Policy = "DashboardViewPolicy")]
    [Layout(typeof(ValdetorLayout))]
    [Route("/ai-agent-old-disabled")]
    public class SemanticKernelAgentPage_OLD : ComponentBase
    {
        /// <summary>
        /// Renders one fixed markup block announcing the feature as coming soon; there is no state,
        /// no injected service and no event handler.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0,
                "<div class=\"tw-flex tw-flex-col tw-items-center tw-justify-center tw-h-full tw-w-full tw-p-8\">" +
                "<div class=\"tw-bg-containerwrapper tw-rounded-lg tw-p-8 tw-max-w-lg tw-text-center tw-shadow-lg\">" +
                "<div class=\"tw-text-6xl tw-mb-4 tw-text-headertext-inactive\"><i class=\"fas fa-robot\"></i></div>\n" +
                "<h1 class=\"tw-text-2xl tw-font-semibold tw-text-headertext tw-mb-4\">AI Teammate</h1>\n" +
                "<p class=\"tw-text-bodytext tw-mb-6\">The AI Teammate is getting a major upgrade. Wait for it...</p>\n" +
                "<div class=\"tw-text-sm tw-text-headertext-inactive\">Coming soon to a computer near you!</div>" +
                "</div></div>");
        }
    }
}
