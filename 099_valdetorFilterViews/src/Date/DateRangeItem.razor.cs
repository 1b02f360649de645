/*
 * Renders a clickable entry that shows a name above a start–end date pair. A click passes the
 * whole DateRange tuple, not a date computed by this component, to the parent through
 * OnDateRangeSelected. BuildRenderTree draws the markup by hand and wires HandleSelection in as
 * the click handler.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.FilterViews.Date;

public class DateRangeItem : ComponentBase
{
    [Parameter] public string Name { get; set; }
    [Parameter] public (DateTime Start, DateTime End) DateRange { get; set; }
    [Parameter] public EventCallback<(DateTime Start, DateTime End)> OnDateRangeSelected { get; set; }
    /// <summary>
    /// Both dates go through DateTime.ToString with this format, so the default shows a short month
    /// name, a two-digit day and a four-digit year.
    /// </summary>
    [Parameter] public string DateDisplayFormat { get; set; } = "MMM dd, yyyy";

    private async Task HandleSelection()
    {
        await OnDateRangeSelected.InvokeAsync(DateRange);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are constant literals so Blazor's diffing can match nodes between
        // renders; keep them unique and ascending.
        builder.OpenElement(0, "div");
        // Passing this as the receiver makes Blazor re-render this component after the click is
        // handled.
        builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSelection));
        builder.AddAttribute(2, "class", "tw-flex tw-flex-col tw-text-sm tw-cursor-pointer hover:tw-text-headertext-hover hover:tw-font-bold tw-text-headertext tw-p-2");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "tw-font-semibold");
        builder.AddContent(5, Name);
        builder.CloseElement();

        builder.AddMarkupContent(6, "\r\n    ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "tw-text-tiny tw-opacity-75");
        builder.AddContent(9, DateRange.Start.ToString(DateDisplayFormat));
        builder.AddContent(10, " – ");
        builder.AddContent(11, DateRange.End.ToString(DateDisplayFormat));
        builder.CloseElement();

        builder.CloseElement();
    }
}
