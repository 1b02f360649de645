namespace valdetor.SemanticKernel.Enrichment.Agents;

/// <summary>
/// Identifies the type of specialized enrichment agent.
/// </summary>
public enum EnrichmentAgentType
{
    /// <summary>
    /// Explores data to understand columns, activities, and enrichment opportunities.
    /// </summary>
    DataExplorer,

    /// <summary>
    /// Builds enrichments by adding, removing, and managing enrichment operators.
    /// </summary>
    Builder,

    /// <summary>
    /// Explains enrichment concepts and provides guidance on using the tool.
    /// </summary>
    Help,

    /// <summary>
    /// Unknown or unrecognized agent type.
    /// </summary>
    Unknown
}
