namespace valdetor.Shared.Events;

/// <summary>
/// A dataset attribute view was deleted.
/// </summary>
public class DatasetViewDeletedEvent
{
    public string DatasetViewName { get; set; }

    public int ViewType { get; set; }
}
