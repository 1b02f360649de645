/*
 * Empty event type with no data, so publishing it is the whole signal.
 */
namespace valdetor.Shared.Events;

public class RefreshFooterEvent
{
}
