namespace valdetor.Shared.Events;

/// <summary>
/// The chart of a dashboard panel finished loading.
/// </summary>
public class ChartLoadedEvent
{
    public Guid PanelId { get; set; }
}
