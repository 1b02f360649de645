namespace valdetor.SemanticKernel.PiInfo.Configuration;

/// <summary>
/// Supported LLM provider types for the PI-Info agent.
/// </summary>
public enum PiInfoProviderType
{
    /// <summary>OpenAI API.</summary>
    OpenAI,

    /// <summary>Azure OpenAI Service.</summary>
    AzureOpenAI,

    /// <summary>Other OpenAI-compatible API (set by ProxyBaseUrl).</summary>
    OpenAICompatible
}
