/*
 * Empty event type with no fields, so publishing it is the whole signal.
 */
namespace valdetor.Shared.Events;

public class UpdateValdetorHeaderEvent
{
}
