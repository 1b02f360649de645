/*
 * Lays out a side statistics panel from an optional heading and two caller-supplied fragments, a
 * primary group followed by a secondary group, each stacked vertically.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.CalculatorViews.WhatIf
{
    public class WhatIfSideStats : ComponentBase
    {
        [Parameter]
        public string SideStatsTitle { get; set; }
        [Parameter]
        public string TitleSize { get; set; } = "sm";
        [Parameter]
        public RenderFragment PrimarySideStats { get; set; }
        [Parameter]
        public RenderFragment SecondarySideStats { get; set; }

        /// <summary>
        /// Emits no wrapper element, only up to three sibling roots, each skipped when its
        /// parameter is null, so the hosting container sets the overall layout. Sequence numbers
        /// stay fixed per branch, so a section appearing or disappearing diffs cleanly.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (SideStatsTitle != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-font-Roboto tw-font-bold tw-text-secondary tw-text-sm tw-tracking-widest");
                builder.AddContent(2, SideStatsTitle);
                builder.CloseElement();
            }
            if (PrimarySideStats != null)
            {
                builder.OpenElement(3, "div");
                // The bottom margin here separates the primary group from the secondary group
                // below it.
                builder.AddAttribute(4, "class", "tw-flex tw-flex-col tw-mb-2 tw-space-y-1");
                builder.AddContent(5, PrimarySideStats);
                builder.CloseElement();
            }
            if (SecondarySideStats != null)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "tw-flex tw-flex-col tw-space-y-1");
                builder.AddContent(8, SecondarySideStats);
                builder.CloseElement();
            }
        }
    }
}
