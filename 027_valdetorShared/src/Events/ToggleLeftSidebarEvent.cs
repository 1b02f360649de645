/*
 * Event payload with one Collapsed flag that defaults to false.
 */
namespace valdetor.Shared.Events;

public class ToggleLeftSidebarEvent
{
    public bool Collapsed { get; set; } = false;
}
