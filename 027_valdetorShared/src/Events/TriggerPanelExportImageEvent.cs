namespace valdetor.Shared.Events;

/// <summary>
/// Asks a dashboard panel to export its image.
/// </summary>
public class TriggerPanelExportImageEvent
{
    public Guid PanelReferenceId { get; set; }
}
