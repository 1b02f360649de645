using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Licensing;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.CoPilot.Services
{
    /// <summary>
    /// Helper service to create or get the appropriate LLM service based on configuration.
    /// Implements Smart Fallback Logic:
    /// 1. If local models are configured and active, use LocalByom mode
    /// 2. Otherwise, fall back to Cloud mode using valdetor license
    /// </summary>
    public static class LlmServiceHelper
    {
        /// <summary>
        /// Creates or retrieves an LLM service based on the configured mode for a tenant.
        /// Uses Smart Fallback: LocalByom if local models exist, otherwise Cloud mode.
        /// </summary>
        /// <param name="dbConnectionString">Database connection string</param>
        /// <param name="tenantId">Tenant ID</param>
        /// <param name="specificModelId">Optional ModelId to use instead of the default model</param>
        /// <returns>Configured LLM service instance along with mode information</returns>
        public static async Task<LlmServiceResult> CreateServiceAsync(string dbConnectionString, Guid tenantId, string specificModelId = null)
        {
            // Every failure is returned as a result with Success false rather than thrown, so
            // callers must check Success before using Service.
            try
            {
                Log.Information($"LlmServiceHelper: Creating LLM service for tenant {tenantId}");

                // Initialize database connection
                var database = new ValdetorDatabase(dbConnectionString);

                // Get active models for this tenant
                var allModels = await database.LlmModels.GetAllAsync(tenantId);
                // Inactive models are dropped here. A tenant whose models are all inactive goes to
                // cloud mode, the same as a tenant with none.
                var models = allModels.Where(m => m.IsActive).ToList();

                // Determine mode: If local models exist, use BYOM; otherwise use Cloud mode
                if (models.Any())
                {
                    Log.Information($"LlmServiceHelper: Found {models.Count} active local models for tenant {tenantId}, using BYOM mode");
                    return await CreateLocalServiceAsync(database, tenantId, models, specificModelId);
                }
                else
                {
                    Log.Information($"LlmServiceHelper: No local models found for tenant {tenantId}, using Cloud mode");
                    return await CreateCloudServiceAsync(specificModelId);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"LlmServiceHelper: Failed to create LLM service for tenant {tenantId}");
                // The exception message is shown to the user, prefixed so the failing step is
                // visible.
                return new LlmServiceResult
                {
                    Success = false,
                    ErrorMessage = $"Failed to initialize LLM service: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Creates an LLM service using BYOM (Bring Your Own Model) database configuration.
        /// </summary>
        /// <param name="database">Database connection</param>
        /// <param name="tenantId">Tenant ID</param>
        /// <param name="activeModels">Active models for this tenant</param>
        /// <param name="specificModelId">Optional ModelId to use - if null, uses default model</param>
        /// <returns>LLM service result with instance</returns>
        private static async Task<LlmServiceResult> CreateLocalServiceAsync(ValdetorDatabase database, Guid tenantId, List<TblLlmModel> activeModels, string specificModelId = null)
        {
            try
            {
                // Get active providers
                var allProviders = await database.LlmProviders.GetAllAsync(tenantId);
                var providers = allProviders.Where(p => p.IsActive).ToList();

                // Model selection is checked only after this, so a tenant with active models but
                // no active provider gets this message, even when a specific model was requested.
                if (!providers.Any())
                {
                    Log.Warning($"LlmServiceHelper: No active providers found for tenant {tenantId}");
                    return new LlmServiceResult
                    {
                        Success = false,
                        ErrorMessage = "No active LLM providers configured. Please configure at least one provider in Settings."
                    };
                }

                // Create provider lookup dictionary
                var providerLookup = providers.ToDictionary(p => p.LlmProviderId, p => p);

                // Select model: if specificModelId provided, use that; otherwise use default
                TblLlmModel selectedModel;
                TblLlmProvider selectedProvider;

                // A blank or whitespace-only id counts as no request, and the default model is
                // used instead.
                if (!string.IsNullOrWhiteSpace(specificModelId))
                {
                    // Use specifically requested model (from Custom Action override)
                    var requestedModel = activeModels.FirstOrDefault(m => m.ModelId == specificModelId);
                    if (requestedModel == null)
                    {
                        Log.Warning($"LlmServiceHelper: Requested model '{specificModelId}' not found for tenant {tenantId}");
                        return new LlmServiceResult
                        {
                            Success = false,
                            ErrorMessage = $"The selected model '{specificModelId}' is no longer available. Please edit the AI Report action and select a valid model."
                        };
                    }
                    selectedModel = requestedModel;
                    Log.Information($"LlmServiceHelper: Using specifically requested model '{specificModelId}' for tenant {tenantId}");
                }
                else
                {
                    // Find default model (or first model)
                    selectedModel = activeModels.FirstOrDefault(m => m.IsDefault) ?? activeModels.First();
                    Log.Information($"LlmServiceHelper: Using default model '{selectedModel.ModelId}' for tenant {tenantId}");
                }

                // Verify selected model's provider is active
                if (!providerLookup.ContainsKey(selectedModel.LlmProviderId))
                {
                    Log.Warning($"LlmServiceHelper: Selected model '{selectedModel.ModelId}' references inactive provider for tenant {tenantId}");
                    return new LlmServiceResult
                    {
                        Success = false,
                        ErrorMessage = $"The selected model '{selectedModel.DisplayName}' references an inactive provider. Please check your LLM configuration."
                    };
                }

                // Safe to index directly: the ContainsKey check above has already returned a
                // failure when the provider is missing or inactive.
                selectedProvider = providerLookup[selectedModel.LlmProviderId];

                // Build LLM configuration
                var config = new LLMConfiguration
                {
                    DefaultModelId = selectedModel.ModelId
                };

                // Add all providers
                foreach (var provider in providers)
                {
                    // Populate default OpenAI-compatible BaseUrls for cloud providers
                    var baseUrl = provider.BaseUrl;
                    // The built-in URLs are used only when the stored BaseUrl is blank, so an
                    // explicit BaseUrl always takes priority. The null result for other types is
                    // passed through as BaseUrl.
                    if (string.IsNullOrWhiteSpace(baseUrl))
                    {
                        // ProviderType is dereferenced without a null check. A null value throws
                        // here and ends up as a failure result.
                        baseUrl = provider.ProviderType.ToUpperInvariant() switch
                        {
                            "OPENROUTER" => "https://openrouter.ai/api",
                            "GOOGLE" => "https://generativelanguage.googleapis.com/v1beta/openai",
                            _ => null // Official OpenAI endpoint uses the SDK default
                        };
                    }

                    config.Providers.Add(new LLMProvider
                    {
                        ProviderId = provider.LlmProviderId.ToString(),
                        Type = MapProviderType(provider.ProviderType),
                        ApiKey = provider.ApiKey ?? string.Empty,
                        BaseUrl = baseUrl,
                        OrganizationId = provider.OrganizationId
                    });
                }

                // Add all models
                foreach (var model in activeModels)
                {
                    // Models whose provider is inactive are left out of the configuration
                    // silently. Only the selected model gets an explicit failure for that case.
                    if (providerLookup.ContainsKey(model.LlmProviderId))
                    {
                        // Resolve capability limits: use explicit values if set, otherwise include defaults for known models
                        // Models discovered by older releases may not have token fields populated
                        int maxContext = model.MaxContextTokens ?? 0;
                        int maxOutput = model.MaxOutputTokens ?? 0;
                        // A stored token limit of 0 is treated the same as a missing one. Each
                        // limit is filled on its own, so a stored 8192 output limit is kept even
                        // when the context limit comes from the known defaults. If no defaults
                        // exist for the model name, both limits stay 0.
                        if (maxContext == 0 || maxOutput == 0)
                        {
                            var knownDefault = ModelCapabilityDefaults.GetDefaults(model.ProviderModelName);
                            if (knownDefault != null)
                            {
                                if (maxContext == 0) maxContext = knownDefault.MaxContextTokens;
                                if (maxOutput == 0) maxOutput = knownDefault.MaxOutputTokens;
                            }
                        }

                        config.Models.Add(new LLMModel
                        {
                            ModelId = model.ModelId,
                            DisplayName = model.DisplayName,
                            ProviderId = model.LlmProviderId.ToString(),
                            ProviderModelName = model.ProviderModelName,
                            Capabilities = new ModelCapabilities
                            {
                                SupportsTemperature = model.SupportsTemperature,
                                SupportsTopP = model.SupportsTopP,
                                SupportsFrequencyPenalty = model.SupportsFrequencyPenalty,
                                SupportsPresencePenalty = model.SupportsPresencePenalty,
                                SupportsReasoningEffort = model.SupportsReasoningEffort,
                                SupportsVerbosity = model.SupportsVerbosity,
                                SupportsSystemMessages = model.SupportsSystemMessages,
                                SupportsToolCalling = model.SupportsToolCalling,
                                SupportsVision = model.SupportsVision,
                                MaxContextTokens = maxContext,
                                MaxOutputTokens = maxOutput
                            }
                        });
                    }
                }

                // Create service
                var service = new LLMService(config);
                // ProviderName comes from the database row and may differ from the ProviderType
                // used for routing.
                Log.Information($"LlmServiceHelper: Successfully created BYOM service for tenant {tenantId} with model {selectedModel.DisplayName} from provider {selectedProvider.ProviderName}");

                return new LlmServiceResult
                {
                    Success = true,
                    Service = service,
                    Mode = LlmServiceMode.LocalByom,
                    DefaultModelId = selectedModel.ModelId,
                    ModelDisplayName = selectedModel.DisplayName,
                    ProviderName = selectedProvider.ProviderName
                };
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"LlmServiceHelper: Error creating local service for tenant {tenantId}");
                return new LlmServiceResult
                {
                    Success = false,
                    ErrorMessage = $"Failed to initialize local LLM service: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Creates an LLM service using valdetor Cloud via the built-in valdetor proxy.
        /// Used when no local models are configured (Smart Fallback mode).
        /// </summary>
        /// <param name="specificModelId">Optional ModelId to use - if null, uses default model</param>
        /// <returns>LLM service result with instance</returns>
        private static async Task<LlmServiceResult> CreateCloudServiceAsync(string specificModelId = null)
        {
            try
            {
                // Get the current license key
                var license = LicenseHelper.GetCurrentLicense();
                // An empty key is rejected here, before the proxy is called, so that no request is
                // made without credentials.
                if (license == null || string.IsNullOrEmpty(license.Key()))
                {
                    Log.Warning("LlmServiceHelper: No valid license found for cloud mode");
                    return new LlmServiceResult
                    {
                        Success = false,
                        ErrorMessage = "No valid valdetor license found. A license is required for AI features. Please configure your own LLM provider in Settings or ensure you have a valid license."
                    };
                }

                Log.Information($"LlmServiceHelper: Building cloud service using license {license.Owner().Email}");

                // Create a minimal service to discover available models
                var discoveryConfig = new LLMConfigurationBuilder()
                    .AddValdetorProxy(license.Key())
                    .WithTimeout(TimeSpan.FromMinutes(5))
                    .Build();

                // This service is used only to list the proxy's models. The service returned to
                // callers is built from the explicit configuration further down.
                var discoveryService = new LLMService(discoveryConfig);

                // Discover available models
                var discoveredModels = (await discoveryService.DiscoverModelsAsync("valdetor-proxy")).ToList();

                if (!discoveredModels.Any())
                {
                    Log.Warning("LlmServiceHelper: No models discovered from valdetor Cloud");
                    return new LlmServiceResult
                    {
                        Success = false,
                        ErrorMessage = "No models available from valdetor Cloud. Please check your license and network connection."
                    };
                }

                // Select model: if specificModelId provided, use that; otherwise prefer GPT-4o or use first available
                LLMModel defaultModel;
                if (!string.IsNullOrWhiteSpace(specificModelId))
                {
                    // Use specifically requested model (from Custom Action override)
                    var requestedModel = discoveredModels.FirstOrDefault(m => m.ModelId == specificModelId);
                    if (requestedModel == null)
                    {
                        Log.Warning($"LlmServiceHelper: Requested model '{specificModelId}' not found in valdetor Cloud");
                        return new LlmServiceResult
                        {
                            Success = false,
                            ErrorMessage = $"The selected model '{specificModelId}' is no longer available from valdetor Cloud. Please edit the AI Report action and select a valid model."
                        };
                    }
                    defaultModel = requestedModel;
                    Log.Information($"LlmServiceHelper: Using specifically requested model '{specificModelId}' from valdetor Cloud");
                }
                else
                {
                    // The preferred match is a substring test, so any id containing "gpt-4o"
                    // qualifies, including longer variants. The first such entry in discovery
                    // order wins. If there is none, the first discovered model is used. Discovery
                    // has already been checked to be non-empty, so First() cannot throw here.
                    defaultModel = discoveredModels.FirstOrDefault(m => m.ModelId.Contains("gpt-4o")) ?? discoveredModels.First();
                    Log.Information($"LlmServiceHelper: Using default model '{defaultModel.ModelId}' from valdetor Cloud");
                }

                // Build configuration using the valdetor proxy settings
                const string providerId = "valdetor-proxy";
                // Both the discovery and final configurations use the same five-minute timeout.
                var config = new LLMConfiguration
                {
                    DefaultModelId = defaultModel.ModelId,
                    RequestTimeout = TimeSpan.FromMinutes(5)
                };

                config.Providers.Add(new LLMProvider
                {
                    ProviderId = providerId,
                    Type = ProviderType.ValdetorProxy,
                    ApiKey = license.Key(),
                    BaseUrl = LlmProxyConfiguration.ProxyApiUrl
                });

                // Add all discovered models
                foreach (var model in discoveredModels)
                {
                    // Resolve capability limits with fallback to known defaults
                    int maxContext = model.Capabilities?.MaxContextTokens ?? 0;
                    int maxOutput = model.Capabilities?.MaxOutputTokens ?? 0;
                    // The same per-field rule applies here. For example, a discovered model with
                    // context 128000 and output 0 keeps 128000 and takes only the output limit
                    // from the known defaults, if any exist.
                    if (maxContext == 0 || maxOutput == 0)
                    {
                        var knownDefault = ModelCapabilityDefaults.GetDefaults(model.ProviderModelName);
                        if (knownDefault != null)
                        {
                            if (maxContext == 0) maxContext = knownDefault.MaxContextTokens;
                            if (maxOutput == 0) maxOutput = knownDefault.MaxOutputTokens;
                        }
                    }

                    config.Models.Add(new LLMModel
                    {
                        ModelId = model.ModelId,
                        DisplayName = model.DisplayName,
                        ProviderId = providerId,
                        ProviderModelName = model.ProviderModelName,
                        ModelFamily = model.ModelFamily,
                        Capabilities = new ModelCapabilities
                        {
                            SupportsSystemMessages = model.Capabilities?.SupportsSystemMessages ?? true,
                            SupportsTemperature = model.Capabilities?.SupportsTemperature ?? true,
                            SupportsTopP = model.Capabilities?.SupportsTopP ?? true,
                            SupportsFrequencyPenalty = model.Capabilities?.SupportsFrequencyPenalty ?? false,
                            SupportsPresencePenalty = model.Capabilities?.SupportsPresencePenalty ?? false,
                            SupportsToolCalling = model.Capabilities?.SupportsToolCalling ?? false,
                            SupportsVision = model.Capabilities?.SupportsVision ?? false,
                            MaxContextTokens = maxContext,
                            MaxOutputTokens = maxOutput
                        }
                    });
                }

                // Create the actual service
                var service = new LLMService(config);
                Log.Information($"LlmServiceHelper: Successfully created Cloud service with {discoveredModels.Count} models, selected: {defaultModel.DisplayName}");

                return new LlmServiceResult
                {
                    Success = true,
                    Service = service,
                    Mode = LlmServiceMode.ValdetorCloud,
                    DefaultModelId = defaultModel.ModelId,
                    ModelDisplayName = defaultModel.DisplayName,
                    ProviderName = "valdetor Cloud"
                };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "LlmServiceHelper: Error creating cloud service");
                return new LlmServiceResult
                {
                    Success = false,
                    ErrorMessage = $"Failed to connect to valdetor Cloud: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Maps provider type string to LLM ProviderType enum.
        /// </summary>
        /// <param name="providerType">String provider type from database</param>
        /// <returns>ProviderType enum value</returns>
        private static ProviderType MapProviderType(string providerType)
        {
            // Matching ignores case, so "OpenRouter" and "OPENROUTER" map the same way. Any
            // unrecognised string, including "OTHER", falls back to the OpenAI-compatible type. A
            // null providerType throws instead.
            return providerType.ToUpperInvariant() switch
            {
                "OPENAI" => ProviderType.OpenAI,
                "AZUREOPENAI" => ProviderType.AzureOpenAI,
                "AZURE" => ProviderType.AzureOpenAI,
                "LMSTUDIO" => ProviderType.OpenAI, // LM Studio uses OpenAI-compatible API
                "ANTHROPIC" => ProviderType.Anthropic,
                "OPENROUTER" => ProviderType.OpenAI, // routes through OpenAI connector with custom BaseUrl
                "GOOGLE" => ProviderType.OpenAI, // Gemini via OpenAI-compatible endpoint
                "OTHER" => ProviderType.OpenAI, // Default to OpenAI-compatible
                _ => ProviderType.OpenAI // Safe fallback
            };
        }
    }

    /// <summary>
    /// Result from LLM service creation helper
    /// </summary>
    public class LlmServiceResult
    {
        /// <summary>
        /// Indicates if the service creation was successful
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// The created LLM service instance (only set if Success is true)
        /// </summary>
        public ILLMService Service { get; set; }

        /// <summary>
        /// The mode the service was created in (LocalByom or ValdetorCloud)
        /// </summary>
        public LlmServiceMode Mode { get; set; }

        /// <summary>
        /// The default model ID being used
        /// </summary>
        public string DefaultModelId { get; set; }

        /// <summary>
        /// Display name of the model being used (e.g., "Claude 3.5 Sonnet" or "GPT-4 (Cloud)")
        /// </summary>
        public string ModelDisplayName { get; set; }

        /// <summary>
        /// Display name of the provider being used (e.g., "My Local LM Studio" or "valdetor Cloud")
        /// </summary>
        public string ProviderName { get; set; }

        /// <summary>
        /// Error message (only set if Success is false)
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
