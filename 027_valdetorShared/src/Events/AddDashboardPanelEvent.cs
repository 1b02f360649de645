using valdetor.Engine.Blocks;

namespace valdetor.Shared.Events;

/// <summary>
/// Asks to add a notebook's block to a dashboard as a panel.
/// </summary>
public class AddDashboardPanelEvent
{
    public Guid DashboardId { get; set; }

    public DashboardBlock DashboardBlock { get; set; }
}
