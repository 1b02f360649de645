namespace valdetor.Shared.Events;

/// <summary>
/// Opens or closes the terms of service dialog of the layout.
/// </summary>
public class ToggleTermsOfServiceDialogEvent
{
}
