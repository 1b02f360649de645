using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model;
using valdetor.Engine.Project;
using valdetor.Studio.Datasets;
using valdetor.Studio.DatasetPipelines;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.SuperLogging;
using System.Text.Json;
using jalleTia;
using valdetor.Engine.Llm;
using valdetor.Engine.Model.Super;

namespace valdetor.SolutionIO.Helpers
{
	/// <summary>
	/// Static entry points for running dataset pipelines; the overloads differ only in whether a
	/// pipeline is created first and whether progress callbacks are passed through.
	/// </summary>
	public class DatasetPipelineHelper
	{
		/// <summary>
		/// Executes a dataset pipeline to apply enrichment operations to a dataset.
		/// </summary>
		/// <param name="database">The database instance for data access operations</param>
		/// <param name="pipelineId">The unique identifier of the pipeline to execute</param>
		/// <param name="executionId">Unique identifier for this pipeline execution, used for log tracking</param>
		/// <param name="llmService">Optional LLM service for blocks that use AI/MCP (e.g., Generate Business Rules)</param>
		/// <param name="preSaveAction">Optional callback invoked in-memory before saving, allowing modifications to the output dataset (e.g., merging intermediate activity fields)</param>
		/// <param name="onBlocksLoaded">Optional callback invoked when the block list is loaded, providing upfront visibility into all blocks</param>
		/// <param name="onBlockProgress">Optional callback invoked for per-block progress updates</param>
		/// <returns>The result of the pipeline run, including an error message if execution failed</returns>
		public static async Task<PipelineRunResult> RunPipeLine(ValdetorDatabase database, Guid pipelineId, Guid executionId, ILLMService? llmService = null, Func<SuperLog, Task>? preSaveAction = null, Action<List<EnrichmentBlockProgress>>? onBlocksLoaded = null, EnrichmentProgressCallback? onBlockProgress = null)
		{
			var io = new DatasetPipelineIO(database);
			var pipeLine = io.LoadPipeline(pipelineId);

			// A missing pipeline or selector returns an error result instead of throwing, so
			// callers must check HasError.
			if (pipeLine == null)
			{
				return new PipelineRunResult
				{
					HasError = true,
					ErrorMessage = $"Couldn't load pipelineId: {pipelineId}"
				};
			}

			if (pipeLine.Selector == null)
			{
				return new PipelineRunResult
				{
					HasError = true,
					ErrorMessage = $"Couldn't load selector for pipeline: {pipelineId}"
				};
			}

			// Create the target dataset from source if it doesn't exist (for new pipelines)
			io.CreateTargetDatasetFromSourceIfMissing(pipeLine.TargetDatasetId, pipeLine.Selector.DatasetId);

			// Set LLM service for blocks that use AI/MCP
			pipeLine.LLMService = llmService;

			Log.Information("await datasetPipeline.RunPipeline");
			// RunPipeline is awaited before block status is saved, so the recorded ExecuteResults
			// reflect the finished run.
			var result = await pipeLine.RunPipeline(executionId, preSaveAction, onBlocksLoaded, onBlockProgress);

			// Save block execution status to database
			if (pipeLine.Enrichment != null)
			{
				// A failure to store block status is only logged; the run result is still returned
				// unchanged.
				try
				{
					var blockIO = new EnrichmentBlockIO(database);
					blockIO.UpdateBlockExecutionStatus(pipeLine.Enrichment.ExecuteResults);
				}
				catch (Exception statusEx)
				{
					Log.Error(statusEx, "Failed to save block execution status");
					// Don't fail the pipeline execution if status saving fails
				}
			}

			// A null Log means nothing is post-processed: binary values are not updated and
			// Pipeline stays unset on the result.
			if (result.Log != null)
			{
				// Treat CompletedWithErrors as success — enrichment succeeded and produced output
				if (result.Success || result.CompletedWithErrors)
				{
					if (result.CompletedWithErrors)
					{
						Log.Warning($"Pipeline completed with block errors: {result.ErrorMessage}");
					}

					Log.Information("database.Datasets.UpdateBinaryValues");
					// Binary sizes are updated only for a successful run or one that completed
					// with errors, never for a failed one.
					database.Datasets.UpdateBinaryValues(pipeLine.TargetDatasetId, result.BinaryFilesize);

					Log.Information("TopUpActivityInfoList");
					result.Log.TopUpActivityInfoList();
					// Pipeline is attached only on the success path, so callers see it set only
					// when output was produced.
					result.Pipeline = pipeLine;
				}
				else
				{
					// The failed result is still returned; no exception is raised here.
					Log.Error($"Error creating dataset: {pipeLine.TargetDatasetId}");
				}
			}
			return result;
		}

		/// <summary>
		/// Creates a pipeline for an existing dataset and executes it inline.
		/// This eliminates the need for a separate scheduled command.
		/// </summary>
		/// <param name="database">The database instance</param>
		/// <param name="datasetId">The source dataset to enrich</param>
		/// <param name="userId">Optional user ID for auto-apply solution template</param>
		/// <returns>The result of the pipeline run, including an error message if execution failed</returns>
		public static async Task<PipelineRunResult> CreateAndRunPipeline(ValdetorDatabase database, Guid datasetId, Guid? userId)
		{
			Log.Information($"CreateAndRunPipeline - Delegating to CreateAndRunPipelineInline");
			return await CreateAndRunPipelineInline(database, datasetId, userId);
		}

		/// <summary>
		/// Creates a pipeline for an existing dataset and executes it inline.
		/// This method performs all the work without scheduling a command.
		/// </summary>
		/// <param name="database">The database instance</param>
		/// <param name="datasetId">The source dataset to enrich</param>
		/// <param name="userId">Optional user ID for auto-apply solution template</param>
		/// <returns>The result of the pipeline run, including an error message if execution failed</returns>
		public static async Task<PipelineRunResult> CreateAndRunPipelineInline(ValdetorDatabase database, Guid datasetId, Guid? userId)
		{
			Log.Information($"CreateAndRunPipelineInline - Starting for dataset {datasetId}");

			var io = new DatasetPipelineIO(database);
			// The created pipeline is built and run inside DatasetPipelineIO; this overload passes
			// no progress callbacks.
			return await io.CreateAndRunPipelineInline(datasetId, userId);
		}

		/// <summary>
		/// Creates a pipeline for an existing dataset and executes it inline with progress tracking.
		/// </summary>
		/// <param name="database">The database instance</param>
		/// <param name="datasetId">The source dataset to enrich</param>
		/// <param name="userId">Optional user ID for auto-apply solution template</param>
		/// <param name="onBlocksLoaded">Optional callback invoked when the block list is loaded, providing upfront visibility into all blocks</param>
		/// <param name="onBlockProgress">Optional callback invoked for per-block progress updates</param>
		/// <returns>The result of the pipeline run, including an error message if execution failed</returns>
		public static async Task<PipelineRunResult> CreateAndRunPipelineInline(ValdetorDatabase database, Guid datasetId, Guid? userId, Action<List<EnrichmentBlockProgress>>? onBlocksLoaded, EnrichmentProgressCallback? onBlockProgress)
		{
			Log.Information($"CreateAndRunPipelineInline - Starting for dataset {datasetId} with progress tracking");

			var io = new DatasetPipelineIO(database);
			return await io.CreateAndRunPipelineInline(datasetId, userId, onBlocksLoaded, onBlockProgress);
		}

		/// <summary>
		/// Runs an enrichment (pipeline) that already exists, executing it inline with progress tracking.
		/// </summary>
		/// <param name="database">The database instance</param>
		/// <param name="pipelineId">The pipeline ID to run</param>
		/// <param name="onBlocksLoaded">Callback invoked with the block list so callers can show per-block progress</param>
		/// <param name="onBlockProgress">Callback invoked for each block progress event</param>
		public static async Task<PipelineRunResult> RunExistingPipelineInline(ValdetorDatabase database, Guid pipelineId, Action<List<EnrichmentBlockProgress>>? onBlocksLoaded, EnrichmentProgressCallback? onBlockProgress)
		{
			Log.Information($"RunExistingPipelineInline - Delegating to RunPipeLine with progress tracking");
			// A fresh execution id is generated per call, and no LLM service or pre-save action is
			// supplied, so AI-using blocks run without one.
			return await RunPipeLine(database, pipelineId, Guid.NewGuid(), llmService: null, preSaveAction: null, onBlocksLoaded: onBlocksLoaded, onBlockProgress: onBlockProgress);
		}
	}
}
