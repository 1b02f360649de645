/*
 * Event payload carrying one DashboardPanelBase instance to its subscribers.
 */
using valdetor.Engine.Blocks;

namespace valdetor.Shared.Events;

public class RefreshDashboardPanelEvent
{
    public DashboardPanelBase Panel { get; set; }
}
