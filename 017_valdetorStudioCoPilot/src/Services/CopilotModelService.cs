using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Licensing;

namespace valdetor.Studio.CoPilot.Services
{
	/// <summary>
	/// Service for retrieving available LLM models from the tenant's configured providers.
	/// Provides model listing and selection functionality for tenant-specific AI models.
	/// </summary>
	public class CopilotModelService : ICopilotModelService
	{
		private readonly ValdetorDbService _dbService;
		private readonly ILogger<CopilotModelService> _logger;

		/// <summary>
		/// Initializes a new instance of the CopilotModelService class.
		/// </summary>
		/// <param name="dbService">Database service for accessing tenant-specific model and provider data.</param>
		/// <param name="logger">Logger for tracking model service operations and errors.</param>
		public CopilotModelService(ValdetorDbService dbService, ILogger<CopilotModelService> logger)
		{
			_dbService = dbService ?? throw new ArgumentNullException(nameof(dbService));
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		}

		/// <summary>
		/// Initializes a new instance of the CopilotModelService class directly from a database connection.
		/// </summary>
		/// <param name="database">Database connection for accessing tenant-specific model and provider data.</param>
		/// <param name="logger">Optional logger for tracking model service operations and errors.</param>
		public CopilotModelService(ValdetorDatabase database, ILogger<CopilotModelService>? logger = null)
		{
			// With no logger supplied, a no-op logger is used, so logging calls never need null
			// checks.
			_dbService = new ValdetorDbService(database);
			_logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<CopilotModelService>.Instance;
		}

		/// <summary>
		/// Retrieves all available models for the specified tenant.
		/// Tries local models (database) first, falls back to cloud mode if no local models.
		/// </summary>
		/// <param name="tenantId">Tenant identifier to retrieve models for.</param>
		/// <returns>Result containing available models and mode (local or cloud).</returns>
		public async Task<ModelListResult> GetAvailableModelsAsync(Guid tenantId)
		{
			try
			{
				_logger.LogInformation("Getting available models for tenant {TenantId}", tenantId);

				// First, try Local Mode - get models configured in database
				var localModels = (await _dbService.Database.LlmModels.GetAllAsync(tenantId))
					.Where(m => m.IsActive)
					.ToList();

				if (localModels.Any())
				{
					_logger.LogInformation("Found {Count} active local models for tenant {TenantId}", localModels.Count, tenantId);
					return await BuildLocalModelListAsync(tenantId, localModels);
				}

				// Fall back to Cloud Mode if no local models configured
				_logger.LogInformation("No local models found for tenant {TenantId}, falling back to cloud mode", tenantId);
				return await BuildCloudModelListAsync(tenantId);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error getting available models for tenant {TenantId}", tenantId);
				return new ModelListResult
				{
					Success = false,
					ErrorMessage = $"Failed to retrieve models: {ex.Message}"
				};
			}
		}

		/// <summary>
		/// Gets the default model for the specified tenant.
		/// </summary>
		/// <param name="tenantId">Tenant identifier.</param>
		/// <returns>Default model information or null if none configured.</returns>
		public async Task<ModelInfo?> GetDefaultModelAsync(Guid tenantId)
		{
			// Each call repeats the full local/cloud lookup. In cloud mode, that means a network
			// discovery on every call.
			var result = await GetAvailableModelsAsync(tenantId);
			return result.Success ? result.DefaultModel : null;
		}

		/// <summary>
		/// Gets a specific model by ID for the specified tenant.
		/// </summary>
		/// <param name="tenantId">Tenant identifier.</param>
		/// <param name="modelId">Model identifier.</param>
		/// <returns>Model information or null if not found or not accessible by tenant.</returns>
		public async Task<ModelInfo?> GetModelByIdAsync(Guid tenantId, Guid modelId)
		{
			var result = await GetAvailableModelsAsync(tenantId);
			if (!result.Success)
			{
				return null;
			}

			// In cloud mode, Ids are derived from the cloud model identifier, so an Id taken from
			// an earlier result is found here as long as the model is still offered.
			return result.Models.FirstOrDefault(m => m.Id == modelId);
		}

		/// <summary>
		/// Builds a model list from local database configuration.
		/// </summary>
		/// <param name="tenantId">Tenant identifier.</param>
		/// <param name="localModels">Active local models from database.</param>
		/// <returns>Result containing local models.</returns>
		private async Task<ModelListResult> BuildLocalModelListAsync(Guid tenantId, List<TblLlmModel> localModels)
		{
			try
			{
				// Get all active providers for this tenant to populate provider information
				var allProviders = (await _dbService.Database.LlmProviders.GetAllAsync(tenantId))
					.Where(p => p.IsActive)
					.ToDictionary(p => p.LlmProviderId, p => p);

				if (!allProviders.Any())
				{
					_logger.LogWarning("No active providers found for tenant {TenantId}", tenantId);
					return new ModelListResult
					{
						Success = false,
						ErrorMessage = "No active LLM providers configured. Please configure at least one provider."
					};
				}

				var models = new List<ModelInfo>();
				foreach (var localModel in localModels)
				{
					// Models whose provider is inactive or missing are skipped. Only the warning
					// log records that they were dropped.
					if (!allProviders.ContainsKey(localModel.LlmProviderId))
					{
						_logger.LogWarning("Model {ModelId} references unknown provider {ProviderId}",
							localModel.LlmModelId, localModel.LlmProviderId);
						continue;
					}

					var provider = allProviders[localModel.LlmProviderId];

					var modelInfo = new ModelInfo
					{
						Id = localModel.LlmModelId,
						DisplayName = localModel.DisplayName,
						ProviderModelName = localModel.ProviderModelName,
						ModelId = localModel.ModelId,
						ProviderName = provider.ProviderName,
						ProviderType = provider.ProviderType,
						ModelFamily = localModel.ModelFamily,
						IsDefault = localModel.IsDefault,
						SupportsSystemMessages = localModel.SupportsSystemMessages,
						SupportsStreaming = localModel.SupportsStreaming,
						DefaultTemperature = localModel.DefaultTemperature
					};

					models.Add(modelInfo);
				}

				// Reached when every active model pointed at an unusable provider. This is a
				// failure and does not fall back to cloud mode.
				if (!models.Any())
				{
					return new ModelListResult
					{
						Success = false,
						ErrorMessage = "No valid models found. All models are referencing inactive or missing providers."
					};
				}

				// Sort models by display name
				models = models.OrderBy(m => m.DisplayName).ToList();

				// Determine default model
				var defaultModel = models.FirstOrDefault(m => m.IsDefault);
				if (defaultModel == null)
				{
					_logger.LogWarning("No default model set for tenant {TenantId}, using first model", tenantId);
					defaultModel = models.FirstOrDefault();
				}

				var result = new ModelListResult
				{
					Success = true,
					IsCloudMode = false,
					Models = models,
					DefaultModel = defaultModel
				};

				_logger.LogInformation("Built local model list with {Count} models for tenant {TenantId}", models.Count, tenantId);
				return result;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error building local model list for tenant {TenantId}", tenantId);
				return new ModelListResult
				{
					Success = false,
					ErrorMessage = $"Failed to load local models: {ex.Message}"
				};
			}
		}

		/// <summary>
		/// Builds a model list from cloud mode discovery.
		/// Discovers models from valdetor Cloud and formats them for UI use.
		/// </summary>
		/// <param name="tenantId">Tenant identifier (for logging).</param>
		/// <returns>Result containing cloud models.</returns>
		private async Task<ModelListResult> BuildCloudModelListAsync(Guid tenantId)
		{
			try
			{
				// Check that user has a valid license for cloud mode
				var license = LicenseHelper.GetCurrentLicense();
				// Both a missing license and an empty key end here with LicenseRequired, and no
				// cloud call is made.
				if (license == null || string.IsNullOrEmpty(license.Key()))
				{
					_logger.LogWarning("No valid license found for tenant {TenantId} cloud mode", tenantId);
					return new ModelListResult
					{
						Success = false,
						ErrorMessage = "No valid valdetor license found. A license is required for cloud AI features.",
						ErrorType = CopilotErrorType.LicenseRequired
					};
				}

				_logger.LogInformation("Building cloud model list for tenant {TenantId} using license {Email}",
					tenantId, license.Owner().Email);

				// Discover models from valdetor Cloud using temporary service
				var cloudConfig = new LLMConfigurationBuilder()
					.AddValdetorProxy(license.Key(), null)
					.Build();

				// A throwaway service is built just for discovery, using only the license key and
				// the proxy provider.
				var temporaryService = new LLMService(cloudConfig);
				var cloudModels = await temporaryService.DiscoverModelsAsync("valdetor-proxy");
				if (!cloudModels.Any())
				{
					_logger.LogWarning("No models discovered from valdetor Cloud for tenant {TenantId}", tenantId);
					return new ModelListResult
					{
						Success = false,
						ErrorMessage = "No models available from valdetor Cloud. Please check your connection and license.",
						ErrorType = CopilotErrorType.NoModelsAvailable
					};
				}

				// Convert cloud models to UI model info format
				var models = cloudModels.Select((model, index) => new ModelInfo
				{
					Id = CreateStableCloudModelId($"valdetor-proxy:{model.ModelId}"), // Stable ID for cloud models
					DisplayName = model.DisplayName,
					ProviderModelName = model.ProviderModelName,
					ModelId = model.ModelId,
					ProviderName = "valdetor Cloud",
					ProviderType = "valdetor-proxy",
					ModelFamily = $"{model.ModelFamily}",
					IsDefault = index == 0, // First model is default
					SupportsSystemMessages = model.Capabilities?.SupportsSystemMessages ?? true,
					SupportsStreaming = true,
					DefaultTemperature = (double?)model.DefaultTemperature
				}).OrderBy(m => m.DisplayName).ToList();

				// Ensure we have a default
				if (models.Any())
				{
					// After sorting by display name, the first entry is always the default.
					// DefaultModel below uses the same entry.
					models[0].IsDefault = true;
				}

				var result = new ModelListResult
				{
					Success = true,
					IsCloudMode = true,
					Models = models,
					DefaultModel = models.FirstOrDefault()
				};

				_logger.LogInformation("Built cloud model list with {Count} models for tenant {TenantId}",
					models.Count, tenantId);
				return result;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Failed to discover cloud models for tenant {TenantId}", tenantId);
				return new ModelListResult
				{
					Success = false,
					ErrorMessage = $"Failed to connect to valdetor Cloud: {ex.Message}",
					ErrorType = CopilotErrorType.ProviderError
				};
			}
		}

		/// <summary>
		/// Derives a stable identifier for a cloud model from its key, so the same model keeps
		/// the same Id across lookups.
		/// </summary>
		/// <param name="key">Key identifying the cloud model.</param>
		/// <returns>Deterministic identifier for the model.</returns>
		private static Guid CreateStableCloudModelId(string key)
		{
			using var md5 = System.Security.Cryptography.MD5.Create();
			var hash = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
			return new Guid(hash);
		}

	}
}
