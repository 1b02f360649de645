/*
 * Renders a tooltip box at absolute pixel coordinates, followed by the main content it belongs to.
 * The box always stays in the markup; Visible only switches a CSS visibility class, and XPosition
 * and YPosition become the left and top offsets.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Shared.Components.Tooltip
{
    public class ValdetorTooltip : ComponentBase
    {
        [Parameter]
        public RenderFragment MainContent { get; set; }

        [Parameter]
        public RenderFragment ToolTipContent { get; set; }

        [Parameter]
        public string Target { get; set; }

        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public TooltipPosition Position { get; set; }

        [Parameter]
        public double XPosition { get; set; }

        [Parameter]
        public double YPosition { get; set; }

        [Parameter]
        public bool Visible { get; set; }

        /// <summary>
        /// Function transforms the Tooltip position in pixels
        /// </summary>
        /// <returns>Tooltip position in Pixels</returns>
        private string FormatTooltipPosition(double tooltipPosition)
        {
            // Invariant culture keeps the decimal point, so 12.5 becomes "12.5px" even where the
            // current culture writes "12,5".
            return tooltipPosition.ToString(CultureInfo.InvariantCulture) + "px";
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-absolute tw-border tw-rounded-lg " + (Visible ? "tw-visible" : "tw-invisible"));
            // The z-index is the largest 32-bit integer, so the box stacks above other elements in
            // the same stacking context.
            builder.AddAttribute(2, "style", $"left:{FormatTooltipPosition(XPosition)}; top:{FormatTooltipPosition(YPosition)}; z-index:2147483647");
            builder.AddContent(3, ToolTipContent);
            builder.CloseElement();
            // MainContent is rendered as a sibling after the box, not inside it.
            builder.AddContent(4, MainContent);
        }
    }
}
