/*
 * Renders a gateway as a white diamond with a bold symbol in its middle and a title tooltip that
 * is always present. Its position is the diamond's top-left corner, given directly through X and Y
 * or derived from CenterX and CenterY before each render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.BlockViews.Visualization.Shared;

/// <summary>
/// A reusable Blazor component that renders a BPMN gateway (diamond) with its label as an SVG group.
/// Supports exclusive (XOR) and parallel (AND) gateway types with tooltips.
/// </summary>
public class SvgGateway : ComponentBase
{
    [Parameter]
    public double X { get; set; }

    [Parameter]
    public double Y { get; set; }

    [Parameter]
    public double Size { get; set; } = 30;

    [Parameter]
    public double? CenterX { get; set; }

    [Parameter]
    public double? CenterY { get; set; }

    [Parameter]
    public GatewayType Type { get; set; }

    [Parameter]
    public string? CustomTooltipText { get; set; }

    /// <summary>
    /// A center, when given, overrides X or Y on every parameter update: CenterX 100 with Size 30
    /// sets X to 85, so the diamond spans 85 to 115.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (CenterX.HasValue)
        {
            X = CenterX.Value - Size / 2;
        }

        if (CenterY.HasValue)
        {
            Y = CenterY.Value - Size / 2;
        }
    }

    /// <summary>
    /// Only Exclusive gets "X"; every other GatewayType value falls to the parallel "+" symbol, and
    /// the default tooltip below follows the same split.
    /// </summary>
    private string GatewaySymbol => Type switch
    {
        GatewayType.Exclusive => "X",
        _ => "+"
    };

    private string TooltipText => CustomTooltipText ?? (Type switch
    {
        GatewayType.Exclusive => "Exclusive Gateway (XOR) - One path is chosen",
        _ => "Parallel Gateway (AND) - All paths execute concurrently"
    });

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        double half = Size / 2;
        // The four tips are the edge midpoints of a Size-by-Size square: Size 30 gives "15,0 30,15
        // 15,30 0,15", and the symbol text sits at 15,15.
        string points = FormattableString.Invariant($"{half},0 {Size},{half} {half},{Size} 0,{half}");

        builder.OpenElement(0, "g");
        builder.AddAttribute(1, "transform", FormattableString.Invariant($"translate({X},{Y})"));

        builder.OpenElement(2, "polygon");
        builder.AddAttribute(3, "points", points);
        builder.AddAttribute(4, "fill", "white");
        builder.AddAttribute(5, "stroke", "#404040");
        builder.AddAttribute(6, "stroke-width", "2");
        builder.CloseElement();

        builder.OpenElement(8, "text");
        builder.AddAttribute(9, "x", FormattableString.Invariant($"{half}"));
        builder.AddAttribute(10, "y", FormattableString.Invariant($"{half}"));
        builder.AddAttribute(11, "text-anchor", "middle");
        builder.AddAttribute(12, "dominant-baseline", "middle");
        builder.AddAttribute(13, "fill", "#404040");
        builder.AddAttribute(14, "font-size", "14");
        builder.AddAttribute(15, "font-weight", "bold");
        builder.AddContent(16, GatewaySymbol);
        builder.CloseElement();

        builder.OpenElement(18, "title");
        builder.AddContent(19, TooltipText);
        builder.CloseElement();

        builder.CloseElement();
    }
}
