/*
 * Event payload with dashboard, panel and notebook ids, the same fields as
 * RemoveDashboardPanelEvent.
 */
using System;

namespace valdetor.Shared.Events;

public class RemoveNotebookDashboardPanelEvent
{
    public Guid DashboardId { get; set; }
    public Guid PanelId { get; set; }

    public Guid NotebookId { get; set; }
}
