/*
 * Holds an optional enrichment, which is null until someone assigns it.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Project;

namespace valdetor.Engine.ConfigurationLanguage
{
    public class ValdetorEnrichmentInfo
    {
        public ValdetorEnrichment? Enrichment { get; set; } = null;
    }
}
