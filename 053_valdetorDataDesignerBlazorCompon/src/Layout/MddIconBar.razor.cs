/*
 * Draws a fixed-width vertical toolbar with three icon buttons: Home, then a divider, then
 * Databases and Data Sources. Each button does no work of its own. It forwards the click to the
 * matching callback that the parent component supplies, so the parent decides what navigation or
 * panel change happens.
 */
using valdetor.DataDesigner.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.DataDesigner.Blazor.Components.Layout;

/// <summary>
/// Icon bar component - 40px wide vertical toolbar on the left
/// </summary>
public class MddIconBar : ComponentBase
{
    /// <summary>
    /// All three buttons use this style string, so editing it restyles every button in the bar at
    /// once.
    /// </summary>
    private const string IconButtonClass = "tw-text-neutral-400 hover:tw-text-neutral-100 tw-p-1.5 tw-rounded hover:tw-bg-neutral-700 tw-transition-colors";

    [Parameter]
    public EventCallback OnHome { get; set; }

    [Parameter]
    public EventCallback OnDatabases { get; set; }

    [Parameter]
    public EventCallback OnDataSources { get; set; }

    [Inject]
    private MddProjectState ProjectState { get; set; } = null!;

    /// <summary>
    /// The sequence numbers 0–21 are literal constants in source order, and Blazor's diffing uses
    /// them to match frames between renders. Keep each one unique and fixed when adding or moving
    /// elements.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-items-center tw-py-3 tw-px-1 tw-gap-3 tw-bg-neutral-800 tw-border-r tw-border-neutral-700 tw-flex-shrink-0");
        // The inline width pins the bar at 40px. Together with the flex-shrink-0 class, this stops
        // the bar from squeezing when neighbouring content grows.
        builder.AddAttribute(2, "style", "width: 40px;");

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "title", "Home");
        builder.AddAttribute(5, "aria-label", "Go to home");
        builder.AddAttribute(6, "class", IconButtonClass);
        // Passing `this` as receiver makes this component re-render after the parent callback
        // runs. An unset OnHome is a default EventCallback, and clicking it does nothing.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnHome));
        builder.AddMarkupContent(8, "<i class=\"fas fa-home tw-text-base\"></i>");
        builder.CloseElement();

        // Markup-only separator that visually splits Home from the two data-related buttons.
        builder.AddMarkupContent(9, "<div class=\"tw-border-t tw-border-neutral-700 tw-w-full\"></div>");

        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "title", "Databases");
        builder.AddAttribute(12, "aria-label", "View databases");
        builder.AddAttribute(13, "class", IconButtonClass);
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDatabases));
        builder.AddMarkupContent(15, "<i class=\"fas fa-database tw-text-base\"></i>");
        builder.CloseElement();

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "title", "Data Sources");
        builder.AddAttribute(18, "aria-label", "View data sources");
        builder.AddAttribute(19, "class", IconButtonClass);
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDataSources));
        builder.AddMarkupContent(21, "<i class=\"fas fa-link tw-text-base\"></i>");
        builder.CloseElement();

        builder.CloseElement();
    }
}
