/*
 * Empty event type whose publication is the whole signal to subscribers.
 */
namespace valdetor.Shared.Events;

public class UpdateProcessMapEvent
{
}
