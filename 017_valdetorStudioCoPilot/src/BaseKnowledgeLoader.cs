using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Project;
using valdetor.SolutionIO;

namespace valdetor.Studio.CoPilot
{
	/// <summary>
	/// Loads base knowledge for a dataset by:
	/// 1. Finding the Base Knowledge Investigation for the dataset
	/// 2. Validating cache state (checks which notebooks have no cached results)
	/// 3. Executing stale notebooks (queues them for priority execution)
	/// 4. Waiting for execution to complete
	/// 5. Collecting all base knowledge from cached or executed notebooks
	/// 6. Returning combined BaseKnowledge
	/// </summary>
	public class BaseKnowledgeLoader
	{
		/// <summary>
		/// Load base knowledge for a dataset.
		/// If a callback is given, first ensures the Base Knowledge Investigation exists and is synced with templates,
		/// then loads and returns complete BaseKnowledge with all sections populated from cache.
		/// </summary>
		/// <param name="datasetId">The dataset identifier</param>
		/// <param name="database">Database access</param>
		/// <param name="project">Project containing the dataset</param>
		/// <param name="sessionBus">Optional session bus for publishing progress events (for Event Log UI)</param>
		/// <param name="logger">Optional logger for diagnostic output</param>
		/// <param name="ensureInvestigationAndSyncCallback">Optional async callback to ensure base knowledge investigation exists and is synced.
		/// Called after publishing initial progress so user sees "Ensuring investigation..." before long-running sync operation.</param>
		/// <returns>Combined base knowledge from all notebooks</returns>
		public static async Task<BaseKnowledge> LoadBaseKnowledgeForDatasetAsync(
			Guid datasetId,
			ValdetorDatabase database,
			ValdetorProject project,
			ISessionBus sessionBus,
			ILogger? logger,
			Func<Guid, Task>? ensureInvestigationAndSyncCallback = null)
		{
			// The stopwatch spans every phase, so each progress event reports total time since
			// loading began rather than time spent in the current step.
			var stopwatch = Stopwatch.StartNew();
			try
			{
				logger?.LogInformation("=== LOADING BASE KNOWLEDGE FOR DATASET {DatasetId} ===", datasetId);

				// Step 0: Ensure base knowledge investigation exists and is synced with templates
				// This must happen first so the investigation with templated notebooks is available for loading
				// Call callback AFTER publishing initial progress so user sees progress bar before sync starts
				if (ensureInvestigationAndSyncCallback != null)
				{
					// Progress uses a fixed total of 5 steps here, so step 1 shows 20 percent and
					// step 5 shows 100 percent; notebook counts replace this total only while
					// notebooks are being executed.
					PublishProgress(sessionBus, datasetId, 5, 1, "Ensuring investigation...", null, stopwatch.ElapsedMilliseconds);
					await ensureInvestigationAndSyncCallback(datasetId);
				}

				// Step 1: Find base knowledge investigation for dataset
				PublishProgress(sessionBus, datasetId, 5, 2, "Finding investigation...", null, stopwatch.ElapsedMilliseconds);
				// A null result is possible when no callback ran or when the callback logged an
				// error and swallowed it, because EnsureBaseKnowledgeInvestigationAndSyncAsync
				// never rethrows.
				var investigation = database.Investigations.GetBaseKnowledgeInvestigation(datasetId);

				if (investigation == null)
				{
					logger?.LogWarning("No base knowledge investigation found for dataset {DatasetId} after ensure callback", datasetId);
					// An empty BaseKnowledge, not null, is returned so callers can always read
					// sections without a null check.
					return new BaseKnowledge();
				}

				logger?.LogInformation("Found base knowledge investigation: {InvestigationName} (InvestigationId: {InvId}, DatasetId: {DatasetId})",
					investigation.InvestigationName, investigation.InvestigationId, investigation.DatasetId);

				// Step 2: Get all notebooks in this investigation
				var allNotebooks = database.Notebooks.GetAll(investigation.InvestigationId);
				// The "~~MAIN~~" notebook is left out of both execution and collection; ordering
				// by NotebookOrder fixes the order in which sections are merged.
				var notebooks = allNotebooks
					.Where(n => n.Name != "~~MAIN~~")
					.OrderBy(n => n.NotebookOrder)
					.ToList();

				logger?.LogInformation("Found {Count} notebooks in base knowledge investigation", notebooks.Count);

				if (!notebooks.Any())
				{
					logger?.LogWarning("No notebooks found in base knowledge investigation");
					return new BaseKnowledge();
				}

				// Step 3: Validate cache and identify notebooks needing execution
				PublishProgress(sessionBus, datasetId, 5, 3, "Validating cache...", null, stopwatch.ElapsedMilliseconds);
				// Only notebooks that also exist in the in-memory project are returned, because
				// only those can be queued; a notebook missing from the project stays uncached and
				// is merely logged.
				var notebooksNeedingExecution = await ValidateAndIdentifyStaleNotebooks(
					investigation.InvestigationId,
					notebooks,
					database,
					project,
					logger
				);

				// Step 4: Execute stale notebooks and wait for completion
				if (notebooksNeedingExecution.Any())
				{
					PublishProgress(sessionBus, datasetId, 5, 4, "Executing notebooks...", null, stopwatch.ElapsedMilliseconds);
					await ExecuteStaleNotebooks(notebooksNeedingExecution, datasetId, database, sessionBus, logger, stopwatch);
				}
				else
				{
					logger?.LogInformation("Step 4: Skipped - all cache is fresh");
				}

				// Step 5: Collect all base knowledge from cached results
				// Note: Don't modify investigation here - doing so marks it as "Edited" in the client
				PublishProgress(sessionBus, datasetId, 5, 5, "Collecting base knowledge...", null, stopwatch.ElapsedMilliseconds);
				// Collection reads the cache again instead of reusing the earlier lookup, so
				// results written while waiting for execution are picked up.
				var baseKnowledge = await CollectBaseKnowledge(investigation.InvestigationId, notebooks, database, logger);

				logger?.LogInformation("=== BASE KNOWLEDGE LOADED: {Count} sections in {ElapsedMs}ms ===",
					baseKnowledge.MessageSections?.Count ?? 0, stopwatch.ElapsedMilliseconds);
				return baseKnowledge;
			}
			catch (Exception exc)
			{
				logger?.LogError(exc, "Error loading base knowledge for dataset {DatasetId}", datasetId);
				// The error is logged and rethrown, so callers still see the failure.
				throw;
			}
		}

		/// <summary>
		/// Validate cache state and identify notebooks needing execution.
		/// Checks NotebookExecution table for cached results, then identifies:
		/// - Notebooks with no cache (need execution)
		/// - For notebooks found in project, queues them for execution
		/// </summary>
		private static async Task<List<ValdetorNotebook>> ValidateAndIdentifyStaleNotebooks(
			Guid investigationId,
			List<TblNotebook> tblNotebooks,
			ValdetorDatabase database,
			ValdetorProject project,
			ILogger? logger)
		{
			logger?.LogInformation(
				"Validating cached knowledge for investigation {InvestigationId}",
				investigationId);

			// Get cached base knowledge for this investigation
			var cachedResults = await database.NotebookExecutions.GetBaseKnowledgeForInvestigationAsync(investigationId);
			// ToDictionary throws on a duplicate NotebookId, which makes the whole load fail
			// through the outer catch.
			var cachedResultDict = cachedResults.ToDictionary(x => x.notebookId, x => x.baseKnowledge);

			logger?.LogInformation("Found {Count} cached executions", cachedResultDict.Count);

			var notebooksNeedingExecution = new List<ValdetorNotebook>();

			// Identify notebooks that need execution:
			// - Missing cache (no cached results)
			// - Check if notebook exists in project
			foreach (var tblNotebook in tblNotebooks)
			{
				bool needsExecution = false;
				// Missing cache is the only reason a notebook is queued; a notebook whose result
				// string is present but empty counts as missing too.
				string? reason = "";

				// Check if cached results exist
				if (cachedResultDict.TryGetValue(tblNotebook.NotebookId, out var cachedResults1) &&
				    !string.IsNullOrEmpty(cachedResults1))
				{
					// Cached results exist
					needsExecution = false;
				}
				else
				{
					// No cache - needs execution
					needsExecution = true;
					reason = "missing cache";
				}

				if (needsExecution)
				{
					// Find corresponding ValdetorNotebook in project
					if (project != null)
					{
						var investigation = project.Investigations.FirstOrDefault(i => i.InvestigationId == investigationId);
						if (investigation != null)
						{
							var valdetorNotebook = investigation.NotebookList.FirstOrDefault(n => n.NotebookId == tblNotebook.NotebookId);
							if (valdetorNotebook != null)
							{
								notebooksNeedingExecution.Add(valdetorNotebook);
								logger?.LogInformation("Notebook '{Name}' needs execution ({Reason})",
									valdetorNotebook.Name, reason);
							}
							else
							{
								logger?.LogWarning("Notebook '{Name}' needs execution but not found in project",
									tblNotebook.Name);
							}
						}
						else
						{
							logger?.LogWarning("Investigation {InvestigationId} not found in project",
								investigationId);
						}
					}
					else
					{
						logger?.LogWarning("Project not provided - cannot queue notebook '{Name}' for execution",
							tblNotebook.Name);
					}
				}
			}

			logger?.LogInformation("Validation complete: {NeedExecutionCount} of {TotalCount} notebooks need execution",
				notebooksNeedingExecution.Count, tblNotebooks.Count);

			return notebooksNeedingExecution;
		}

		/// <summary>
		/// Queue stale notebooks for execution and wait for completion.
		/// Notebooks are moved to front of execution queue, giving them priority.
		/// </summary>
		private static async Task ExecuteStaleNotebooks(
			List<ValdetorNotebook> notebooks,
			Guid datasetId,
			ValdetorDatabase database,
			ISessionBus? sessionBus,
			ILogger? logger,
			Stopwatch stopwatch)
		{
			if (!notebooks.Any())
			{
				logger?.LogInformation("No notebooks need execution - skipping");
				return;
			}

			logger?.LogInformation(
				"Executing {Count} notebooks with stale or missing cache",
				notebooks.Count);

			// Queue all notebooks for priority execution
			foreach (var notebook in notebooks)
			{
				// Passing 0 completed with the notebook count as total shows 0 percent for every
				// queueing event.
				PublishProgress(sessionBus, datasetId, notebooks.Count, 0, $"Queueing: {notebook.Name}", notebook.Name, stopwatch.ElapsedMilliseconds);

				// A notebook already in the queue is left where it is, not moved to the front.
				if (!ExecutionQueue.Instance.IsNotebookInQueue(notebook))
				{
					ExecutionQueue.Instance.AddOrMoveToFrontOfQueue(notebook);
					logger?.LogInformation("Queued notebook {NotebookId} ({Name}) for priority execution",
						notebook.NotebookId, notebook.Name);
				}
				else
				{
					logger?.LogInformation("Notebook {NotebookId} ({Name}) already in queue",
						notebook.NotebookId, notebook.Name);
				}
			}

			// Wait for all queued notebooks to complete
			var timeout = TimeSpan.FromMinutes(5);
			var startTime = DateTime.UtcNow;
			var lastLogTime = DateTime.UtcNow;

			// Completion is detected only by polling IsExecuted every 500 ms, so a notebook that
			// fails and never sets it holds the loop until the five-minute timeout.
			while (notebooks.Any(nb => !nb.IsExecuted))
			{
				var elapsed = DateTime.UtcNow - startTime;
				if (elapsed > timeout)
				{
					var pending = notebooks.Where(nb => !nb.IsExecuted).Select(nb => nb.Name).ToList();
					var completed = notebooks.Count(nb => nb.IsExecuted);
					logger?.LogWarning(
						"Base knowledge execution timed out after {Minutes} minutes. {Completed}/{Total} notebooks completed. Still pending: {Pending}",
						timeout.TotalMinutes, completed, notebooks.Count, string.Join(", ", pending));
					// After a timeout the method returns normally, and collection goes ahead with
					// whatever is cached; notebooks still pending contribute no sections.
					break;
				}

				// Count completed notebooks and publish progress
				var completedCount = notebooks.Count(nb => nb.IsExecuted);
				var currentNotebook = notebooks.FirstOrDefault(nb => !nb.IsExecuted);
				// The first unexecuted notebook in list order is shown as current, which may not
				// be the one actually running.
				PublishProgress(sessionBus, datasetId, notebooks.Count, completedCount, $"Executing: {currentNotebook?.Name ?? "Waiting..."}", currentNotebook?.Name, stopwatch.ElapsedMilliseconds);

				// Log progress every 10 seconds
				if (DateTime.UtcNow - lastLogTime > TimeSpan.FromSeconds(10))
				{
					logger?.LogInformation(
						"Execution progress: {Completed}/{Total} notebooks completed ({ElapsedSec}s elapsed)",
						completedCount, notebooks.Count, elapsed.TotalSeconds);
					lastLogTime = DateTime.UtcNow;
				}

				// Wait 500ms before checking again
				await Task.Delay(500);
			}

			// This message is written after a timeout as well.
			logger?.LogInformation(
				"All {Count} notebooks executed successfully",
				notebooks.Count);
		}

		/// <summary>
		/// Collect all base knowledge from cached notebook results.
		/// Queries NotebookExecution table for cached results from database.
		/// </summary>
		private static async Task<BaseKnowledge> CollectBaseKnowledge(
			Guid investigationId,
			List<TblNotebook> notebooks,
			ValdetorDatabase database,
			ILogger? logger)
		{
			logger?.LogInformation(
				"Collecting base knowledge from cache for investigation {InvestigationId}",
				investigationId);

			// Collect all sections from base knowledge results
			var allSections = new List<KnowledgeSegment>();

			// Get cached base knowledge for this investigation
			var cachedResults = await database.NotebookExecutions.GetBaseKnowledgeForInvestigationAsync(investigationId);
			var cachedResultDict = cachedResults.ToDictionary(x => x.notebookId, x => x.baseKnowledge);

			foreach (var notebook in notebooks)
			{
				// Try to get from cache
				if (cachedResultDict.TryGetValue(notebook.NotebookId, out var cachedResults1) &&
				    !string.IsNullOrEmpty(cachedResults1))
				{
					try
					{
						var cachedBaseKnowledge = BaseKnowledge.FromJson(cachedResults1);
						if (cachedBaseKnowledge?.MessageSections != null)
						{
							allSections.AddRange(cachedBaseKnowledge.MessageSections);
							logger?.LogDebug(
								"Loaded {Count} sections from notebook '{Name}'",
								cachedBaseKnowledge.MessageSections.Count, notebook.Name);
						}
						// Continue skips only the else branch; a result that parses but has no
						// sections adds nothing and logs nothing.
						continue;
					}
					catch (Exception ex)
					{
						// A notebook with corrupt cached JSON is skipped so the remaining
						// notebooks still contribute.
						logger?.LogError(ex, "Error deserializing cache for notebook '{Name}'", notebook.Name);
					}
				}
				else
				{
					// No cache found - log warning
					logger?.LogWarning("Notebook '{Name}' has no cached base knowledge", notebook.Name);
				}
			}

			logger?.LogInformation(
				"Collected {Count} total base knowledge sections",
				allSections.Count);

			return new BaseKnowledge
			{
				MessageSections = allSections
			};
		}

		/// <summary>
		/// Ensure base knowledge investigation exists and is synced with templates.
		/// </summary>
		/// <param name="datasetId">The dataset ID to ensure investigation for</param>
		/// <param name="projectId">The project ID containing the dataset</param>
		/// <param name="database">Database access</param>
		/// <param name="project">The project object to update if investigation is created/synced</param>
		/// <param name="userId">User ID to attribute the sync operation to</param>
		/// <param name="logger">Optional logger for diagnostic output</param>
		public static async Task EnsureBaseKnowledgeInvestigationAndSyncAsync(
			Guid datasetId,
			Guid projectId,
			ValdetorDatabase database,
			ValdetorProject project,
			Guid userId,
			ILogger? logger = null)
		{
			try
			{
				var dataset = database.Datasets.Get(datasetId);
				if (dataset == null)
				{
					logger?.LogWarning("Cannot ensure investigation - dataset {DatasetId} not found", datasetId);
					return;
				}

				// Creating the investigation and syncing its templates write to the database; the
				// in-memory project is updated afterwards to match.
				var investigationIO = new InvestigationIO(projectId, database);

				// Ensure investigation exists with templates
				var investigationId = investigationIO.EnsureBaseKnowledgeInvestigation(
					projectId,
					datasetId,
					dataset.DatasetName,
					userId);

				// Sync notebooks with current templates
				var syncResult = investigationIO.SyncBaseKnowledgeNotebooksWithTemplates(investigationId, userId);

				// Load/reload investigation into project
				var existing = project.FindInvestigationById(investigationId);
				// An investigation already in the project is reloaded only when the sync changed
				// something; otherwise the loaded copy is kept as it is.
				if (existing == null)
				{
					logger?.LogInformation("Loading base knowledge investigation {InvestigationId} into project", investigationId);
					var loadedInvestigation = investigationIO.LoadInvestigation(projectId, investigationId);
					project.AddInvestigation(loadedInvestigation);
				}
				else if (syncResult.TotalChanges > 0)
				{
					logger?.LogInformation("Reloading base knowledge investigation {InvestigationId} after sync ({TotalChanges} changes)",
						investigationId, syncResult.TotalChanges);
					// Deleting before reloading keeps the project from holding two investigations
					// with the same id.
					project.DeleteInvestigation(investigationId);
					var loadedInvestigation = investigationIO.LoadInvestigation(projectId, investigationId);
					project.AddInvestigation(loadedInvestigation);
				}
			}
			catch (Exception ex)
			{
				// Errors are logged but not rethrown, so the loader continues and then finds
				// either the old investigation or none.
				logger?.LogError(ex, "Error ensuring/syncing base knowledge investigation for dataset {DatasetId}", datasetId);
			}

			// The work above is synchronous; this keeps the async signature so the method fits the
			// Func<Guid, Task> callback.
			await Task.CompletedTask;
		}

		/// <summary>
		/// Publish base knowledge progress event to session bus for Event Log UI display.
		/// </summary>
		private static void PublishProgress(
			ISessionBus? sessionBus,
			Guid datasetId,
			int total,
			int completed,
			string action,
			string? currentNotebook,
			long elapsedMs)
		{
			if (sessionBus == null)
				return;

			// Example: 3 of 8 completed gives 37, because the cast truncates; a total of 0 gives 0
			// instead of dividing by zero.
			var percentComplete = total > 0 ? (int)((completed / (double)total) * 100) : 0;

			sessionBus.Publish(new BaseKnowledgeProgressUpdatedEvent
			{
				Progress = new BaseKnowledgeProgressUpdate
				{
					DatasetId = datasetId,
					DatasetName = "", // Not needed for loading progress
					TotalNotebooks = total,
					CompletedNotebooks = completed,
					PercentComplete = percentComplete,
					CurrentPhase = "Loading Base Knowledge",
					CurrentAction = action,
					CurrentNotebookName = currentNotebook,
					ElapsedMs = elapsedMs
				}
			});
		}
	}
}
