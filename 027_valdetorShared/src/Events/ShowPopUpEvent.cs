/*
 * Event payload pairing a RenderFragment to display with a PopupPosition value.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Super.Components.Popup;

namespace valdetor.Shared.Events;

public class ShowPopUpEvent
{
    public RenderFragment Component { get; set; }

    public PopupPosition Position { get; set; }
}
