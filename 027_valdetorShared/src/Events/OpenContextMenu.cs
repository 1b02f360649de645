using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Shared.Events;

/// <summary>
/// Opens a context menu with this content where the mouse was clicked.
/// </summary>
public class OpenContextMenu
{
    public RenderFragment Component { get; set; }

    public MouseEventArgs MouseEvent { get; set; }

    public double ElementWidth { get; set; }
}
