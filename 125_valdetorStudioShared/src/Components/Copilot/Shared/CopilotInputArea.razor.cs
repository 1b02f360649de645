/*
 * Renders a chat prompt box: a textarea, a send button placed over its corner, and a spinner
 * overlay shown while the system is initializing or base knowledge runs. Typed text goes through
 * the UserPrompt setter, which raises UserPromptChanged so a parent can keep the prompt in two-way
 * sync. Key presses and send clicks are not acted on here; they are only forwarded to the parent's
 * OnKeyDown and OnSendMessage callbacks. The flags Sending, Disabled, Initializing and
 * BaseKnowledgeExecuting decide what is disabled, which placeholder or loading text appears and
 * which button icon is drawn, while IsFullscreen and DarkMode only choose CSS class sets.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.Copilot.Shared
{
    /// <summary>
    /// Shared copilot input area with textarea and send button
    /// Used for both regular and fullscreen views
    /// </summary>
    public class CopilotInputArea : ComponentBase
    {
        /// <summary>
        /// Raw SVG path markup for the overlay spinner, added as markup content inside the svg
        /// element built in BuildRenderTree, where the 24 by 24 viewBox and currentColor fill apply
        /// to it.
        /// </summary>
        private const string SpinnerPathMarkup =
            "<path d=\"M13.75 22c0 .966-.783 1.75-1.75 1.75s-1.75-.784-1.75-1.75.783-1.75 1.75-1.75 1.75.784 1.75 1.75zm-1.75-22c-1.104 0-2 .896-2 2s.896 2 2 2 2-.896 2-2-.896-2-2-2zm10 10.75c.689 0 1.249.561 1.249 1.25 0 .69-.56 1.25-1.249 1.25-.69 0-1.249-.559-1.249-1.25 0-.689.559-1.25 1.249-1.25zm-22 1.25c0 1.105.896 2 2 2s2-.895 2-2c0-1.104-.896-2-2-2s-2 .896-2 2zm19-8c.551 0 1 .449 1 1 0 .553-.449 1.002-1 1-.551 0-1-.447-1-.998 0-.553.449-1.002 1-1.002zm0 13.5c.828 0 1.5.672 1.5 1.5s-.672 1.501-1.502 1.5c-.826 0-1.498-.671-1.498-1.499 0-.829.672-1.501 1.5-1.501zm-14-14.5c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2zm0 14c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2z\"></path>";

        private string _userPrompt = string.Empty;

        /// <summary>
        /// Current user prompt text
        /// </summary>
        [Parameter]
        public string UserPrompt
        {
            get => _userPrompt;
            set
            {
                // The inequality check raises UserPromptChanged only for real changes, so when the
                // parent writes back the same value it just received, the callback does not fire
                // again.
                if (_userPrompt != value)
                {
                    _userPrompt = value;
                    // Runs both for typing, through the oninput binder, and for parent-supplied
                    // parameter values that differ from the stored one.
                    UserPromptChanged.InvokeAsync(value);
                }
            }
        }

        /// <summary>
        /// Callback when user prompt changes
        /// </summary>
        [Parameter]
        public EventCallback<string> UserPromptChanged { get; set; }

        /// <summary>
        /// Callback when send button is clicked
        /// </summary>
        [Parameter]
        public EventCallback OnSendMessage { get; set; }

        /// <summary>
        /// Callback when key is down (for Enter key handling)
        /// </summary>
        [Parameter]
        public EventCallback<KeyboardEventArgs> OnKeyDown { get; set; }

        /// <summary>
        /// Whether the input is disabled
        /// </summary>
        [Parameter]
        public bool Disabled { get; set; } = false;

        /// <summary>
        /// Whether messages are being sent
        /// </summary>
        [Parameter]
        public bool Sending { get; set; } = false;

        /// <summary>
        /// Whether system is initializing
        /// </summary>
        [Parameter]
        public bool Initializing { get; set; } = false;

        /// <summary>
        /// Whether base knowledge is being executed
        /// </summary>
        [Parameter]
        public bool BaseKnowledgeExecuting { get; set; } = false;

        /// <summary>
        /// Whether this is fullscreen mode (affects styling)
        /// </summary>
        [Parameter]
        public bool IsFullscreen { get; set; } = false;

        /// <summary>
        /// Whether dark mode is enabled (affects styling)
        /// </summary>
        [Parameter]
        public bool DarkMode { get; set; } = false;

        /// <summary>
        /// Localizer for UI texts
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        // Computed properties

        private bool IsDisabled => Sending || Disabled || Initializing || BaseKnowledgeExecuting;

        private string LoadingMessage
        {
            get
            {
                // BaseKnowledgeExecuting is checked before Initializing, so with both true the
                // generic loading text shows; only Initializing alone gives the initializing text,
                // and the overlay using this label renders only when one of the two is set.
                if (BaseKnowledgeExecuting)
                    return L["Common.Loading"];
                else if (Initializing)
                    return L["Copilot.Panel.Initializing"];
                else
                    return L["Common.Loading"];
            }
        }

        private string PlaceholderText
        {
            get
            {
                // Order decides the text: BaseKnowledgeExecuting wins over Disabled, and Sending
                // or Initializing alone fall through to the normal placeholder, e.g. Sending true
                // and Disabled false shows the regular hint on a disabled textarea.
                if (BaseKnowledgeExecuting)
                    return L["Common.Loading"];
                else if (Disabled)
                    return L["Copilot.Input.Unavailable"];
                else
                    return L["Copilot.Input.Placeholder"];
            }
        }

        /// <summary>
        /// Fullscreen gives the textarea three visible rows, the compact view two.
        /// </summary>
        private int Rows => IsFullscreen ? 3 : 2;

        private string TextareaClass => "";

        /// <summary>
        /// The larger right padding in each mode keeps typed text clear of the send button, which
        /// sits absolutely over the textarea's right edge.
        /// </summary>
        private string TextareaPaddingClass => IsFullscreen ? "tw-p-3 tw-pr-12" : "tw-p-2 tw-pr-10";

        private string TextSizeClass => IsFullscreen ? "tw-text-sm" : "tw-text-xs";

        private string SpinnerSizeClass => IsFullscreen ? "tw-w-4 tw-h-4" : "tw-w-3 tw-h-3";

        private string InitializingTextClass => IsFullscreen ? "tw-text-sm" : "tw-text-xs";

        private string ButtonClass => "";

        private string ButtonPositionClass => "tw-right-3 tw-bottom-3";

        /// <summary>
        /// Dark mode or fullscreen gives the primary background; only light compact mode is gray,
        /// e.g. DarkMode false and IsFullscreen false yields tw-bg-gray-200.
        /// </summary>
        private string ButtonBackgroundClass => DarkMode ? "tw-bg-primary" : (IsFullscreen ? "tw-bg-primary" : "tw-bg-gray-200");

        private string ButtonTextClass => DarkMode ? "tw-text-white" : (IsFullscreen ? "tw-text-white" : "tw-text-gray-600");

        private string ButtonPaddingClass => "tw-p-2";

        /// <summary>
        /// Uses the same DarkMode-or-IsFullscreen rule as the background so hover colors match the
        /// resting color set.
        /// </summary>
        private string ButtonHoverClass => DarkMode || IsFullscreen ? "hover:tw-bg-primary/90" : "hover:tw-bg-gray-300";

        /// <summary>
        /// Keeps the disabled button at its resting color on hover, again split by the
        /// DarkMode-or-IsFullscreen rule.
        /// </summary>
        private string ButtonDisabledHoverClass => DarkMode || IsFullscreen ? "disabled:hover:tw-bg-primary" : "disabled:hover:tw-bg-gray-200";

        /// <summary>
        /// Icon size grows in fullscreen and applies to both the arrow and the sending spinner.
        /// </summary>
        private string ButtonIconSizeClass => IsFullscreen ? "tw-w-5 tw-h-5" : "tw-w-4 tw-h-4";

        // Event handlers

        private async Task HandleKeyDown(KeyboardEventArgs args)
        {
            // Only forwards the key event; nothing here sends on Enter, so a parent wanting
            // Enter-to-send must do it in OnKeyDown. Without a bound callback, key presses are
            // ignored.
            if (OnKeyDown.HasDelegate)
            {
                await OnKeyDown.InvokeAsync(args);
            }
        }

        private async Task HandleSendClick()
        {
            // Forwards the click to the parent, which performs the send; the button's disabled
            // attribute already blocks clicks while busy or with a blank prompt.
            if (OnSendMessage.HasDelegate)
            {
                await OnSendMessage.InvokeAsync();
            }
        }

        // Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Class strings are rebuilt on every render from the mode-dependent properties, so
            // toggling IsFullscreen or DarkMode takes effect on the next render.
            string textareaCss = $"{TextareaClass} tw-w-full tw-resize-none {TextareaPaddingClass} tw-border tw-border-headertext/20 tw-bg-background tw-text-bodytext placeholder:tw-text-headertext-inactive tw-rounded-lg focus:tw-border-primary focus:tw-outline-none focus:tw-ring-2 focus:tw-ring-primary/20 {TextSizeClass} tw-font-medium";
            string buttonCss = $"{ButtonClass} tw-absolute {ButtonPositionClass} {ButtonBackgroundClass} {ButtonTextClass} {ButtonPaddingClass} tw-rounded-full {ButtonHoverClass} tw-transition-colors disabled:tw-opacity-30 disabled:tw-cursor-not-allowed {ButtonDisabledHoverClass}";

            // Sequence numbers are fixed per source position, which Blazor's diffing relies on;
            // the conditional overlay keeps its own range, 10 to 23, so the button's numbers stay
            // the same whether or not the overlay is drawn.
            builder.OpenElement(0, "div");
            // Relative positioning anchors the absolutely positioned overlay and send button to
            // this wrapper.
            builder.AddAttribute(1, "class", "tw-relative");

            // Prompt textarea with two-way binding
            builder.OpenElement(2, "textarea");
            builder.AddAttribute(3, "class", textareaCss);
            builder.AddAttribute(4, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddAttribute(5, "placeholder", PlaceholderText);
            builder.AddAttribute(6, "rows", Rows);
            builder.AddAttribute(7, "disabled", IsDisabled);
            builder.AddAttribute(8, "value", BindConverter.FormatValue(UserPrompt));
            // Updates UserPrompt on each input event rather than only on change, so the setter and
            // UserPromptChanged run per keystroke.
            builder.AddAttribute(9, "oninput", EventCallback.Factory.CreateBinder(this, value => UserPrompt = value, UserPrompt));
            // Marks value as the attribute the oninput binder updates, so the renderer keeps its
            // copy in step with what the browser already shows.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            // Loading overlay
            if (Initializing || BaseKnowledgeExecuting)
            {
                // Absolute inset-0 covers the whole textarea with a translucent layer, blocking it
                // visually while the spinner and label show.
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "tw-absolute tw-inset-0 tw-bg-background/90 tw-flex tw-items-center tw-justify-center tw-rounded-lg");

                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "tw-flex tw-items-center tw-space-x-2");

                builder.OpenElement(14, "svg");
                builder.AddAttribute(15, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddAttribute(16, "class", $"{SpinnerSizeClass} tw-animate-spin tw-text-primary");
                builder.AddAttribute(17, "fill", "currentColor");
                builder.AddAttribute(18, "viewBox", "0 0 24 24");
                builder.AddMarkupContent(19, SpinnerPathMarkup);
                builder.CloseElement();

                builder.AddMarkupContent(20, "\r\n                ");

                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", $"{InitializingTextClass} tw-text-bodytext");
                // Shows LoadingMessage, which picks the initializing text only when Initializing
                // is set without BaseKnowledgeExecuting.
                builder.AddContent(23, LoadingMessage);
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            // Send button
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSendClick));
            // Besides the busy flags, a blank prompt disables sending; e.g. a prompt of three
            // spaces leaves the button disabled.
            builder.AddAttribute(26, "disabled", IsDisabled || string.IsNullOrWhiteSpace(UserPrompt));
            builder.AddAttribute(27, "class", buttonCss);

            // While Sending, the arrow icon becomes a spinning icon; the button is disabled at the
            // same time because IsDisabled includes Sending.
            if (Sending)
            {
                builder.OpenElement(28, "i");
                builder.AddAttribute(29, "class", $"fas fa-spinner fa-spin {ButtonIconSizeClass}");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(30, "i");
                builder.AddAttribute(31, "class", $"fas fa-arrow-up {ButtonIconSizeClass}");
                builder.CloseElement();
            }

            builder.CloseElement();

            // Closes the relative wrapper that holds the textarea, the optional overlay and the
            // button.
            builder.CloseElement();
        }
    }
}
