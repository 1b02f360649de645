/*
 * Event payload with the same two fields as ShowPopUpEvent, a PopupPosition and a RenderFragment,
 * in a separate type.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Super.Components.Popup;

namespace valdetor.Shared.Events;

public class ShowProcessMapPopUpEvent
{
    public PopupPosition Position { get; set; }

    public RenderFragment Component { get; set; }
}
