/*
 * Renders a form for a what-if panel. An optional row of up to two caption columns sits above a
 * tinted strip, and that strip holds the caller's Inputs fragment next to an Apply button. The
 * button has no type attribute, so inside the form it acts as a submit button. Pressing it, or
 * Enter in a field, raises the form's submit event, which calls OnSubmit. Parameters are read only
 * while rendering, and no state is kept between renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.CalculatorViews.WhatIf;

public class WhatIfFooter : ComponentBase
{
    [Parameter]
    public Action OnSubmit { get; set; }

    [Parameter]
    public RenderFragment Inputs { get; set; }

    [Parameter]
    public string LabelOne { get; set; }
    [Parameter]
    public string LabelTwo { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "form");
        // The Action is wrapped in an EventCallback with this component as receiver, so the
        // component re-renders after OnSubmit runs.
        __builder.AddAttribute(1, "onsubmit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<EventArgs>(this, OnSubmit));
        __builder.AddAttribute(2, "class", "tw-flex tw-flex-col tw-w-3/4");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "tw-flex tw-flex-1");
        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "tw-flex tw-flex-1 tw-space-x-2");
        // A null label leaves its column out, which moves LabelTwo into the first slot when only
        // LabelOne is null. An empty string still renders an empty column that keeps its width.
        if (this.LabelOne != null)
        {
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "tw-flex tw-flex-col tw-p-2 tw-w-1/2 tw-pr-4");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary");
            __builder.AddContent(11, LabelOne);
            __builder.CloseElement();
            __builder.CloseElement();
        }


        if (this.LabelTwo != null)
        {
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "tw-flex tw-flex-col tw-p-2 tw-w-1/2 tw-pr-4");
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary");
            __builder.AddContent(16, LabelTwo);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.CloseElement();
        // This fixed-width empty spacer closes the label row, so the caption columns do not
        // stretch across the full width of the form.
        __builder.AddMarkupContent(17, "\r\n        <div class=\"tw-w-52\"></div>");
        __builder.CloseElement();
        __builder.AddMarkupContent(18, "\r\n    ");
        __builder.OpenElement(19, "div");
        __builder.AddAttribute(20, "class", "tw-flex tw-bg-containerwrapper tw-bg-opacity-20 tw-rounded-lg tw-p-1 tw-px-3 tw-divide-x");
        __builder.OpenElement(21, "div");
        __builder.AddAttribute(22, "class", "tw-flex tw-divide-x tw-flex-1");
        __builder.AddContent(23, Inputs);
        __builder.CloseElement();
        __builder.AddMarkupContent(24, "\r\n        ");
        __builder.AddMarkupContent(25, "<div class=\"tw-pl-2\"><button class=\"tw-bg-primary tw-text-white tw-p-3 tw-font-Poppins tw-rounded-lg tw-w-48 tw-text-xs\">Apply</button></div>");       
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
