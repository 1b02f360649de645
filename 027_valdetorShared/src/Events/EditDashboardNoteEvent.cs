namespace valdetor.Shared.Events;

/// <summary>
/// Asks to edit a note panel of a dashboard.
/// </summary>
public class EditDashboardNoteEvent
{
    public Guid DashboardId { get; set; }

    public Guid PanelId { get; set; }

    public Guid? NotebookId { get; set; }
}
