using valdetor.Engine.EnrichmentAPI;

namespace valdetor.Shared.Events;

/// <summary>
/// Event used to trigger the dataset enrichment update if a valdetorNotebook contains a changed version of an enrichment 
/// </summary>
public class RunEnrichmentPipelineEvent
{
    /// <summary>
    /// Changed enrichment whose pipeline should run again for the dataset.
    /// </summary>
    public ValdetorEnrichment Enrichment { get; set; }
}
