namespace valdetor.Shared.Events;

/// <summary>
/// Opens or closes the alert dialog of the layout.
/// </summary>
public class ToggleAlertDialogEvent
{
}
