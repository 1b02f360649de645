namespace valdetor.Shared.Events;

/// <summary>
/// Whether the datasets of an entity (dashboard or notebook) have changes.
/// </summary>
public class DatasetsHasChangesEvent
{
    public List<Guid> DatasetIds { get; set; }

    public Guid? EntityId { get; set; }

    public bool HasChanges { get; set; }
}
