using System.Diagnostics;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Storage;
using valdetor.SuperLogging;

namespace valdetor.Studio.DatasetPipelines
{
	/// <summary>
	/// Running a pipeline: the selector's dataset is loaded, the enrichment's notebooks run on it
	/// block by block, and the enriched log is stored as the target dataset.
	/// </summary>
	public partial class DatasetPipeline
	{
		/// <summary>
		/// Runs the pipeline. The source log is read from storage with the selector tenant's key,
		/// every enabled block of the enrichment runs in notebook and block order (reported through
		/// the callbacks), preSaveAction sees the enriched log before it is stored, and the log is
		/// saved under the target dataset id.
		/// </summary>
		public async Task<PipelineRunResult> RunPipeline(Guid executionId, Func<SuperLog, Task>? preSaveAction, Action<List<EnrichmentBlockProgress>>? onBlocksLoaded, EnrichmentProgressCallback? onBlockProgress)
		{
			var result = new PipelineRunResult();
			if (Selector?.Tenant == null || Enrichment == null)
			{
				result.HasError = true;
				result.ErrorMessage = $"Pipeline {DatasetPipelineId} has no selector tenant or enrichment";
				return result;
			}

			try
			{
				var tenant = Selector.Tenant;
				var database = new ValdetorDatabase((string?)null);
				var sourceDataset = database.Datasets.Get(Selector.DatasetId);
				if (sourceDataset == null)
				{
					result.HasError = true;
					result.ErrorMessage = $"Couldn't find the source dataset: {Selector.DatasetId}";
					return result;
				}

				Log.Information($"DatasetPipeline {DatasetPipelineId}: loading source dataset {sourceDataset.DatasetName}");
				var log = await DatasetReadHelper.LoadSuperLogAsync(
					new TblTenant { Name = tenant.Name, AesEncryptionKey = tenant.AesEncryptionKey, AesEncryptionIv = tenant.AesEncryptionIv }, sourceDataset);
				ArgumentNullException.ThrowIfNull(log, "sourceLog");
				// As a loaded dataset's log: the process name comes from the dataset row.
				log.ProcessName = sourceDataset.ProcessName;
				log.UseDateOnlySorting = Selector.UseDateOnlySorting;
				if (!string.IsNullOrEmpty(tenant.TimeZoneName))
					log.TimeZoneName = tenant.TimeZoneName;
				Enrichment.OriginalEventLog = log;

				// The blocks in the order they run: notebooks by order, then each notebook's enabled blocks.
				var notebooks = Enrichment.NotebookList.OrderBy(n => n.NotebookOrder).ToList();
				var planned = notebooks.SelectMany(n => n.Blocks.Where(b => !b.IsDisabled)).ToList();
				var progressList = planned.Select((block, index) => new EnrichmentBlockProgress
				{
					BlockIndex = index,
					TotalBlocks = planned.Count,
					BlockName = block.Title ?? block.OperatorName ?? string.Empty,
					OperatorName = block.OperatorName ?? string.Empty
				}).ToList();
				onBlocksLoaded?.Invoke(progressList);

				// Each notebook raises ProgressEvent after a block's result is recorded: that block
				// is reported Completed, Warning or Failed and the next one Started.
				int next = 0;
				void Report(EnrichmentBlockProgress progress, EnrichmentBlockProgressStatus status)
				{
					progress.Status = status;
					onBlockProgress?.Invoke(progress);
				}
				var handlers = new List<(ValdetorEnrichmentNotebook Notebook, Action<System.ComponentModel.ProgressChangedEventArgs> Handler)>();
				foreach (var notebook in notebooks)
				{
					Action<System.ComponentModel.ProgressChangedEventArgs> handler = _ =>
					{
						if (next >= progressList.Count || notebook.ExecuteResults.Count == 0)
							return;
						var blockResult = notebook.ExecuteResults[^1];
						var progress = progressList[next++];
						progress.ElapsedMilliseconds = blockResult.ElapsedMilliseconds;
						progress.ErrorMessage = blockResult.CombinedErrorText;
						progress.OutputText = blockResult.OutputText;
						progress.WarningText = blockResult.WarningText;
						Report(progress, !blockResult.Success ? EnrichmentBlockProgressStatus.Failed
							: blockResult.HasWarning ? EnrichmentBlockProgressStatus.Warning : EnrichmentBlockProgressStatus.Completed);
						if (next < progressList.Count)
							Report(progressList[next], EnrichmentBlockProgressStatus.Started);
					};
					notebook.ProgressEvent += handler;
					handlers.Add((notebook, handler));
				}

				var settings = new EnrichmentExecutionSettings(Path.Combine(Path.GetTempPath(), "valdetorEnrichment", ProjectId.ToString()), Enrichment.EnrichmentId, executionId)
				{
					Llm = CreateEnrichmentLlm()
				};
				var watch = Stopwatch.StartNew();
				try
				{
					if (progressList.Count > 0)
						Report(progressList[0], EnrichmentBlockProgressStatus.Started);
					log = await Enrichment.ExecuteAsync(log, settings, CancellationToken.None);
				}
				finally
				{
					foreach (var (notebook, handler) in handlers)
						notebook.ProgressEvent -= handler;
				}
				Log.Information($"DatasetPipeline {DatasetPipelineId}: {Enrichment.ExecuteCount} blocks ran in {watch.ElapsedMilliseconds} ms, {Enrichment.ExecuteFailedCount} failed");

				result.EnrichmentTimingText = Enrichment.GetTimingText();
				result.EnrichmentOutputText = Enrichment.GetOutputText();
				result.CompletedWithErrors = Enrichment.CompletedWithErrors;
				if (Enrichment.CompletedWithErrors)
					result.ErrorMessage = Enrichment.GetErrorText() ?? string.Join(Environment.NewLine, Enrichment.ExecuteResults.Where(r => !r.Success).Select(r => r.CombinedErrorText));

				log.DatasetId = TargetDatasetId;
				var targetDataset = database.Datasets.Get(TargetDatasetId);
				if (targetDataset != null)
					log.DatasetDisplayName = targetDataset.DatasetName;
				if (preSaveAction != null)
					await preSaveAction(log);

				var targetProjectId = targetDataset?.ProjectId ?? sourceDataset.ProjectId;
				await ValdetorStorageHelper.SaveDatasetBytesEncryptedAsync(tenant.Name, targetProjectId, TargetDatasetId, log, tenant.AesEncryptionKey, Enrichment);
				result.BinaryFilesize = ValdetorStorageHelper.GetFileInfo(tenant.Name, targetProjectId, TargetDatasetId, targetDataset?.FormatVersion ?? 3)?.FileSize ?? 0;

				result.Log = log;
				result.Success = !Enrichment.CompletedWithErrors;
				result.HasError = false;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"DatasetPipeline {DatasetPipelineId} failed");
				result.Success = false;
				result.HasError = true;
				result.ErrorMessage = ex.Message;
			}

			return result;
		}

		/// <summary>
		/// The language model for blocks that call one: the pipeline's service with its first
		/// model, or the None shape saying why there is none.
		/// </summary>
		private EnrichmentLlm CreateEnrichmentLlm()
		{
			if (LLMService == null)
				return EnrichmentLlm.None("No language model service was given to this pipeline run");
			var modelId = LLMService.GetAllModels()?.FirstOrDefault()?.ModelId;
			if (string.IsNullOrWhiteSpace(modelId))
				return EnrichmentLlm.None("The language model service has no model");
			return EnrichmentLlm.Ready(LLMService, modelId, ex => ex.Message);
		}
	}
}
