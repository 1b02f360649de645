/*
 * Renders one headline statistic as three stacked lines: a title, a large main value and a faded
 * subtext. Each line's text size is set by a parameter that is appended to a text-size utility
 * class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.CalculatorViews.WhatIf
{
    public class WhatIfPrimarySideStats : ComponentBase
    {
        [Parameter]
        public string Title { get; set; }

        [Parameter]
        public string MainText { get; set; }

        [Parameter]
        public string SubText { get; set; }

        /// <summary>
        /// Each size parameter is a class suffix, not a full class: the default base becomes
        /// tw-text-base and 4xl becomes tw-text-4xl, so only suffixes the stylesheet defines have
        /// an effect.
        /// </summary>
        [Parameter]
        public string TitleSize { get; set; } = "base";

        [Parameter]
        public string MainTextSize { get; set; } = "4xl";

        [Parameter]
        public string SubTextSize { get; set; } = "xs";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // All three inner divs are emitted on every render, even when their text parameter is
            // null, so each row keeps its position.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-mb-2");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-font-Poppins tw-font-light tw-text-secondary tw-text-" + TitleSize);
            builder.AddContent(4, Title);
            builder.CloseElement();
            builder.AddMarkupContent(5, "\r\n    ");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-font-Poppins tw-font-normal tw-text-secondary tw-text-" + MainTextSize);
            builder.AddContent(8, MainText);
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n    ");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-font-Roboto tw-font-normal tw-text-secondary tw-text-opacity-60 tw-text-" + SubTextSize);
            builder.AddContent(12, SubText);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
