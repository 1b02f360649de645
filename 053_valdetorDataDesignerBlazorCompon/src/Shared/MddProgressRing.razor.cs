using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.DataDesigner.Blazor.Components.Shared
{
    /// <summary>
    /// MDD Progress Ring - SVG circular spinner.
    /// Uses tw-animate-spin for CSS animation.
    /// </summary>
    public class MddProgressRing : ComponentBase
    {
        /// <summary>
        /// Additional CSS classes to apply to the spinner.
        /// </summary>
        [Parameter]
        public string CssClass { get; set; } = "";

        /// <summary>
        /// Size of the spinner in pixels. Default is 20.
        /// </summary>
        [Parameter]
        public int Size { get; set; } = 20;

        /// <summary>
        /// Written as unitless SVG width and height, which means pixels. For example, 16 gives
        /// width="16".
        /// </summary>
        private string SizePx => $"{Size}";

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // The parent's CssClass follows the fixed class. An empty value leaves a harmless
            // trailing space.
            __builder.AddAttribute(1, "class", "mdd-spinner " + CssClass);
            // role status with a label lets screen readers announce the loading state.
            __builder.AddAttribute(2, "role", "status");
            __builder.AddAttribute(3, "aria-label", "Loading");

            // SVG spinner
            __builder.OpenElement(4, "svg");
            // The 24-unit viewBox is scaled to Size. The radius-10 circle with a stroke of 3
            // reaches 11.5 units from the centre, inside the 12 available.
            __builder.AddAttribute(5, "viewBox", "0 0 24 24");
            __builder.AddAttribute(6, "xmlns", "http://www.w3.org/2000/svg");
            // The whole svg rotates. The path is a quarter arc from the top (12,2) to the right
            // (22,12) over a faded full track, both in currentColor, so the text colour sets the
            // colour.
            __builder.AddAttribute(7, "class", "tw-animate-spin");
            __builder.AddAttribute(8, "width", SizePx);
            __builder.AddAttribute(9, "height", SizePx);

            // Background circle (full track, faded)
            __builder.AddMarkupContent(10, "<circle cx=\"12\" cy=\"12\" r=\"10\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"3\" opacity=\"0.25\"></circle>\r\n        <path d=\"M12 2a10 10 0 0 1 10 10\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"3\" stroke-linecap=\"round\"></path>");

            __builder.CloseElement(); // svg

            __builder.CloseElement(); // div
        }
    }
}
