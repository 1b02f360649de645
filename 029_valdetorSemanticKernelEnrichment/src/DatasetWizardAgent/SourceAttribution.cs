namespace valdetor.SemanticKernel.Enrichment.DatasetWizardAgent;

/// <summary>
/// Source attribution for agent-generated content.
/// </summary>
public record SourceAttribution
{
    /// <summary>
    /// Title of the source.
    /// </summary>
    public required string Title { get; init; }

    /// <summary>
    /// URL of the source (optional).
    /// </summary>
    public string? Url { get; init; }

    /// <summary>
    /// Category of the source (e.g., "Industry Data", "Company Website", "Regulation").
    /// </summary>
    public string? Category { get; init; }
}
