/*
 * Wraps child content in a div that accepts drops. The dragover default is prevented so the
 * browser allows a drop there. On drop, the item stored in the shared DragAndDropService goes to
 * the Drop callback, but only when the stored zone equals this component's Zone.
 */
#nullable disable
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.RenderTree;
using Microsoft.AspNetCore.Components.Web;
using System;

namespace valdetor.Blazor.Components.DragDrop;

public class DropTargetComponent : ComponentBase
{
    [Inject]
    public required DragAndDropService dragAndDropService { get; set; }
    [Parameter]
    public RenderFragment ChildContent { get; set; }
    [Parameter]
    public Action<object> Drop { get; set; }

    [Parameter]
    public string Zone { get; set; } = string.Empty;

    private void OnDragOver(DragEventArgs args)
    {
        // The default action is to not accept the dragged item, so have to prevent it
        // Always preventing regardless of zone is safe, becasue we can always decide not to drop later.        
    }

    /// <summary>
    /// Throws if no drag start has recorded data. A drop with no Drop callback, or with a different
    /// zone, is ignored without any error.
    /// </summary>
    void OnDrop()
    {
        ArgumentNullException.ThrowIfNull(dragAndDropService, nameof(dragAndDropService));
        ArgumentNullException.ThrowIfNull(dragAndDropService.Data, nameof(dragAndDropService.Data));

        Console.WriteLine("guid of service is: " + dragAndDropService.guid);

        if (Drop != null)
        {
            if (dragAndDropService.Accepts(Zone))
            {
                Drop(dragAndDropService.Data);
            }
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, OnDrop));
        builder.AddAttribute(2, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, OnDragOver));
        // Prevents dragover's default on the browser side, and that is what makes the div a valid
        // drop target. The C# OnDragOver handler itself does nothing.
        builder.AddEventPreventDefaultAttribute(3, "ondragover", true);
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}
