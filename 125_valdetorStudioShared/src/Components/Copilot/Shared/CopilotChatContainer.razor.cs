using Markdig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.Studio.CoPilot;
using valdetor.Studio.Shared.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Components.Copilot.Shared
{
    /// <summary>
    /// Shared container component for chat content rendering.
    /// Handles message list, welcome screen, and input area.
    /// Works for both embedded chat and fullscreen overlay.
    /// </summary>
    public class CopilotChatContainer : ComponentBase, IAsyncDisposable
    {
        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; } = default!;
        /// <summary>
        /// Unique ID for this container (used for JavaScript interop).
        /// </summary>
        [Parameter]
        public required string ContainerId { get; set; }

        /// <summary>
        /// List of chat messages to display
        /// </summary>
        [Parameter]
        public List<CopilotResponseMessage> Messages { get; set; }

        [Parameter]
        public string EmptyStateMessage { get; set; } = "";

        /// <summary>
        /// Current user's display name
        /// </summary>
        [Parameter]
        public string CurrentUserDisplayName { get; set; }

        /// <summary>
        /// Whether a message is currently being sent
        /// </summary>
        [Parameter]
        public bool Sending { get; set; }

        /// <summary>
        /// Whether base knowledge is currently executing
        /// </summary>
        [Parameter]
        public bool BaseKnowledgeExecuting { get; set; }

        /// <summary>
        /// Whether base knowledge is ready for use
        /// </summary>
        [Parameter]
        public bool BaseKnowledgeReady { get; set; } = true;

        /// <summary>
        /// Tag line text to display below Copilot title
        /// </summary>
        [Parameter]
        public string CopilotTagLine { get; set; }

        /// <summary>
        /// Current prompt text
        /// </summary>
        private string _userPrompt = string.Empty;

        /// <summary>
        /// Current prompt text
        /// </summary>
        [Parameter]
        public string UserPrompt
        {
            get { return _userPrompt; }
            set
            {
                // The check stops a loop when the parent passes the same value back. A new value
                // set by the parent as a parameter still raises UserPromptChanged.
                if (_userPrompt != value)
                {
                    _userPrompt = value;
                    // The callback task is not awaited, so the setter returns before the parent
                    // has handled it.
                    UserPromptChanged.InvokeAsync(value);
                }
            }
        }

        [Parameter] public EventCallback<string> UserPromptChanged { get; set; }

        /// <summary>
        /// Event callback when send message is triggered
        /// </summary>
        [Parameter]
        public EventCallback OnSendMessage { get; set; }

        /// <summary>
        /// Event callback when key is pressed in input field
        /// </summary>
        [Parameter]
        public EventCallback<KeyboardEventArgs> OnKeyDown { get; set; }

        /// <summary>
        /// Event callback when clear chat is triggered
        /// </summary>
        [Parameter]
        public EventCallback OnClearChat { get; set; }

        /// <summary>
        /// Whether the input field is disabled
        /// </summary>
        [Parameter]
        public bool Disabled { get; set; }

        /// <summary>
        /// Whether chat is in initializing state.
        /// </summary>
        [Parameter]
        public bool Initializing { get; set; }

        /// <summary>
        /// Whether this is fullscreen mode (affects layout)
        /// </summary>
        [Parameter]
        public bool IsFullscreen { get; set; }

        /// <summary>
        /// Markdown pipeline for rendering
        /// </summary>
        [Parameter]
        public MarkdownPipeline MarkdownPipe { get; set; }

        /// <summary>
        /// Whether to use dark mode
        /// Parent component should check theme state and pass this value
        /// </summary>
        [Parameter]
        public bool DarkMode { get; set; }

        /// <summary>
        /// Maximum context tokens allowed for the selected model.
        /// Used for context usage indicator display.
        /// </summary>
        [Parameter]
        public int MaxContextTokens { get; set; } = 128000;

        /// <summary>
        /// Whether to show the "Apply to Editor" button on AI messages with code
        /// </summary>
        [Parameter]
        public bool ShowApplyToEditor { get; set; }

        /// <summary>
        /// Callback invoked when user clicks "Apply to Editor" on an AI message
        /// </summary>
        [Parameter]
        public EventCallback<CopilotResponseMessage> OnApplyToEditor { get; set; }

        /// <summary>
        /// Whether the scroll-to-bottom button should be visible
        /// </summary>
        public bool ShowScrollToBottomButton { get; private set; }

        /// <summary>
        /// Current context token count (input + output combined).
        /// Passed to the context usage indicator.
        /// </summary>
        [Parameter]
        public int CurrentContextTokens { get; set; }

        /// <summary>
        /// Context window usage percentage (0-100).
        /// Passed to the context usage indicator.
        /// </summary>
        [Parameter]
        public double ContextUsagePercent { get; set; }

        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        [Inject]
        public required ILogger<CopilotChatContainer> Logger { get; set; }

        private int _previousMessageCount = 0;
        /// <summary>
        /// Set only by the user's own scrolling or cleared by the code below. While true, AI
        /// content does not pull the view down.
        /// </summary>
        private bool _userHasScrolledUp = false;
        private DotNetObjectReference<CopilotChatContainer> _dotNetRef;

        /// <summary>
        /// Runs after every render and keeps _previousMessageCount in step with Messages to tell
        /// new messages apart from streamed updates.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // No messages (e.g. chat was cleared) - reset tracking
            if (Messages == null || !Messages.Any())
            {
                // Resetting to zero makes the first message after a clear count as new, and index
                // 0 is the one inspected.
                _previousMessageCount = 0;
                return;
            }

            try
            {
                // One reference is reused for the component's lifetime and handed to JS on every
                // render that has messages. It is released in DisposeAsync.
                _dotNetRef ??= DotNetObjectReference.Create(this);
                await JSRuntime.InvokeVoidAsync("setupScrollDetection", ContainerId, _dotNetRef);

                // Detect new messages and scroll appropriately
                var currentMessageCount = Messages?.Count ?? 0;
                // Only the message at the old count is inspected. Going from 2 to 4 messages
                // checks Messages[2] alone, so the first message added decides the scroll.
                if (currentMessageCount > _previousMessageCount)
                {
                    // Check if a new USER message was just added (check the message at _previousMessageCount index)
                    var newMessage = _previousMessageCount < Messages.Count ? Messages[_previousMessageCount] : null;
                    // The count is recorded before the delays below, so a render that runs while
                    // they are awaited sees these messages as already handled and does not scroll
                    // a second time.
                    _previousMessageCount = currentMessageCount;

                    // If it is a user message, scroll it to the top
                    if (newMessage?.MessageType == CoPilotMessageType.User || (newMessage?.MessageType == CoPilotMessageType.BaseKnowledge && newMessage?.Message?.Length < 100 && newMessage?.Message?.StartsWith("#") == false))
                    {
                        // Reached for user messages and for base-knowledge messages under 100
                        // characters that do not start with "#". A null Message fails both checks.
                        // Clearing the flag lets the reply that follows auto-scroll again.
                        _userHasScrolledUp = false;
                        await Task.Delay(500);  // Wait for message to render completely
                        await ScrollUserMessageToTop();
                    }
                    else if (!_userHasScrolledUp)
                    {
                        // For AI responses, scroll to bottom if user hasn't scrolled up
                        await Task.Delay(100);
                        await ScrollToBottomInternal();
                    }
                }
                else if (currentMessageCount == _previousMessageCount && currentMessageCount > 0)
                {
                    // Content was updated (streaming) - scroll as content grows
                    var lastMessage = Messages[Messages.Count - 1];
                    // With an unchanged count, this runs on every render while a reply streams.
                    // There is no delay, and the scroll is suppressed once the user has scrolled
                    // up.
                    if (lastMessage.MessageType != CoPilotMessageType.User && !_userHasScrolledUp)
                    {
                        await ScrollToBottomInternal();
                    }
                }
            }
            catch (Exception ex)
            {
                // Interop failures are logged and not rethrown, so a scroll problem never fails
                // the render callback.
                Logger.LogError(ex, "Error in scroll handling");
            }
        }

        [JSInvokable]
        public void UpdateScrollPosition(bool showButton)
        {
            ShowScrollToBottomButton = showButton;
            // One value from JS drives both the button and the suppression of auto-scroll. A
            // visible button means auto-scroll is paused.
            _userHasScrolledUp = showButton;
            // Called from JS, so the re-render goes through InvokeAsync. The returned task is not
            // awaited.
            InvokeAsync(StateHasChanged);
        }

        private async Task ScrollToBottom()
        {
            try
            {
                // A user-requested scroll resumes auto-scroll and hides the button without waiting
                // for JS to report the new position.
                _userHasScrolledUp = false;
                await JSRuntime.InvokeVoidAsync("scrollToBottom", ContainerId);
                ShowScrollToBottomButton = false;
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error scrolling to bottom");
            }
        }

        /// <summary>
        /// Automatic scrolling leaves the scrolled-up flag and the button as they are.
        /// </summary>
        private async Task ScrollToBottomInternal()
        {
            try
            {
                await JSRuntime.InvokeVoidAsync("scrollToBottom", ContainerId);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error auto-scrolling to bottom");
            }
        }

        private async Task ScrollUserMessageToTop()
        {
            try
            {
                Logger.LogInformation("SCROLL DEBUG: Invoking JavaScript function scrollLastUserMessageToTop with ContainerId='{ContainerId}'", ContainerId);
                await JSRuntime.InvokeVoidAsync("scrollLastUserMessageToTop", ContainerId);
                Logger.LogInformation("SCROLL DEBUG: JavaScript invocation completed successfully");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "SCROLL DEBUG: ERROR - Exception during scrolling");
            }
        }

        private async Task HandleSendMessage()
        {
            // Without a parent handler, sending is a no-op.
            if (OnSendMessage.HasDelegate)
            {
                await OnSendMessage.InvokeAsync();
            }
        }

        private async Task HandleKeyDown(KeyboardEventArgs args)
        {
            if (OnKeyDown.HasDelegate)
            {
                await OnKeyDown.InvokeAsync(args);
            }
        }

        private async Task HandleClearChat()
        {
            if (OnClearChat.HasDelegate)
            {
                await OnClearChat.InvokeAsync();
            }
        }

        private async Task HandleQuickAction(string action)
        {
            // Set the prompt and trigger the send
            UserPrompt = action;
            await InvokeAsync(StateHasChanged);
            await HandleSendMessage();
        }

        // Computed CSS classes
        private string MessagesContainerClass => IsFullscreen
            ? "tw-flex-1"
            : "tw-flex-1";

        private string MessagesPaddingClass => IsFullscreen
            ? "tw-py-2 tw-px-3"
            : "tw-py-2 tw-px-3";

        private string ClearButtonContainerClass => IsFullscreen
            ? "tw-px-3 tw-pb-2"
            : "tw-px-3 tw-pb-1";

        private string ClearButtonJustifyClass => IsFullscreen
            ? "tw-justify-end"
            : "tw-justify-end";

        private string ClearButtonSpacingClass => IsFullscreen
            ? "tw-space-x-1 md:tw-space-x-2"
            : "tw-space-x-1";

        private string ClearButtonTextClass => IsFullscreen
            ? "tw-text-xs md:tw-text-sm"
            : "tw-text-xs";

        private string ClearButtonIconClass => IsFullscreen
            ? "tw-h-3 tw-w-3 md:tw-h-4 md:tw-w-4"
            : "tw-h-3 tw-w-3";

        private string InputContainerClass => IsFullscreen
            ? (DarkMode ? "tw-border-t tw-border-gray-700 tw-py-2 tw-px-3"
                        : "tw-border-t tw-border-gray-200 tw-py-2 tw-px-3")
            : (DarkMode ? "tw-border-t tw-border-gray-700 tw-py-2 tw-px-3"
                        : "tw-border-t tw-border-gray-200 tw-py-2 tw-px-3");

        /// <summary>
        /// Dark mode gives "gray-800" in either layout. Light mode gives "gray-50" fullscreen and
        /// "white" embedded, so the class becomes e.g. "tw-bg-white".
        /// </summary>
        private string InputBgColor => DarkMode
            ? "gray-800"
            : (IsFullscreen ? "gray-50" : "white");

        private string InputInnerContainerClass => IsFullscreen
            ? "tw-relative"
            : "tw-relative";

        /// <summary>
        /// After disposal, JS calls through the released reference no longer reach this component.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            _dotNetRef?.Dispose();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Sequence numbers are fixed literals so the diff matches elements across renders. Gaps
        /// are allowed, but reuse is not.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null Messages list counts as empty.
            var hasMessages = Messages?.Any() ?? false;

            // Message list
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", ContainerId);
            // ContainerId is both this element's id and the argument to every JS scroll call, so
            // it should be unique on the page.
            builder.AddAttribute(2, "class", $"{MessagesContainerClass} tw-overflow-y-auto {MessagesPaddingClass}");
            builder.OpenComponent<CopilotMessageList>(3);
            builder.AddComponentParameter(4, "Messages", Messages);
            builder.AddComponentParameter(5, "CurrentUserDisplayName", CurrentUserDisplayName);
            builder.AddComponentParameter(6, "Sending", Sending);
            builder.AddComponentParameter(7, "BaseKnowledgeExecuting", BaseKnowledgeExecuting);
            builder.AddComponentParameter(8, "CopilotTagLine", CopilotTagLine);
            builder.AddComponentParameter(9, "EmptyStateMessage", EmptyStateMessage);
            builder.AddComponentParameter(10, "IsFullscreen", IsFullscreen);
            builder.AddComponentParameter(11, "DarkMode", DarkMode);
            builder.AddComponentParameter(12, "MarkdownPipe", MarkdownPipe);
            builder.AddComponentParameter(13, "OnQuickAction", EventCallback.Factory.Create<string>(this, HandleQuickAction));
            builder.AddComponentParameter(14, "ShowApplyToEditor", ShowApplyToEditor);
            // The parent's callback is re-wrapped with this component as receiver.
            builder.AddComponentParameter(15, "OnApplyToEditor", EventCallback.Factory.Create<CopilotResponseMessage>(this, OnApplyToEditor));
            builder.CloseComponent();
            builder.CloseElement();

            // Scroll-to-bottom button
            builder.OpenComponent<CopilotScrollToBottomButton>(17);
            // The button stays hidden with no messages, even if JS last reported a scrolled-up
            // position.
            builder.AddComponentParameter(18, "Show", ShowScrollToBottomButton && hasMessages);
            builder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create(this, ScrollToBottom));
            builder.AddComponentParameter(20, "IsFullscreen", IsFullscreen);
            builder.CloseComponent();

            // Clear chat link
            if (hasMessages)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", $"{ClearButtonContainerClass} tw-flex {ClearButtonJustifyClass}");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClearChat));
                builder.AddAttribute(25, "class", $"tw-flex tw-items-center {ClearButtonSpacingClass} tw-cursor-pointer tw-text-bodytext hover:tw-text-headertext {ClearButtonTextClass}");
                builder.OpenElement(26, "svg");
                builder.AddAttribute(27, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddAttribute(28, "viewBox", "0 0 24 24");
                builder.AddAttribute(29, "fill", "currentColor");
                builder.AddAttribute(30, "class", ClearButtonIconClass);
                builder.AddMarkupContent(31, "<path fill-rule=\"evenodd\" d=\"m6.72 5.66 11.62 11.62A8.25 8.25 0 0 0 6.72 5.66Zm10.56 12.68L5.66 6.72a8.25 8.25 0 0 0 11.62 11.62ZM5.105 5.106c3.807-3.808 9.98-3.808 13.788 0 3.808 3.807 3.808 9.98 0 13.788-3.807 3.808-9.98 3.808-13.788 0-3.808-3.807-3.808-9.98 0-13.788Z\" clip-rule=\"evenodd\"></path>");
                builder.CloseElement();
                builder.OpenElement(33, "span");
                builder.AddContent(34, L["Copilot.Chat.ClearChat"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Input area with context usage indicator
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", $"{InputContainerClass} tw-bg-{InputBgColor}");
            builder.OpenComponent<ContextUsageIndicator>(37);
            builder.AddComponentParameter(38, "CurrentContextTokens", CurrentContextTokens);
            builder.AddComponentParameter(39, "MaxContextTokens", MaxContextTokens);
            builder.AddComponentParameter(40, "ContextUsagePercent", ContextUsagePercent);
            builder.CloseComponent();
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", InputInnerContainerClass);
            builder.OpenComponent<CopilotInputArea>(44);
            builder.AddComponentParameter(45, "OnSendMessage", EventCallback.Factory.Create(this, HandleSendMessage));
            builder.AddComponentParameter(46, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddComponentParameter(47, "Disabled", Disabled);
            builder.AddComponentParameter(48, "Sending", Sending);
            builder.AddComponentParameter(49, "Initializing", Initializing);
            builder.AddComponentParameter(50, "BaseKnowledgeExecuting", BaseKnowledgeExecuting);
            builder.AddComponentParameter(51, "DarkMode", DarkMode);
            builder.AddComponentParameter(52, "IsFullscreen", IsFullscreen);
            builder.AddComponentParameter(53, "UserPrompt", UserPrompt);
            // Input changes go through the UserPrompt setter, so UserPromptChanged reaches the
            // parent.
            builder.AddComponentParameter(54, "UserPromptChanged", EventCallback.Factory.Create<string>(this, value => { UserPrompt = value; }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
