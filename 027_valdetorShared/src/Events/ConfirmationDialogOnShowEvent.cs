namespace valdetor.Shared.Events;

/// <summary>
/// Asks the layout to open the confirmation dialog with this title and body.
/// </summary>
public class ConfirmationDialogOnShowEvent
{
    public string Title { get; set; }

    public string Body { get; set; }

    public bool CloseDialogOnConfirmation { get; set; }
}
