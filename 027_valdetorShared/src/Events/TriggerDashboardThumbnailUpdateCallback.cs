using System;

namespace valdetor.Shared.Events;

/// <summary>
/// Event to trigger the update of the the dashboard chart refresh back to the web component
/// </summary>
public class TriggerDashboardThumbnailUpdateCallback
{
    /// <summary>
    /// Dashboard whose thumbnail refresh is being answered.
    /// </summary>
    public Guid DashboardId { get; set; }
}
