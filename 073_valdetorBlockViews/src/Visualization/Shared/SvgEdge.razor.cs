/*
 * Renders one connection as an SVG group: a stroked, unfilled path, an optional arrowhead
 * referenced by marker id, an optional label at given coordinates and an optional native title
 * tooltip.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Web;

namespace valdetor.BlockViews.Visualization.Shared;

/// <summary>
/// A reusable Blazor component that renders an SVG edge/connection between BPMN nodes.
/// Encapsulates path, marker, and optional label rendering with tooltip support.
/// </summary>
public class SvgEdge : ComponentBase
{
    [Parameter, EditorRequired]
    public string PathData { get; set; } = "";

    [Parameter]
    public string? Color { get; set; }

    [Parameter]
    public double StrokeWidth { get; set; } = 2;

    [Parameter]
    public bool ShowArrow { get; set; } = true;

    [Parameter]
    public string ArrowMarkerId { get; set; } = "arrow-grey";

    [Parameter]
    public string? Label { get; set; }

    [Parameter]
    public double? LabelX { get; set; }

    [Parameter]
    public double? LabelY { get; set; }

    [Parameter]
    public string LabelColor { get; set; } = "#6B7280";

    [Parameter]
    public double LabelFontSize { get; set; } = 10;

    [Parameter]
    public string? TooltipText { get; set; }

    private string ResolvedColor => Color ?? "#9CA3AF";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "g");

        builder.OpenElement(1, "path");
        builder.AddAttribute(2, "d", PathData);
        builder.AddAttribute(3, "stroke", ResolvedColor);
        builder.AddAttribute(4, "stroke-width", FormattableString.Invariant($"{StrokeWidth}"));
        builder.AddAttribute(5, "fill", "none");
        // The marker is looked up by id in the surrounding SVG, so ArrowMarkerId must match a
        // marker defined there; a null value leaves out the marker-end attribute when ShowArrow is
        // false.
        builder.AddAttribute(6, "marker-end", ShowArrow ? $"url(#{ArrowMarkerId})" : null);
        builder.CloseElement();

        // The label is drawn only when it has text and both coordinates are set; a label missing
        // LabelX or LabelY is skipped without notice.
        if (!string.IsNullOrEmpty(Label) && LabelX.HasValue && LabelY.HasValue)
        {
            // This is emitted as a raw markup string, so the label is HTML-encoded to appear as
            // literal text instead of being parsed as SVG markup.
            builder.AddContent(7, (MarkupString)FormattableString.Invariant($"<text x=\"{LabelX.Value}\" y=\"{LabelY.Value}\" text-anchor=\"middle\" dominant-baseline=\"middle\" fill=\"{LabelColor}\" font-size=\"{LabelFontSize}\">{HttpUtility.HtmlEncode(Label)}</text>"));
        }

        if (!string.IsNullOrEmpty(TooltipText))
        {
            builder.OpenElement(8, "title");
            builder.AddContent(9, TooltipText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
