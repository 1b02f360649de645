/*
 * Renders a popup menu only while the parent-supplied open flag is true, as two sibling elements:
 * a fixed full-viewport layer that catches clicks, and a panel holding the child content, placed
 * by a caller-supplied style. A click on the layer raises the close callback. The component never
 * clears the flag itself, so the parent must set it to false for the menu to disappear.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.DataDesigner.Blazor.Components.Shared;

/// <summary>
/// Context menu popup with click-outside-to-close.
/// Renders a fixed backdrop and positioned menu panel.
/// </summary>
public class MddContextMenu : ComponentBase
{
    /// <summary>
    /// CSS positioning for the menu panel (e.g., "top: 100%; right: 0;" for dropdown-right-aligned).
    /// </summary>
    [Parameter]
    public string PositionStyle { get; set; } = "top: 100%; right: 0;";

    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    private async Task Close()
    {
        await OnClose.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // While closed nothing is emitted, so neither the click-catching layer nor the panel
        // exists in the DOM.
        if (!IsOpen)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-fixed tw-inset-0 tw-z-50");
        // Clicks anywhere outside the panel land on this full-screen layer and go through Close to
        // the parent, and stopPropagation keeps them from bubbling to ancestors.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddEventStopPropagationAttribute(3, "onclick", true);
        builder.CloseElement();

        // The panel is a sibling of the layer, not its child, and comes later in document order at
        // the same z-index, so it sits above the layer and clicks inside it never reach the close
        // handler.
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "tw-absolute tw-z-50 tw-bg-neutral-800 tw-border tw-border-neutral-600 tw-rounded tw-shadow-lg tw-min-w-44 tw-py-1");
        builder.AddAttribute(7, "style", PositionStyle);
        builder.AddContent(8, ChildContent);
        builder.CloseElement();
    }
}
