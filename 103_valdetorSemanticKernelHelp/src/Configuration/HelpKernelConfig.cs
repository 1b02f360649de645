namespace valdetor.SemanticKernel.Help.Configuration;

/// <summary>
/// LLM settings of the Help Agent: which provider, model and endpoint it talks to.
/// </summary>
public class HelpKernelConfig
{
    /// <summary>Base URL of the OpenAI-compatible endpoint (used when Provider is OpenAICompatible).</summary>
    public string? ProxyBaseUrl { get; set; }

    public HelpProviderType Provider { get; set; }

    public string ApiKey { get; set; } = string.Empty;

    /// <summary>Model ID, or the Azure deployment name when none is set.</summary>
    public string ModelId { get; set; } = "gpt-4o";

    public string? AzureDeploymentName { get; set; }

    public string? AzureEndpoint { get; set; }

    /// <summary>False for models that reject a custom temperature.</summary>
    public bool SupportsTemperature { get; set; } = true;

    public string? ModelDisplayName { get; set; }

    public string? ProviderName { get; set; }
}
