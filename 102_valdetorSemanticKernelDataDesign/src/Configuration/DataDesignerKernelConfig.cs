using valdetor.Engine.Llm;

namespace valdetor.SemanticKernel.DataDesigner.Configuration;

/// <summary>
/// LLM settings of the Data Designer agent: provider, model, endpoint and credentials.
/// </summary>
public class DataDesignerKernelConfig
{
    public SemanticKernelProviderType Provider { get; set; }

    public string ModelId { get; set; } = string.Empty;

    public string ApiKey { get; set; } = string.Empty;

    public string? LicenseKey { get; set; }

    /// <summary>Base URL of the proxy (ValdetorProxy provider).</summary>
    public string? ProxyBaseUrl { get; set; }

    public string? AzureEndpoint { get; set; }

    public string? AzureDeploymentName { get; set; }

    public string? ModelDisplayName { get; set; }

    public string? ProviderName { get; set; }

    /// <summary>False for reasoning models, which reject a custom temperature.</summary>
    public bool SupportsTemperature { get; set; } = true;

    /// <summary>Whether the agent gets the ERP knowledge base tools.</summary>
    public bool UseErpKnowledge { get; set; }

    /// <summary>
    /// The local GGUF model; the local path reads no model metadata, so the id is the fixed local one.
    /// </summary>
    public static DataDesignerKernelConfig CreateForLocalLlm() => new()
    {
        Provider = SemanticKernelProviderType.Local,
        ModelId = "local-gguf",
        ProviderName = "LLamaSharp"
    };

    /// <summary>
    /// The valdetor LLM proxy at LlmProxyConfiguration.ProxyApiUrl; the licence key is its credential.
    /// </summary>
    public static DataDesignerKernelConfig CreateForValdetorProxy(string modelId, string licenseKey) => new()
    {
        Provider = SemanticKernelProviderType.ValdetorProxy,
        ModelId = modelId,
        ApiKey = licenseKey,
        LicenseKey = licenseKey,
        ProxyBaseUrl = LlmProxyConfiguration.ProxyApiUrl,
        ProviderName = "valdetor Proxy"
    };
}
