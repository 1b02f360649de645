/*
 * Builds a ready-to-use LLM service for one tenant, either from the tenant's own stored settings
 * (local) or as a single proxy provider authenticated with the current license (cloud).
 * CreateServiceAsync asks the model service for the tenant's models and default, then branches on
 * its cloud flag; CreateServiceWithModelAsync looks up one model and branches on that model's
 * provider type instead. Every path reports its outcome through a CopilotServiceResult rather than
 * throwing, since each public and private builder catches exceptions and turns them into
 * InitializationFailed results. The factory keeps only its injected services and logger and caches
 * nothing, so every successful call constructs a new LLMService.
 */
using LicenseSpring;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Engine.Licensing;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LLMModelFamily = valdetor.Engine.Llm.Models.ModelFamily;

namespace valdetor.Studio.CoPilot.Services
{
    /// <summary>
    /// Factory for creating copilot services with multi-model support.
    /// Uses DLL services directly - no HTTP calls to Studio.
    /// </summary>
    public class CopilotServiceFactory : ICopilotServiceFactory
    {
        /// <summary>
        /// Supplies the tenant's model list, default model and cloud-mode flag, and single-model
        /// lookups.
        /// </summary>
        private readonly ICopilotModelService _modelService;
        /// <summary>
        /// Passed to LlmConfigurationService on the local path to read tenant settings.
        /// </summary>
        private readonly ValdetorDbService _dbService;
        private readonly ILogger<CopilotServiceFactory> _logger;

        /// <summary>
        /// Constructor for dependency injection (server mode)
        /// </summary>
        public CopilotServiceFactory(
            ICopilotModelService modelService,
            ValdetorDbService dbService,
            ILogger<CopilotServiceFactory> logger)
        {
            // Null dependencies are rejected at construction, so later methods can use these
            // fields without checks.
            _modelService = modelService ?? throw new ArgumentNullException(nameof(modelService));
            _dbService = dbService ?? throw new ArgumentNullException(nameof(dbService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Static factory method for console app usage (no DI)
        /// </summary>
        public static ICopilotServiceFactory CreateForConsoleApp(ValdetorDatabase database)
        {
            // The console path builds its own services over the given database and uses a no-op
            // logger, so nothing this factory logs is written anywhere.
            var modelService = new CopilotModelService(database, null);
            var dbService = new ValdetorDbService(database);
            return new CopilotServiceFactory(modelService, dbService, NullLogger<CopilotServiceFactory>.Instance);
        }

        /// <summary>
        /// Creates a copilot service for a specific tenant
        /// </summary>
        public async Task<CopilotServiceResult> CreateServiceAsync(Guid tenantId)
        {
            try
            {
                _logger.LogInformation("Creating copilot service for tenant {TenantId}", tenantId);

                // Get available models
                var modelsResult = await _modelService.GetAvailableModelsAsync(tenantId);

                // A failed model lookup is passed through with its own message and error type
                // unchanged.
                if (!modelsResult.Success)
                {
                    _logger.LogWarning("Failed to get available models for tenant {TenantId}: {Error}",
                        tenantId, modelsResult.ErrorMessage);
                    return new CopilotServiceResult
                    {
                        Success = false,
                        ErrorMessage = modelsResult.ErrorMessage,
                        ErrorType = modelsResult.ErrorType
                    };
                }

                // Success alone is not enough: without a default there is no model to report as
                // current, so this counts as NoModelsAvailable.
                if (modelsResult.DefaultModel == null)
                {
                    _logger.LogWarning("No default model found for tenant {TenantId}", tenantId);
                    return new CopilotServiceResult
                    {
                        Success = false,
                        ErrorMessage = "No default model configured.",
                        ErrorType = CopilotErrorType.NoModelsAvailable
                    };
                }

                // The cloud path takes the whole model list so every model can be routed through
                // the proxy; the local path needs only the default, because its configuration is
                // rebuilt from tenant settings.
                if (modelsResult.IsCloudMode)
                {
                    _logger.LogInformation("Creating cloud service for tenant {TenantId}", tenantId);
                    return await CreateCloudServiceAsync(modelsResult.Models, modelsResult.DefaultModel);
                }
                else
                {
                    _logger.LogInformation("Creating local service for tenant {TenantId}", tenantId);
                    return await CreateLocalServiceAsync(tenantId, modelsResult.DefaultModel);
                }
            }
            catch (Exception ex)
            {
                // The private builders catch their own errors, so this mainly catches exceptions
                // thrown by the model service calls above.
                _logger.LogError(ex, "Failed to create copilot service for tenant {TenantId}", tenantId);
                return new CopilotServiceResult
                {
                    Success = false,
                    ErrorMessage = $"Initialization failed: {ex.Message}",
                    ErrorType = CopilotErrorType.InitializationFailed
                };
            }
        }

        /// <summary>
        /// Creates a copilot service with a specific model as default
        /// </summary>
        public async Task<CopilotServiceResult> CreateServiceWithModelAsync(Guid tenantId, Guid modelId)
        {
            try
            {
                _logger.LogInformation("Creating copilot service for tenant {TenantId} with model {ModelId}",
                    tenantId, modelId);

                // Get the specific model
                var model = await _modelService.GetModelByIdAsync(tenantId, modelId);

                // An unknown model id is reported as ConfigurationError, not NoModelsAvailable.
                if (model == null)
                {
                    _logger.LogWarning("Model {ModelId} not found for tenant {TenantId}", modelId, tenantId);
                    return new CopilotServiceResult
                    {
                        Success = false,
                        ErrorMessage = $"Model {modelId} not found.",
                        ErrorType = CopilotErrorType.ConfigurationError
                    };
                }

                // Check if it's a cloud model
                if (model.ProviderType == "valdetor-proxy")
                {
                    // Need to get all models for the cloud config
                    var modelsResult = await _modelService.GetAvailableModelsAsync(tenantId);
                    // Only a provider type equal to "valdetor-proxy" under exact, case-sensitive
                    // comparison takes this path; the requested model, not the tenant default,
                    // becomes the cloud default, while the fetched list supplies every selectable
                    // model.
                    return await CreateCloudServiceAsync(modelsResult.Models, model);
                }
                else
                {
                    // Every other provider type goes local; there the chosen model is only logged
                    // and reported as CurrentModel, because the configuration is built from the
                    // tenant id alone.
                    return await CreateLocalServiceAsync(tenantId, model);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to create copilot service for tenant {TenantId} with model {ModelId}",
                    tenantId, modelId);
                return new CopilotServiceResult
                {
                    Success = false,
                    ErrorMessage = $"Initialization failed: {ex.Message}",
                    ErrorType = CopilotErrorType.InitializationFailed
                };
            }
        }

        /// <summary>
        /// Reads the tenant's stored providers and models into an LLM configuration and wraps it in
        /// an LLMService; defaultModel affects only logging and the returned CurrentModel.
        /// </summary>
        private async Task<CopilotServiceResult> CreateLocalServiceAsync(Guid tenantId, ModelInfo defaultModel)
        {
            try
            {
                // Create LLM configuration service
                var llmConfigService = new LlmConfigurationService(_dbService, null);

                // Build configuration from tenant settings
                var llmConfig = await llmConfigService.BuildLLMConfigurationAsync(tenantId);

                // A null configuration means tenant settings could not be turned into one and is
                // reported as a configuration problem.
                if (llmConfig == null)
                {
                    _logger.LogError("Failed to build LLM configuration for tenant {TenantId}", tenantId);
                    return new CopilotServiceResult
                    {
                        Success = false,
                        ErrorMessage = "Failed to build LLM configuration from tenant settings.",
                        ErrorType = CopilotErrorType.ConfigurationError
                    };
                }

                // At least one provider and at least one model are required; a null list and an
                // empty list fail alike, so a tenant with providers but zero models gets
                // ConfigurationError here.
                if (llmConfig.Providers == null || !llmConfig.Providers.Any() ||
                    llmConfig.Models == null || !llmConfig.Models.Any())
                {
                    _logger.LogError("LLM configuration for tenant {TenantId} is missing providers or models", tenantId);
                    return new CopilotServiceResult
                    {
                        Success = false,
                        ErrorMessage = "LLM configuration is incomplete. Missing providers or models.",
                        ErrorType = CopilotErrorType.ConfigurationError
                    };
                }

                // Create the LLM service from the configuration
                var llmService = new LLMService(llmConfig);

                // DisplayName is read here, so defaultModel must be non-null; both callers check
                // for that before calling.
                _logger.LogInformation("Successfully created local copilot service for tenant {TenantId} with model {ModelName}",
                    tenantId, defaultModel.DisplayName);

                // Mode is a display label that tells local results apart from the cloud result's
                // "valdetor Cloud".
                return new CopilotServiceResult
                {
                    Success = true,
                    Service = llmService,
                    IsCloudMode = false,
                    CurrentModel = defaultModel,
                    Mode = "Local Models"
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating local service for tenant {TenantId}", tenantId);
                return new CopilotServiceResult
                {
                    Success = false,
                    ErrorMessage = $"Failed to initialize local service: {ex.Message}",
                    ErrorType = CopilotErrorType.InitializationFailed
                };
            }
        }

        /// <summary>
        /// Contains no awaits; results are wrapped in Task.FromResult to fit the asynchronous
        /// signature the callers await.
        /// </summary>
        private Task<CopilotServiceResult> CreateCloudServiceAsync(List<ModelInfo> availableModels, ModelInfo defaultModel)
        {
            try
            {
                // The license is fetched anew on each call, so a license change takes effect the
                // next time a service is created.
                var license = LicenseHelper.GetCurrentLicense();

                // A missing license or an empty key stops the cloud path before any configuration
                // is built, reporting LicenseRequired.
                if (license == null || string.IsNullOrEmpty(license.Key()))
                {
                    _logger.LogWarning("No valid license found for cloud mode");
                    return Task.FromResult(new CopilotServiceResult
                    {
                        Success = false,
                        ErrorMessage = "No valid valdetor license found. A license is required for cloud AI features.",
                        ErrorType = CopilotErrorType.LicenseRequired
                    });
                }

                // Build LLM configuration for proxy with all available models
                var providerId = "valdetor-proxy";

                // The default model id is taken from the model chosen by the caller.
                var llmConfig = new LLMConfiguration
                {
                    DefaultModelId = defaultModel.ModelId
                };

                // Exactly one provider is registered; the license key serves as its API key and
                // the base URL comes from the proxy configuration, and every model below points at
                // it through providerId.
                llmConfig.Providers.Add(new LLMProvider
                {
                    ProviderId = providerId,
                    Type = ProviderType.ValdetorProxy,
                    ApiKey = license.Key(),
                    BaseUrl = LlmProxyConfiguration.ProxyApiUrl
                });

                // Add all available models from the tenant's configuration
                foreach (var modelInfo in availableModels)
                {
                    // Get actual capability defaults from the model registry
                    int maxContextTokens = 0;
                    // Both limits stay 0 when the registry has no entry for the model's provider
                    // name; for example, an unrecognised name yields MaxContextTokens 0 and
                    // MaxOutputTokens 0.
                    int maxOutputTokens = 0;
                    // Defaults are looked up by ProviderModelName, not by ModelId or DisplayName.
                    var capabilityDefaults = ModelCapabilityDefaults.GetDefaults(modelInfo.ProviderModelName);
                    if (capabilityDefaults != null)
                    {
                        maxContextTokens = capabilityDefaults.MaxContextTokens;
                        maxOutputTokens = capabilityDefaults.MaxOutputTokens;
                    }

                    // System-message support comes from the tenant's model info, while temperature
                    // and top-p are declared supported for every proxied model.
                    llmConfig.Models.Add(new LLMModel
                    {
                        ModelId = modelInfo.ModelId,
                        DisplayName = modelInfo.DisplayName,
                        ProviderId = providerId,
                        ProviderModelName = modelInfo.ProviderModelName,
                        ModelFamily = ParseModelFamily(modelInfo.ModelFamily),
                        Capabilities = new ModelCapabilities
                        {
                            SupportsSystemMessages = modelInfo.SupportsSystemMessages,
                            SupportsTemperature = true,
                            SupportsTopP = true,
                            MaxContextTokens = maxContextTokens,
                            MaxOutputTokens = maxOutputTokens
                        }
                    });
                }

                // The service is created only after all models are added, so it sees the complete
                // list.
                var llmService = new LLMService(llmConfig);

                // Logs the license owner's email together with the model count and the default
                // model's name.
                _logger.LogInformation("Successfully created cloud copilot service using license {Email} with {ModelCount} models, default: {ModelName}",
                    license.Owner().Email, availableModels.Count, defaultModel.DisplayName);

                // LicenseEmail is filled only on this successful cloud result; local and failed
                // results leave it null.
                return Task.FromResult(new CopilotServiceResult
                {
                    Success = true,
                    Service = llmService,
                    IsCloudMode = true,
                    CurrentModel = defaultModel,
                    Mode = "valdetor Cloud",
                    LicenseEmail = license.Owner().Email
                });
            }
            catch (Exception ex)
            {
                // Any exception here, including one from the license lookup, becomes
                // InitializationFailed with the exception message.
                _logger.LogError(ex, "Error creating cloud service");
                return Task.FromResult(new CopilotServiceResult
                {
                    Success = false,
                    ErrorMessage = $"Failed to initialize cloud service: {ex.Message}",
                    ErrorType = CopilotErrorType.InitializationFailed
                });
            }
        }

        /// <summary>
        /// Maps a family string to the enum after lowercasing it; null, empty or unrecognised
        /// strings map to Custom, for example "GPT4o" becomes GPT4o while "gpt-4o" becomes Custom.
        /// </summary>
        private static LLMModelFamily ParseModelFamily(string? familyString)
        {
            if (string.IsNullOrEmpty(familyString))
                return LLMModelFamily.Custom;

            // Matching is by whole string, so "claude3.5" and "claude3" cannot be confused and the
            // order of the arms does not matter.
            return familyString.ToLowerInvariant() switch
            {
                "gpt5" => LLMModelFamily.GPT5,
                "gpt4.1" => LLMModelFamily.GPT41,
                "gpt4o" => LLMModelFamily.GPT4o,
                "claude3.5" => LLMModelFamily.Claude3_5,
                "claude3" => LLMModelFamily.Claude3,
                _ => LLMModelFamily.Custom
            };
        }
    }

    /// <summary>
    /// Result of attempting to create a copilot service
    /// </summary>
    public class CopilotServiceResult
    {
        /// <summary>
        /// Callers should check this first; the remaining fields are filled according to it.
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// Set only on success; every failure result leaves it null.
        /// </summary>
        public valdetor.Engine.Llm.ILLMService? Service { get; set; }
        /// <summary>
        /// True only on the cloud success path.
        /// </summary>
        public bool IsCloudMode { get; set; }
        /// <summary>
        /// The model reported as current: the tenant default or the explicitly requested model.
        /// </summary>
        public ModelInfo? CurrentModel { get; set; }
        public string? LicenseEmail { get; set; }
        /// <summary>
        /// Set only on failure, sometimes including the caught exception's message.
        /// </summary>
        public string? ErrorMessage { get; set; }
        /// <summary>
        /// Left at the enum's default value on success, so it is meaningful only when Success is
        /// false.
        /// </summary>
        public CopilotErrorType ErrorType { get; set; }
        /// <summary>
        /// Empty on every failure; set to a display label only on success.
        /// </summary>
        public string Mode { get; set; } = string.Empty;
    }
}
