namespace valdetor.SemanticKernel.PiInfo.Configuration;

/// <summary>
/// PI-Info Semantic Kernel configuration.
/// </summary>
public class PiInfoKernelConfig
{
    /// <summary>Base URL for the valdetor Semantic Kernel proxy</summary>
    public string ProxyBaseUrl { get; set; }

    /// <summary>Model ID for the AI provider</summary>
    public string ModelId { get; set; } = "gpt-4o";

    /// <summary>API key for the AI provider</summary>
    public string ApiKey { get; set; } = string.Empty;

    /// <summary>AI provider type</summary>
    public PiInfoProviderType Provider { get; set; }

    /// <summary>Azure deployment name</summary>
    public string AzureDeploymentName { get; set; } = null;

    /// <summary>Azure endpoint URL</summary>
    public string AzureEndpoint { get; set; } = null;

    /// <summary>Whether the provider supports temperature parameter</summary>
    public bool SupportsTemperature { get; set; } = true;

    /// <summary>Display name for the model</summary>
    public string ModelDisplayName { get; set; } = null;

    /// <summary>Provider display name</summary>
    public string ProviderName { get; set; } = null;

    /// <summary>Web search proxy URL</summary>
    public string WebSearchProxyUrl { get; set; } = null;

    /// <summary>License key</summary>
    public string LicenseKey { get; set; } = null;
}
