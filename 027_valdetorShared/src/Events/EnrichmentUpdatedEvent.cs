namespace valdetor.Shared.Events;

/// <summary>
/// An enrichment was changed.
/// </summary>
public class EnrichmentUpdatedEvent
{
    public Guid EnrichmentId { get; set; }
}
