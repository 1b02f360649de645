using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.Enrichment.Plugins;

namespace valdetor.SemanticKernel.Enrichment.Agents;

public partial class EnrichmentAgentOrchestrator
{
    partial void AddBuilderPlugin(Kernel kernel)
    {
        kernel.Plugins.AddFromObject(new EnrichmentBuilderPlugin(_context), "EnrichmentBuilder");
    }
}
