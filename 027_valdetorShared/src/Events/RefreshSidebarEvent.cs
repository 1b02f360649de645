/*
 * Data-free event type whose publication alone is the signal to subscribers.
 */
namespace valdetor.Shared.Events;

public class RefreshSidebarEvent
{
}
