using System;

namespace valdetor.Shared.Events;

/// <summary>
/// Event to trigger the rebuild of a dashboard thumbnail
/// </summary>
public class TriggerUpdateDashboardThumbnailEvent
{
    /// <summary>
    /// Dashboard whose thumbnail should be rebuilt.
    /// </summary>
    public Guid DashboardId { get; set; }
}
