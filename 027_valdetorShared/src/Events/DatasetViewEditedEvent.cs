namespace valdetor.Shared.Events;

/// <summary>
/// A dataset attribute view was changed; DatasetViewName is its name before the change.
/// </summary>
public class DatasetViewEditedEvent
{
    public string DatasetViewName { get; set; }

    public Guid DatasetViewId { get; set; }

    public int ViewType { get; set; }
}
