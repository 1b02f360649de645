/*
 * Renders a styled HTML button whose CSS classes come from an appearance choice, a disabled or
 * loading state, and an optional caller class. While loading, it shows a small progress ring in
 * place of its icon and content. Clicks go through HandleClick, which drops them whenever the
 * button is disabled or loading, so OnClick only fires for an active button. The class string is
 * rebuilt on every render from the current parameters.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.DataDesigner.Blazor.Components.Shared
{
    public class MddButton : ComponentBase
    {
        /// <summary>
        /// Defaults to Neutral, so a button with no Appearance set gets the bordered grey style.
        /// </summary>
        [Parameter] public MddButtonAppearance Appearance { get; set; } = MddButtonAppearance.Neutral;
        [Parameter] public bool Disabled { get; set; }
        [Parameter] public bool Loading { get; set; }
        [Parameter] public RenderFragment? IconStart { get; set; }
        [Parameter] public string? Title { get; set; }
        [Parameter] public EventCallback OnClick { get; set; }
        [Parameter] public string? CssClass { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }

        private string ComputedClass
        {
            get
            {
                var baseStyle = "tw-inline-flex tw-items-center tw-gap-1.5 tw-font-medium tw-text-sm tw-transition-colors tw-duration-150 focus:tw-outline-none";

                // Any value outside the three handled cases gets no appearance classes, only the
                // base and state classes.
                var appearanceClass = Appearance switch
                {
                    MddButtonAppearance.Accent => "tw-bg-accent tw-text-white hover:tw-bg-accent/80 tw-rounded tw-px-4 tw-py-1.5",
                    MddButtonAppearance.Neutral => "tw-border tw-border-neutral-500 tw-text-neutral-200 hover:tw-bg-neutral-700 tw-rounded tw-px-4 tw-py-1.5",
                    MddButtonAppearance.Ghost => "tw-bg-transparent tw-text-neutral-300 hover:tw-bg-neutral-700 tw-rounded tw-px-2 tw-py-1",
                    _ => "",
                };

                // Loading dims the button exactly like Disabled does, even though only Disabled
                // reaches the HTML disabled attribute.
                var stateClass = Disabled || Loading ? "tw-opacity-50 tw-cursor-not-allowed" : "tw-cursor-pointer";

                // Trim removes the trailing space left when CssClass is null. For example, a Ghost
                // button with no CssClass ends in "tw-cursor-pointer" with no trailing space.
                // Inner double spaces, such as from an empty appearance class, are not collapsed.
                return $"{baseStyle} {appearanceClass} {stateClass} {CssClass}".Trim();
            }
        }

        /// <summary>
        /// This guard is what blocks clicks while Loading. The rendered button is not disabled in
        /// that state and would otherwise still invoke OnClick.
        /// </summary>
        private async Task HandleClick()
        {
            if (!Disabled && !Loading)
                await OnClick.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // button element
            __builder.OpenElement(0, "button");
            __builder.AddAttribute(1, "type", "button");
            __builder.AddAttribute(2, "class", ComputedClass);
            __builder.AddAttribute(3, "title", Title);
            __builder.AddAttribute(4, "disabled", Disabled);
            __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClick));

            // Loading replaces both IconStart and ChildContent with a 16-pixel ring. The ring
            // takes its colour from the button text through tw-text-current, so the button's label
            // is hidden until loading ends.
            if (Loading)
            {
                // MddProgressRing
                __builder.OpenComponent<MddProgressRing>(6);
                __builder.AddComponentParameter(7, "Size", 16);
                __builder.AddComponentParameter(8, "CssClass", "tw-text-current");
                __builder.CloseComponent();
            }
            else
            {
                if (IconStart != null)
                {
                    __builder.AddContent(9, IconStart);
                }
                __builder.AddContent(10, ChildContent);
            }

            __builder.CloseElement();
        }
    }
}
