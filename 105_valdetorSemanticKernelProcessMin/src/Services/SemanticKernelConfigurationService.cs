using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.SemanticKernel.ProcessMining.Configuration;

namespace valdetor.SemanticKernel.ProcessMining.Services;

/// <summary>
/// The kernel settings of a tenant's AI teammates: the agent model its AI settings resolve to (the
/// tenant's own or the server's, as the tenant's AI choice dictates) and the provider hosting it.
/// </summary>
public class SemanticKernelConfigurationService
{
    private readonly ValdetorDbService _dbService;
    private readonly ILogger? _logger;

    public SemanticKernelConfigurationService(ValdetorDbService dbService, ILogger? logger = null)
    {
        _dbService = dbService ?? throw new ArgumentNullException(nameof(dbService));
        _logger = logger;
    }

    /// <summary>
    /// Failures (no AI settings, AI turned off, a database error) come
    /// back as a result with Success false and a message fit to show a person.
    /// </summary>
    public async Task<SemanticKernelConfigurationResult> GetConfigurationAsync(Guid tenantId)
    {
        try
        {
            var providers = _dbService.Database.LlmProviders;
            var resolved = await providers.ResolveAgentProviderAsync(tenantId);
            if (resolved?.Model == null)
                return Failed(await providers.WhyNoAiSettingsAsync(tenantId));

            var model = resolved.Model;
            var provider = resolved.Provider;
            var config = new ProcessMiningKernelConfig
            {
                ModelId = model.ProviderModelName,
                ApiKey = provider.ApiKey ?? string.Empty,
                SupportsTemperature = model.SupportsTemperature,
                ModelDisplayName = model.DisplayName,
                ProviderName = provider.ProviderName
            };

            // Azure takes its endpoint and the deployment; the OpenAI type without a URL is the
            // public API; every other type, or any provider with its own URL, is OpenAI-compatible.
            switch (provider.ProviderType?.ToUpperInvariant())
            {
                case "AZURE":
                case "AZUREOPENAI":
                    config.Provider = SemanticKernelProviderType.AzureOpenAI;
                    config.AzureEndpoint = provider.BaseUrl;
                    config.AzureDeploymentName = model.ProviderModelName;
                    break;
                case "OPENAI" when string.IsNullOrWhiteSpace(provider.BaseUrl):
                    config.Provider = SemanticKernelProviderType.OpenAI;
                    break;
                default:
                    config.Provider = SemanticKernelProviderType.OpenAICompatible;
                    config.ProxyBaseUrl = provider.BaseUrl;
                    break;
            }

            _logger?.LogInformation("AI teammate configuration for tenant {TenantId}: {Model} from {Provider}",
                tenantId, model.DisplayName, provider.ProviderName);

            return new SemanticKernelConfigurationResult
            {
                Success = true,
                Config = config,
                ModelDisplayName = model.DisplayName,
                ProviderName = provider.ProviderName,
                IsCloudMode = resolved.Source == AiSettingsSource.Server
            };
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to load the AI teammate configuration for tenant {TenantId}", tenantId);
            return Failed($"Failed to load the AI configuration: {ex.Message}");
        }
    }

    private static SemanticKernelConfigurationResult Failed(string message) =>
        new() { Success = false, ErrorMessage = message };
}

/// <summary>
/// The outcome of SemanticKernelConfigurationService.GetConfigurationAsync.
/// </summary>
public class SemanticKernelConfigurationResult
{
    public bool Success { get; set; }

    /// <summary>
    /// Set when Success is true.
    /// </summary>
    public ProcessMiningKernelConfig? Config { get; set; }

    public string? ErrorMessage { get; set; }

    public string? ModelDisplayName { get; set; }

    public string? ProviderName { get; set; }

    /// <summary>
    /// True when the model comes from the server's AI settings (valdetor AI), not the tenant's own.
    /// </summary>
    public bool IsCloudMode { get; set; }
}
