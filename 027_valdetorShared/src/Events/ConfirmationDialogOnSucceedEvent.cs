namespace valdetor.Shared.Events;

/// <summary>
/// The confirmed changes were applied; the dialog shows the message.
/// </summary>
public class ConfirmationDialogOnSucceedEvent
{
    public string Message { get; set; }
}
