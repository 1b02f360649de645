namespace valdetor.Shared.Events;

/// <summary>
/// Opens the alert dialog, filtered to these groups.
/// </summary>
public class OpenAlertDialogEvent
{
    public bool DialogOpened { get; set; }

    public List<Guid> FilterGroupIds { get; set; }
}
