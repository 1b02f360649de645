using valdetor.DatabaseRepository;
using valdetor.Studio.Shared.Pages.EasyValdetor.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Services
{
	/// <summary>
	/// Service for managing Easy valdetor workflow configurations.
	/// Handles saving, loading, and updating the 5-step analytics workflow.
	/// </summary>
	public class EasyValdetorService
	{
		private readonly ValdetorDbService _dbService;
		private readonly ILogger<EasyValdetorService> _logger;

		/// <summary>
		/// Camel-case naming must stay the same for reading and writing, or stored configurations
		/// would no longer map onto the properties.
		/// </summary>
		private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
		{
			PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			WriteIndented = false
		};

		public EasyValdetorService(
			ILogger<EasyValdetorService> logger,
			ValdetorDbService dbService)
		{
			_logger = logger;
			_dbService = dbService;
		}

		#region Configuration Loading

		/// <summary>
		/// Gets the Easy valdetor configuration for a dataset.
		/// </summary>
		/// <param name="datasetId">The dataset ID</param>
		/// <returns>The configuration, or null if not found</returns>
		public EasyValdetorConfiguration GetConfiguration(Guid datasetId)
		{
			// A failed database read is passed on, so callers do not take it for a missing
			// configuration and create a new one over the stored progress.
			var record = _dbService.Database.EasyValdetors.GetByDatasetId(datasetId);
			try
			{
				// A missing record, an empty JSON string and a deserialization failure all return
				// null. Callers see no difference between them.
				if (record == null || string.IsNullOrEmpty(record.ConfigurationJson))
				{
					return null;
				}

				return JsonSerializer.Deserialize<EasyValdetorConfiguration>(
					record.ConfigurationJson, JsonOptions);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error loading Easy valdetor configuration for dataset {DatasetId}", datasetId);
				return null;
			}
		}

		/// <summary>
		/// Gets the Easy valdetor configuration for a dataset asynchronously.
		/// </summary>
		/// <param name="datasetId">The dataset ID</param>
		/// <returns>The configuration, or null if not found</returns>
		public Task<EasyValdetorConfiguration> GetConfigurationAsync(Guid datasetId)
		{
			// The work runs synchronously on the caller's thread, and the task is already
			// completed when returned. The other Async wrappers in this class do the same.
			return Task.FromResult(GetConfiguration(datasetId));
		}

		/// <summary>
		/// Checks if Easy valdetor configuration exists for a dataset.
		/// </summary>
		/// <param name="datasetId">The dataset ID</param>
		/// <returns>True if configuration exists</returns>
		public bool HasConfiguration(Guid datasetId)
		{
			try
			{
				return _dbService.Database.EasyValdetors.ExistsForDataset(datasetId);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error checking Easy valdetor configuration for dataset {DatasetId}", datasetId);
				return false;
			}
		}

		/// <summary>
		/// Checks if Easy valdetor configuration exists for a dataset asynchronously.
		/// </summary>
		/// <param name="datasetId">The dataset ID</param>
		/// <returns>True if configuration exists</returns>
		public Task<bool> HasConfigurationAsync(Guid datasetId)
		{
			return Task.FromResult(HasConfiguration(datasetId));
		}

		#endregion

		#region Configuration Saving

		/// <summary>
		/// Saves or updates the Easy valdetor configuration for a dataset.
		/// </summary>
		/// <param name="projectId">The project ID</param>
		/// <param name="configuration">The configuration to save</param>
		/// <param name="userId">Optional user ID for audit</param>
		public void SaveConfiguration(Guid projectId, EasyValdetorConfiguration configuration, Guid? userId = null)
		{
			try
			{
				// The dataset key comes from the configuration itself, not from a parameter.
				// Saving a configuration under another dataset therefore requires changing its
				// DatasetId.
				var json = JsonSerializer.Serialize(configuration, JsonOptions);
				_dbService.Database.EasyValdetors.Upsert(
					configuration.DatasetId,
					projectId,
					json,
					userId);

				_logger.LogInformation("Saved Easy valdetor configuration for dataset {DatasetId}", configuration.DatasetId);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error saving Easy valdetor configuration for dataset {DatasetId}", configuration.DatasetId);

				// Check if this is a database schema issue
				if (ex.Message.Contains("Invalid object name") || ex.Message.Contains("no such table"))
				{
					throw new InvalidOperationException(
						"Easy valdetor database table not found. " +
						"Please contact your administrator to update the database schema.", ex);
				}

				// Unlike the loaders, saving rethrows, so the async wrapper throws synchronously
				// rather than returning a faulted task.
				throw new InvalidOperationException(
					$"Failed to save Easy valdetor configuration: {ex.Message}", ex);
			}
		}

		/// <summary>
		/// Saves or updates the Easy valdetor configuration for a dataset asynchronously.
		/// </summary>
		/// <param name="projectId">The project ID</param>
		/// <param name="configuration">The configuration to save</param>
		/// <param name="userId">Optional user ID for audit</param>
		public Task SaveConfigurationAsync(Guid projectId, EasyValdetorConfiguration configuration, Guid? userId = null)
		{
			SaveConfiguration(projectId, configuration, userId);
			return Task.CompletedTask;
		}

		#endregion

		#region Step Status Updates

		/// <summary>
		/// Updates the status of a specific step and saves the configuration.
		/// </summary>
		/// <param name="datasetId">The dataset ID</param>
		/// <param name="stepName">The step name (caseClosure, activityCosts, performance, remainingTimePrediction, conformance)</param>
		/// <param name="status">The new status (not_started, completed, skipped)</param>
		/// <param name="updateAction">Optional action to update step-specific properties</param>
		/// <returns>The updated configuration</returns>
		public EasyValdetorConfiguration UpdateStepStatus(Guid datasetId, string stepName, string status, Action<BaseStepConfig> updateAction = null)
		{
			var config = GetConfiguration(datasetId);
			if (config == null)
			{
				return null;
			}

			var step = GetStepConfig(config.Steps, stepName);
			// An unknown step name returns the loaded configuration unchanged and unsaved, not
			// null.
			if (step != null)
			{
				step.Status = status;

				// Any other status value, including not_started, leaves both dates as they were.
				if (status == "completed")
				{
					step.CompletedDate = DateTime.UtcNow;
					step.SkippedDate = null;
				}
				else if (status == "skipped")
				{
					step.SkippedDate = DateTime.UtcNow;
					step.CompletedDate = null;
				}

				// The callback runs after the dates are set, so it can override them. It runs
				// before the save, so its changes are persisted.
				updateAction?.Invoke(step);

				// Get the project ID from dataset
				var dataset = _dbService.Database.Datasets.Get(datasetId);
				// If the dataset record is missing, the changes are not saved, yet the modified
				// configuration is still returned as if updated.
				if (dataset != null)
				{
					SaveConfiguration(dataset.ProjectId, config);
				}
			}

			return config;
		}

		/// <summary>
		/// Updates the status of a specific step and saves the configuration asynchronously.
		/// </summary>
		/// <param name="datasetId">The dataset ID</param>
		/// <param name="stepName">The step name</param>
		/// <param name="status">The new status</param>
		/// <param name="updateAction">Optional action to update step-specific properties</param>
		/// <returns>The updated configuration</returns>
		public Task<EasyValdetorConfiguration> UpdateStepStatusAsync(Guid datasetId, string stepName, string status, Action<BaseStepConfig> updateAction = null)
		{
			return Task.FromResult(UpdateStepStatus(datasetId, stepName, status, updateAction));
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Gets the step configuration by name.
		/// </summary>
		private static BaseStepConfig GetStepConfig(EasyValdetorSteps steps, string stepName)
		{
			// Matching ignores case, so "CaseClosure" and "caseclosure" select the same step. A
			// null stepName throws here.
			return stepName.ToLowerInvariant() switch
			{
				"caseclosure" => steps.CaseClosure,
				"activitycosts" => steps.ActivityCosts,
				"performance" => steps.Performance,
				"remainingtimeprediction" => steps.RemainingTimePrediction,
				"conformance" => steps.Conformance,
				_ => null
			};
		}

		/// <summary>
		/// Checks if all dependencies for a step are completed.
		/// </summary>
		/// <param name="config">The Easy valdetor configuration</param>
		/// <param name="stepName">The step to check dependencies for</param>
		/// <returns>True if all dependencies are satisfied</returns>
		public static bool AreDependenciesSatisfied(EasyValdetorConfiguration config, string stepName)
		{
			var normalizedName = stepName.ToLowerInvariant();

			// Dependency keys are looked up in lower case, so they must be stored lower-cased to
			// match.
			if (!config.Dependencies.TryGetValue(normalizedName, out var requiredSteps))
			{
				return true; // No dependencies
			}

			foreach (var required in requiredSteps)
			{
				var requiredStep = GetStepConfig(config.Steps, required);
				// A required name that matches no step counts as unmet, so a misspelled dependency
				// blocks the step permanently.
				if (requiredStep == null || requiredStep.Status != "completed")
				{
					return false; // Dependency not completed
				}
			}

			return true;
		}

		/// <summary>
		/// Gets the list of missing dependencies for a step.
		/// </summary>
		/// <param name="config">The Easy valdetor configuration</param>
		/// <param name="stepName">The step to check</param>
		/// <returns>List of step names that are required but not completed</returns>
		public static List<string> GetMissingDependencies(EasyValdetorConfiguration config, string stepName)
		{
			var missing = new List<string>();
			var normalizedName = stepName.ToLowerInvariant();

			if (!config.Dependencies.TryGetValue(normalizedName, out var requiredSteps))
			{
				return missing; // No dependencies
			}

			foreach (var required in requiredSteps)
			{
				var requiredStep = GetStepConfig(config.Steps, required);
				if (requiredStep == null || requiredStep.Status != "completed")
				{
					// The original spelling from the dependency list is reported, not the
					// normalized one.
					missing.Add(required);
				}
			}

			return missing;
		}

		#endregion

		#region Creation

		/// <summary>
		/// Creates a new empty Easy valdetor configuration for a dataset.
		/// </summary>
		/// <param name="datasetId">The dataset ID</param>
		/// <returns>A new configuration with default values</returns>
		public static EasyValdetorConfiguration CreateNewConfiguration(Guid datasetId)
		{
			// Steps is a fresh EasyValdetorSteps, so the step objects read by CountCompletedSteps
			// come from its own initialisers.
			return new EasyValdetorConfiguration
			{
				Version = 1,
				DatasetId = datasetId,
				CurrentStep = 0,
				Steps = new EasyValdetorSteps()
			};
		}

		#endregion

		#region Deletion

		/// <summary>
		/// Deletes the Easy valdetor configuration for a dataset.
		/// </summary>
		/// <param name="datasetId">The dataset ID</param>
		/// <returns>True if deleted successfully, false if not found</returns>
		public bool DeleteConfiguration(Guid datasetId)
		{
			try
			{
				var result = _dbService.Database.EasyValdetors.DeleteByDatasetId(datasetId);
				_logger.LogInformation("Deleted Easy valdetor configuration for dataset {DatasetId}, success: {Result}", datasetId, result);
				return result;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error deleting Easy valdetor configuration for dataset {DatasetId}", datasetId);
				return false;
			}
		}

		/// <summary>
		/// Deletes the Easy valdetor configuration for a dataset asynchronously.
		/// </summary>
		/// <param name="datasetId">The dataset ID</param>
		/// <returns>True if deleted successfully</returns>
		public Task<bool> DeleteConfigurationAsync(Guid datasetId)
		{
			return Task.FromResult(DeleteConfiguration(datasetId));
		}

		#endregion

		#region Session List

		/// <summary>
		/// Gets all Easy valdetor sessions for a project.
		/// </summary>
		/// <param name="projectId">The project ID</param>
		/// <returns>List of session info objects with dataset information</returns>
		public List<EasyValdetorSessionInfo> GetSessionsForProject(Guid projectId)
		{
			var sessions = new List<EasyValdetorSessionInfo>();

			try
			{
				var records = _dbService.Database.EasyValdetors.GetByProjectId(projectId);

				// A record with missing or invalid JSON is still listed, keeping the zero progress
				// and "In Progress" defaults.
				foreach (var record in records)
				{
					var sessionInfo = new EasyValdetorSessionInfo
					{
						EasyValdetorId = record.EasyValdetorId,
						DatasetId = record.DatasetId,
						DatasetName = record.Dataset?.DatasetName ?? "Unknown",
						DateCreated = record.DateCreated,
						DateModified = record.DateModified
					};

					// Parse configuration to get progress info
					if (!string.IsNullOrEmpty(record.ConfigurationJson))
					{
						try
						{
							var config = JsonSerializer.Deserialize<EasyValdetorConfiguration>(
								record.ConfigurationJson, JsonOptions);
							if (config != null)
							{
								sessionInfo.CurrentStep = config.CurrentStep;
								sessionInfo.CompletedSteps = CountCompletedSteps(config);
								sessionInfo.Status = GetSessionStatus(config);
							}
						}
						catch (JsonException)
						{
							// Configuration is invalid JSON, use defaults
						}
					}

					sessions.Add(sessionInfo);
				}

				_logger.LogInformation("Loaded {Count} Easy valdetor sessions for project {ProjectId}", sessions.Count, projectId);
			}
			catch (Exception ex)
			{
				// On failure, the sessions built before the error are returned as a partial list
				// instead of an exception.
				_logger.LogError(ex, "Error loading Easy valdetor sessions for project {ProjectId}", projectId);
			}

			return sessions;
		}

		/// <summary>
		/// Gets all Easy valdetor sessions for a project asynchronously.
		/// </summary>
		/// <param name="projectId">The project ID</param>
		/// <returns>List of session info objects with dataset information</returns>
		public Task<List<EasyValdetorSessionInfo>> GetSessionsForProjectAsync(Guid projectId)
		{
			return Task.FromResult(GetSessionsForProject(projectId));
		}

		/// <summary>
		/// Counts the number of completed steps in a configuration.
		/// </summary>
		private static int CountCompletedSteps(EasyValdetorConfiguration config)
		{
			var count = 0;
			if (config.Steps.ActivityCosts.Status == "completed") count++;
			if (config.Steps.Performance.Status == "completed") count++;
			if (config.Steps.CaseClosure.Status == "completed") count++;
			if (config.Steps.RemainingTimePrediction.Status == "completed") count++;
			if (config.Steps.Conformance.Status == "completed") count++;
			return count;
		}

		/// <summary>
		/// Determines the session status based on configuration.
		/// </summary>
		private static string GetSessionStatus(EasyValdetorConfiguration config)
		{
			var completedSteps = CountCompletedSteps(config);
			// Complete needs all five steps done and CurrentStep at 7 or more. For example, five
			// steps done at step 6 is still "In Progress".
			if (completedSteps == 5 && config.CurrentStep >= 7)
			{
				return "Complete";
			}
			// Nothing completed with CurrentStep at 2 or less counts as just started. Nothing
			// completed at step 3 falls through to "In Progress".
			if (completedSteps == 0 && config.CurrentStep <= 2)
			{
				return "Just Started";
			}
			return "In Progress";
		}

		#endregion
	}

	/// <summary>
	/// Session information for the Easy valdetor session list.
	/// </summary>
	public class EasyValdetorSessionInfo
	{
		public Guid EasyValdetorId { get; set; }
		public Guid DatasetId { get; set; }
		public string DatasetName { get; set; } = string.Empty;
		public int CurrentStep { get; set; }
		public int CompletedSteps { get; set; }
		/// <summary>
		/// This total is fixed and is not derived from the configuration. It must match the five
		/// steps counted in CountCompletedSteps.
		/// </summary>
		public int TotalSteps { get; set; } = 5;
		public string Status { get; set; } = "In Progress";
		public DateTime DateCreated { get; set; }
		public DateTime? DateModified { get; set; }
	}
}
