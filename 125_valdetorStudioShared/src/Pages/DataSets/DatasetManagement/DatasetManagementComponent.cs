#region

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Actions;
using valdetor.Blazor.Configuration;
using valdetor.Blazor.SimpleComponents.Uploader;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Super.Components.Toast;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.CoPilot;
using valdetor.Studio.CoPilot.Services;
using valdetor.Studio.ExportData;
using valdetor.Studio.Helpers;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Shared.Pages.Dataset;
using valdetor.Studio.SettingService;
using valdetor.Studio.TenantCache;
using valdetor.Studio.Types;
using valdetor.Engine.Blocks;
using valdetor.Engine.Enrichment;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Llm;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Project;
using valdetor.Engine.Storage;
using valdetor.Shared;
using valdetor.Shared.Events;
using valdetor.Shared.Models;
using valdetor.Shared.Services;
using valdetor.Studio.DatasetPipelines;
using Newtonsoft.Json;
using Action = System.Action;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.Http;
using Serilog.Parsing;
using System.Security.Claims;
using valdetor.SolutionIO;
using valdetor.SolutionIO.Helpers;
using valdetor.SuperLogging;

using Microsoft.Extensions.Configuration;
using valdetor.Engine;

#endregion

namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement
	{
	[Authorize (Policy = "DatasetsManagePolicy")]
	[Route("/manage-datasets")]
	public partial class DatasetManagementComponent  : ComponentBase, IDisposable
		{
		[Inject]
		public required IStringLocalizer<SharedResources> L { get; set; }

		[Inject]
		public required DatasetService DatasetService { get; set; }

		[Inject]
		public required EnrichmentService EnrichmentService { get; set; }

		[Inject]
		public required ValdetorDbService DbService { get; set; }

		[Inject]
		public required ILogger<DatasetManagementComponent> Log { get; set; }

		[Inject]
		public required NavigationManager NavManager { get; set; }

		[Inject]
		public required MessageService MessageService { get; set; }

		[Inject]
		public required ActionLogScopedService ActionLogScoped { get; set; }

		[CascadingParameter]
		public required ValdetorApplicationState ApplicationState { get; set; }

		[Inject]
		public required valdetor.ComponentBus.ISessionBus SessionBus { get; set; }
		[Inject]
		public required Studio.ExportData.ExportDataService ExportDataService { get; set; }

		[Inject]
		public required InvestigationService InvestigationService { get; set; }

		[Inject]
		public required ICopilotServiceFactory CopilotServiceFactory { get; set; }

		[Inject]
		public required UploadTimingLogger TimingLogger { get; set; }

		[SupplyParameterFromQuery]
		public Guid? ProjectId { get; set; }

		List<TblDataset> Data { get; set; }

		public jalleTia.DatasetPipelineIO PipelineIO { get; private set; }

		bool DeleteDatasetDialogVisible { get; set; }
		bool EditDatasetDialogVisible { get; set; }

		bool DownloadDatasetDialogVisible { get; set; }

		TblDataset DatasetToBeDeleted { get; set; }

		TblDataset DatasetToBeEdited { get; set; }

		TblDataset DatasetToBeDownloaded { get; set; }
		bool DownloadDatasetAnonymize { get; set; } = false;

		/// <summary>
		/// Set of column names selected for anonymization when downloading a dataset
		/// </summary>
		HashSet<string> DownloadDatasetColumnsToAnonymize { get; set; } = new HashSet<string>();

		/// <summary>
		/// Column names for the dataset being downloaded (loaded from cached enriched datasource)
		/// </summary>
		IEnumerable<string> DownloadDatasetColumnNames { get; set; }

		TblDataset InfoDataset { get; set; }

		/// <summary>
		/// Determines if the additional information panel is visible
		/// </summary>
		public bool ShowDatasetInfoDialogVisible { get; set; }

		/// <summary>
		/// The current dataset that the user has confirmed, this is updated when a dataset is downloaded, a lean is selected, or when Base Knowledge is generated
		/// </summary>
		public TblDataset CurrentDataset { get; private set; }

		/// <summary>
		/// If the project dialog is visible
		/// </summary>
		public bool ProjectSelectorDialogVisible { get; private set; }
		public bool DatasetLoaderDialogVisible { get; private set; }

		public bool ShowDatasetHistoryDialog { get; private set; }

		/// <summary>
		/// Determines if the dataset upload dialog is visible
		/// </summary>
		public bool DatasetUploaderVisible { get; private set; }

		public string CurrentLoadingStatus { get; private set; } = "";

		/// <summary>
		/// The directory path to where the uploaded files will be saved to.
		/// </summary>
		public string FilePath { get; private set; }

		public string OriginalFileName { get; private set; }

		/// <summary>
		/// Determines if the progress dialog for uploading will be available.
		/// </summary>
		public bool ShowProgressDialog { get; private set; }

		public bool CSVSettingVisible { get; private set; }

		/// <summary>
		/// Determines if the processing dialog for uploading will be available.
		/// </summary>
		public bool ShowProcessingDialog { get; private set; }

		public string BaseFilePath { get; private set; }

		public bool GridLoading { get; private set; }

		public ValdetorDropdown ValdetorDropdownReference { get; set; }

		/// <summary>
		/// Contains the loaded logs of valdetor Studio, with the dataset ID as the unique key
		/// </summary>
		public List<KeyValuePair<Guid, SuperLog>> LoadedLogs { get; private set; }

		/// <summary>
		/// Contains the name of loaded datasets
		/// </summary>
		public List<string> LoadedDatasets { get; set; }

		public bool ShowDatasetInvestigationDialogVisible { get; set; }

		/// <summary>
		/// From the result of converting from non valdetor logs to native valdetor logs
		/// </summary>
		public LogCreationResult ConvertedLogResults { get; private set; }

		/// <summary>
		/// Determines if the dataset upload dialog is visible
		/// </summary>
		public bool ShowDatasetUploadDialog { get; private set; }

		/// <summary>
		/// Determines if it is an update to the dataset being used
		/// </summary>
		public bool IsUpdateDataset { get; private set; } = false;

		/// <summary>
		/// The CSV settings file used to generate or define how the tblDataset will parse the csv.
		/// </summary>
		public CsvFileSettings CsvFileSettings { get; private set; }

		public CsvFileEncodingEtc CSVEncodingSetting { get; private set; }

		/// <summary>
		/// Contains the results of detecting the comma separator, new line, detecting encoding, and the columns and if it requires data conversion.
		/// </summary>
		public DetectColumnsResult DetectColumnResult { get; private set; }

		/// <summary>
		/// The csv helper that will using many of the functions for determing what kind of values it will use.
		/// </summary>
		public CsvHelper DatasetCsvHelper { get; private set; } = null;

		/// <summary>
		/// The dataset to update
		/// </summary>
		public TblDataset DatasetToUpdate { get; private set; }

		public SimpleFileInput CSVFileUploaderRef { get; set; }

		public SimpleFileInput XESFileUploaderRef { get; set; }

		public SimpleFileInput BinaryFileUploaderRef { get; set; }

		/// <summary>
		/// Null means the datasets have not been loaded yet, so only a loaded, empty list counts as
		/// having no datasets.
		/// </summary>
		bool NoDataSets => Data == null ? false : Data.Count == 0;

		/// <summary>
		/// Contains the dataset being exported.
		/// </summary>
		public TblDataset DatasetToExport {get; private set;}

		/// <summary>
		/// Determines if the export dataset dialog is visible.
		/// </summary>
		public bool ExportDatasetDialog {get; private set;}

		/// <summary>
		/// Determines if the recreate base knowledge 4 options dialog is visible.
		/// </summary>
		public bool ShowRecreateBaseKnowledgeDialog { get; private set; }

		/// <summary>
		/// Contains the dataset for which to recreate base knowledge.
		/// </summary>
		public TblDataset DatasetToRecreateBaseKnowledge { get; private set; }

		/// <summary>
		/// Determines if the synthetic data generation dialog is visible.
		/// </summary>
		public bool GenerateSyntheticDataDialogVisible { get; private set; }

		/// <summary>
		/// Contains the dataset for which to generate synthetic data.
		/// </summary>
		public TblDataset DatasetForSyntheticGeneration { get; private set; }

		/// <summary>
		/// Determines if the dataset wizard dialog is visible.
		/// </summary>
		public bool DatasetWizardDialogVisible { get; private set; }

		/// <summary>
		/// Contains the dataset for the wizard.
		/// </summary>
		public TblDataset DatasetForWizard { get; private set; }

		/// <summary>
		/// Contains the enrichment ID that was just created (for wizard handoff).
		/// </summary>
		public Guid WizardEnrichmentId { get; private set; }

		/// <summary>
		/// Indicates wizard is applying changes.
		/// </summary>
		public bool WizardApplyingChanges { get; private set; }

		/// <summary>
		/// Indicates if an upload operation is currently in progress
		/// </summary>
		public bool IsUploadInProgress => UploadStepper.IsActive;

		/// <summary>
		/// Triggers the file upload dialog
		/// </summary>
		private async Task TriggerCSVUpload()
			{
			// Resetting update mode makes the next CSV upload count as a new dataset rather than
			// an update of an earlier DatasetToUpdate.
			IsUpdateDataset = false;
			DatasetToUpdate = null;
			// No click is triggered when the file input has not been rendered yet.
			if (CSVFileUploaderRef != null)
				{
				await CSVFileUploaderRef.TriggerClick();
				}
			}

		protected override void OnInitialized ()
			{
			try
				{
				// Without a tenant, this method returns early and leaves BaseFilePath and
				// PipelineIO null.
				var tenantName = ApplicationState.ApplicationStateContainer?.CurrentTenant?.Name;
				if (string.IsNullOrEmpty(tenantName))
					return;

				BaseFilePath = TenantStorageDirectory.GetTenantTempDirectory(tenantName);
				// A null path throws here and is reported through the catch below, so PipelineIO
				// is then not created.
				ArgumentNullException.ThrowIfNull(BaseFilePath, nameof(BaseFilePath));
				if (!Directory.Exists(BaseFilePath))
					{
					Directory.CreateDirectory(BaseFilePath);
					}

				PipelineIO = new jalleTia.DatasetPipelineIO (DbService.Database);
				}
			catch (Exception exec)
				{
				MessageService.ShowError(exec);
				}
			}

		private async Task LoadData()
			{
			try
				{
				// A missing tenant or project is only logged as a warning. Data is left untouched
				// and no error is shown.
				if (!ApplicationState.HasTenant())
					{
					MessageService.LogWarning ("No tenant loaded - DatasetManagementComponent LoadData");
					return;
					}
				if (!ApplicationState.HasProject())
					{
					MessageService.LogWarning ("No project loaded - DatasetManagementComponent LoadData");
					return;
					}

				GridLoading = true;
				// The one-millisecond delay yields control so the spinner can render before the
				// synchronous dataset query runs.
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);

				var projectId = ApplicationState.GetCurrentProjectId ();

				Data = DatasetService.GetAllDatasetsByProjectId(projectId);
				// for alpha numeric sorting
				if (Data != null)
					{
					List<TblDataset> tmp = new List<TblDataset> ();
					// OrderBy uses the default string comparer, which is culture-sensitive. A null
					// DatasetName sorts first, and equal names keep the order returned by the
					// service.
					tmp.AddRange (Data.OrderBy (x => x.DatasetName));

					Data = tmp;

					// This runs only when the service returned a list. On a null result,
					// LoadedDatasets keeps whatever it held before.
					SetLoadedDatasets ();
					}

				GridLoading = false;
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
				}
			catch (Exception exec)
				{
				// GridLoading is reset here so that a failed load does not leave the grid spinner
				// showing.
				GridLoading = false;
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);

				MessageService.ShowError(exec);
				}
			}

		/// <summary>
		/// Gets a user friendly name to display for the sources setting
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		private string GetSourceName (string source)
			{
			// Only the exact, case-sensitive value "Pipeline" counts as enriched. Any other value,
			// including null, shows as an original dataset.
			if (source == "Pipeline")
				return "Enriched Dataset";

			return "Original Dataset";
			}

		/// <summary>
		/// Checks to see if the dataset is loaded
		/// </summary>
		/// <param name="dataset"></param>
		/// <returns></returns>
		private bool IsDatasetLoaded (TblDataset dataset)
			{
			// Before SetLoadedDatasets has run, every dataset reports as not loaded.
			if (LoadedDatasets != null)
				{
				var name = dataset.DatasetName;
				// Matching is by name, while LoadedLogs is keyed by dataset id. If two datasets
				// share a name and one of them is loaded, both show as loaded.
				if (LoadedDatasets.Contains (name))
					return true;
				}

			return false;
			}

		/// <summary>
		/// Sets the LoadedDataset
		/// </summary>
		private void SetLoadedDatasets ()
			{
			LoadedLogs = ValdetorCache.GetLoadedLogs (ApplicationState.GetCurrentTenantName());
			LoadedDatasets = new List<string> ();
			if (LoadedLogs != null)
				{
				if (Data != null)
					{
					foreach (var item in LoadedLogs)
						{
						// Loaded logs whose id matches no dataset of the current project are
						// skipped. Datasets in other projects therefore never appear in
						// LoadedDatasets.
						var dataset = Data.FirstOrDefault (d => d.DatasetId.Equals (item.Key));
						if (dataset != null)
							{
							LoadedDatasets.Add (dataset.DatasetName);
							}
						}
					}
				}
			}


		private async Task HandleOnDownloadDialogUpdate()
			{
			try
				{
				// The action log starts before the null check. A missing dataset is therefore
				// logged with a null id and name, and only a completed download records a success
				// outcome.
				var actionItems = ActionLogScoped.StartLogAction(
						activityName: "Download",
						activityDetails: "DatasetManagementComponent.HandleOnDownloadDialogUpdate",
						entityType: "Dataset",
						entityId: DatasetToBeDownloaded?.DatasetId,
						entityName: DatasetToBeDownloaded?.DatasetName);

				ArgumentNullException.ThrowIfNull(DatasetToBeDownloaded, nameof(DatasetToBeDownloaded));

				await DownloadDataset (DatasetToBeDownloaded);

				// Close the dialog
				DownloadDatasetDialogVisible = false;
				// On failure, the dialog stays open and DatasetToBeDownloaded is kept, because the
				// catch clears neither.
				DatasetToBeDownloaded = null;
				ActionLogScoped.OutcomeSuccess(actionItems);
				}
			catch (Exception exec)
				{
				MessageService.ShowError(exec);
				}
			}

		/// <summary>
		/// Cancelling clears the selected dataset as well as hiding the dialog, so a later confirm
		/// cannot act on a stale selection.
		/// </summary>
		private void HandleOnDownloadDialogCancel ()
			{
			DatasetToBeDownloaded = null;
			DownloadDatasetDialogVisible = false;
			}

		private void ShowAdditionDatasetInfo(TblDataset dataset)
			{
			InfoDataset = dataset;
			ShowDatasetInfoDialogVisible = true;
			}


		/// <summary>
		/// Creates an enriched dataset - option 4 of the new workflow.
		/// Opens the Dataset Wizard after successful creation.
		/// </summary>
		/// <param name="dataset">The original dataset</param>
		private async Task CreateEnrichedDataset (TblDataset dataset)
			{
			try
				{
				// Desktop runs the pipeline through its own path.
				if (CyraNexStaticInfo.IsDesktop)
					{
					await RunDesktopPipeline (dataset);
					return;
					}

				if ((DbService == null) || (DbService.Database == null))
					{
					MessageService.ShowError("Database Service is not available.");
					return;
					}

				// A new DatasetPipelineIO is built here instead of using PipelineIO, which stays
				// null when OnInitialized found no tenant.
				var pipelineIO = new jalleTia.DatasetPipelineIO(DbService.Database);

				SessionBus.Publish(new LoadingEvent { IsLoading = true, Message = "Creating Enriched Dataset" });
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);

				// Create and run the pipeline inline (without RapidConnect)
				var result = await pipelineIO.CreateAndRunPipelineInline(dataset.DatasetId, ApplicationState.GetCurrentUserId());

				// The indicator is cleared before the result is inspected, so it is hidden on both
				// success and failure.
				SessionBus.Publish (new LoadingEvent { IsLoading = false });
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);

				if (result.Success)
					{
					// Reload datasets to show the new enriched dataset
					await LoadData();

					// Open the Dataset Wizard for the newly created pipeline
					if (result.Pipeline != null)
						{
						// If the target dataset is not in the reloaded list, a success message is
						// shown instead of opening the wizard.
						var enrichedDataset = Data?.FirstOrDefault(d => d.DatasetId == result.Pipeline.TargetDatasetId);
						if (enrichedDataset != null)
							{
							DatasetForWizard = enrichedDataset;
							WizardEnrichmentId = result.Pipeline.EnrichmentId;
							DatasetWizardDialogVisible = true;
							await InvokeAsync(StateHasChanged);
							}
						else
							{
							// Dataset not found in Data - show success message
							MessageService.ShowSuccess("Enriched Dataset Created Successfully.");
							}
						}
					else
						{
						// Pipeline is null - show success message
						MessageService.ShowSuccess("Enriched Dataset Created Successfully.");
						}
					}
				else
					{
					MessageService.ShowError($"Failed to create enriched dataset: {result.ErrorMessage}");
					}
				}
			catch (Exception exec)
				{
				SessionBus.Publish (new LoadingEvent { IsLoading = false });
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
				MessageService.ShowError(exec);
				}
			}

		/// <summary>
		/// Desktop pipeline execution path. Creates the pipeline structure, runs it and
		/// opens the wizard on the enriched dataset.
		/// </summary>
		private async Task RunDesktopPipeline(TblDataset dataset)
			{
			if ((DbService == null) || (DbService.Database == null))
				{
				MessageService.ShowError("Database Service is not available.");
				return;
				}

			try
				{
				// 1) Create pipeline structure.
				var pipelineIO = new jalleTia.DatasetPipelineIO(DbService.Database);
				var createResult = pipelineIO.CreatePipelineStructure(dataset.DatasetId, ApplicationState.GetCurrentUserId());
				// All three conditions must hold before continuing. If the result has no message,
				// a generic one is shown.
				if (createResult.HasError || !createResult.Success || createResult.Pipeline == null)
					{
					MessageService.ShowError(createResult.ErrorMessage ?? "Failed to create pipeline.");
					return;
					}

				var pipeline = createResult.Pipeline;

				// 2) Execute the pipeline.
				SessionBus.Publish(new LoadingEvent { IsLoading = true, Message = "Executing Pipeline" });
				await Task.Delay (1);
				await InvokeAsync(StateHasChanged);

				// A null service is passed on to RunPipeLine when the factory fails or throws. The
				// failure is only logged as a warning and does not stop the run.
				ILLMService llmService = null;
				try
					{
					var serviceResult = await CopilotServiceFactory.CreateServiceAsync(ApplicationState.GetCurrentTenantId());
					if (serviceResult.Success)
						{
						llmService = serviceResult.Service;
						}
					else
						{
						Log.LogWarning("LLM service not available for enrichment: {Error}", serviceResult.ErrorMessage);
						}
					}
				catch (Exception llmEx)
					{
					Log.LogWarning(llmEx, "LLM service initialization failed - AI enrichments will use fallback");
					}

				Studio.DatasetPipelines.PipelineRunResult runResult =
					await DatasetPipelineHelper.RunPipeLine(
						DbService.Database, pipeline.DatasetPipelineId, Guid.NewGuid(), llmService);

				if (runResult.Success)
					{
					// Order matters here. The cache and the project are reloaded before LoadData,
					// so SetLoadedDatasets reads the cache after the target dataset's reload. The
					// loading indicator is cleared before the grid reload rather than after it.
					await ValdetorCache.ReloadDataset(
						ApplicationState.GetCurrentUserId(), ApplicationState.GetCurrentRoleName(), pipeline.TargetDatasetId);
					await ApplicationState.ReloadCurrentProject();
					SessionBus.Publish(new LoadingEvent { IsLoading = false });
					await Task.Delay(1);
					await InvokeAsync(StateHasChanged);
					await LoadData();

					// Two BaseKnowledgeInvalidatedEvent messages go out for one successful run.
					// This one always carries "Enrichment Completed". A second one carrying
					// "Enrichment Updated" follows the EnrichmentUpdatedEvent, but only if the
					// target dataset is found in Data. Subscribers must tolerate receiving both.
					Log.LogInformation ("Publishing BaseKnowledgeInvalidatedEvent for enriched dataset (ID: {DatasetId})", pipeline.TargetDatasetId);
					SessionBus.Publish (new BaseKnowledgeInvalidatedEvent
					{
						DatasetId = pipeline.TargetDatasetId,
						EnrichmentId = pipeline.EnrichmentId,
						Reason = "Enrichment Completed",
					});

					// Open the wizard on the enriched dataset so the user can add more blocks
					var enrichedDataset = Data?.FirstOrDefault(d => d.DatasetId == pipeline.TargetDatasetId);
					if (enrichedDataset != null)
						{
						DatasetForWizard = enrichedDataset;
						WizardEnrichmentId = pipeline.EnrichmentId;
						DatasetWizardDialogVisible = true;
						await InvokeAsync(StateHasChanged);
						}
					else
						{
						MessageService.ShowToast(new ToastMessage { Content = "Enriched Dataset Created", Type = EToastType.Success });
						}
					}
				else
					{
					SessionBus.Publish(new LoadingEvent { IsLoading = false });
					await Task.Delay (1);
					await InvokeAsync(StateHasChanged);
					MessageService.ShowError($"Error Running Pipeline: {runResult.ErrorMessage}");
					return;
					}

				// This is reached only when the run succeeded, because the failure branch returns.
				// It fires after the wizard may already be open on the enriched dataset.
				SessionBus.Publish (new EnrichmentUpdatedEvent { EnrichmentId = pipeline.EnrichmentId });

				var ds = Data?.FirstOrDefault(d => d.DatasetId == pipeline.TargetDatasetId);
				if (ds != null)
					{
					Log.LogInformation ("Publishing BaseKnowledgeInvalidatedEvent after enrichment update for dataset '{DatasetName}'", ds.DatasetName);
					SessionBus.Publish (new BaseKnowledgeInvalidatedEvent
					{
						DatasetId = ds.DatasetId,
						EnrichmentId = pipeline.EnrichmentId,
						Reason = "Enrichment Updated",
					});
					}
				}
			catch (Exception ex)
				{
				SessionBus.Publish (new LoadingEvent { IsLoading = false });
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
				MessageService.ShowError(ex);
				}
			}

		/// <summary>
		/// Generates base knowledge (investigation with DataView and Analysis notebooks) for a dataset.
		/// </summary>
		private async Task GenerateBaseKnowledge(TblDataset dataset)
			{
			try
				{
				Log.LogInformation("Starting base knowledge generation for dataset '{DatasetName}' (ID: {DatasetId})", dataset.DatasetName, dataset.DatasetId);

				// Show loading indicator
				SessionBus.Publish(new LoadingEvent { IsLoading = true, Message = "Creating Base Knowledge Investigation..." });
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);

				// Get current project and user from app state
				var projectId = ApplicationState.GetCurrentProjectId ();
				var userId = ApplicationState.GetCurrentUserId();

				// Create InvestigationIO instance
				var investigationIO = new InvestigationIO(projectId, DbService.Database);

				// Create the base knowledge investigation
				var investigationId = investigationIO.CreateBaseKnowledgeInvestigation(projectId, dataset.DatasetId, dataset.DatasetName, userId);

				// Guid.Empty is treated as the failure result of CreateBaseKnowledgeInvestigation.
				if (investigationId == Guid.Empty)
					{
					Log.LogError("Failed to create base knowledge investigation for dataset '{DatasetName}'", dataset.DatasetName);
					// Every early exit clears the loading indicator before showing its error, so
					// the overlay never stays up after a failure.
					SessionBus.Publish(new LoadingEvent { IsLoading = false });
					await Task.Delay(1);
					await InvokeAsync(StateHasChanged);
					MessageService.ShowError("Failed to create base knowledge investigation. Check logs for details.");
					return;
					}

				// Load the investigation into memory and add it to the current project
				var log = await ValdetorCache.GetOrLoadLogAsync(dataset);
				if (log == null)
					{
					Log.LogError("Failed to load event log for dataset '{DatasetName}' (ID: {DatasetId})", dataset.DatasetName, dataset.DatasetId);
					SessionBus.Publish(new LoadingEvent { IsLoading = false });
					await Task.Delay(1);
					await InvokeAsync(StateHasChanged);
					MessageService.ShowError("Failed to load dataset. Check logs for details.");
					return;
					}

				var investigation = investigationIO.LoadInvestigation(projectId, investigationId, log);
				if (investigation == null)
					{
					Log.LogError("Failed to load investigation '{InvestigationId}' into memory", investigationId);
					SessionBus.Publish(new LoadingEvent { IsLoading = false });
					await Task.Delay(1);
					await InvokeAsync(StateHasChanged);
					MessageService.ShowError("Failed to load investigation. Check logs for details.");
					return;
					}

				// Add investigation to current project
				var project = ApplicationState.GetCurrentProject();
				// Adding is keyed on InvestigationId, so repeating the generation for an id the
				// project already holds does not add it twice.
				var existing = project.Investigations.FirstOrDefault(i => i.InvestigationId == investigation.InvestigationId);
				if (existing == null)
					{
					project.AddInvestigation(investigation);
					Log.LogInformation("Investigation '{InvestigationName}' (ID: {InvestigationId}) added to project with {NotebookCount} notebooks", investigation.Name, investigation.InvestigationId, investigation.NotebookList.Count);
					}
				else
					{
					Log.LogInformation("Investigation '{InvestigationName}' (ID: {InvestigationId}) already exists in project", investigation.Name, investigation.InvestigationId);
					}

				// Success - hide the loading indicator
				SessionBus.Publish (new LoadingEvent { IsLoading = false });
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);

				MessageService.ShowToast(new ToastMessage
					{
					Title = "Base Knowledge Created",
					Content = $"Investigation '{investigation.Name}' created with {investigation.NotebookList.Count} analysis notebooks.",
					Type = EToastType.Success,
				});

				Log.LogInformation("Base knowledge generation completed successfully for dataset '{DatasetName}'", dataset.DatasetName);
				}
			catch (Exception exec)
				{
				Log.LogError(exec, "Error creating base knowledge investigation for dataset '{DatasetName}' (ID: {DatasetId})", dataset.DatasetName, dataset.DatasetId);
				SessionBus.Publish (new LoadingEvent { IsLoading = false });
				await Task.Delay(1);
				await InvokeAsync(StateHasChanged);
				// The user sees only a generic message. The exception details go to the log alone.
				MessageService.ShowError("Failed to create base knowledge investigation. Check logs for details.");
				}
			}

		/// <summary>
		/// Opens the Dataset Wizard to edit base knowledge enrichments.
		/// </summary>
		/// <param name="dataset">The dataset to edit.</param>
		private async Task HandleEditBaseKnowledge(TblDataset dataset)
			{
			try
				{
				// Desktop: open the wizard on the dataset's most recent enrichment.
				if (CyraNexStaticInfo.IsDesktop)
					{
					var enrichments = await EnrichmentService.GetEnrichmentsByTargetDatasetId (dataset.DatasetId);
					// The most recent enrichment is chosen by Timestamp. A null or empty list
					// resets WizardEnrichmentId to Guid.Empty, so an id from an earlier wizard is
					// not reused on desktop.
					var latest = enrichments?.OrderByDescending(e => e.Timestamp).FirstOrDefault();
					if (latest != null)
						{
						WizardEnrichmentId = latest.EnrichmentId;
						}
					else
						{
						WizardEnrichmentId = default;
						}
					DatasetForWizard = dataset;
					DatasetWizardDialogVisible = true;
					await InvokeAsync(StateHasChanged);
					}
				else
					{
					DatasetForWizard = dataset;
					DatasetWizardDialogVisible = true;
					}
				}
			catch (Exception exec)
				{
				Log.LogError (exec, "Error opening Dataset Wizard for dataset '{DatasetName}'", dataset.DatasetName);
				MessageService.ShowError($"Failed to open Dataset Wizard: {exec.Message}");
				}
			}

		/// <summary>
		/// This only records the target and shows the options dialog. Nothing is regenerated here.
		/// </summary>
		private void HandleRecreateBaseKnowledge(TblDataset dataset)
			{
			DatasetToRecreateBaseKnowledge = dataset;
			ShowRecreateBaseKnowledgeDialog = true;
			}
		}
	}
