namespace valdetor.Shared.Events;

/// <summary>
/// The user confirmed the confirmation dialog; the component that asked for it applies its changes.
/// </summary>
public class ConfirmationDialogOnConfirmedEvent
{
}
