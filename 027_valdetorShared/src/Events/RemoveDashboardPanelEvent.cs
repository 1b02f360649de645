/*
 * Event payload that identifies a panel by its dashboard, panel and notebook ids.
 */
using System;

namespace valdetor.Shared.Events;

public class RemoveDashboardPanelEvent
{
    public Guid DashboardId{ get; set; }
    public Guid PanelId{ get; set; }
    public Guid NotebookId { get; set; }
}
