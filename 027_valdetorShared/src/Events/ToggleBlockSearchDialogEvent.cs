namespace valdetor.Shared.Events;

/// <summary>
/// Opens or closes the block search dialog of the layout.
/// </summary>
public class ToggleBlockSearchDialogEvent
{
}
