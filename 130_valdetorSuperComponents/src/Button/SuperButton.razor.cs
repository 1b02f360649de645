using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Super.Components.Button
{
    /// <summary>
    /// The studio's button. Renders a &lt;button&gt; (or an &lt;a&gt; when IsLink is set) whose
    /// classes come from ButtonStyle, ButtonSize and ButtonClassColor; while Loading it shows a
    /// spinner and takes no clicks.
    /// </summary>
    public class SuperButton : ComponentBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Bound from both "onclick" and "@onclick" on the tag.
        /// </summary>
        [Parameter]
        public EventCallback<MouseEventArgs> OnClick { get; set; }

        [Parameter]
        public ButtonStyle? ButtonStyle { get; set; }

        [Parameter]
        public ButtonType ButtonType { get; set; } = ButtonType.Button;

        [Parameter]
        public ButtonSize ButtonSize { get; set; } = ButtonSize.Default;

        /// <summary>
        /// Tailwind colour name the style is drawn in (primary, secondary, danger, green-500 ...).
        /// </summary>
        [Parameter]
        public string ButtonClassColor { get; set; } = "primary";

        [Parameter]
        public bool Disabled { get; set; }

        [Parameter]
        public bool Loading { get; set; }

        [Parameter]
        public bool FullWidth { get; set; }

        /// <summary>
        /// When set, replaces the classes built from style, size and colour.
        /// </summary>
        [Parameter]
        public string CssClass { get; set; }

        [Parameter]
        public bool IsLink { get; set; }

        /// <summary>
        /// Other attributes (class, href, target, title, aria-*) go onto the element as given.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> AdditionalAttributes { get; set; }

        private bool IsInactive => Disabled || Loading;

        private ButtonStyle EffectiveStyle => ButtonStyle ?? (ButtonType == ButtonType.Secondary ? Button.ButtonStyle.Secondary : Button.ButtonStyle.Primary);

        internal string BuildClass()
        {
            var classes = new List<string>();
            if (!string.IsNullOrWhiteSpace(CssClass))
            {
                classes.Add(CssClass);
            }
            else
            {
                var color = string.IsNullOrWhiteSpace(ButtonClassColor) ? "primary" : ButtonClassColor;
                classes.Add("tw-inline-flex tw-items-center tw-justify-center tw-rounded-md tw-font-medium tw-transition-colors");
                classes.Add(EffectiveStyle switch
                {
                    Button.ButtonStyle.Secondary => "tw-bg-secondary tw-border tw-border-secondary tw-text-white",
                    Button.ButtonStyle.Outline => $"tw-bg-transparent tw-border tw-border-{color} tw-text-{color}",
                    Button.ButtonStyle.SecondaryOutline => "tw-bg-transparent tw-border tw-border-secondary tw-text-secondary",
                    Button.ButtonStyle.Text => $"tw-bg-transparent tw-border-0 tw-text-{color}",
                    _ => $"tw-bg-{color} tw-border tw-border-{color} tw-text-white"
                });
                classes.Add(ButtonSize switch
                {
                    ButtonSize.XSmall => "tw-text-xs tw-px-2 tw-py-0.5",
                    ButtonSize.Small => "tw-text-sm tw-px-3 tw-py-1",
                    ButtonSize.Medium => "tw-text-base tw-px-5 tw-py-2.5",
                    ButtonSize.Large => "tw-text-lg tw-px-6 tw-py-3",
                    _ => "tw-text-sm tw-px-4 tw-py-2"
                });
            }

            if (FullWidth)
            {
                classes.Add("tw-w-full");
            }

            if (IsInactive)
            {
                classes.Add("tw-opacity-50 tw-cursor-not-allowed");
            }

            if (AdditionalAttributes != null && AdditionalAttributes.TryGetValue("class", out var extra) && extra != null)
            {
                classes.Add(extra.ToString());
            }

            return string.Join(" ", classes);
        }

        private async Task HandleClick(MouseEventArgs args)
        {
            if (IsInactive)
            {
                return;
            }

            await OnClick.InvokeAsync(args);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, IsLink ? "a" : "button");
            if (AdditionalAttributes != null)
            {
                builder.AddMultipleAttributes(1, AdditionalAttributes.Where(a => a.Key != "class"));
            }

            if (!IsLink)
            {
                builder.AddAttribute(2, "type", ButtonType == ButtonType.Submit ? "submit" : "button");
                builder.AddAttribute(3, "disabled", IsInactive);
            }

            builder.AddAttribute(4, "class", BuildClass());
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));

            if (Loading)
            {
                builder.AddMarkupContent(6, "<svg class=\"tw-animate-spin tw-mr-2 tw-h-4 tw-w-4\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\"><circle class=\"tw-opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle><path class=\"tw-opacity-75\" fill=\"currentColor\" d=\"M4 12a8 8 0 018-8v8z\"></path></svg>");
            }

            builder.AddContent(7, ChildContent);
            builder.CloseElement();
        }
    }
}
