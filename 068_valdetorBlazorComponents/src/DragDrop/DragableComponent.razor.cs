/*
 * Wraps child content in a draggable inline div. Its dragstart handler records Data and Zone in
 * the injected DragAndDropService, where a drop target later reads them. Data must be set, or
 * starting a drag throws.
 */
#nullable disable
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
namespace valdetor.Blazor.Components.DragDrop;

public class DragableComponent : ComponentBase
{
    [Parameter]
    public RenderFragment ChildContent { get; set; }
    [Inject]
    public required DragAndDropService service { get; set; }
    [Parameter]
    public object Data { get; set; }
    [Parameter]
    public string Zone { get; set; } = string.Empty;

    protected override void OnInitialized()
    {
        base.OnInitialized();
    }

    void OnDragStart()
    {

        ArgumentNullException.ThrowIfNull(service, nameof(service));
        ArgumentNullException.ThrowIfNull(Data, nameof(Data));

        // A blank or whitespace Zone is stored as the empty string, so it matches only targets
        // whose Zone is also empty, which is their default.
        if (string.IsNullOrWhiteSpace(Zone))
        {
            service.StartDrag(Data, string.Empty);
        }
        else
        {
            service.StartDrag(Data, Zone);
        }
        Console.WriteLine("guid of service is: " + service.guid);

    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "draggable", "true");
        // The handler ignores the DragEventArgs. Binding through EventCallback also makes this
        // component re-render after the drag starts.
        builder.AddAttribute(2, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, OnDragStart));
        builder.AddAttribute(3, "style", "cursor: pointer; display: inline");
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}
