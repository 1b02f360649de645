/*
 * Renders one statistic card: a bold header, a lighter subheader, a main value with an optional
 * extra value beside it, and a small subvalue line underneath. Colours, opacity and the two text
 * sizes come in as bare suffixes and are joined onto prefixed class names at render time. The
 * caller therefore passes names such as "primary" rather than full classes. Nothing is computed or
 * stored, and every render rebuilds the markup from the current parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.CalculatorViews.WhatIf;

public class WhatIfHeaderStats : ComponentBase
{
    [Parameter]
    public string Header { get; set; }

    [Parameter]
    public string SubHeader { get; set; }

    [Parameter]
    public string Value { get; set; }

    [Parameter]
    public string SubValue { get; set; }

    [Parameter]
    public string TextColor { get; set; }

    [Parameter]
    public string BackgroundColor { get; set; }

    [Parameter]
    public string BgOpacity { get; set; }

    [Parameter]
    public string? AdditionalValue { get; set; }

    [Parameter]
    public string ValueTextSize { get; set; } = "2xl";

    [Parameter]
    public string SubHeaderTextSize { get; set; } = "sm";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // For example, BackgroundColor "primary" and BgOpacity "20" give "tw-bg-primary
        // tw-bg-opacity-20". A null part leaves a bare prefix such as "tw-bg-" in the class list.
        __builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-content-start tw-bg-" + BackgroundColor + " tw-bg-opacity-" + BgOpacity + " tw-rounded-lg tw-px-4 tw-py-2 tw-w-1/4");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "tw-text-xs tw-text-" + TextColor + " tw-font-bold tw-font-Poppins");
        __builder.AddContent(4, Header);
        __builder.CloseElement();
        __builder.AddMarkupContent(5, "\r\n    ");
        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "tw-text-" + TextColor + " tw-text-" + SubHeaderTextSize + " tw-font-Poppins tw-font-light tracking-wide");
        __builder.AddContent(8, SubHeader);
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\r\n    ");
        __builder.OpenElement(10, "div");
        __builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-space-x-2");
        __builder.OpenElement(12, "div");
        // ValueTextSize defaults to "2xl", which gives "tw-text-2xl" for the main figure unless
        // the caller passes another size.
        __builder.AddAttribute(13, "class", "tw-text-" + TextColor + " tw-text-" + ValueTextSize + " tw-font-Poppins tw-font-semibold");
        __builder.AddContent(14, Value);
        __builder.CloseElement();
        // Null and empty both skip the extra value, so the row then holds only the main value.
        if (!string.IsNullOrEmpty(AdditionalValue))
        {
            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "tw-text-" + TextColor + " tw-text-sm tw-font-Poppins tw-font-semibold");
            __builder.AddContent(17, AdditionalValue);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(18, "\r\n    ");
        __builder.OpenElement(19, "div");
        __builder.AddAttribute(20, "class", "tw-text-" + TextColor + " tw-text-xs");
        __builder.AddContent(21, SubValue);
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
