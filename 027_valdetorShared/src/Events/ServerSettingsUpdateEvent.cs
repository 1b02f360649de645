/*
 * Empty event type with no data fields; only its publication carries meaning.
 */
namespace valdetor.Shared.Events;

public class ServerSettingsUpdateEvent
{
}
