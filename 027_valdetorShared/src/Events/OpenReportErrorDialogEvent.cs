/*
 * Empty event type that carries no data, so publishing it is the whole signal.
 */
namespace valdetor.Shared.Events;

public class OpenReportErrorDialogEvent
{
}
