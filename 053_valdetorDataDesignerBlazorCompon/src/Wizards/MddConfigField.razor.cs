/*
 * Renders one row of a requirements list whose border colour and leading icon come from the
 * filled, confirmed and focus flags passed in. When the row is filled, an edit button forwards
 * clicks to the parent's edit callback. A non-empty value is shown truncated beneath the name,
 * with its full text as a tooltip.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.DataDesigner.Blazor.Components.Wizards;

/// <summary>
/// A single config field in the Requirements panel with status indicator and edit button.
/// </summary>
public class MddConfigField : ComponentBase
{
    [Parameter]
    public string Name { get; set; } = string.Empty;

    [Parameter]
    public string? Value { get; set; }

    [Parameter]
    public bool IsFilled { get; set; }

    [Parameter]
    public bool IsConfirmed { get; set; }

    [Parameter]
    public bool IsCurrentFocus { get; set; }

    [Parameter]
    public EventCallback OnEdit { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Focus takes precedence for the border: a focused row is blue even when it is filled and
        // confirmed. After that, filled and confirmed is green, filled alone is yellow, and
        // anything else is neutral. A row that is confirmed but not filled therefore falls through
        // to neutral.
        var borderClass = IsCurrentFocus ? "tw-border tw-border-blue-700/30"
            : IsFilled && IsConfirmed ? "tw-border tw-border-green-700/30"
            : IsFilled ? "tw-border tw-border-yellow-700/30"
            : "tw-border tw-border-neutral-700";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-mb-3 tw-p-3 tw-rounded tw-bg-neutral-800 " + borderClass);
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-gap-2");
        // Icon precedence differs from the border, because the filled states win over focus. A
        // filled, focused, unconfirmed row therefore shows the yellow pencil inside a blue border.
        if (IsFilled && IsConfirmed)
        {
            builder.AddMarkupContent(6, "<i class=\"fas fa-check tw-text-green-400 tw-text-xs\"></i>");
        }
        else if (IsFilled)
        {
            builder.AddMarkupContent(7, "<i class=\"fas fa-pencil-alt tw-text-yellow-400 tw-text-xs\"></i>");
        }
        else if (IsCurrentFocus)
        {
            builder.AddMarkupContent(8, "<i class=\"fas fa-arrow-right tw-text-blue-400 tw-text-xs\"></i>");
        }
        else
        {
            builder.AddMarkupContent(9, "<i class=\"fas fa-circle tw-text-neutral-600 tw-text-xs\"></i>");
        }
        builder.OpenElement(10, "span");
        // The name is bright when the row is filled or focused, and dimmed otherwise.
        builder.AddAttribute(11, "class", "tw-text-sm " + (IsFilled || IsCurrentFocus ? "tw-text-neutral-200" : "tw-text-neutral-500"));
        builder.AddContent(12, Name);
        builder.CloseElement();
        builder.CloseElement();

        // Unfilled rows get no edit button, so OnEdit can only be raised from a filled row.
        if (IsFilled)
        {
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "class", "tw-text-[10px] tw-text-neutral-500 hover:tw-text-neutral-300 tw-cursor-pointer");
            // The parameterless callback is adapted to the mouse-event signature that onclick
            // expects; the event arguments are not passed on.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnEdit));
            builder.AddAttribute(16, "title", "Edit this field");
            builder.AddMarkupContent(17, "<i class=\"fas fa-pen\"></i>");
            builder.CloseElement();
        }
        builder.CloseElement();

        // A null or empty value renders no line, so callers can pass an empty string to suppress
        // it.
        if (!string.IsNullOrEmpty(Value))
        {
            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "tw-text-xs tw-text-neutral-400 tw-mt-1 tw-ml-5 tw-truncate");
            builder.AddAttribute(20, "title", Value);
            builder.AddContent(21, Value);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
