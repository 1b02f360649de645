using valdetor.Engine.Blocks;

namespace valdetor.Shared.Events;

/// <summary>
/// Opens the dashboard selector for a panel.
/// </summary>
public class OpenDashboardSelectorEvent
{
    public DashboardPanelBase PanelBase { get; set; }
}
