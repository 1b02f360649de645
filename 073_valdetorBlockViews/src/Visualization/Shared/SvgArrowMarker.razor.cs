using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.BlockViews.Visualization.Shared;

/// <summary>
/// A reusable Blazor component that renders an SVG arrow marker definition.
/// The arrow head is filled with the given color.
/// </summary>
public class SvgArrowMarker : ComponentBase
{
    [Parameter]
    public string MarkerId { get; set; } = "arrow-grey";

    /// <summary>
    /// The fill color of the arrow head.
    /// </summary>
    [Parameter]
    public string Color { get; set; } = "#9CA3AF";

    /// <summary>
    /// The marker is a definition only; edges reference it by MarkerId, so ids must be unique
    /// within the document.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "marker");
        builder.AddAttribute(1, "id", MarkerId);
        builder.AddAttribute(2, "markerWidth", "10");
        builder.AddAttribute(3, "markerHeight", "7");
        // refX 9 and refY 3.5 place the tip of the 10×7 triangle almost at the path's end point.
        builder.AddAttribute(4, "refX", "9");
        builder.AddAttribute(5, "refY", "3.5");
        builder.AddAttribute(6, "orient", "auto");
        // userSpaceOnUse keeps the arrowhead size fixed, so it does not scale with the edge's
        // stroke width.
        builder.AddAttribute(7, "markerUnits", "userSpaceOnUse");

        builder.OpenElement(8, "polygon");
        builder.AddAttribute(9, "points", "0,0 10,3.5 0,7");
        builder.AddAttribute(10, "fill", Color);
        builder.CloseElement();

        builder.CloseElement();
    }
}
