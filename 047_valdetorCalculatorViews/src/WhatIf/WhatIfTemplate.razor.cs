/*
 * Provides the page skeleton for a what-if view: a menu row, a header row, and a body that fills
 * the remaining height. The body is split into a chart column holding the chart, slider and footer
 * fragments, and a side column holding the stats panel. Every region is a caller-supplied
 * RenderFragment; the component only positions them and sizes the outer box from Height and Width.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.CalculatorViews.WhatIf
{
    public class WhatIfTemplate : ComponentBase
    {
        [Parameter]
        public RenderFragment MenuTemplate { get; set; }
        [Parameter]
        public RenderFragment HeaderTemplate { get; set; }
        [Parameter]
        public RenderFragment ChartTemplate { get; set; }
        [Parameter]
        public RenderFragment SliderTemplate { get; set; }
        [Parameter]
        public RenderFragment SideStatsTemplate { get; set; }
        [Parameter]
        public RenderFragment FooterTemplate { get; set; }
        [Parameter]
        public string Height { get; set; }
        [Parameter]
        public string Width { get; set; }
        [Parameter]
        public string ChartWidth { get; set; } = "3/4";
        [Parameter]
        public bool TakeActionVisible { get; set; }
        [Parameter]
        public EventCallback OnTakeActionClicked { get; set; }

        /// <summary>
        /// Captures any attribute the caller sets that is not a declared parameter, such as an id
        /// or a data attribute, and copies it onto the root div.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> InputAttributes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Splatted before class and style so that those two win: a class or style passed by
            // the caller is replaced, not merged.
            builder.AddMultipleAttributes(1, InputAttributes);
            builder.AddAttribute(2, "class", "tw-flex tw-flex-col tw-space-y-2");
            // The values are inserted verbatim as CSS, so Height 500px and Width 100% give
            // height:500px; width: 100%;.
            builder.AddAttribute(3, "style", "height:" + Height + "; width: " + Width + ";");

            builder.OpenElement(4, "div");
            // justify-between pushes the menu fragment's top-level children to opposite ends of
            // the row.
            builder.AddAttribute(5, "class", "tw-flex tw-justify-between tw-mb-4");
            builder.AddContent(6, MenuTemplate);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n    ");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex tw-space-x-4");
            builder.AddContent(10, HeaderTemplate);
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n    ");

            builder.OpenElement(12, "div");
            // flex-1 lets the body take the height that is left after the menu and header rows.
            builder.AddAttribute(13, "class", "tw-flex tw-space-x-4 tw-flex-1");

            builder.OpenElement(14, "div");
            // ChartWidth is a width-utility suffix: the default 3/4 yields tw-w-3/4, and the
            // flex-1 side column next to it grows into the remaining width.
            builder.AddAttribute(15, "class", "tw-flex tw-flex-col tw-h-full tw-w-" + ChartWidth + " tw-mb-2");
            builder.AddContent(16, ChartTemplate);
            builder.AddMarkupContent(17, "\r\n            ");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-w-full");
            builder.AddContent(20, SliderTemplate);
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n            ");
            builder.AddContent(22, FooterTemplate);
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n        ");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "tw-flex tw-flex-col tw-flex-1");
            builder.OpenElement(26, "div");
            // A tinted, rounded container that gives the side stats fragment its panel background
            // and padding.
            builder.AddAttribute(27, "class", "tw-flex tw-flex-col tw-bg-containerwrapper tw-bg-opacity-10 tw-rounded-lg tw-p-4");
            builder.AddContent(28, SideStatsTemplate);
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n            <div class=\"tw-flex tw-justify-end tw-space-x-2 tw-w-full\"></div>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
