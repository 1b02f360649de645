/*
 * Renders a silent activity as a light grey, dashed rounded rectangle at X,Y, with a fixed italic
 * "t" centered inside and a title tooltip that always renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.BlockViews.Visualization.Shared;

/// <summary>
/// A reusable Blazor component that renders a BPMN tau (silent) activity as an SVG group.
/// Renders a dashed rectangle with an italic label to represent silent/invisible activities.
/// </summary>
public class SvgTauActivity : ComponentBase
{
    [Parameter]
    public double X { get; set; }

    [Parameter]
    public double Y { get; set; }

    [Parameter]
    public double Width { get; set; } = 100;

    [Parameter]
    public double Height { get; set; } = 30;

    [Parameter]
    public double CornerRadius { get; set; } = 4;

    /// <summary>
    /// This tooltip has a default text and no emptiness check guards the title element below, so an
    /// empty value still produces an empty title.
    /// </summary>
    [Parameter]
    public string TooltipText { get; set; } = "Silent transition (tau)";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "g");
        // The rect and text below use coordinates relative to this translate, so the label sits at
        // half the width and height: Width 100 and Height 30 put it at 50,15.
        builder.AddAttribute(1, "transform", $"translate({X},{Y})");

        builder.OpenElement(2, "rect");
        builder.AddAttribute(3, "width", Width);
        builder.AddAttribute(4, "height", Height);
        builder.AddAttribute(5, "rx", CornerRadius);
        builder.AddAttribute(6, "ry", CornerRadius);
        builder.AddAttribute(7, "fill", "#F3F4F6");
        builder.AddAttribute(8, "stroke", "#9CA3AF");
        builder.AddAttribute(9, "stroke-width", "1");
        // A dash pattern of 4 units drawn and 2 units of gap gives the dashed outline.
        builder.AddAttribute(10, "stroke-dasharray", "4,2");
        builder.CloseElement();

        builder.OpenElement(12, "text");
        builder.AddAttribute(13, "x", Width / 2);
        builder.AddAttribute(14, "y", Height / 2);
        builder.AddAttribute(15, "text-anchor", "middle");
        builder.AddAttribute(16, "dominant-baseline", "middle");
        builder.AddAttribute(17, "fill", "#9CA3AF");
        builder.AddAttribute(18, "font-size", "12");
        builder.AddAttribute(19, "font-style", "italic");
        builder.AddContent(20, "t");
        builder.CloseElement();

        builder.OpenElement(22, "title");
        builder.AddContent(23, TooltipText);
        builder.CloseElement();

        builder.CloseElement();
    }
}
