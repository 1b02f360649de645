namespace valdetor.Shared.Events;

/// <summary>
/// Opens the app selector for an entity (notebook or dashboard).
/// </summary>
public class OpenValdetorAppSelectorEvent
{
    public Guid EntityId { get; set; }

    public string EntityTitle { get; set; }

    public byte EntityType { get; set; }
}
