namespace valdetor.Shared.Events;

/// <summary>
/// The confirmed changes could not be applied; the dialog shows the message.
/// </summary>
public class ConfirmationDialogOnFailedEvent
{
    public string Message { get; set; }
}
