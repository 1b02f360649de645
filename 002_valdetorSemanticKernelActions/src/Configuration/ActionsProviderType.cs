namespace valdetor.SemanticKernel.Actions.Configuration
{
    /// <summary>
    /// Represents the AI provider type.
    /// </summary>
    public enum ActionsProviderType
    {
        /// <summary>OpenAI direct API.</summary>
        OpenAI,
        /// <summary>Azure OpenAI service.</summary>
        AzureOpenAI,
        /// <summary>OpenAI-compatible provider (e.g., LiteLLM proxy).</summary>
        OpenAICompatible
    }
}
