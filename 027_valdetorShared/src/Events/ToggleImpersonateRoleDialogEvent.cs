namespace valdetor.Shared.Events;

/// <summary>
/// Opens or closes the impersonate role dialog of the layout.
/// </summary>
public class ToggleImpersonateRoleDialogEvent
{
}
