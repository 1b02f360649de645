namespace valdetor.SemanticKernel.Actions.Configuration
{
    /// <summary>
    /// Configuration for Actions Semantic Kernel setup.
    /// </summary>
    public class ActionsKernelConfig
    {
        /// <summary>
        /// Base URL for the valdetor LLM gateway.
        /// </summary>
        public string? ProxyBaseUrl { get; set; }

        /// <summary>
        /// Type of AI provider
        /// </summary>
        public ActionsProviderType Provider { get; set; }

        /// <summary>
        /// API key for authentication.
        /// </summary>
        public string ApiKey { get; set; } = string.Empty;

        /// <summary>
        /// Model ID or deployment name
        /// </summary>
        public string ModelId { get; set; } = "gpt-4o";

        /// <summary>
        /// Azure deployment name (for Azure OpenAI provider)
        /// </summary>
        public string? AzureDeploymentName { get; set; }

        /// <summary>
        /// Azure endpoint URL (for Azure OpenAI provider)
        /// </summary>
        public string? AzureEndpoint { get; set; }

        /// <summary>
        /// Whether the model supports custom temperature
        /// </summary>
        public bool SupportsTemperature { get; set; } = true;

        /// <summary>
        /// Model display name
        /// </summary>
        public string? ModelDisplayName { get; set; }

        /// <summary>
        /// Provider name
        /// </summary>
        public string? ProviderName { get; set; }
    }
}
