/*
 * Runs every registered auto-configuration step in ascending Order and collects one result per
 * step into a summary. Each step goes through three stages: load data, ask for a recommendation,
 * apply it, with a progress report and log entry before each stage. A step with too little data is
 * recorded as succeeded but not enabled, and a failed recommendation or exception is recorded as
 * failed without stopping later steps. Only cancellation ends the run early, and it propagates to
 * the caller.
 */
using valdetor.DatabaseRepository;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Services;
using valdetor.Studio.ApplicationState;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Services.AutoConfig;

/// <summary>
/// Orchestrates the automatic configuration of all dataset features.
/// Runs each feature step sequentially, applying AI recommendations.
/// </summary>
public class AutoConfigOrchestrator
{
	private readonly IEnumerable<IAutoConfigStep> _steps;
	private readonly ILogger<AutoConfigOrchestrator> _logger;

	public AutoConfigOrchestrator(
		IEnumerable<IAutoConfigStep> steps,
		ILogger<AutoConfigOrchestrator> logger)
	{
		// OrderBy is deferred, so the sort runs each time _steps is enumerated; it is stable, so
		// steps sharing an Order value keep their registration order.
		_steps = steps.OrderBy(s => s.Order);
		_logger = logger;
	}

	/// <summary>
	/// Configures all dataset features automatically using AI recommendations.
	/// </summary>
	/// <param name="log">The event log to configure.</param>
	/// <param name="enrichment">The enrichment for the dataset.</param>
	/// <param name="tenantId">Tenant ID for LLM usage tracking.</param>
	/// <param name="appState">Application state for applying URL-based settings.</param>
	/// <param name="progress">Optional progress reporter for UI updates.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>Summary of all configuration results.</returns>
	public async Task<AutoConfigSummary> ConfigureAsync(
		SuperLog log,
		ValdetorEnrichment enrichment,
		Guid tenantId,
		ValdetorApplicationState appState,
		IProgress<AutoConfigProgress> progress = null,
		CancellationToken cancellationToken = default)
	{
		var summary = new AutoConfigSummary();
		// Materialized once so the step count and the iteration see the same sequence, and the
		// sort is not repeated.
		var stepsList = _steps.ToList();
		var totalSteps = stepsList.Count;
		var currentStep = 0;

		_logger.LogInformation(
			"Starting automatic configuration with {StepCount} steps",
			totalSteps);

		foreach (var step in stepsList)
		{
			// Cancellation is checked before each step here; LoadDataAsync and ApplyAsync receive
			// no token, so only GetAiRecommendationAsync can be cancelled mid-step.
			cancellationToken.ThrowIfCancellationRequested();
			currentStep++;

			var stepResult = new AutoConfigStepResult
			{
				StepName = step.StepName
			};

			var stopwatch = Stopwatch.StartNew();

			try
			{
				// Report progress - Loading data
				progress?.Report(new AutoConfigProgress
				{
					StepName = step.StepName,
					Status = "Loading data...",
					CurrentStep = currentStep,
					TotalSteps = totalSteps
				});

				_logger.LogInformation(
					"Step {Step}/{Total}: {StepName} - Loading data",
					currentStep, totalSteps, step.StepName);

				// Load data
				var stepData = await step.LoadDataAsync(log, enrichment);

				if (!stepData.HasSufficientData)
				{
					_logger.LogWarning(
						"Step {StepName} skipped: {Reason}",
						step.StepName,
						stepData.InsufficientDataReason);

					// A skip counts as success with the feature left off. The continue still runs
					// the finally block, which sets the final duration and adds this result to the
					// summary.
					stepResult.Success = true;
					stepResult.IsEnabled = false;
					stepResult.Reasoning = stepData.InsufficientDataReason;
					stepResult.Duration = stopwatch.Elapsed;
					continue;
				}

				// Report progress - Getting AI recommendation
				progress?.Report(new AutoConfigProgress
				{
					StepName = step.StepName,
					Status = "Getting AI recommendation...",
					CurrentStep = currentStep,
					TotalSteps = totalSteps
				});

				_logger.LogInformation(
					"Step {StepName}: Getting AI recommendation",
					step.StepName);

				// Get AI recommendation
				var recommendation = await step.GetAiRecommendationAsync(
					stepData, tenantId, cancellationToken);

				// ApplyAsync is not called for a failed recommendation, so nothing is changed for
				// this step; the loop moves on to the next one.
				if (!recommendation.Success)
				{
					_logger.LogWarning(
						"Step {StepName}: AI recommendation failed - {Error}",
						step.StepName,
						recommendation.ErrorMessage);

					stepResult.Success = false;
					stepResult.ErrorMessage = recommendation.ErrorMessage;
					stepResult.Duration = stopwatch.Elapsed;
					continue;
				}

				// Report progress - Applying configuration
				progress?.Report(new AutoConfigProgress
				{
					StepName = step.StepName,
					Status = "Applying configuration...",
					CurrentStep = currentStep,
					TotalSteps = totalSteps
				});

				_logger.LogInformation(
					"Step {StepName}: Applying configuration (Enabled: {IsEnabled})",
					step.StepName,
					recommendation.IsEnabled);

				// Apply configuration
				await step.ApplyAsync(enrichment, recommendation, appState);

				stepResult.Success = true;
				stepResult.IsEnabled = recommendation.IsEnabled;
				stepResult.Reasoning = recommendation.Reasoning;
			}
			catch (OperationCanceledException)
			{
				_logger.LogInformation(
					"Automatic configuration cancelled at step {StepName}",
					step.StepName);
				// The finally block still records this step, but the summary is a local, so the
				// caller receives no partial results after cancellation.
				throw;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex,
					"Error in step {StepName}",
					step.StepName);

				// Any other exception only marks this step as failed; the remaining steps still
				// run.
				stepResult.Success = false;
				stepResult.ErrorMessage = ex.Message;
			}
			finally
			{
				// Runs on every path, including continue and rethrow, so each step that was
				// started adds exactly one result.
				stopwatch.Stop();
				stepResult.Duration = stopwatch.Elapsed;
				summary.StepResults.Add(stepResult);
			}
		}

		// Report completion
		progress?.Report(new AutoConfigProgress
		{
			StepName = "Complete",
			Status = $"Configured {summary.ConfiguredCount} features",
			CurrentStep = totalSteps,
			TotalSteps = totalSteps
		});

		// With no registered steps the loop body never runs, and a completion report of 0 of 0 is
		// still sent.
		_logger.LogInformation(
			"Automatic configuration complete. Configured: {Configured}, Failed: {Failed}, Duration: {Duration}",
			summary.ConfiguredCount,
			summary.FailedCount,
			summary.TotalDuration);

		return summary;
	}
}
