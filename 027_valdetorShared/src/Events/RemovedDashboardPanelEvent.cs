/*
 * Carries the same dashboard, panel and notebook ids as RemoveDashboardPanelEvent.
 */
using System;

namespace valdetor.Shared.Events;

public class RemovedDashboardPanelEvent
{
    public Guid DashboardId { get; set; }
    public Guid PanelId { get; set; }

    public Guid NotebookId { get; set; }
}
