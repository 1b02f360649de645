namespace valdetor.Shared.Events;

/// <summary>
/// Opens or closes the block error dialog of the layout.
/// </summary>
public class ToggleBlockErrorDialogEvent
{
}
