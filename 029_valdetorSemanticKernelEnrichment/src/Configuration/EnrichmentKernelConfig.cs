namespace valdetor.SemanticKernel.Enrichment.Configuration;

/// <summary>
/// Holds configuration for the enrichment AI kernel.
/// </summary>
public class EnrichmentKernelConfig
{
	/// <summary>
	/// Gets or sets the proxy base URL.
	/// </summary>
	public string ProxyBaseUrl { get; set; }

	/// <summary>
	/// Gets or sets the LLM model identifier.
	/// </summary>
	public string ModelId { get; set; } = "gpt-4o";

	/// <summary>
	/// Gets or sets the API key for authentication with the proxy.
	/// </summary>
	public string ApiKey { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets the provider type.
	/// </summary>
	public EnrichmentProviderType Provider { get; set; }

	/// <summary>
	/// Gets or sets the Azure deployment name.
	/// </summary>
	public string? AzureDeploymentName { get; set; }

	/// <summary>
	/// Gets or sets the Azure endpoint.
	/// </summary>
	public string? AzureEndpoint { get; set; }

	/// <summary>
	/// Gets or sets the model display name.
	/// </summary>
	public string? ModelDisplayName { get; set; }

	/// <summary>
	/// Gets or sets the supplier/provider name.
	/// </summary>
	public string? ProviderName { get; set; }

	/// <summary>
	/// Gets or sets whether the model supports temperature configuration.
	/// </summary>
	public bool SupportsTemperature { get; set; } = true;
}
