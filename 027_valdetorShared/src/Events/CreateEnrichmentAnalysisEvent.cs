namespace valdetor.Shared.Events;

/// <summary>
/// Asks to create an analysis from an enrichment.
/// </summary>
public class CreateEnrichmentAnalysisEvent
{
    public Guid EnrichmentId { get; set; }
}
