using valdetor.Engine.Blocks;

namespace valdetor.Shared.Events;

/// <summary>
/// Asks to edit the selector panel of a dashboard.
/// </summary>
public class EditSelectorEvent
{
    public Guid DashboardId { get; set; }

    public Guid PanelId { get; set; }

    public Guid? NotebookId { get; set; }

    public DashboardBlock DashboardBlock { get; set; }
}
