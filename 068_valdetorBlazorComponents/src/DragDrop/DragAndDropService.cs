/*
 * Holds the drag state shared by the components. A source records the dragged object and its zone
 * with StartDrag, and a target checks its own zone with Accepts.
 */
using System;

namespace valdetor.Blazor.Components.DragDrop;

public class DragAndDropService
{
    public string guid = Guid.NewGuid().ToString();
    public object Data { get; set; }
    public string Zone { get; set; } = string.Empty;
    public void StartDrag(object data, string zone)
    {
        Data = data;
        Zone = zone;
    }
    public bool Accepts(string zone)
    {
        return Zone == zone;
    }
}
