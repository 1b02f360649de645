/*
 * Empty event type with no fields; publishing it alone notifies subscribers.
 */
namespace valdetor.Shared.Events;
public class UpdatedLogoEvent
{
}
