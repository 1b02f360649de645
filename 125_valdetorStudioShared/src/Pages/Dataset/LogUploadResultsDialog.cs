using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Services;
using Microsoft.Extensions.Logging;
using valdetor.IO.Binary;
using valdetor.Studio.Shared;
using valdetor.Studio.Types;

namespace valdetor.Studio.Shared.Pages.Dataset;

/// <summary>
/// Replaces old process analysis popup for uploading CSV or XES
/// </summary>
public class LogUploadResultsDialog : ComponentBase, IDisposable
{
	/// <summary>
	/// This supplies the stored dataset's original file name, size and type, so it must point to an
	/// existing file that has an extension.
	/// </summary>
	[Parameter]
	public required string TempFilePath { get; set; }

	[CascadingParameter]
	public required ValdetorApplicationState ApplicationState { get; set; }

	/// <summary>
	/// For a new upload, FinalLog and DatasetName must be set; both are checked before use.
	/// </summary>
	[Parameter]
	public required LogCreationResult Results { get; set; }

	[Parameter]
	public EventCallback<bool> OnClose { get; set; }

	[Inject]
	public required MessageService MessageService { get; set; }

	[Inject]
	public required ILogger<LogUploadResultsDialog> Log { get; set; }

	[Inject]
	public required NavigationManager Navigator { get; set; }

	[Inject]
	public required ValdetorStorageService StorageService { get; set; }

	[Inject]
	public required valdetor.DatabaseRepository.ValdetorDbService DbService { get; set; }

	[Inject]
	public required valdetor.Actions.ActionLogScopedService ActionLogScoped { get; set; }

	[Inject]
	public required Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

	[Inject]
	public required Services.DatasetService DatasetService { get; set; }

	[Inject]
	public required valdetor.ComponentBus.ISessionBus SessionBus { get; set; }

	[Inject]
	public required Services.UploadTimingLogger TimingLogger { get; set; }

	/// <summary>
	/// Investigation service used when cleaning up a cancelled upload
	/// </summary>
	[Inject]
	public required Services.InvestigationService InvestigationService { get; set; }

	/// <summary>
	/// Update the dataset and reprocess the information
	/// </summary>
	[Parameter]
	public bool IsUpdateDataset { get; set; } = false;

	/// <summary>
	/// Event callback that gets fired when the process is complete
	/// </summary>
	[Parameter]
	public EventCallback OnComplete { get; set; }

	/// <summary>
	/// Pass in the existing data set id that we are going to update
	/// </summary>
	[Parameter]
	public Guid? UpdateDatasetId { get; set; }

	/// <summary>
	/// Event callback that gets fired when the wizard panel is ready to display
	/// </summary>
	[Parameter]
	public EventCallback OnWizardReady { get; set; }

	/// <summary>
	/// Event callback that gets fired when save operation starts (DuckDB conversion)
	/// </summary>
	[Parameter]
	public EventCallback OnSaveStarted { get; set; }

	/// <summary>
	/// Event callback that gets fired when enrichment operation starts (pipeline build and run)
	/// </summary>
	[Parameter]
	public EventCallback OnEnrichmentStarted { get; set; }

	/// <summary>
	/// Event callback that gets fired when the stepper step changes within the wizard
	/// Used to update the modal header title to match the current step's title
	/// </summary>
	[Parameter]
	public EventCallback<Shared.Components.Dataset.UploadStepper.UploadStepName> OnStepperStepChange { get; set; }

	/// <summary>
	/// When true, renders inline content (for cards) instead of fixed overlay dialogs
	/// </summary>
	[Parameter]
	public bool RenderInline { get; set; } = false;

	public string PackedFilePath { get; private set; }

	public string ConvertedFilePath { get; private set; }

	/// <summary>
	/// Building pipeline flag for binary check
	/// </summary>
	public bool BuildingPipeline { get; private set; } = false;

	/// <summary>
	/// Enriched notebook id
	/// </summary>
	public Guid EnrichedNotebookId { get; private set; }

	public Guid EnrichmentId { get; private set; }

	public Guid EnrichedDatasetId { get; private set; }


	/// <summary>
	/// Enriched investigation - we keep this so we can show a different dialog if we just created the investigation
	/// </summary>
	public Engine.Blocks.ValdetorInvestigation CreatedInvestigation { get; private set; } = null;

	/// <summary>
	/// Created analysis
	/// </summary>
	public Engine.Blocks.ValdetorNotebook CreatedAnalysis { get; private set; } = null;

	/// <summary>
	/// This is set only in the update flow, to show the confirmation dialog.
	/// </summary>
	public bool UploadResultDialogVisible { get; private set; } = false;

	/// <summary>
	/// Download investigation progress (0-100)
	/// </summary>
	public int InvestigationProgress { get; private set; } = 0;

	/// <summary>
	/// Create analysis progress
	/// </summary>
	public bool CreatingAnalysis { get; private set; } = false;

	/// <summary>
	/// Analysis URL
	/// </summary>
	public string CreatedAnalysisUrl { get; private set; } = null;

	/// <summary>
	/// Processing log data
	/// </summary>
	public bool ProcessingLogData { get; private set; } = false;

	/// <summary>
	/// Create default enrichment
	/// </summary>
	public bool CreatingDefaultEnrichment { get; private set; } = false;



	/// <summary>
	/// Loading status that lets us show specifically what is getting queued up
	/// </summary>
	public string CurrentLoadingStatus { get; set; }

	/// <summary>
	/// Control whether the SuperProgressComponent is displayed
	/// True after early save (steps 1-3), false after wizard ready
	/// </summary>
	public bool ShowProgressDialog { get; private set; } = false;

	/// <summary>
	/// Track which blocks are currently executing for progress display
	/// </summary>
	public List<Shared.Components.Dataset.UploadStepper.EnrichmentBlockProgressInfo> EnrichmentBlocks { get; private set; } = new();

	/// <summary>
	/// Control whether the DatasetWizard configuration step is displayed
	/// </summary>
	public bool ShowConfigurationStep { get; private set; } = false;

	/// <summary>
	/// The configuration result from the wizard containing all user choices
	/// </summary>
	public DatasetConfigurationResult ConfigurationResult { get; private set; } = null;

	/// <summary>
	/// Control whether the unified enrichment step is displayed
	/// </summary>
	public bool ShowEnrichmentStep { get; private set; } = false;

	// === Inherited Log Health Check Step State ===

	/// <summary>
	/// Whether the Log Health Check step is being shown (for inherited logs)
	/// </summary>
	public bool ShowHealthCheckStep { get; private set; } = false;

	/// <summary>
	/// Whether closing the health check navigates to the source analysis
	/// instead of the investigations list.
	/// </summary>
	private bool _healthCheckUserNavTarget = false;

	/// <summary>
	/// Whether the cohort preview step is being shown
	/// </summary>
	public bool ShowCohortPreviewStep { get; private set; } = false;

	/// <summary>
	/// The selected finding for preview
	/// </summary>
	public Services.SubProcessDetection.HealthFinding SelectedFindingForPreview { get; private set; } = null;

	/// <summary>
	/// Tenant ID for health check
	/// </summary>
	public Guid HealthCheckTenantId { get; private set; }

	/// <summary>
	/// Project ID for health check
	/// </summary>
	public Guid HealthCheckProjectId { get; private set; }

	/// <summary>
	/// Dataset ID for health check
	/// </summary>
	public Guid HealthCheckDatasetId { get; private set; }

	/// <summary>
	/// Source notebook ID for creating splits
	/// </summary>
	public Guid HealthCheckSourceNotebookId { get; private set; }

	/// <summary>
	/// Stored dataset ID during wizard processing (used when wizard completes)
	/// </summary>
	private Guid PendingDatasetId { get; set; } = Guid.Empty;

	/// <summary>
	/// Stored enrichment ID during wizard processing
	/// </summary>
	private Guid PendingEnrichmentId { get; set; } = Guid.Empty;

	/// <summary>
	/// Stored enriched dataset ID during wizard processing
	/// </summary>
	private Guid PendingEnrichedDatasetId { get; set; } = Guid.Empty;

	/// <summary>
	/// Pipeline ID created at step 3 (pipeline built and queued before wizard shown)
	/// </summary>
	private Guid PendingPipelineId { get; set; } = Guid.Empty;

	/// <summary>
	/// Pipeline object for inline execution (fallback if enrichment rerun needed)
	/// </summary>
	private DatasetPipelines.DatasetPipeline PendingPipeline { get; set; } = null;

	/// <summary>
	/// Pipeline run result containing BuildResult (for rerun scenarios)
	/// </summary>
	private DatasetPipelines.PipelineRunResult PendingPipelineRunResult { get; set; } = null;

	/// <summary>
	/// Case count from the loaded log
	/// </summary>
	private int PendingCaseCount { get; set; } = 0;

	/// <summary>
	/// Event count from the loaded log
	/// </summary>
	private int PendingEventCount { get; set; } = 0;

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		// This runs once, after the first render, so the component is on screen before the long
		// flow starts updating it.
		if (firstRender)
		{
			try
			{
				ArgumentNullException.ThrowIfNull(Results, nameof(Results));

				// Re-uploads first show the result dialog for confirmation; new uploads go
				// straight to Create.
				if (IsUpdateDataset)
				{
					UploadResultDialogVisible = true;
					// The one-millisecond delay yields so Blazor can render the new state before
					// the next step runs. The same delay-then-render pair comes before each long
					// step in this class.
					await Task.Delay(1);
					await InvokeAsync(StateHasChanged);
				}
				else
				{
					// Auto-proceed for new dataset uploads (skip confirmation dialog)
					await HandleContinueDatasetUpload();
				}
			}
			catch (Exception e)
			{
				// Exceptions from Create and Update are caught in HandleContinueDatasetUpload, so
				// this mostly reports a missing Results.
				MessageService.ShowError(L["Dataset.Upload.UnexpectedError"], e);
			}
		}
	}

	/// <summary>
	/// Handle Get User Confirmation for updates to existing data
	/// </summary>
	/// <returns></returns>
	public async Task HandleContinueDatasetUpload()
	{
		try
		{
			// The confirmation dialog is hidden before the long work starts, so it is no longer
			// rendered while the upload runs.
			UploadResultDialogVisible = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);

			if (IsUpdateDataset)
				await Update();
			else
				await Create();
		}
		catch (Exception e)
		{
			MessageService.ShowError(e);
		}
	}

	/// <summary>
	/// Create a new DataSet as separated Pages
	/// </summary>
	/// <returns></returns>
	private async Task Create()
	{
		ArgumentNullException.ThrowIfNull(Results, nameof(Results));
		ArgumentNullException.ThrowIfNull(Results.FinalLog);

		// Generate single datasetId upfront - same ID used for both DuckDB (.mz6) and SQL Server (TblDataset)
		var datasetId = Guid.NewGuid();

		// === STEP 1: Save binary immediately (generates DuckDB file) ===
		ShowProgressDialog = true;
		CurrentLoadingStatus = L["Dataset.Upload.Step1SavingDataset"];
		TimingLogger.LogDialogOpen("Step 1: Saving dataset");
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);

		// SaveBinarySimple leaves the progress state alone, so Create keeps control of the dialog
		// across steps 1 to 3.
		await SaveBinarySimple(Results.FinalLog, datasetId);

		// Notify that save operation is complete (fires OnSaveStarted callback)
		await OnSaveStarted.InvokeAsync();

		// === STEP 2: Save metadata to SQL Server ===
		ShowProgressDialog = true;
		CurrentLoadingStatus = L["Dataset.Upload.Step2SavingToDatabase"];
		TimingLogger.LogStatusUpdate("Step 2: Saving to database");
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);

		// GetNewDataset reads TempFilePath for the file name, size and type, so the temp file must
		// still exist at this point.
		var newDataset = GetNewDataset(Results.FinalLog, datasetId);
		await SaveNewDatasetToDBSimple(newDataset);

		// API server may cache metadata without case view - replace cache with complete metadata
		valdetor.Studio.TenantCache.ValdetorCache.ReplaceLog(Results.FinalLog, datasetId);
		Log.LogInformation("Added event log to cache for dataset {DatasetId} to avoid re-loading", datasetId);

		// === STEP 3: Create enrichment pipeline and queue it ===
		CurrentLoadingStatus = L["Dataset.Upload.Step3PreparingEnrichment"];
		TimingLogger.LogStatusUpdate("Step 3: Preparing enrichment");
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);

		// Prepare enrichment step display for when wizard completes
		ShowProgressDialog = false;
		ShowEnrichmentStep = true;
		// The list is cleared so that nothing from an earlier run shows until the initial blocks
		// callback supplies the new list.
		EnrichmentBlocks.Clear();

		// Force UI update to ensure enrichment block status is displayed before pipeline runs
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);

		// Notify parent page that enrichment is starting (show "Checking Dataset" modal)
		await OnEnrichmentStarted.InvokeAsync();

		// Create pipeline and run it inline with progress callback
		// Updates both EnrichmentBlocks list (for EnrichmentStepView) and ProcessingStepView status
		var userId = ApplicationState.GetCurrentUserId();
		Log.LogInformation("CSV_UPLOAD: CreateAndRunPipelineInline START");

		var pipelineResult = await SolutionIO.Helpers.DatasetPipelineHelper.CreateAndRunPipelineInline(
			DbService.Database,
			datasetId,
			userId,
			// Initial blocks callback
			(List<DatasetPipelines.EnrichmentBlockProgress> blocks) =>
			{
				// The whole list is replaced. Only Running carries over as Running; every other
				// initial status, including Completed or Failed, shows as Pending until a progress
				// event updates it.
				EnrichmentBlocks = blocks.Select(b => new Shared.Components.Dataset.UploadStepper.EnrichmentBlockProgressInfo
				{
					BlockName = b.BlockName,
					OperatorName = b.OperatorName,
					BlockIndex = b.BlockIndex,
					TotalBlocks = b.TotalBlocks,
					Status = b.Status == DatasetPipelines.EnrichmentBlockProgressStatus.Running
						? Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus.Running
						: Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus.Pending
				}).ToList();
				// The callback is synchronous, so the render request is fired without awaiting.
				// InvokeAsync dispatches it onto the component's dispatcher, so the callback can
				// be raised from any thread.
				_ = InvokeAsync(StateHasChanged);
			},
			// Block progress callback
			(DatasetPipelines.EnrichmentBlockProgress progress) =>
			{
				// A progress event whose index falls outside the current list is left out of the
				// list update. This covers one arriving before the initial blocks callback filled
				// the list, or after it was cleared. The render request still goes out.
				if (progress.BlockIndex >= 0 && progress.BlockIndex < EnrichmentBlocks.Count)
				{
					var existing = EnrichmentBlocks[progress.BlockIndex];
					// The entry is replaced with a new object. Name, operator, index and total
					// come from the initial list; only Status and ElapsedMilliseconds come from
					// the event.
					EnrichmentBlocks[progress.BlockIndex] = new Shared.Components.Dataset.UploadStepper.EnrichmentBlockProgressInfo
					{
						BlockName = existing.BlockName,
						OperatorName = existing.OperatorName,
						BlockIndex = existing.BlockIndex,
						TotalBlocks = existing.TotalBlocks,
						Status = MapProgressStatus(progress.Status),
						ElapsedMilliseconds = progress.ElapsedMilliseconds
					};
				}
				_ = InvokeAsync(StateHasChanged);
			});

		Log.LogInformation("CSV_UPLOAD: CreateAndRunPipelineInline END");

		// Hide enrichment step
		ShowEnrichmentStep = false;

		if (pipelineResult.HasError)
		{
			ShowProgressDialog = false;
			MessageService.ShowError(L["Dataset.Upload.UnableToRunPipeline", pipelineResult.ErrorMessage ?? ""]);
			return;
		}

		// Store for wizard completion
		PendingDatasetId = datasetId;
		PendingPipelineRunResult = pipelineResult;

		// When the result carries no Pipeline, the pending enrichment, dataset and pipeline ids
		// stay Guid.Empty. HandleConfigurationComplete then falls back to those empty ids.
		if (pipelineResult.Pipeline != null)
		{
			PendingEnrichmentId = pipelineResult.Pipeline.EnrichmentId;
			PendingEnrichedDatasetId = pipelineResult.Pipeline.TargetDatasetId;
			PendingPipelineId = pipelineResult.Pipeline.DatasetPipelineId;
			PendingPipeline = pipelineResult.Pipeline;
		}

		// Extract case and event counts for the wizard's summary step
		if (Results.FinalLog?.CaseView != null)
		{
			// Both counts stay 0 when the log has no CaseView. GetAllEvents is enumerated in full
			// to count the events.
			PendingCaseCount = Results.FinalLog.CaseView.Rows.Count;
			PendingEventCount = Results.FinalLog.CaseView.GetAllEvents().Count();
		}

		// === Show DatasetWizard component ===
		Log.LogInformation("CSV_UPLOAD: Showing DatasetWizard component");
		ShowProgressDialog = false;
		// The wizard takes over from here. The flow resumes in HandleConfigurationComplete or in
		// HandleConfigurationCancel.
		ShowConfigurationStep = true;

		TimingLogger.LogDialogOpen("DatasetWizard");
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// Map pipeline progress status to UI enrichment block status
	/// </summary>
	private static Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus MapProgressStatus(
		DatasetPipelines.EnrichmentBlockProgressStatus status)
	{
		// Unknown statuses fall back to Pending, and Failed is shown as Error.
		return status switch
		{
			DatasetPipelines.EnrichmentBlockProgressStatus.NotStarted => Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus.Pending,
			DatasetPipelines.EnrichmentBlockProgressStatus.Running => Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus.Running,
			DatasetPipelines.EnrichmentBlockProgressStatus.Completed => Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus.Completed,
			DatasetPipelines.EnrichmentBlockProgressStatus.Failed => Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus.Error,
			_ => Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus.Pending
		};
	}

	/// <summary>
	/// Handle configuration completion from the wizard
	/// </summary>
	public async Task HandleConfigurationComplete(DatasetConfigurationResult result)
	{
		ConfigurationResult = result;
		ShowConfigurationStep = false;

		// Show progress dialog for remaining steps
		ShowProgressDialog = true;
		CurrentLoadingStatus = L["Dataset.Upload.FinalizingEnrichment"];

		// Track JS overhead - wizard dialog was displayed showing choice screen
		TimingLogger.LogDialogOpen("Finalizing Enrichment");
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);

		// Set stepper to Create/Review step
		await OnStepperStepChange.InvokeAsync(Shared.Components.Dataset.UploadStepper.UploadStepName.Create);

		var userId = ApplicationState.GetCurrentUserId();

		try
		{
			// Pipeline was already built and run inline at step 3 (before wizard)
			if (PendingPipelineRunResult == null || PendingPipelineRunResult.HasError)
			{
				ShowProgressDialog = false;
				MessageService.ShowError(L["Dataset.Upload.PipelineResultUnavailable", PendingPipelineRunResult?.ErrorMessage ?? ""]);
				return;
			}

			// Already have EnrichmentId/EnrichedDatasetId from the pipeline run result
			if (PendingPipelineRunResult.Pipeline != null)
			{
				EnrichmentId = PendingPipelineRunResult.Pipeline.EnrichmentId;
				EnrichedDatasetId = PendingPipelineRunResult.Pipeline.TargetDatasetId;
				// The first enrichment notebook is used; when there are no notebooks,
				// EnrichedNotebookId is Guid.Empty.
				EnrichedNotebookId = PendingPipelineRunResult.Pipeline.Enrichment?.NotebookList?.FirstOrDefault()?.EnrichmentNotebookId ?? Guid.Empty;
				ApplicationState.SendEntityGlobalLogSession("CreateEnrichment", "Enrichment", $"EnrichedDatasetId:{EnrichedDatasetId}");
			}
			else
			{
				EnrichmentId = PendingEnrichmentId;
				EnrichedDatasetId = PendingEnrichedDatasetId;
			}

			Log.LogInformation("CSV_UPLOAD: BuildResult.Success = {Success}, IsCached = {IsCached}", true, false);
			Log.LogInformation("CSV_UPLOAD: PipelineQueued = {Queued}, QueuedPipelineId = {QueuedId}, CacheHit = {CacheHit}",
				true, PendingPipeline?.DatasetPipelineId, false);

			// Pipeline was already run inline during upload process
			Log.LogInformation("CSV_UPLOAD: Pipeline completed during upload - skipping automatic DoWork call");

			CurrentLoadingStatus = L["Dataset.Upload.EnrichmentPipelineCompleted"];
			BuildingPipeline = false;

			// Handle enrichment rerun if wizard steps added new blocks
			if (result.NeedsEnrichmentRerun)
			{
				Log.LogInformation("Config steps added enrichment blocks - rerunning enrichments before create");
				ShowProgressDialog = false;
				ShowEnrichmentStep = true;
				// The list is cleared first so blocks from the earlier run stay off screen until
				// the rerun's initial callback supplies its own list.
				EnrichmentBlocks.Clear();

				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);

				var rerunResult = await SolutionIO.Helpers.DatasetPipelineHelper.RunExistingPipelineInline(
					DbService.Database,
					PendingPipelineId,
					// Initial blocks callback
					(List<DatasetPipelines.EnrichmentBlockProgress> blocks) =>
					{
						// The rules match Create's initial blocks callback: the list is replaced,
						// and only Running stays Running.
						EnrichmentBlocks = blocks.Select(b => new Shared.Components.Dataset.UploadStepper.EnrichmentBlockProgressInfo
						{
							BlockName = b.BlockName,
							OperatorName = b.OperatorName,
							BlockIndex = b.BlockIndex,
							TotalBlocks = b.TotalBlocks,
							Status = b.Status == DatasetPipelines.EnrichmentBlockProgressStatus.Running
								? Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus.Running
								: Shared.Components.Dataset.UploadStepper.EnrichmentBlockStatus.Pending
						}).ToList();
						// This is fire-and-forget through InvokeAsync, as in Create.
						_ = InvokeAsync(StateHasChanged);
					},
					// Block progress callback
					(DatasetPipelines.EnrichmentBlockProgress progress) =>
					{
						// As in Create, an out-of-range index is ignored and only status and
						// elapsed time change.
						if (progress.BlockIndex >= 0 && progress.BlockIndex < EnrichmentBlocks.Count)
						{
							var existing = EnrichmentBlocks[progress.BlockIndex];
							EnrichmentBlocks[progress.BlockIndex] = new Shared.Components.Dataset.UploadStepper.EnrichmentBlockProgressInfo
							{
								BlockName = existing.BlockName,
								OperatorName = existing.OperatorName,
								BlockIndex = existing.BlockIndex,
								TotalBlocks = existing.TotalBlocks,
								Status = MapProgressStatus(progress.Status),
								ElapsedMilliseconds = progress.ElapsedMilliseconds
							};
						}
						_ = InvokeAsync(StateHasChanged);
					});

				ShowEnrichmentStep = false;

				if (rerunResult.HasError)
				{
					ShowProgressDialog = false;
					MessageService.ShowError(L["Dataset.Upload.EnrichmentRerunFailed", rerunResult.ErrorMessage ?? ""]);
					return;
				}

				Log.LogInformation("Enrichment rerun completed successfully");

				// Restore progress dialog for remaining create steps
				ShowProgressDialog = true;
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
			}

			// Register the enriched dataset's base knowledge investigation
			// (called here at dataset creation time, not UI navigation)
			var enrichedDataset = DbService.Database.Datasets.Get(EnrichedDatasetId);
			if (enrichedDataset != null)
			{
				var inv = new SolutionIO.InvestigationIO(ApplicationState.GetCurrentProjectId(), DbService.Database);
				var bkInvId = inv.EnsureBaseKnowledgeInvestigation(
					ApplicationState.GetCurrentProjectId(),
					enrichedDataset.DatasetId,
					enrichedDataset.DatasetName,
					userId);
				// Guid.Empty signals failure. It is logged and the upload carries on to create the
				// investigation.
				if (bkInvId != Guid.Empty)
				{
					Log.LogInformation("Base knowledge investigation created for new dataset {DatasetName}", enrichedDataset.DatasetName);
					// This is published only on success, so subscribers refresh base knowledge for
					// the new dataset.
					SessionBus.Publish(new valdetor.Studio.CoPilot.BaseKnowledgeInvalidatedEvent
					{
						DatasetId = enrichedDataset.DatasetId,
						Reason = "Dataset Uploaded"
					});
				}
				else
				{
					Log.LogError("Failed to create base knowledge investigation for dataset {DatasetName}", enrichedDataset.DatasetName);
				}
			}

			// Create investigation and analysis
			// Get the enrichment dataset from our pipeline results to create the investigation
			CurrentLoadingStatus = L["Dataset.Upload.Step7CreatingInvestigation"];
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);

			// CreateInvestigation throws rather than returning null when the enriched dataset is
			// missing or its id is empty. The catch below then hides the progress dialog and shows
			// the error.
			CreatedInvestigation = await CreateInvestigation(EnrichedDatasetId);
			ArgumentNullException.ThrowIfNull(CreatedInvestigation, nameof(CreatedInvestigation));

			// Create the default analysis (sample notebook or empty based on config)
			if (result.CreateStandardAnalysis)
			{
				CurrentLoadingStatus = L["Dataset.Upload.Step8CreatingAnalysis"];
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);

				CreatedAnalysis = await CreateAnalysis(CreatedInvestigation);
			}
			else
			{
				CurrentLoadingStatus = L["Dataset.Upload.Step8CreatingEmptyAnalysis"];
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);

				CreatedAnalysis = await CreateEmptyAnalysis(CreatedInvestigation);
			}

			// Navigate to first sorted notebook in the created investigation
			var firstNotebook = CreatedInvestigation?.NotebookList
				?.Where(n => n.Name != "~~MAIN~~")
				.OrderBy(x => x.NotebookOrder)
				.FirstOrDefault();

			if (firstNotebook != null)
			{
				Navigator.NavigateTo($"/analysis/{firstNotebook.NotebookId}");
			}
			else
			{
				Navigator.NavigateTo($"/investigations");
			}
			// This is called after NavigateTo, so the timing log is saved and OnClose fires once
			// the target is set.
			await HandleNavigationClose();
		}
		catch (Exception e)
		{
			ShowProgressDialog = false;
			MessageService.ShowError(e);
		}
	}

	/// <summary>
	/// Handle cancellation from the wizard - clean up created dataset and close dialog
	/// </summary>
	public async Task HandleConfigurationCancel()
	{
		ShowConfigurationStep = false;

		// Clean up the dataset that was created during the early save (steps 1-3)
		if (PendingDatasetId != Guid.Empty)
		{
			try
			{
				Log.LogInformation("User cancelled wizard - cleaning up dataset {DatasetId}", PendingDatasetId);

				var tenant = ApplicationState.GetCurrentTenant();
				var project = ApplicationState.GetCurrentProject();

				var cleanupResult = await Services.DatasetCascadeDeleteHelper.DeleteDatasetWithCascadeAsync(
					DbService,
					DatasetService,
					InvestigationService,
					Log,
					tenant,
					project.ProjectId,
					PendingDatasetId);

				if (cleanupResult.IsSuccess)
				{
					Log.LogInformation(
						"Cancelled wizard cleanup complete: deleted {Pipelines} pipelines, {EnrichedDatasets} enriched datasets, {EnrichmentNotebooks} enrichment notebooks",
						cleanupResult.PipelinesDeleted,
						cleanupResult.EnrichedDatasetsDeleted,
						cleanupResult.EnrichmentNotebooksDeleted);
				}
				else
				{
					Log.LogWarning("Wizard cancel cleanup had issues: {Error}", cleanupResult.ErrorMessage);
				}
			}
			catch (Exception ex)
			{
				Log.LogError(ex, "Error cleaning up dataset {DatasetId} during cancel", PendingDatasetId);
				// Continue with navigation - cleanup is best-effort
			}
		}

		// Navigation happens whether cleanup succeeded, reported issues or threw.
		Navigator.NavigateTo($"/manage-datasets");
		await HandleNavigationClose();
	}

	/// <summary>
	/// Handle wizard ready event - fired when wizard choice screen is visible
	/// Hides progress dialog and notifies parent to show panel
	/// </summary>
	public async Task HandleWizardReady()
	{
		Log.LogInformation("CSV_UPLOAD: HandleWizardReady - Wizard is ready, hiding progress");

		ShowProgressDialog = false;

		// Track that the progress dialog was hidden and wizard is visible
		TimingLogger.LogDialogClose("Progress Dialog - Wizard Ready");
		TimingLogger.Log("WIZARD_VISIBLE", "Choice screen now visible");

		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);

		// Notify parent page that wizard is ready to be displayed
		await OnWizardReady.InvokeAsync();
	}

	/// <summary>
	/// Handle status change event from wizard during data extraction
	/// Updates the status box text in the parent dialog
	/// </summary>
	public async Task HandleWizardStatusChange(string status)
	{
		CurrentLoadingStatus = status;
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// Create an empty analysis notebook instead of using investigation template
	/// </summary>
	/// <param name="investigation">The investigation to create the analysis for</param>
	/// <returns>The created notebook or null if creation failed</returns>
	private async Task<Engine.Blocks.ValdetorNotebook> CreateEmptyAnalysis(Engine.Blocks.ValdetorInvestigation investigation)
	{
		ArgumentNullException.ThrowIfNull(investigation, nameof(investigation));

		CurrentLoadingStatus = L["Dataset.Upload.CreatingAnalysis"];
		TimingLogger.LogStatusUpdate("Creating Analysis (Empty)");
		CreatingAnalysis = true;
		ShowProgressDialog = true;

		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);

		try
		{
			var currentUserId = ApplicationState.GetCurrentUserId();

			// Get next notebook order
			var nextOrder = investigation.GenerateNewNotebookOrderAtEnd();

			// Create empty notebook model
			var newId = Guid.NewGuid();
			var notebook = new valdetor.DatabaseRepository.Models.TblNotebook
			{
				NotebookId = newId,
				InvestigationId = investigation.InvestigationId,
				Name = "Analysis",
				Description = "Empty analysis",
				NotebookOrder = nextOrder,
				NotebookType = 7,
				CreatedBy = currentUserId,
				DateCreated = DateTime.UtcNow
			};

			// Save notebook to database
			DbService.Database.Notebooks.Add(notebook);

			// Create dashboard
			var dashboard = new valdetor.DatabaseRepository.Models.TblDashboard
			{
				DashboardId = newId,
				ProjectId = ApplicationState.GetCurrentProjectId(),
				Name = newId.ToString(),
				IsNotebookDashboard = true,
				IsOperationCenter = false,
				DashboardOrder = 0,
				CreatedBy = currentUserId,
				DateCreated = DateTime.UtcNow,
				LastViewTime = DateTime.UtcNow
			};
			// The dashboard reuses the notebook's id and is named after it, which pairs the two
			// records.
			DbService.Database.Dashboards.Add(dashboard);

			// Load notebook structure
			var notebookIo = new SolutionIO.NotebookIO(ApplicationState.GetCurrentProjectId(), DbService.Database);
			// Both rows are added before this load, which reads the notebook together with its
			// dashboard.
			var notebookStructure = notebookIo.LoadNotebookWithDashboard(notebook.NotebookId, investigation.OutputBlock, investigation);

			if (notebookStructure != null)
			{
				ApplicationState.SendEntityGlobalLogSession("CreateAnalysis", "Notebook",
					$"AnalysisName: {notebookStructure.Name} AnalysisId:{notebookStructure.NotebookId} (Empty)");

				Log.LogInformation("Created empty analysis notebook {NotebookId}", notebookStructure.NotebookId);
				return notebookStructure;
			}
		}
		catch (Exception ex)
		{
			Log.LogError(ex, "Failed to create empty analysis notebook");
		}
		finally
		{
			CreatingAnalysis = false;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);
		}

		// Null is returned when the load gave no notebook or any step threw. The progress flag is
		// reset either way.
		return null;
	}

	/// <summary>
	/// Update an existing dataset
	/// </summary>
	/// <returns></returns>
	private async Task Update()
	{
		// Update requires UpdateDatasetId. GetExistingDataset returns null for an unknown id,
		// which the next check catches.
		ArgumentNullException.ThrowIfNull(UpdateDatasetId, nameof(UpdateDatasetId));

		// Step 1: Get existing dataset
		await UpdateStatus(L["Dataset.Upload.GettingDataset"]);
		var tblDataset = GetExistingDataset(UpdateDatasetId.Value);
		ArgumentNullException.ThrowIfNull(tblDataset, nameof(tblDataset));

		// Step 2: Save binary file
		await UpdateStatus(L["Dataset.Upload.SavingFile"]);
		// The returned file name is not needed, because the update keeps the same dataset id.
		_ = await SaveBinary(Results.FinalLog, UpdateDatasetId.Value);

		// Step 3: Update dataset information
		await UpdateStatus(L["Dataset.Upload.UpdatingDataset"]);
		var updatedTblDataset = UpdateDatasetInformation(tblDataset, Results.FinalLog);
		ArgumentNullException.ThrowIfNull(updatedTblDataset, nameof(updatedTblDataset));

		// Step 4: Update database
		await UpdateDatasetToDB(updatedTblDataset);

		// Step 5: Queue pipelines
		await UpdateStatus(L["Dataset.Upload.GettingPipelines"]);
		var pipeLines = DbService.Database.DatasetPipelines.GetAllPipelinesForOriginalDataset(updatedTblDataset.DatasetId);
		var userId = ApplicationState.GetCurrentUserId();

		// Hide masking wheel on Studio and run Enrichments directly because user needs to see output
		// The Masking wheel could block interruption and the function is not safe if it blocks
		ArgumentNullException.ThrowIfNull(pipeLines, nameof(pipeLines));

		// The counter starts at 1, so the status reads 1 of N. pipeLines.Count() is evaluated for
		// every queued pipeline.
		var pipelineCount = 1;
		// The dialog is hidden before the loop. On desktop it stays hidden while pipelines run;
		// otherwise each UpdateStatus call shows it again.
		ShowProgressDialog = false;
		CurrentLoadingStatus = null;
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);

		foreach (var pipeline in pipeLines)
		{
			ArgumentNullException.ThrowIfNull(pipeline, nameof(pipeline));

			// On desktop each pipeline is run and awaited here, one after another; otherwise it is
			// only queued, tagged with this machine's name.
			if (CyraNexStaticInfo.IsDesktop)
			{
				await ApplicationState.RunPipeline(pipeline);
			}
			else
			{
				await UpdateStatus(L["Dataset.Upload.AddingPipelinesToQueue", pipelineCount++, pipeLines.Count()]);
				DbService.Database.DatasetPipelineQueue.AddPipelineToQueue(pipeline.DatasetPipelineId, userId, Environment.MachineName);
			}
		}

		// This is reached once every pipeline has run on desktop or been queued otherwise.
		await FinishUpdateDataset(updatedTblDataset);
	}

	/// <summary>
	/// Update status helper
	/// </summary>
	/// <param name="status"></param>
	/// <returns></returns>
	private async Task UpdateStatus(string status)
	{
		// For updates (from Datasets page), use ShowProgressDialog for the blocking UI
		ShowProgressDialog = true;
		CurrentLoadingStatus = status;
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// Get existing dataset
	/// </summary>
	/// <param name="datasetId"></param>
	/// <returns></returns>
	private valdetor.DatabaseRepository.Models.TblDataset GetExistingDataset(Guid datasetId)
	{
		return DbService.Database.Datasets.FindById(datasetId);
	}

	/// <summary>
	/// Save binary file
	/// </summary>
	/// <param name="finalLog"></param>
	/// <param name="datasetId"></param>
	/// <returns></returns>
	private async Task<string> SaveBinary(Engine.Model.Super.SuperLog finalLog, Guid datasetId)
	{
		Log.LogInformation("CSV_UPLOAD: SaveBinary START - datasetId={DatasetId}", datasetId);
		// The progress dialog is shown through UpdateStatus and hidden again at the end, whatever
		// the outcome.
		await UpdateStatus(L["Dataset.Upload.Saving"]);
		var tenantName = ApplicationState.GetCurrentTenantName();
		var encryptionKey = ApplicationState.GetCurrentTenant().AesEncryptionKey;
		var encryptionIv = ApplicationState.GetCurrentTenant().AesEncryptionIv;

		ArgumentNullException.ThrowIfNull(encryptionKey, nameof(encryptionKey));
		ArgumentNullException.ThrowIfNull(encryptionIv, nameof(encryptionIv));

		// The log is packed and encrypted before storage is touched, so a failure here leaves any
		// existing file unchanged.
		var returnArray = BinaryHelper.SaveToPackedArray(finalLog, encryptionKey, encryptionIv);

		// Get optimized tenant storage for remote file operations
		var tenantStorage = Engine.Storage.ValdetorStorageHelper.GetTenantStorage();
		ArgumentNullException.ThrowIfNull(tenantStorage, nameof(tenantStorage));

		try
		{
			var fileName = Engine.Storage.DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6");
			var backupFileName = fileName + ".bak";

			// An existing file is copied to a .bak name before it is overwritten. The backup is
			// deleted only after the new bytes are written, so a failed write leaves the previous
			// version recoverable.
			if (tenantStorage.FileExists(tenantName, fileName))
			{
				// Backup existing file using optimized storage
				var existingData = await tenantStorage.ReadAllBytesAsync(tenantName, fileName);
				ArgumentNullException.ThrowIfNull(existingData, nameof(existingData));

				// Save a backup of the existing file first, then the new file.
				await tenantStorage.SaveBytesAsync(tenantName, backupFileName, existingData);
				await tenantStorage.SaveBytesAsync(tenantName, fileName, returnArray);

				// Get rid of the backup file.
				tenantStorage.DeleteIfExists(tenantName, backupFileName);
			}
			else
			{
				// Save using optimized storage to remote mount or local FileUpload
				await tenantStorage.SaveBytesAsync(tenantName, fileName, returnArray);
			}
		}
		catch (Exception)
		{
			try
			{
				// Rollback using optimized storage
				var fileName = Engine.Storage.DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6");
				var backupFileName = fileName + ".bak";
				// The .bak file exists here only when the failure came after the backup was
				// written and before it was deleted. Restoring it puts back the version that was
				// there before this save.
				if (tenantStorage.FileExists(tenantName, backupFileName))
				{
					var backupData = await tenantStorage.ReadAllBytesAsync(tenantName, backupFileName);
					await tenantStorage.SaveBytesAsync(tenantName, Engine.Storage.DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6"), backupData);
				}
			}
			catch (Exception rollbackException)
			{
				MessageService.ShowError(rollbackException);
			}

			ShowProgressDialog = false;
			CurrentLoadingStatus = null;
			throw;
		}

		ShowProgressDialog = false;
		CurrentLoadingStatus = null;
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
		Log.LogInformation("CSV_UPLOAD: SaveBinary END");
		// The name depends only on the dataset id. A failed write is rethrown after the rollback
		// attempt, so this is reached only when the write succeeded.
		return Engine.Storage.DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6");
	}

	/// <summary>
	/// Save binary file without progress dialog updates (for early save step)
	/// </summary>
	private async Task<string> SaveBinarySimple(Engine.Model.Super.SuperLog finalLog, Guid datasetId)
	{
		Log.LogInformation("CSV_UPLOAD: SaveBinarySimple START - datasetId={DatasetId}", datasetId);
		var tenantName = ApplicationState.GetCurrentTenantName();
		var encryptionKey = ApplicationState.GetCurrentTenant().AesEncryptionKey;
		var encryptionIv = ApplicationState.GetCurrentTenant().AesEncryptionIv;

		ArgumentNullException.ThrowIfNull(encryptionKey, nameof(encryptionKey));
		ArgumentNullException.ThrowIfNull(encryptionIv, nameof(encryptionIv));

		var returnArray = BinaryHelper.SaveToPackedArray(finalLog, encryptionKey, encryptionIv);

		// Get optimized tenant storage for remote file operations
		var tenantStorage = Engine.Storage.ValdetorStorageHelper.GetTenantStorage();
		ArgumentNullException.ThrowIfNull(tenantStorage, nameof(tenantStorage));

		try
		{
			var fileName = Engine.Storage.DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6");
			var backupFileName = fileName + ".bak";

			// This uses the same backup-then-overwrite order as SaveBinary, so a failed write
			// keeps the previous file recoverable.
			if (tenantStorage.FileExists(tenantName, fileName))
			{
				// Backup existing file using optimized storage
				var existingData = await tenantStorage.ReadAllBytesAsync(tenantName, fileName);
				ArgumentNullException.ThrowIfNull(existingData, nameof(existingData));

				// Save a backup of the existing file first, then the new file
				await tenantStorage.SaveBytesAsync(tenantName, backupFileName, existingData);
				await tenantStorage.SaveBytesAsync(tenantName, fileName, returnArray);

				// Get rid of the backup file
				tenantStorage.DeleteIfExists(tenantName, backupFileName);
			}
			else
			{
				// Save using optimized storage to remote mount or local FileUpload
				await tenantStorage.SaveBytesAsync(tenantName, fileName, returnArray);
			}
		}
		catch (Exception)
		{
			try
			{
				// Rollback using optimized storage
				var fileName = Engine.Storage.DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6");
				var backupFileName = fileName + ".bak";
				// The backup is present only if the failure happened between writing it and
				// deleting it.
				if (tenantStorage.FileExists(tenantName, backupFileName))
				{
					var backupData = await tenantStorage.ReadAllBytesAsync(tenantName, backupFileName);
					await tenantStorage.SaveBytesAsync(tenantName, Engine.Storage.DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6"), backupData);
				}
			}
			catch (Exception rollbackException)
			{
				MessageService.ShowError(rollbackException);
			}

			throw;
		}

		Log.LogInformation("CSV_UPLOAD: SaveBinarySimple END");
		// This returns the id-derived name, as SaveBinary does.
		return Engine.Storage.DatasetStoragePathHelper.GetDatasetFilename(datasetId, ".mz6");
	}

	/// <summary>
	/// Get new DataSet that we then save in SQL
	/// </summary>
	/// <param name="log"></param>
	/// <param name="datasetId"></param>
	/// <returns></returns>
	private valdetor.DatabaseRepository.Models.TblDataset GetNewDataset(Engine.Model.Super.SuperLog log, Guid datasetId)
	{
		ArgumentNullException.ThrowIfNull(log, nameof(log));
		ArgumentNullException.ThrowIfNull(Results, nameof(Results));
		// The dataset name and the activity, time and case-id columns are required. The start time
		// and resource columns may be null and are copied as they are.
		ArgumentException.ThrowIfNullOrWhiteSpace(Results.DatasetName);
		ArgumentException.ThrowIfNullOrWhiteSpace(log.EventTable.ActivityColumnName);
		ArgumentException.ThrowIfNullOrWhiteSpace(log.EventTable.TimeColumnName);
		ArgumentException.ThrowIfNullOrWhiteSpace(log.CaseTable.CaseIdColumnName);

		// FileInfo.Length throws when the temp file no longer exists. The file is kept after
		// upload for this reason (see Cleanup).
		var fileInfo = new System.IO.FileInfo(TempFilePath);
		var returnValue = new valdetor.DatabaseRepository.Models.TblDataset()
		{
			DatasetId = datasetId,
			OriginalFileName = fileInfo.Name,
			OriginalFileSize = fileInfo.Length,
			DatasetDescription = Results.DatasetDescription,
			DatasetName = Results.DatasetName,
			ProjectId = ApplicationState.GetCurrentProjectId(),
			ActivityColumnName = log.EventTable.ActivityColumnName,
			CaseIdColumnName = log.CaseTable.CaseIdColumnName,
			TimeColumnName = log.EventTable.TimeColumnName,
			BeginTimeColumnName = log.EventTable.StartTimeColumnName,
			ResourceColumnName = log.EventTable.ResourceColumnName,
			IsLocalTime = Results.IsLocalTime,
			UseOnlyEventColumns = Results.UseOnlyEventColumns,
			UseDateOnlySorting = log.UseDateOnlySorting,

			// Not sure we need this but it can't be null
			CreatedBy = ApplicationState.GetCurrentUserId(),
			DateCreated = DateTime.UtcNow
		};

		// Update for new format _csv / _xes / CSV / XES
		string fileType = Path.GetExtension(TempFilePath).Substring(1);
		// The extension is taken without its dot and compared ignoring case. For example,
		// "log.CSV" gives "CSV" and type 1, while "log.xes" gives "xes" and type -1. A path with
		// no extension gives an empty string, on which Substring(1) throws.
		returnValue.OriginalFileType = fileType.Equals("csv", StringComparison.OrdinalIgnoreCase) ? 1 : -1;  // 1 = CSV, -1 = XES or others

		return returnValue;
	}

	/// <summary>
	/// Save DataSet in SQL, with progress dialog updates
	/// </summary>
	/// <param name="dataset"></param>
	/// <returns></returns>
	private async Task SaveNewDatasetToDB(valdetor.DatabaseRepository.Models.TblDataset dataset)
	{
		Log.LogInformation("CSV_UPLOAD: SaveNewDatasetToDB START");
		ShowProgressDialog = true;
		CurrentLoadingStatus = L["Dataset.SavingDataset"];
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);

		// This overwrites the CreatedBy and DateCreated set in GetNewDataset, so they record the
		// save time.
		dataset.CreatedBy = ApplicationState.GetCurrentUserId();
		dataset.DateCreated = DateTime.UtcNow;
		await DatasetService.CreateDataset(dataset);

		ApplicationState.SendEntityGlobalLogSession("CreateDataset", "Dataset", $"Upload New Dataset, DatasetId:{dataset.DatasetId}");

		Log.LogInformation("CSV_UPLOAD: SaveNewDatasetToDB END");
		ShowProgressDialog = false;
		CurrentLoadingStatus = null;
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// Save DataSet in SQL without progress dialog updates (for early save step)
	/// </summary>
	private async Task SaveNewDatasetToDBSimple(valdetor.DatabaseRepository.Models.TblDataset dataset)
	{
		Log.LogInformation("CSV_UPLOAD: SaveNewDatasetToDBSimple START");

		dataset.CreatedBy = ApplicationState.GetCurrentUserId();
		dataset.DateCreated = DateTime.UtcNow;
		await DatasetService.CreateDataset(dataset);

		ApplicationState.SendEntityGlobalLogSession("CreateDataset", "Dataset", $"Upload New Dataset, DatasetId:{dataset.DatasetId}");

		Log.LogInformation("CSV_UPLOAD: SaveNewDatasetToDBSimple END");
	}

	/// <summary>
	/// Update DataSet in SQL
	/// </summary>
	/// <param name="dataset"></param>
	/// <returns></returns>
	private async Task UpdateDatasetToDB(valdetor.DatabaseRepository.Models.TblDataset dataset)
	{
		dataset.ModifiedBy = ApplicationState.GetCurrentUserId();
		dataset.DateModified = DateTime.UtcNow;

		CurrentLoadingStatus = L["Dataset.Upload.UpdatingDataset"];
		await DatasetService.UpdateDataset(dataset);

		ApplicationState.SendEntityGlobalLogSession("EditDataset", "Dataset", $"Update Dataset, DatasetId:{dataset.DatasetId}");
	}

	/// <summary>
	/// Update the Dataset information
	/// </summary>
	/// <param name="dataset"></param>
	/// <param name="log"></param>
	/// <returns></returns>
	private valdetor.DatabaseRepository.Models.TblDataset UpdateDatasetInformation(valdetor.DatabaseRepository.Models.TblDataset dataset, Engine.Model.Super.SuperLog log)
	{
		ArgumentNullException.ThrowIfNull(Results, nameof(Results));
		ArgumentException.ThrowIfNullOrWhiteSpace(Results.DatasetName);
		ArgumentException.ThrowIfNullOrWhiteSpace(log.EventTable.ActivityColumnName);
		ArgumentException.ThrowIfNullOrWhiteSpace(log.EventTable.TimeColumnName);
		ArgumentException.ThrowIfNullOrWhiteSpace(log.CaseTable.CaseIdColumnName);

		// On update, the stored file name becomes "<datasetId>.mz6" rather than the uploaded
		// file's name used on create.
		dataset.OriginalFileName = $"{dataset.DatasetId}.mz6";
		dataset.DatasetDescription = Results.DatasetDescription;
		dataset.DatasetName = Results.DatasetName;
		dataset.ProjectId = ApplicationState.GetCurrentProjectId();
		dataset.ActivityColumnName = log.EventTable.ActivityColumnName;
		dataset.CaseIdColumnName = log.CaseTable.CaseIdColumnName;
		dataset.TimeColumnName = log.EventTable.TimeColumnName;
		dataset.BeginTimeColumnName = log.EventTable.StartTimeColumnName;
		dataset.ResourceColumnName = log.EventTable.ResourceColumnName;
		dataset.IsLocalTime = Results.IsLocalTime;
		dataset.UseOnlyEventColumns = Results.UseOnlyEventColumns;
		dataset.UseDateOnlySorting = log.UseDateOnlySorting;

		return dataset;
	}

	/// <summary>
	/// Create Enrichment, Investigation, and Analysis for a new dataset
	/// </summary>
	/// <param name="datasetId">The ID of the dataset to create enrichment for</param>
	/// <returns></returns>
	private async Task CreateEnrichmentAndDefaultInvestigationAndAnalysis(Guid datasetId)
	{
		try
		{
			// Set the loading message to indicate we're building the enrichment pipeline
			CurrentLoadingStatus = L["Dataset.Upload.BuildingEnrichmentPipeline"];
			BuildingPipeline = true;
			ShowProgressDialog = true;

			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);

			var userId = ApplicationState.GetCurrentUserId();

			// Create and run pipeline
			var pipelineResult = await SolutionIO.Helpers.DatasetPipelineHelper.CreateAndRunPipeline(
				DbService.Database,
				datasetId,
				userId);

			// Both the success flag and a Pipeline object are required, since the ids below are
			// read from the pipeline.
			if (pipelineResult.Success && pipelineResult.Pipeline != null)
			{
				// Store enrichment IDs in properties for compatibility with existing code
				EnrichmentId = pipelineResult.Pipeline.EnrichmentId;
				EnrichedDatasetId = pipelineResult.Pipeline.TargetDatasetId;
				EnrichedNotebookId = pipelineResult.Pipeline.Enrichment?.NotebookList?.FirstOrDefault()?.EnrichmentNotebookId ?? Guid.Empty;
				ApplicationState.SendEntityGlobalLogSession("CreateEnrichment", "Enrichment", $"EnrichedDatasetId:{EnrichedDatasetId}");

				// Register the enriched dataset's base knowledge investigation.
				var enrichedDataset = DbService.Database.Datasets.Get(EnrichedDatasetId);
				if (enrichedDataset != null)
				{
					var inv = new SolutionIO.InvestigationIO(ApplicationState.GetCurrentProjectId(), DbService.Database);
					var bkInvId = inv.EnsureBaseKnowledgeInvestigation(
						ApplicationState.GetCurrentProjectId(),
						enrichedDataset.DatasetId,
						enrichedDataset.DatasetName,
						userId);
					if (bkInvId != Guid.Empty)
					{
						Log.LogInformation("Base knowledge investigation created for new dataset {DatasetName}", enrichedDataset.DatasetName);
						SessionBus.Publish(new valdetor.Studio.CoPilot.BaseKnowledgeInvalidatedEvent
						{
							DatasetId = enrichedDataset.DatasetId,
							Reason = "Dataset Uploaded"
						});
					}
					else
					{
						Log.LogError("Failed to create base knowledge investigation for dataset {DatasetName}", enrichedDataset.DatasetName);
					}
				}

				// Update loading status and hide progress dialog when pipeline is complete
				CurrentLoadingStatus = L["Dataset.Upload.EnrichmentPipelineCompleted"];
				BuildingPipeline = false;
			}
			else
			{
				// Hide progress dialog before showing error
				ShowProgressDialog = false;
				MessageService.ShowError(L["Dataset.Upload.UnableToCreatePipeline", pipelineResult.ErrorMessage ?? ""]);
				// The return still runs the finally block, so even a failed pipeline navigates
				// away and closes the dialog.
				return; // Can't continue without pipeline
			}

			// Clear status message while creating investigation and analysis
			CurrentLoadingStatus = null;
			await Task.Delay(1);
			await InvokeAsync(StateHasChanged);

			// PHASE 1: Create investigation from the enriched dataset
			CreatedInvestigation = await CreateInvestigation(EnrichedDatasetId);
			ArgumentNullException.ThrowIfNull(CreatedInvestigation, nameof(CreatedInvestigation));

			// PHASE 2: Create the default analysis
			CreatedAnalysis = await CreateAnalysis(CreatedInvestigation);
		}
		catch (Exception e)
		{
			// Ensure progress dialog is hidden on any exception
			ShowProgressDialog = false;
			MessageService.ShowError(e);
		}
		finally
		{
			// Navigate to first sorted notebook in the created investigation,
			// falling back to the investigation page if nothing else is available.
			var firstNotebook = CreatedInvestigation?.NotebookList
				?.Where(n => n.Name != "~~MAIN~~")
				.OrderBy(x => x.NotebookOrder)
				.FirstOrDefault();

			if (firstNotebook != null)
			{
				Navigator.NavigateTo($"/analysis/{firstNotebook.NotebookId}");
			}
			else
			{
				Navigator.NavigateTo($"/investigations");
			}

			await HandleNavigationClose();
		}
	}
	/// <summary>
	/// Creates the investigation for the enriched dataset
	/// </summary>
	/// <returns></returns>
	private async Task<Engine.Blocks.ValdetorInvestigation> CreateInvestigation(Guid? enrichedDatasetId)
	{
		// Set the loading message to indicate we're creating the investigation
		CurrentLoadingStatus = L["Dataset.Upload.CreatingInvestigation", "0%"];
		// Progress moves through 0, 25 and 100, matching the percentage shown in the status text.
		InvestigationProgress = 0;
		ShowProgressDialog = true;

		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);

		// Verify we have a proper enriched dataset
		ArgumentNullException.ThrowIfNull(enrichedDatasetId, nameof(enrichedDatasetId));

		// Don't create investigation if this is actually the original dataset (not enriched)
		if (enrichedDatasetId.Value == Guid.Empty)
		{
			throw new ArgumentException(L["Dataset.Upload.ValidEnrichmentDatasetRequired"]);
		}
		
		var tblDataset = DbService.Database.Datasets.Get(enrichedDatasetId.Value);
		ArgumentNullException.ThrowIfNull(tblDataset, nameof(tblDataset));
		ArgumentNullException.ThrowIfNull(tblDataset.DatasetName);
		
		var name = tblDataset.DatasetName;
		
		// Update progress to indicate we're starting investigation creation
		InvestigationProgress = 25;
		CurrentLoadingStatus = L["Dataset.Upload.CreatingInvestigation", "25%"];
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
		
		// Create the investigation in memory
		var investigation = await ApplicationState.AddInvestigation(name, name, "", false, false);
		ArgumentNullException.ThrowIfNull(investigation, nameof(investigation));
		
		// Update progress to show completion
		CurrentLoadingStatus = L["Dataset.Upload.InvestigationCreated"];
		InvestigationProgress = 100;
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
		ApplicationState.SendEntityGlobalLogSession("CreateInvestigation", "Investigation", $"InvestigationName: {investigation.Name} InvestigationId:{investigation.InvestigationId}");
		return investigation;
	}

	/// <summary>
	/// Creates the analysis from the auto-added default templates
	/// </summary>
	/// <returns></returns>
	private async Task<Engine.Blocks.ValdetorNotebook> CreateAnalysis(Engine.Blocks.ValdetorInvestigation investigation)
	{
		ArgumentNullException.ThrowIfNull(MessageService, nameof(MessageService));
		ArgumentNullException.ThrowIfNull(investigation, nameof(investigation));

		CurrentLoadingStatus = L["Dataset.Upload.CreatingAnalysis"];
		CreatingAnalysis = true;
		ShowProgressDialog = true;

		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);

		// Use AddDefaultNotebooks that checks auto_added_default_sort_order > 0
		var newNotebookResult = await AddDefaultNotebooks(investigation);

		// Success, Notebook and Dashboard must all be set before the notebook is queued for
		// execution; otherwise null is returned.
		if (newNotebookResult.Success && newNotebookResult.Notebook != null && newNotebookResult.Dashboard != null)
		{
			// Add to execution queue so the notebook runs
			Engine.Blocks.ExecutionQueue.Instance.AddToQueue(newNotebookResult.Notebook);

			// Send log session after successful creation
			ApplicationState.SendEntityGlobalLogSession("CreateAnalysis", "Notebook",
				$"AnalysisName: {newNotebookResult.Notebook.Name} AnalysisId:{newNotebookResult.Notebook.NotebookId}");

			return newNotebookResult.Notebook;
		}

		CreatingAnalysis = false;
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);

		return null;
	}

	/// <summary>
	/// Add one or all of the default templates to a notebook.
	/// Uses GetAutoAddedTemplates to find templates based on auto_added_default_sort_order instead of hardcoded names.
	/// </summary>
	/// <param name="investigation">The investigation to add notebooks to</param>
	/// <returns>The list of created notebooks and dashboards</returns>
	private async Task<SolutionIO.Templates.CreateNotebookResult> AddDefaultNotebooks(Engine.Blocks.ValdetorInvestigation investigation)
	{
		if (ApplicationState == null)
			throw new ArgumentNullException("ApplicationState");

		if (DbService == null)
			throw new ArgumentNullException("DbService");

		if (DbService.Database == null)
			throw new ArgumentNullException("Database");

		// The result starts unsuccessful. CreateTemplateNotebook marks it successful on the first
		// notebook that loads, so it holds only that notebook even when several templates are
		// created.
		var newNotebookResult = new SolutionIO.Templates.CreateNotebookResult(false);
		var notebookCount = 1;

		try
		{
			var tenantId = ApplicationState.GetCurrentTenantId();
			Log?.LogInformation($"Loading auto-added templates for tenant: {tenantId}");

			// Get templates that should be auto-added (auto_added_default_sort_order > 0)
			// This now returns both tenant duplicates (if they exist) and unclaimed/novel global templates
			var autoAddedTemplates = DbService.Database.NotebookTemplates.GetAutoAddedTemplates(tenantId);

			if (autoAddedTemplates != null && autoAddedTemplates.Any())
			{
				Log?.LogInformation($"Found {autoAddedTemplates.Count} auto-added templates to create");
				Log?.LogInformation($"Template names: {string.Join(", ", autoAddedTemplates.Select(t => $"{t.Name} (Order: {t.AutoAddedDefaultSortOrder})"))}");

				// Create each template in order
				foreach (var templateInfo in autoAddedTemplates)
				{
					// A failing template is logged and skipped, so the remaining templates are
					// still created.
					try
					{
						Log?.LogInformation($"Starting creation of template: {templateInfo.Name} (Order: {templateInfo.AutoAddedDefaultSortOrder}, IsGlobal: {templateInfo.IsGlobal})");

						// notebookCount starts at 1, so with 4 templates the status reads 1 of 4,
						// then 2 of 4, and so on.
						CurrentLoadingStatus = L["Dataset.Upload.CreatingAnalysisProgress", notebookCount++, autoAddedTemplates.Count];
						ShowProgressDialog = true;

						await Task.Delay(1);
						await InvokeAsync(StateHasChanged);

						// The full list is passed so CreateTemplateNotebook can look the template
						// up again by name.
						CreateTemplateNotebook(investigation, templateInfo.Name, newNotebookResult, autoAddedTemplates.ToArray());
						Log?.LogInformation("Successfully created template notebook: " + templateInfo.Name);
					}
					catch (Exception ex)
					{
						Log?.LogError(ex, "Failed to create template notebook: " + templateInfo.Name);
					}
				}
			}
			else
			{
				Log?.LogWarning("No auto-added templates found (templates with auto_added_default_sort_order > 0)");
			}
		}
		catch (Exception exception)
		{
			Log?.LogError(exception, "Couldn't create default templates");
		}

		return newNotebookResult;
	}

	/// <summary>
	/// Create template notebook for a specific template
	/// </summary>
	private void CreateTemplateNotebook(Engine.Blocks.ValdetorInvestigation investigation, string templateName,
		SolutionIO.Templates.CreateNotebookResult newNotebookResult, valdetor.Api.Dto.ValdetorGlobalTemplateInfo[] globalTemplateInfos)
	{
		Log?.LogInformation("CreateTemplateNotebook called for: " + templateName);

		// The lookup is by name, so when names repeat, the first matching entry's template id is
		// used.
		var templateInfo = globalTemplateInfos.Where(p => p.Name == templateName).FirstOrDefault();
		if (templateInfo == null)
		{
			Log?.LogWarning("Template info not found in globalTemplateInfos array for: " + templateName);
			return;
		}

		Log?.LogInformation($"Loading template from database, NotebookTemplateId: {templateInfo.NotebookTemplateId}");

		// A missing template row returns without effect, and the caller still logs the template as
		// created.
		var template = DbService.Database.NotebookTemplates.GetTemplate(templateInfo.NotebookTemplateId);
		if (template == null)
		{
			Log?.LogWarning($"Template not found in database: {templateName} (ID: {templateInfo.NotebookTemplateId})");
			return;
		}

		Log?.LogInformation("Creating notebook from MCL for: " + templateName);

		var mclReader = new SolutionIO.MCL.MclNotebookReader(new Engine.Blocks.Factory.ReplaceGuidsList(), DbService.Database, ApplicationState.GetCurrentUserId());

		// Get the order number for the new notebook
		var nextOrder = investigation.GenerateNewNotebookOrderAtEnd();

		// Create the notebook from MCL without loading it into memory
		var notebookModel = mclReader.CreateNotebookFromMcl(template.MclText,
			investigation.InvestigationId,
			investigation.OutputBlock.BlockId,
			nextOrder
		);

		// Now load the notebook with its dashboard in one call
		Log?.LogInformation($"Loading notebook with dashboard, NotebookId: {notebookModel.NotebookId}");
		var notebook = new SolutionIO.NotebookIO(ApplicationState.GetCurrentProjectId(), DbService.Database).LoadNotebookWithDashboard(notebookModel.NotebookId, investigation.OutputBlock, investigation);

		if (notebook != null)
		{
			// Only the first notebook to load is recorded; later ones are created but not
			// returned.
			if (!newNotebookResult.Success)
			{
				newNotebookResult.Success = true;
				newNotebookResult.Notebook = notebook;
				newNotebookResult.Dashboard = notebook.NotebookDashboard;

				ApplicationState.SendEntityGlobalLogSession("CreateAnalysisFromTemplate", "Notebook",
					$"AnalysisName: {newNotebookResult.Notebook.Name} AnalysisId: {newNotebookResult.Notebook.NotebookId}");

				Log?.LogInformation("Successfully completed creation of: " + templateName);
			}
		}
		else
		{
			Log?.LogWarning("LoadNotebookWithDashboard returned null for: " + templateName);
		}
	}



	/// <summary>
	/// Finishes the update dataset process
	/// </summary>
	/// <param name="dataset"></param>
	/// <returns></returns>
	private async Task FinishUpdateDataset(valdetor.DatabaseRepository.Models.TblDataset dataset)
	{
		ShowProgressDialog = false;
		CurrentLoadingStatus = null;
		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);

		// The application state for this dataset is refreshed before OnComplete tells the parent.
		await ApplicationState.UpdateDatasets(new List<Guid>() { dataset.DatasetId }, false);

		await OnComplete.InvokeAsync();
	}

	/// <summary>
	/// Navigate the user to where they need it
	/// </summary>
	/// <returns></returns>
	private async Task HandleNavigationClose()
	{
		ShowProgressDialog = false;

		// Finalize and save timing log for performance diagnostics
		var timingLogPath = TimingLogger.EndSessionAndSave();
		// A null path is not logged.
		if (timingLogPath != null)
			Log.LogInformation("Upload timing log saved to: {LogPath}", timingLogPath);

		await Task.Delay(1);
		await InvokeAsync(StateHasChanged);
		// OnClose fires last, after the progress dialog has been hidden and rendered.
		await OnClose.InvokeAsync();
	}

	/// <summary>
	/// Do not immediately delete the temporary file that was used for upload.
	/// It may be needed for advanced analysis on PI results (when all enrichments fail and user needs to view raw data or export files).
	/// Temporary files will be automatically cleaned up by age-based cleanup process later.
	/// </summary>
	private void Cleanup()
	{
		// Intentionally not deleting temp files immediately to prevent issues with
		// Process Insights analysis being unable to do enhanced analysis after creation
		Log.LogDebug($"Skipping immediate temp file cleanup for: {TempFilePath}. Files will be cleaned up by age-based process.");
	}

	/// <summary>
	/// Handle health check dialog close - navigate to the source analysis or the investigations list page.
	/// </summary>
	public async Task HandleHealthCheckClose()
	{
		try
		{
			ShowHealthCheckStep = false;
			ShowCohortPreviewStep = false;
			SelectedFindingForPreview = null;

			// The source analysis opens only when that target was chosen and a source notebook id
			// is set; otherwise the investigations list opens.
			if (_healthCheckUserNavTarget && HealthCheckSourceNotebookId != Guid.Empty)
			{
				Navigator.NavigateTo($"/analysis/{HealthCheckSourceNotebookId}");
			}
			else
			{
				Navigator.NavigateTo("/investigations");
			}
			await HandleNavigationClose();
		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Handle preview split request
	/// </summary>
	public async Task HandlePreviewSplit(Services.SubProcessDetection.HealthFinding finding)
	{
		try
		{
			// The finding is kept so the preview dialog can render, and the health check view is
			// hidden while it shows.
			SelectedFindingForPreview = finding;
			ShowHealthCheckStep = false;
			ShowCohortPreviewStep = true;
			await InvokeAsync(StateHasChanged);
		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Handle cohort preview close
	/// </summary>
	public async Task HandleCohortPreviewClose()
	{
		try
		{
			ShowCohortPreviewStep = false;
			SelectedFindingForPreview = null;
			// Closing the preview returns to the health check view.
			ShowHealthCheckStep = true;
			await InvokeAsync(StateHasChanged);
		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	/// <summary>
	/// Handle cohort applied - navigate to the analysis
	/// </summary>
	public async Task HandleCohortApplied(IReadOnlyList<Guid> createdNotebookIds)
	{
		try
		{
			ShowCohortPreviewStep = false;
			SelectedFindingForPreview = null;
			ShowHealthCheckStep = false;

			// Navigate to the created analysis
			if (createdNotebookIds.Count > 0)
			{
				Navigator.NavigateTo($"/analysis/{createdNotebookIds[0]}");
			}
			else if (HealthCheckSourceNotebookId != Guid.Empty)
			{
				Navigator.NavigateTo($"/analysis/{HealthCheckSourceNotebookId}");
			}
			else
			{
				Navigator.NavigateTo("/investigations");
			}

			await HandleNavigationClose();
		}
		catch (Exception ex)
		{
			MessageService.ShowError(ex);
		}
	}

	public void Dispose()
	{
		// The temp file is kept on dispose; see Cleanup.
		Cleanup();
	}

	/// <summary>
	/// Sequence numbers are fixed literals because Blazor's diff matches render frames by them.
	/// Each must stay unique and tied to its source position, so new frames need new numbers rather
	/// than reused or computed ones.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// In inline mode the views form an else-if chain, so only one shows at a time. The
		// priority is progress, then enrichment, then configuration, then the result dialog. For
		// example, if ShowProgressDialog and ShowConfigurationStep are both true, only the
		// progress view renders.
		if (RenderInline)
		{
			if (ShowProgressDialog)
			{
				builder.OpenComponent<Shared.Components.Dataset.UploadStepper.ProcessingStepView>(0);
				builder.AddComponentParameter(1, "Message", CurrentLoadingStatus);
				builder.AddComponentParameter(2, "StepIndex", 3);
				builder.AddComponentParameter(3, "ShowCancel", false);
				builder.CloseComponent();
			}
			else if (ShowEnrichmentStep)
			{
				builder.OpenComponent<Shared.Components.Dataset.UploadStepper.EnrichmentStepView>(4);
				builder.AddComponentParameter(5, "Blocks", EnrichmentBlocks);
				builder.AddComponentParameter(6, "ShowCancel", false);
				builder.CloseComponent();
			}
			else if (ShowConfigurationStep)
			{
				// The wizard is wrapped in a full-size container and told to render inline; the
				// overlay branch omits both.
				builder.OpenElement(7, "div");
				builder.AddAttribute(8, "class", "tw-w-full tw-h-full tw-overflow-hidden");
				builder.OpenComponent<Wizard.DatasetWizard>(9);
				builder.AddComponentParameter(10, "DatasetId", PendingDatasetId);
				builder.AddComponentParameter(11, "DatasetName", Results?.DatasetName);
				builder.AddComponentParameter(12, "EnrichmentId", PendingEnrichmentId);
				builder.AddComponentParameter(13, "CaseCount", PendingCaseCount);
				builder.AddComponentParameter(14, "EventCount", PendingEventCount);
				builder.AddComponentParameter(15, "WarningMessages", Results?.WarningMessageList ?? new List<string>());
				builder.AddComponentParameter(16, "UseParentProgress", true);
				builder.AddComponentParameter(17, "RenderInline", true);
				builder.AddComponentParameter(18, "OnReady", EventCallback.Factory.Create(this, HandleWizardReady));
				builder.AddComponentParameter(19, "OnStatusChange", EventCallback.Factory.Create<string>(this, HandleWizardStatusChange));
				builder.AddComponentParameter(20, "OnContinue", EventCallback.Factory.Create<DatasetConfigurationResult>(this, HandleConfigurationComplete));
				builder.AddComponentParameter(21, "OnCancel", EventCallback.Factory.Create(this, HandleConfigurationCancel));
				builder.AddComponentParameter(22, "OnStepperStepChange", EventCallback.Factory.Create<Shared.Components.Dataset.UploadStepper.UploadStepName>(this, OnStepperStepChange));
				builder.CloseComponent();
				builder.CloseElement();
			}
			else if (UploadResultDialogVisible)
			{
				builder.OpenComponent<DataGrid.UploadResultDialog>(23);
				builder.AddComponentParameter(24, "Results", Results);
				builder.AddComponentParameter(25, "IsReUpload", IsUpdateDataset);
				// Closing here only hides the dialog; the upload continues only through
				// OnContinueDatasetUpload.
				builder.AddComponentParameter(26, "OnClose", EventCallback.Factory.Create(this, () => { UploadResultDialogVisible = false; }));
				builder.AddComponentParameter(27, "OnNavigateClose", EventCallback.Factory.Create(this, HandleNavigationClose));
				builder.AddComponentParameter(28, "OnContinueDatasetUpload", EventCallback.Factory.Create(this, HandleContinueDatasetUpload));
				builder.CloseComponent();
			}
		}
		else
		{
			// In overlay mode each flag is checked on its own, so several dialogs can render at
			// once, such as the progress overlay stacked over the wizard.
			if (ShowProgressDialog)
			{
				builder.OpenComponent<valdetor.Super.Components.Status.SuperProgressComponent>(29);
				builder.AddComponentParameter(30, "CurrentLoadingStatus", CurrentLoadingStatus);
				builder.CloseComponent();
			}

			if (ShowEnrichmentStep)
			{
				builder.OpenComponent<Shared.Components.Dataset.UploadStepper.EnrichmentStepView>(31);
				builder.AddComponentParameter(32, "Blocks", EnrichmentBlocks);
				builder.AddComponentParameter(33, "ShowCancel", false);
				builder.CloseComponent();
			}

			if (UploadResultDialogVisible)
			{
				builder.OpenComponent<DataGrid.UploadResultDialog>(34);
				builder.AddComponentParameter(35, "Results", Results);
				builder.AddComponentParameter(36, "IsReUpload", IsUpdateDataset);
				builder.AddComponentParameter(37, "OnClose", EventCallback.Factory.Create(this, () => { UploadResultDialogVisible = false; }));
				builder.AddComponentParameter(38, "OnNavigateClose", EventCallback.Factory.Create(this, HandleNavigationClose));
				builder.AddComponentParameter(39, "OnContinueDatasetUpload", EventCallback.Factory.Create(this, HandleContinueDatasetUpload));
				builder.CloseComponent();
			}

			if (ShowConfigurationStep)
			{
				builder.OpenComponent<Wizard.DatasetWizard>(40);
				builder.AddComponentParameter(41, "DatasetId", PendingDatasetId);
				builder.AddComponentParameter(42, "DatasetName", Results?.DatasetName);
				builder.AddComponentParameter(43, "EnrichmentId", PendingEnrichmentId);
				builder.AddComponentParameter(44, "CaseCount", PendingCaseCount);
				builder.AddComponentParameter(45, "EventCount", PendingEventCount);
				builder.AddComponentParameter(46, "WarningMessages", Results?.WarningMessageList ?? new List<string>());
				builder.AddComponentParameter(47, "UseParentProgress", true);
				builder.AddComponentParameter(48, "OnReady", EventCallback.Factory.Create(this, HandleWizardReady));
				builder.AddComponentParameter(49, "OnStatusChange", EventCallback.Factory.Create<string>(this, HandleWizardStatusChange));
				builder.AddComponentParameter(50, "OnContinue", EventCallback.Factory.Create<DatasetConfigurationResult>(this, HandleConfigurationComplete));
				builder.AddComponentParameter(51, "OnCancel", EventCallback.Factory.Create(this, HandleConfigurationCancel));
				builder.AddComponentParameter(52, "OnStepperStepChange", EventCallback.Factory.Create<Shared.Components.Dataset.UploadStepper.UploadStepName>(this, OnStepperStepChange));
				builder.CloseComponent();
			}
		}

		// The health check and cohort preview views render in both modes, after the mode-specific
		// views.
		if (ShowHealthCheckStep)
		{
			builder.OpenComponent<Shared.Components.SubProcessDetection.LogHealthCheckDialog>(53);
			builder.AddComponentParameter(54, "TenantId", HealthCheckTenantId);
			builder.AddComponentParameter(55, "ProjectId", HealthCheckProjectId);
			builder.AddComponentParameter(56, "DatasetId", HealthCheckDatasetId);
			builder.AddComponentParameter(57, "OnClose", EventCallback.Factory.Create(this, HandleHealthCheckClose));
			builder.AddComponentParameter(58, "OnPreviewSplit", EventCallback.Factory.Create<Services.SubProcessDetection.HealthFinding>(this, HandlePreviewSplit));
			builder.CloseComponent();
		}

		// This needs both the flag and a selected finding. HandleCohortPreviewClose and
		// HandleCohortApplied clear the finding together with the flag.
		if (ShowCohortPreviewStep && SelectedFindingForPreview != null)
		{
			Guid? createdBy = ApplicationState.GetCurrentUserId();

			builder.OpenComponent<Shared.Components.SubProcessDetection.CohortPreviewDialog>(59);
			builder.AddComponentParameter(60, "Finding", SelectedFindingForPreview);
			builder.AddComponentParameter(61, "SourceNotebookId", HealthCheckSourceNotebookId);
			builder.AddComponentParameter(62, "CreatedBy", createdBy);
			builder.AddComponentParameter(63, "OnClose", EventCallback.Factory.Create(this, HandleCohortPreviewClose));
			builder.AddComponentParameter(64, "OnApplied", EventCallback.Factory.Create<IReadOnlyList<Guid>>(this, HandleCohortApplied));
			builder.CloseComponent();
		}
	}
}
