namespace valdetor.Shared.Events;

/// <summary>
/// A dataset attribute view was saved as a new view.
/// </summary>
public class DatasetViewAddedEvent
{
    public Guid DatasetViewId { get; set; }

    public int ViewType { get; set; }
}
