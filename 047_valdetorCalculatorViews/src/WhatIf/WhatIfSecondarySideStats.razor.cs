/*
 * Renders a smaller title and value pair for secondary statistics, with the value in semibold. The
 * title and value sizes are text-size suffixes appended to a class and default to sm and xl.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.CalculatorViews.WhatIf
{
    public class WhatIfSecondarySideStats : ComponentBase
    {
        [Parameter]
        public string Title { get; set; }
        [Parameter]
        public string Value { get; set; }
        [Parameter]
        public string TitleSize { get; set; } = "sm";
        [Parameter]
        public string ValueSize { get; set; } = "xl";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Font and colour sit on the wrapper and are inherited by both lines, so only weight
            // and size vary per child.
            builder.AddAttribute(1, "class", "tw-font-Poppins tw-text-secondary");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-font-light tw-text-" + TitleSize);
            builder.AddContent(4, Title);
            builder.CloseElement();
            builder.AddMarkupContent(5, "\r\n    ");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-font-semibold tw-text-" + ValueSize + " ");
            builder.AddContent(8, Value);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
