namespace valdetor.Shared.Events;

/// <summary>
/// Asks to clone a panel of a dashboard.
/// </summary>
public class CloneDashboardPanelEvent
{
    public Guid DashboardId { get; set; }

    public Guid PanelId { get; set; }
}
