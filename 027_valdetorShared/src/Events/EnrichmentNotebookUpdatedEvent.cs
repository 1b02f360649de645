using valdetor.Engine.EnrichmentAPI;

namespace valdetor.Shared.Events;

/// <summary>
/// An enrichment notebook was changed.
/// </summary>
public class EnrichmentNotebookUpdatedEvent
{
    public ValdetorEnrichmentNotebook UpdatedNotebook { get; set; }
}
