namespace valdetor.Shared.Events;

/// <summary>
/// Asks to edit a panel of a dashboard.
/// </summary>
public class EditDashbaordPanelEvent
{
    public Guid DashboardId { get; set; }

    public Guid PanelId { get; set; }

    public Guid? NotebookId { get; set; }
}
