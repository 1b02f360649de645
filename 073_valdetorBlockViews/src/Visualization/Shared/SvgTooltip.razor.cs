using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.BlockViews.Visualization.Shared;

/// <summary>
/// A reusable Blazor component that wraps any SVG content with a native SVG title tooltip.
/// Use this component to add tooltips to SVG elements without duplicating tooltip markup.
/// </summary>
public class SvgTooltip : ComponentBase
{
    /// <summary>
    /// The SVG content to wrap with the tooltip.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// The tooltip text to display on hover.
    /// </summary>
    [Parameter]
    public string? TooltipText { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Wrapping everything in a group means the title applies to all child content at once;
        // with empty text no title is added.
        builder.OpenElement(0, "g");
        builder.AddContent(1, ChildContent);

        if (!string.IsNullOrEmpty(TooltipText))
        {
            builder.OpenElement(2, "title");
            builder.AddContent(3, TooltipText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
