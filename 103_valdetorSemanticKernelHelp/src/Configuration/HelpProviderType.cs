namespace valdetor.SemanticKernel.Help.Configuration;

/// <summary>
/// Supported LLM provider types for the Help Agent
/// </summary>
public enum HelpProviderType
{
    /// <summary>
    /// OpenAI API (api.openai.com)
    /// </summary>
    OpenAI,

    /// <summary>
    /// Azure OpenAI Service
    /// </summary>
    AzureOpenAI,

    /// <summary>
    /// Other OpenAI-compatible API
    /// </summary>
    OpenAICompatible
}
