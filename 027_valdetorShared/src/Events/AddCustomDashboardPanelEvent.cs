using valdetor.Engine.Blocks;

namespace valdetor.Shared.Events;

/// <summary>
/// Asks to add a panel made by the user (a note) to a dashboard.
/// </summary>
public class AddCustomDashboardPanelEvent
{
    public Guid DashboardId { get; set; }

    public DashboardPanelBase DashboardPanel { get; set; }
}
