namespace valdetor.Shared.Events;

/// <summary>
/// Opens the description of a dashboard panel.
/// </summary>
public class OpenDashboardPanelDescriptionEvent
{
    public string Description { get; set; }

    public string Title { get; set; }
}
