/*
 * Renders one numeric field for a what-if form: a symbol, a text input showing Value, and a unit
 * caption. It follows the Value/ValueChanged pair that Blazor's @bind-Value convention expects, so
 * a parent can bind a double both ways. Edits go from the input's change event into
 * HandleOnValueChanged, which parses the text and sends the number back through ValueChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.CalculatorViews.WhatIf;

public class WhatIfInput : ComponentBase
{
    [Parameter]
    public string Title { get; set; }

    [Parameter]
    public string Symbol { get; set; }

    [Parameter]
    public double Value { get; set; }

    [Parameter]
    public string Unit { get; set; }

    [Parameter]
    public EventCallback<double> ValueChanged { get; set; }

    /// <summary>
    /// The DOM change event fires on blur or Enter, not on each keystroke. Value is set locally
    /// before notifying, so the field keeps the parsed number even if the parent does not rebind.
    /// Empty or non-numeric text is ignored, and then ValueChanged is not raised.
    /// </summary>
    private async Task HandleOnValueChanged(ChangeEventArgs args)
    {
        // Parsing follows the current culture's number format. A failed parse leaves Value
        // unchanged.
        if (!Double.TryParse(args.Value?.ToString(), out var parsed))
        {
            return;
        }
        Value = parsed;
        // If no delegate is bound, InvokeAsync on a default EventCallback completes without doing
        // anything, so the component also works unbound.
        await ValueChanged.InvokeAsync(Value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-p-2 tw-w-1/2 tw-pr-4 tw-justify-center");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "tw-font-Roboto tw-font-normal tw-text-md tw-text-primary tw-flex tw-justify-between tw-space-x-2");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "tw-text-primary tw-text-md tw-bg-containerwrapper tw-bg-opacity-0 tw-font-bold tw-flex tw-flex-1");
        __builder.OpenElement(6, "span");
        __builder.AddContent(7, Symbol);
        __builder.CloseElement();
        __builder.AddMarkupContent(8, "\r\n            ");
        __builder.OpenElement(9, "input");
        __builder.AddAttribute(10, "type", "text");
        __builder.AddAttribute(11, "class", "tw-bg-containerwrapper tw-bg-opacity-0 tw-w-12 tw-font-bold tw-w-full");
        // The callback is created with this component as receiver, so the component re-renders
        // after the handler finishes and the input shows the parsed Value.
        __builder.AddAttribute(12, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ChangeEventArgs>(this, new System.Func<ChangeEventArgs, Task>(HandleOnValueChanged)));
        // When a parent re-render passes a different Value, it replaces the one set locally,
        // because parameters are applied again on each parent render.
        __builder.AddAttribute(13, "value", Value);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(14, "\r\n        ");
        __builder.OpenElement(15, "span");
        __builder.AddAttribute(16, "class", "tw-font-Roboto tw-font-normal tw-text-xs tw-text-tertiary/75 tw-self-center");
        __builder.AddContent(17, Unit);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
