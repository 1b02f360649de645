namespace valdetor.Shared.Events;

/// <summary>
/// A dashboard has a new thumbnail.
/// </summary>
public class DashboardThumbnailUpdateEvent
{
    public Guid DashboardId { get; set; }

    public string ThumbnailUrl { get; set; }
}
