/*
 * Works out which copilot assistant, LLM model and provider apply for a tenant by reading rows
 * through ValdetorDbService, and turns the stored provider and model rows into the Engine's
 * LLMConfiguration. Assistant lookup tries a project-specific row first and then a global one.
 * Model lookup tries the assistant's own model first and then the tenant default, which needs a
 * default active provider and a default active model under that provider. Every public async
 * method catches exceptions, logs them through the optional logger and returns null, false or an
 * empty list, so callers must check for these values.
 */
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Llm.Models;
using LLMProviderType = valdetor.Engine.Llm.Models.ProviderType;
using LLMProvider = valdetor.Engine.Llm.Models.LLMProvider;
using LLMModel = valdetor.Engine.Llm.Models.LLMModel;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;

namespace valdetor.Studio.CoPilot.Services
{
    /// <summary>
    /// Model with its provider information for frontend display
    /// </summary>
    public class ModelWithProviderInfo
    {
        /// <summary>
        /// The tenant's model row; GetTenantModelsWithProvidersAsync only puts active models here.
        /// </summary>
        public TblLlmModel Model { get; set; }
        /// <summary>
        /// The active provider whose LlmProviderId matches Model.LlmProviderId;
        /// GetTenantModelsWithProvidersAsync drops any entry where this would be null.
        /// </summary>
        public TblLlmProvider Provider { get; set; }
    }

    /// <summary>
    /// Service for managing LLM configurations from the local database instead of external LLMEngine
    /// Provides assistant-specific model selection with fallback to tenant defaults
    /// </summary>
    public class LlmConfigurationService
    {
        /// <summary>
        /// The only data source; every lookup goes through its Database repositories.
        /// </summary>
        private readonly ValdetorDbService _dbService;
        /// <summary>
        /// May be null, so each log call uses the null-conditional operator.
        /// </summary>
        private readonly ILogger<LlmConfigurationService> _logger;

        /// <summary>
        /// The logger is optional, but a null dbService fails at once rather than on the first
        /// query.
        /// </summary>
        public LlmConfigurationService(ValdetorDbService dbService, ILogger<LlmConfigurationService> logger = null)
        {
            _dbService = dbService ?? throw new ArgumentNullException(nameof(dbService));
            _logger = logger;
        }

        /// <summary>
        /// Get the assistant configuration for a specific context type within a project
        /// </summary>
        public async Task<TblCopilotAssistant> GetAssistantForContextAsync(CopilotContextType contextType, Guid? projectId = null)
        {
            try
            {
                // Rows are matched on the enum member's name as text, so renaming a
                // CopilotContextType member stops it from matching stored AssistantTypename
                // values.
                var contextTypeName = contextType.ToString();

                // First try to find project-specific assistant
                if (projectId.HasValue)
                {
                    // No ordering is applied, so if several rows match the project and type, which
                    // one is returned depends on database order.
                    var projectAssistant = await _dbService.Database.CopilotAssistants
                        .GetAll()
                        .Where(a => a.ProjectId == projectId && a.AssistantTypename == contextTypeName)
                        .FirstOrDefaultAsync();

                    if (projectAssistant != null)
                    {
                        _logger?.LogInformation("Found project-specific assistant for context {ContextType}: {AssistantName}",
                            contextType, projectAssistant.AssistantName);
                        return projectAssistant;
                    }
                }

                // Fall back to global assistant for this context type
                var globalAssistant = await _dbService.Database.CopilotAssistants
                    .GetAll()
                    .Where(a => a.IsGlobal && a.AssistantTypename == contextTypeName)
                    .FirstOrDefaultAsync();

                if (globalAssistant != null)
                {
                    _logger?.LogInformation("Found global assistant for context {ContextType}: {AssistantName}",
                        contextType, globalAssistant.AssistantName);
                    return globalAssistant;
                }

                _logger?.LogWarning("No assistant found for context type {ContextType}, projectId {ProjectId}",
                    contextType, projectId);

                // Null means that neither a project nor a global assistant exists for this type;
                // GetAnyGlobalAssistantAsync is the broader lookup.
                return null;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error loading assistant for context {ContextType}, projectId {ProjectId}",
                    contextType, projectId);
                // Errors also yield null, so a caller cannot tell a failed query from a missing
                // assistant.
                return null;
            }
        }

        /// <summary>
        /// Get any global assistant (fallback method)
        /// </summary>
        public async Task<TblCopilotAssistant> GetAnyGlobalAssistantAsync()
        {
            try
            {
                // All global rows are loaded into memory so that the name-based preference below
                // can run on the client.
                var globalAssistants = await _dbService.Database.CopilotAssistants
                    .GetAll()
                    .Where(a => a.IsGlobal)
                    .ToListAsync();

                if (!globalAssistants.Any())
                {
                    _logger?.LogWarning("No active global assistants found");
                    return null;
                }

                // Prefer assistants that seem to be main assistants
                var preferredAssistant = globalAssistants.FirstOrDefault(a =>
                    a.AssistantName?.Contains("Main", StringComparison.OrdinalIgnoreCase) == true ||
                    a.AssistantName?.Contains("Expert", StringComparison.OrdinalIgnoreCase) == true ||
                    a.AssistantName?.Contains("Process Mining", StringComparison.OrdinalIgnoreCase) == true);

                // Contains ignores case, and the first assistant in list order that matches any
                // keyword wins; keywords have no priority among themselves. For the list ["Process
                // Mining Bot", "Main Assistant"] the result is "Process Mining Bot". If no name
                // matches, the first global assistant is used.
                var fallbackAssistant = preferredAssistant ?? globalAssistants.First();

                _logger?.LogInformation("Using fallback global assistant: {AssistantName}", fallbackAssistant.AssistantName);
                return fallbackAssistant;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error loading fallback global assistant");
                return null;
            }
        }

        /// <summary>
        /// Get the specific LLM model configured for an assistant
        /// If assistant has no specific model, falls back to tenant default
        /// </summary>
        public async Task<TblLlmModel> GetLlmModelForAssistantAsync(TblCopilotAssistant assistant, Guid tenantId)
        {
            try
            {
                // If assistant has a specific model configured, use it
                if (assistant.LlmModelId.HasValue)
                {
                    // All tenant models are loaded and then filtered in memory. The match is by id
                    // only, so an inactive or non-default model is still returned here.
                    var allModels = await _dbService.Database.LlmModels.GetAllAsync(tenantId);
                    var assistantModel = allModels.FirstOrDefault(m => m.LlmModelId == assistant.LlmModelId.Value);

                    // When the id is set but no tenant model has it, control falls through to the
                    // tenant default.
                    if (assistantModel != null)
                    {
                        _logger?.LogInformation("Using assistant-specific model {ModelName} for assistant {AssistantName}",
                            assistantModel.DisplayName, assistant.AssistantName);
                        return assistantModel;
                    }
                }

                // Fall back to tenant default model
                _logger?.LogInformation("No specific model for assistant {AssistantName}, falling back to tenant default",
                    assistant.AssistantName);

                // Errors inside GetDefaultTenantModelAsync are caught there and come back as null,
                // not as an exception.
                return await GetDefaultTenantModelAsync(tenantId);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error loading model for assistant {AssistantName}", assistant.AssistantName);
                return null;
            }
        }

        /// <summary>
        /// Get the default model for a tenant (used when assistant doesn't have a specific model)
        /// </summary>
        public async Task<TblLlmModel> GetDefaultTenantModelAsync(Guid tenantId)
        {
            try
            {
                // First, get the default provider for the tenant
                var allProviders = await _dbService.Database.LlmProviders.GetAllAsync(tenantId);
                // The provider must carry this tenant's id and be both default and active. If
                // several providers qualify, the first in the returned order is used.
                var defaultProvider = allProviders.FirstOrDefault(p => p.TenantId == tenantId && p.IsDefault && p.IsActive);

                if (defaultProvider == null)
                {
                    _logger?.LogWarning("No default provider found for tenant {TenantId}", tenantId);
                    return null;
                }

                // Then, get the default model for that provider
                var allModels = await _dbService.Database.LlmModels.GetAllAsync(tenantId);
                // Only a default, active model under that default provider counts, so a model
                // flagged default under another provider is never chosen.
                var defaultModel = allModels.FirstOrDefault(m => m.LlmProviderId == defaultProvider.LlmProviderId && m.IsDefault && m.IsActive);

                if (defaultModel == null)
                {
                    _logger?.LogWarning("No default model found for provider {ProviderName} (tenant {TenantId})",
                        defaultProvider.ProviderName, tenantId);
                    return null;
                }

                _logger?.LogInformation("Found default model {ModelName} from provider {ProviderName} for tenant {TenantId}",
                    defaultModel.DisplayName, defaultProvider.ProviderName, tenantId);
                return defaultModel;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error loading default tenant model for tenant {TenantId}", tenantId);
                return null;
            }
        }

        /// <summary>
        /// Get the provider configuration for a specific model
        /// </summary>
        public async Task<TblLlmProvider> GetProviderForModelAsync(Guid modelId, Guid tenantId)
        {
            try
            {
                // modelId is compared with LlmModelId, the database key, not with the ModelId
                // string that BuildLLMConfigurationAsync passes to the Engine.
                var allModels = await _dbService.Database.LlmModels.GetAllAsync(tenantId);
                var model = allModels.FirstOrDefault(m => m.LlmModelId == modelId);

                if (model == null)
                {
                    _logger?.LogWarning("Model {ModelId} not found", modelId);
                    return null;
                }

                var allProviders = await _dbService.Database.LlmProviders.GetAllAsync(tenantId);
                // The provider's IsActive flag is not checked, so an inactive provider is still
                // returned.
                var provider = allProviders.FirstOrDefault(p => p.LlmProviderId == model.LlmProviderId);

                if (provider == null)
                {
                    _logger?.LogWarning("Provider not found for model {ModelId}", modelId);
                    return null;
                }

                return provider;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error loading provider for model {ModelId}", modelId);
                return null;
            }
        }

        /// <summary>
        /// Build complete LLM configuration from local database for Engine calls
        /// </summary>
        public async Task<LLMConfiguration> BuildLLMConfigurationAsync(Guid tenantId)
        {
            try
            {
                // Get all active providers
                var allProviders = await _dbService.Database.LlmProviders.GetAllAsync(tenantId);
                // Only active providers and models are emitted. An inactive provider's models
                // are left out, so every emitted model references a provider in Providers.
                var activeProviders = allProviders.Where(p => p.IsActive).ToList();

                // No active provider gives null rather than an empty configuration.
                if (!activeProviders.Any())
                {
                    _logger?.LogWarning("No active LLM providers found for tenant {TenantId}", tenantId);
                    return null;
                }

                // Get all active models
                var allModels = await _dbService.Database.LlmModels.GetAllAsync(tenantId);
                // A model counts only if it is active and its provider is in activeProviders.
                var activeModels = allModels.Where(m => m.IsActive && activeProviders.Any(p => p.LlmProviderId == m.LlmProviderId)).ToList();

                // Active providers with no usable model also give null.
                if (!activeModels.Any())
                {
                    _logger?.LogWarning("No active LLM models found for tenant {TenantId}", tenantId);
                    return null;
                }

                // Build LLM providers
                var providers = new List<LLMProvider>();
                foreach (var dbProvider in activeProviders)
                {
                    var baseUrl = dbProvider.BaseUrl;
                    // A blank BaseUrl gets a built-in value only for the OpenRouter and Google
                    // types, matched case-insensitively; every other type keeps null. A null
                    // ProviderType throws here, and the catch turns the whole configuration into
                    // null.
                    if (string.IsNullOrWhiteSpace(baseUrl))
                    {
                        baseUrl = dbProvider.ProviderType.ToUpperInvariant() switch
                        {
                            "OPENROUTER" => "https://openrouter.ai/api",
                            "GOOGLE" => "https://generativelanguage.googleapis.com/v1beta/openai",
                            _ => null
                        };
                    }

                    // ProviderId is the database key as a string. Each model's ProviderId below is
                    // built the same way, which is how the Engine links models to providers. A
                    // null ApiKey becomes an empty string.
                    var provider = new LLMProvider
                    {
                        ProviderId = dbProvider.LlmProviderId.ToString(), // Use database ID as provider ID
                        Type = MapProviderType(dbProvider.ProviderType),
                        ApiKey = dbProvider.ApiKey ?? string.Empty,
                        BaseUrl = baseUrl,
                        OrganizationId = dbProvider.OrganizationId
                    };

                    providers.Add(provider);
                }

                // Build LLM models with capability defaults fallback
                var models = new List<LLMModel>();
                foreach (var dbModel in activeModels)
                {
                    // A null limit becomes 0, and 0 is treated as unset, so an explicit 0 in the
                    // database is also replaced from the defaults.
                    var maxContextTokens = dbModel.MaxContextTokens ?? 0;
                    var maxOutputTokens = dbModel.MaxOutputTokens ?? 0;

                    // Fall back to global defaults when DB columns are null (not yet populated by admin)
                    if (maxContextTokens == 0 || maxOutputTokens == 0)
                    {
                        // Defaults are looked up by ProviderModelName, and each limit is filled
                        // only if it is still 0. For example, a stored context of 128000 with a
                        // null output limit keeps 128000 and takes only the output limit from the
                        // defaults. If GetDefaults returns null, both values stay as they are,
                        // possibly 0.
                        var modelDefaults = valdetor.Engine.Llm.Models.ModelCapabilityDefaults.GetDefaults(dbModel.ProviderModelName);
                        if (modelDefaults != null)
                        {
                            if (maxContextTokens == 0)
                                maxContextTokens = modelDefaults.MaxContextTokens;
                            if (maxOutputTokens == 0)
                                maxOutputTokens = modelDefaults.MaxOutputTokens;
                        }
                    }

                    // ModelId comes from the model's own ModelId column, not its LlmModelId key,
                    // while ProviderId repeats the provider key string used above.
                    var model = new LLMModel
                    {
                        ModelId = dbModel.ModelId,
                        DisplayName = dbModel.DisplayName,
                        ProviderId = dbModel.LlmProviderId.ToString(),
                        ProviderModelName = dbModel.ProviderModelName,
                        Capabilities = new ModelCapabilities
                        {
                            SupportsTemperature = dbModel.SupportsTemperature,
                            SupportsTopP = dbModel.SupportsTopP,
                            SupportsFrequencyPenalty = dbModel.SupportsFrequencyPenalty,
                            SupportsPresencePenalty = dbModel.SupportsPresencePenalty,
                            SupportsReasoningEffort = dbModel.SupportsReasoningEffort,
                            SupportsVerbosity = dbModel.SupportsVerbosity,
                            SupportsSystemMessages = dbModel.SupportsSystemMessages,
                            SupportsToolCalling = dbModel.SupportsToolCalling,
                            SupportsVision = dbModel.SupportsVision,
                            MaxContextTokens = maxContextTokens,
                            MaxOutputTokens = maxOutputTokens
                        }
                    };

                    // The built capability and the raw column are logged side by side; both come
                    // from the same property, so they always agree here.
                    _logger?.LogInformation("[LlmConfigurationService] Model {ModelId} loaded - SupportsToolCalling: {SupportsToolCalling} (from DB: {DbValue})",
                        dbModel.ModelId, model.Capabilities.SupportsToolCalling, dbModel.SupportsToolCalling);

                    models.Add(model);
                }

                // Providers and Models are both non-empty at this point because of the earlier
                // empty checks.
                var config = new LLMConfiguration
                {
                    Providers = providers,
                    Models = models
                };

                _logger?.LogInformation("Built LLM configuration for tenant {TenantId}: {ProviderCount} providers, {ModelCount} models",
                    tenantId, providers.Count, models.Count);

                return config;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error building LLM configuration for tenant {TenantId}", tenantId);
                return null;
            }
        }

        /// <summary>
        /// Map database provider type string to enum value
        /// </summary>
        private LLMProviderType MapProviderType(string providerType)
        {
            // Matching ignores case. "AZURE" and "AZUREOPENAI" map to AzureOpenAI, "ANTHROPIC"
            // maps to Anthropic, and every other value, unknown ones included, maps to OpenAI. A
            // null string throws.
            return providerType.ToUpperInvariant() switch
            {
                "OPENAI" => LLMProviderType.OpenAI,
                "AZUREOPENAI" => LLMProviderType.AzureOpenAI,
                "AZURE" => LLMProviderType.AzureOpenAI,
                "LMSTUDIO" => LLMProviderType.OpenAI,
                "ANTHROPIC" => LLMProviderType.Anthropic,
                "OPENROUTER" => LLMProviderType.OpenAI,  // OpenRouter uses OpenAI-compatible API
                "GOOGLE" => LLMProviderType.OpenAI,      // Google uses OpenAI-compatible API
                "OTHER" => LLMProviderType.OpenAI,       // Other providers use OpenAI-compatible API
                _ => LLMProviderType.OpenAI
            };
        }

        /// <summary>
        /// Check if tenant has minimum required configuration for local LLM operations
        /// </summary>
        public async Task<bool> HasValidTenantConfigurationAsync(Guid tenantId)
        {
            try
            {
                // The full configuration and the tenant default are resolved on their own. Both
                // must succeed, so a tenant with active providers and models but no provider and
                // model flagged default is reported invalid.
                var llmConfig = await BuildLLMConfigurationAsync(tenantId);
                var defaultModel = await GetDefaultTenantModelAsync(tenantId);

                // BuildLLMConfigurationAsync returns null instead of empty lists, so in practice
                // the null check on llmConfig decides the first three conditions.
                var hasValidConfig = llmConfig != null &&
                                   llmConfig.Providers?.Any() == true &&
                                   llmConfig.Models?.Any() == true &&
                                   defaultModel != null;

                _logger?.LogInformation("Tenant {TenantId} has {Status} local LLM configuration",
                    tenantId, hasValidConfig ? "valid" : "invalid");

                return hasValidConfig;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error checking tenant configuration for {TenantId}", tenantId);
                // Any error counts as an invalid configuration.
                return false;
            }
        }

        /// <summary>
        /// Get all available models for a tenant (for model selection UI)
        /// </summary>
        public async Task<List<ModelWithProviderInfo>> GetTenantModelsWithProvidersAsync(Guid tenantId)
        {
            try
            {
                var models = await _dbService.Database.LlmModels.GetAllAsync(tenantId);
                var providers = await _dbService.Database.LlmProviders.GetAllAsync(tenantId);

                // ToDictionary throws if two active providers share an LlmProviderId; the catch
                // then returns an empty list.
                var providerLookup = providers
                    .Where(p => p.IsActive)
                    .ToDictionary(p => p.LlmProviderId, p => p);

                // Only active models whose provider is active remain, sorted by DisplayName for
                // display. A model of an inactive provider gets a null Provider and is filtered
                // out on the next step.
                var result = models
                    .Where(m => m.IsActive)
                    .Select(m => new ModelWithProviderInfo
                    {
                        Model = m,
                        Provider = providerLookup.ContainsKey(m.LlmProviderId) ? providerLookup[m.LlmProviderId] : null
                    })
                    .Where(x => x.Provider != null) // Only include models with active providers
                    .OrderBy(x => x.Model.DisplayName)
                    .ToList();

                _logger?.LogInformation("Retrieved {Count} models with providers for tenant {TenantId}", result.Count, tenantId);
                return result;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error getting tenant models with providers for {TenantId}", tenantId);
                // Errors give an empty list rather than null, unlike the other lookups, so callers
                // can enumerate the result without a null check.
                return new List<ModelWithProviderInfo>();
            }
        }
    }
}
