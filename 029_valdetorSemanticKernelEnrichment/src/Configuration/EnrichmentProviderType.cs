namespace valdetor.SemanticKernel.Enrichment.Configuration;

/// <summary>
/// The AI provider type to use for enrichment agents.
/// </summary>
public enum EnrichmentProviderType
{
    /// <summary>
    /// OpenAI API (api.openai.com).
    /// </summary>
    OpenAI,

    /// <summary>
    /// Azure OpenAI Service (*.openai.azure.com).
    /// </summary>
    AzureOpenAI,

    /// <summary>
    /// OpenAI-compatible API (LM Studio, Ollama, etc.).
    /// Uses OpenAI SDK with custom endpoint.
    /// </summary>
    OpenAICompatible
}
