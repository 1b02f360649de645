/*
 * Renders a start or end event as a circle, green for start and red for end, with end events
 * getting an inner white ring, plus an optional caption under the circle and an optional title
 * tooltip. No translate transform is used: CenterX and CenterY are written straight into each
 * element as absolute coordinates.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Web;

namespace valdetor.BlockViews.Visualization.Shared;

/// <summary>
/// A reusable Blazor component that renders BPMN start or end events as an SVG group.
/// Start events are rendered as filled circles, end events as filled circles with an inner white ring.
/// </summary>
public class SvgStartEndEvent : ComponentBase
{
    [Parameter]
    public double CenterX { get; set; }

    [Parameter]
    public double CenterY { get; set; }

    [Parameter]
    public double Radius { get; set; } = 15;

    [Parameter]
    public bool IsStart { get; set; } = true;

    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public bool ShowLabel { get; set; } = true;

    [Parameter]
    public string? TooltipText { get; set; }

    private string EventColor => IsStart ? "#10B981" : "#EF4444";
    /// <summary>
    /// A null Label falls back to "Start" or "End"; an empty string is kept and renders an empty
    /// caption.
    /// </summary>
    private string DisplayLabel => Label ?? (IsStart ? "Start" : "End");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "g");

        builder.OpenElement(1, "circle");
        builder.AddAttribute(2, "cx", FormattableString.Invariant($"{CenterX}"));
        builder.AddAttribute(3, "cy", FormattableString.Invariant($"{CenterY}"));
        builder.AddAttribute(4, "r", FormattableString.Invariant($"{Radius}"));
        builder.AddAttribute(5, "fill", EventColor);
        builder.AddAttribute(6, "stroke", EventColor);
        builder.AddAttribute(7, "stroke-width", "2");
        builder.CloseElement();

        if (!IsStart)
        {
            builder.OpenElement(8, "circle");
            builder.AddAttribute(9, "cx", FormattableString.Invariant($"{CenterX}"));
            builder.AddAttribute(10, "cy", FormattableString.Invariant($"{CenterY}"));
            // The ring is inset 4 units from the outer edge: Radius 15 gives an inner radius of
            // 11.
            builder.AddAttribute(11, "r", FormattableString.Invariant($"{Radius - 4}"));
            builder.AddAttribute(12, "fill", "none");
            builder.AddAttribute(13, "stroke", "white");
            builder.AddAttribute(14, "stroke-width", "2");
            builder.CloseElement();
        }

        if (ShowLabel)
        {
            // The caption sits 14 units below the circle's bottom edge, so CenterY 50 with Radius
            // 15 gives y = 79; because it is raw markup, the label is HTML-encoded so it shows
            // literally.
            builder.AddContent(15, (MarkupString)FormattableString.Invariant($"<text x=\"{CenterX}\" y=\"{CenterY + Radius + 14}\" text-anchor=\"middle\" fill=\"#6B7280\" font-size=\"10\">{HttpUtility.HtmlEncode(DisplayLabel)}</text>"));
        }

        if (!string.IsNullOrEmpty(TooltipText))
        {
            builder.OpenElement(16, "title");
            builder.AddContent(17, TooltipText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
