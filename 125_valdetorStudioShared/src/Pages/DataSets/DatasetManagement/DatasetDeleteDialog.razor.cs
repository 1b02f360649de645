/*
 * Blazor dialog that loads one dataset, works out which pipelines, investigations, notebooks,
 * dashboard panels and dashboards depend on it, and deletes the dataset along with those
 * dependents once the user confirms. Initialization loads the dataset. The first render then
 * builds the related lists as a chain, with each list derived from the previous one.
 * HandleOnDeleteDataset checks AcceptedDelete and then runs ProcessDelete. ProcessDelete calls the
 * shared cascade-delete helper for the database and mirrors the removals in the in-memory project,
 * after which dangling panels are swept and OnDelete and OnClose are raised. Failures go to the
 * OnException callback rather than being rethrown, and Loading and CurrentLoadingStatus drive the
 * dialog's progress display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Studio.Datasets;
using valdetor.Studio.DatasetPipelines;
using jalleTia;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.SolutionIO;
using valdetor.SuperLogging;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement
{
    public partial class DatasetDeleteDialog : ComponentBase
    {
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Filled on first render by GetAllRelatedPipelines. It starts empty, so markup rendered
        /// before then lists no pipelines, and GetDisplayDatasetInvestigations only filters this
        /// list.
        /// </summary>
        List<DatasetPipeline> RelatedPipelines = new();

        /// <summary>
        /// Investigations whose DatasetId equals the TargetDatasetId of a related pipeline.
        /// ProcessDelete merges these with investigations that point straight at the dataset before
        /// removing them.
        /// </summary>
        List<ValdetorInvestigation> RelatedInvestigations = new();

        /// <summary>
        /// Flattened from the NotebookList of each related investigation. ProcessDelete walks each
        /// investigation's NotebookList itself and does not read this list.
        /// </summary>
        public List<valdetor.Engine.Blocks.ValdetorNotebook> RelatedNotebooks { get; private set; } = new();

        /// <summary>
        /// Panels of any project dashboard whose input block belongs to one of the related
        /// investigations.
        /// </summary>
        public List<valdetor.Engine.Blocks.DashboardPanelBase> RelatedDashboardPanels { get; private set; } = new();

        /// <summary>
        /// Only dashboards whose every panel is in RelatedDashboardPanels, excluding notebook
        /// dashboards. ProcessDelete deletes these whole.
        /// </summary>
        public List<valdetor.Engine.Blocks.ValdetorDashboard> RelatedDashboards { get; private set; } = new();

        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Must be set before initialization. When it is null, the ArgumentNullException raised in
        /// OnInitializedAsync is passed to OnException and Dataset stays null.
        /// </summary>
        [Parameter] public valdetor.DatabaseRepository.Models.TblDataset TargetDataset { get; set; }

        [Parameter] public EventCallback<Exception> OnException { get; set; }

        [Parameter] public EventCallback<valdetor.DatabaseRepository.Models.TblDataset> OnDelete { get; set; }

        [Parameter] public EventCallback OnClose { get; set; }

        [Inject] public required ValdetorDbService DbService { get; set; }

        [Inject] public required ActionLogScopedService ActionLogScoped { get; set; }

        [Inject] public required DatasetService DatasetService { get; set; }

        [Inject] public required valdetor.Studio.Shared.Services.InvestigationService InvestigationService { get; set; }

        [Inject] public required ILogger<DatasetDeleteDialog> Logger { get; set; }

        [Inject] public required MessageService MessageService { get; set; }

        [Inject] public required ClipboardService ClipboardService { get; set; }

        /// <summary>
        /// Built in OnInitializedAsync from DbService.Database. The pipeline lookups throw
        /// ArgumentNullException if they run before it is set.
        /// </summary>
        DatasetPipelineIO PipelineIO { get; set; }

        string DeleteDatasetWrittenConfirmationName { get; set; }

        /// <summary>
        /// Set at the start of initialization and cleared once the related lists are built. It is
        /// set again for the duration of a delete.
        /// </summary>
        bool Loading { get; set; }

        public string CurrentLoadingStatus { get; private set; }

        bool ShowDeletePipelineWarningDialog { get; set; } = false;

        bool DeletingDataset { get; set; } = false;

        public valdetor.Studio.Datasets.Dataset Dataset { get; private set; }

        /// <summary>
        /// The private setter leaves this component and its markup as the only place that can set
        /// it. HandleOnDeleteDataset refuses to proceed while it is false.
        /// </summary>
        public bool AcceptedDelete { get; private set; } = false;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                Loading = true;
                CurrentLoadingStatus = "Finding related datasets";
                // PipelineIO has to exist before the first render, because
                // GetRelatedPipelinesForDataset depends on it.
                PipelineIO = new DatasetPipelineIO(DbService.Database);

                var loader = new DatasetIO(DbService.Database);
                ArgumentNullException.ThrowIfNull(TargetDataset, nameof(TargetDataset));
                // Loads the full dataset model by id, including the RelatedDataset collection that
                // GetAllRelatedPipelines reads.
                Dataset = loader.LoadByDataset(TargetDataset.DatasetId);
            }
            catch (Exception ex)
            {
                await OnException.InvokeAsync(ex);
            }
        }

        /// <summary>
        /// The related entities are computed after the first render rather than during
        /// initialization, so the dialog first appears showing the loading status and then
        /// re-renders with the results.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // When initialization failed and Dataset is null, this throws and OnException
                    // is invoked again for this render.
                    ArgumentNullException.ThrowIfNull(Dataset, nameof(Dataset));
                    // The order matters: investigations come from pipelines, notebooks and panels
                    // come from investigations, and dashboards come from panels.
                    RelatedPipelines = GetAllRelatedPipelines(Dataset);
                    RelatedInvestigations = GetRelatedInvestigations(RelatedPipelines);

                    // get the data needed for related notebook, dashboards, and dashboard panels
                    RelatedNotebooks = GetRelatedNotebooks(RelatedInvestigations);
                    RelatedDashboardPanels = GetRelatedDashboardPanels(RelatedInvestigations);
                    RelatedDashboards = GetRelatedDashboards(RelatedDashboardPanels);

                    Loading = false;
                    CurrentLoadingStatus = null;
                    // Yields once, then queues StateHasChanged through InvokeAsync, because a
                    // change made in OnAfterRenderAsync does not re-render on its own.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception ex)
                {
                    await OnException.InvokeAsync(ex);
                }
            }
        }

        /// <summary>
        /// Returns an empty list for null input. Otherwise it concatenates the notebooks without
        /// de-duplicating them, so investigations with 2 and 3 notebooks give 5 entries.
        /// </summary>
        private List<ValdetorNotebook> GetRelatedNotebooks(List<ValdetorInvestigation> relatedInvestigations)
        {
            if (relatedInvestigations == null)
            {
                return new List<ValdetorNotebook>();
            }

            return relatedInvestigations.SelectMany(x => x.NotebookList).ToList();
        }

        /// <summary>
        /// Each distinct DashboardId is checked once, and ids not found in the project are skipped.
        /// Example: dashboard D has panels P1 and P2. If only P1 is related, the count is 1 against
        /// 2 and D is kept. If both are related, D is returned for deletion.
        /// </summary>
        private List<ValdetorDashboard> GetRelatedDashboards(List<DashboardPanelBase> relatedDashboardPanels)
        {
            if (relatedDashboardPanels == null)
            {
                return new List<ValdetorDashboard>();
            }

            var dashboardIds = relatedDashboardPanels.Select(x => x.DashboardId).Distinct();
            var dashboards = new List<ValdetorDashboard>();

            foreach (var id in dashboardIds)
            {
                var dashboard = ApplicationState.GetCurrentProject().FindDashboardById(id);
                if (dashboard != null)
                {
                    // Exclude notebook dashboards - they should only be deleted with their parent notebook
                    if (dashboard.IsNotebookDashboard)
                        continue;

                    // check if all the panels of the dashboard are in the list
                    var panels = relatedDashboardPanels.Where(p => p.DashboardId == id).ToList();
                    // Both conditions are needed: the counts must match, and every related panel
                    // must actually belong to this dashboard's DashboardPanels array. The input
                    // list is already de-duplicated by GetRelatedDashboardPanels, so repeated
                    // panels cannot inflate the count.
                    if (panels.Count == dashboard.DashboardPanels.Length
                        && panels.All(panel => dashboard.DashboardPanels.Contains(panel)))
                    {
                        dashboards.Add(dashboard);
                    }
                }
            }

            return dashboards;
        }

        /// <summary>
        /// When RelatedDataset has entries, only the pipelines of those related datasets are
        /// gathered, not the pipelines of the dataset itself. Otherwise the dataset's own pipelines
        /// are used.
        /// </summary>
        List<DatasetPipeline> GetAllRelatedPipelines(valdetor.Studio.Datasets.Dataset dataset)
        {
            ArgumentNullException.ThrowIfNull(dataset, nameof(dataset));

            var allPipelines = new List<DatasetPipeline>();

            // Check if this dataset has related datasets (parent-child relationship)
            if (dataset.RelatedDataset != null && dataset.RelatedDataset.Any())
            {
                // Multi-stage dataset: collect pipelines from all related datasets
                foreach (var relatedDataset in dataset.RelatedDataset)
                {
                    // Null entries in RelatedDataset are skipped instead of tripping the null
                    // check in GetRelatedPipelinesForDataset.
                    if (relatedDataset == null)
                        continue;

                    var relatedPipelines = GetRelatedPipelinesForDataset(relatedDataset);
                    if (relatedPipelines != null)
                    {
                        allPipelines.AddRange(relatedPipelines);
                    }
                }
            }
            else
            {
                // Single-stage dataset or no related datasets: use existing logic
                var pipelines = GetRelatedPipelinesForDataset(dataset);
                if (pipelines != null)
                {
                    allPipelines.AddRange(pipelines);
                }
            }

            // Remove duplicates based on DatasetPipelineId
            return allPipelines.DistinctBy(x => x.DatasetPipelineId).ToList();
        }

        /// <summary>
        /// Branches on the dataset kind. An enriched dataset yields a one-element list holding
        /// whatever GetDatasetPipeline returns for its id. Any other dataset yields the pipelines
        /// PipelineIO finds for it as an original dataset.
        /// </summary>
        List<DatasetPipeline> GetRelatedPipelinesForDataset(valdetor.Studio.Datasets.Dataset dataset)
        {
            ArgumentNullException.ThrowIfNull(dataset, nameof(dataset));
            ArgumentNullException.ThrowIfNull(PipelineIO, nameof(PipelineIO));

            if (dataset.IsEnrichedDataset())
            {
                var pipeline = PipelineIO.GetDatasetPipeline(dataset.DatasetId);
                return new List<DatasetPipeline> { pipeline };
            }

            return PipelineIO.GetDatasetPipelinesForOriginalDataset(dataset.DatasetId).ToList();
        }

        /// <summary>
        /// Filters RelatedPipelines down to those targeting the given dataset before resolving
        /// their investigations. It returns an empty list until the first render has filled
        /// RelatedPipelines.
        /// </summary>
        List<ValdetorInvestigation> GetDisplayDatasetInvestigations(valdetor.Studio.Datasets.Dataset dataset)
        {
            var displayPipelines = RelatedPipelines.Where(x => x.TargetDatasetId == dataset.DatasetId);
            return GetRelatedInvestigations(displayPipelines);
        }

        /// <summary>
        /// Matches each pipeline's TargetDatasetId against every project investigation's DatasetId.
        /// The results are de-duplicated by InvestigationId, so several pipelines targeting one
        /// dataset add its investigations only once. A null pipeline throws.
        /// </summary>
        List<ValdetorInvestigation> GetRelatedInvestigations(IEnumerable<DatasetPipeline> datasetPipelines)
        {
            var investigations = new List<ValdetorInvestigation>();
            foreach (var datasetPipeline in datasetPipelines)
            {
                ArgumentNullException.ThrowIfNull(datasetPipeline, nameof(datasetPipeline));

                var relatedInvestigations =
                    ApplicationState.GetCurrentProject().Investigations.Where(x => x.DatasetId == datasetPipeline.TargetDatasetId).ToList();
                investigations.AddRange(relatedInvestigations);
            }

            return investigations.DistinctBy(x => x.InvestigationId).ToList();
        }

        /// <summary>
        /// Works backwards from blocks. It collects every panel of every dashboard, resolves each
        /// non-empty InputBlockId to a project block, keeps the blocks whose Investigation is in
        /// the given set, and returns the panels fed by those blocks.
        /// </summary>
        List<DashboardPanelBase> GetRelatedDashboardPanels(IEnumerable<ValdetorInvestigation> investigations)
        {
            var project = ApplicationState.GetCurrentProject();
            var dashboardPanels = new List<DashboardPanelBase>();
            var allPanels = project.Dashboards.SelectMany(x => x.DashboardPanels);
            // Empty ids and unresolved blocks are dropped here. allPanels is a deferred query, so
            // it is enumerated again for every matching block in the loop below.
            var allBlocks = allPanels.Where(x => x.InputBlockId != Guid.Empty).Select(x => x.InputBlockId).Select(blockId => project.FindBlockById(blockId)).Where(block => block != null).Distinct().ToList();


            if (investigations == null)
            {
                investigations = Array.Empty<ValdetorInvestigation>();
            }

            // Investigations are matched with Contains, which uses the investigation type's
            // default equality. A null argument was replaced above, so an empty set yields no
            // panels.
            var investigationBlocks = allBlocks.Where(x => x?.Investigation != null && investigations.Contains(x.Investigation)).ToList();

            if (investigationBlocks != null)
            {
                foreach (var block in investigationBlocks)
                {
                    if (block != null)
                    {
                        var panelsForInvestigationBlocks = allPanels.Where(x => x.InputBlockId == block.BlockId);
                        dashboardPanels.AddRange(panelsForInvestigationBlocks);
                    }
                }

            }

            // Two blocks can feed the same panel, so duplicates are removed using the panel type's
            // default equality.
            dashboardPanels = dashboardPanels.Distinct().ToList();

            return dashboardPanels;
        }

        /// <summary>
        /// Only hides the pipeline warning and re-renders; nothing is deleted here.
        /// </summary>
        async Task HandleOnDeletePipelineConfirmed()
        {
            ShowDeletePipelineWarningDialog = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        async Task HandleOnDeleteDataset()
        {
            // The log entry opens before validation, and uses null-conditional access because
            // Dataset may be null. The not-accepted return below records neither a success nor an
            // error outcome.
            var actionItems = ActionLogScoped.StartLogAction(activityName: "Delete", activityDetails: $"{nameof(DatasetDeleteDialog)}.{nameof(HandleOnDeleteDataset)}", entityType: "Dataset", entityId: this.Dataset?.DatasetId, entityName: this.Dataset?.Name);
            try
            {
                ArgumentNullException.ThrowIfNull(Dataset, nameof(Dataset));

                if (AcceptedDelete == false)
                {
                    string msg = $"Please accept to delete dataset, '{Dataset.Name}'.";
                    MessageService.ShowError(msg);
                    return;
                }

                Loading = true;
                // The progress state is rendered before ProcessDelete starts, so the status text
                // is visible while the delete runs.
                CurrentLoadingStatus = "Deleting dataset and related entities.";
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // Throws InvalidOperationException when the cascade fails. The catch then resets
                // the loading state, and neither OnDelete nor OnClose is raised.
                await ProcessDelete();

                // Clean up dangling dashboard panels that may have been orphaned during delete
                // This prevents incorrect dashboard panel counts on the Investigations page
                RemoveDanglingDashboardPanels();

                Loading = false;
                CurrentLoadingStatus = null;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                // Hands the caller the original TargetDataset record, not the loaded Dataset
                // model.
                await OnDelete.InvokeAsync(TargetDataset);
                await HandleOnClose();

                // Success is recorded only after the OnDelete and OnClose callbacks return. An
                // exception thrown in either callback is logged as an error instead.
                ActionLogScoped.OutcomeSuccess(actionItems);
            }
            catch (Exception ex)
            {
                ActionLogScoped.OutcomeError(actionItems, ex);
                Loading = false;
                CurrentLoadingStatus = null;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                await OnException.InvokeAsync(ex);
            }
        }

        /// <summary>
        /// Removes dashboard panels that reference missing blocks.
        /// This cleanup runs after delete operations to ensure consistent dashboard panel counts.
        /// Errors are logged but do not propagate to avoid failing the delete operation.
        /// </summary>
        private void RemoveDanglingDashboardPanels()
        {
            try
            {
                // Cleanup runs on a new ValdetorDatabase instance, not on DbService.Database.
                var database = new ValdetorDatabase(null);
                var removedCount = database.CleanupScrtipts.RemoveDanglingDashboardPanels();
                // A count of zero logs nothing.
                if (removedCount > 0)
                {
                    valdetor.SuperLogging.Log.Information($"Removed {removedCount} dangling dashboard panels");
                }
            }
            catch (Exception ex)
            {
                // Log but don't fail the delete operation if cleanup fails
                valdetor.SuperLogging.Log.Error(ex, "Error running: RemoveDanglingDashboardPanels");
            }
        }

        /// <summary>
        /// The database cascade runs first. If it reports failure, the exception is thrown before
        /// any in-memory state changes, so the project stays as it was loaded.
        /// </summary>
        async Task ProcessDelete()
        {
            DeletingDataset = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            ArgumentNullException.ThrowIfNull(Dataset, nameof(Dataset));
            var tenant = ApplicationState.GetCurrentTenant();
            // The project is taken once and used both for the cascade call and for the in-memory
            // removals below.
            var project = ApplicationState.GetCurrentProject();

            // Use shared helper for complete cascade delete (dataset + all related entities)
            var cascadeResult = await valdetor.Studio.Shared.Services.DatasetCascadeDeleteHelper.DeleteDatasetWithCascadeAsync(
                DbService,
                DatasetService,
                InvestigationService,
                Logger,
                tenant,
                project.ProjectId,
                Dataset.DatasetId);

            if (!cascadeResult.IsSuccess)
            {
                throw new InvalidOperationException(cascadeResult.ErrorMessage);
            }

            // Find all investigations using this dataset (including ones that might not have been in RelatedInvestigations)
            // This ensures we catch investigations left behind by the cascade delete
            var directlyAffectedInvestigations = project.Investigations
                .Where(i => i.DatasetId == Dataset.DatasetId)
                .ToList();

            // Combine results from both searches and remove duplicates
            var allInvestigationsToDelete = RelatedInvestigations
                .Concat(directlyAffectedInvestigations)
                .DistinctBy(i => i.InvestigationId)
                .ToList();

            // Clear ApplicationState references to any investigations/notebooks we're about to delete
            // This prevents FindBlockById from failing when CurrentAnalysisID points to deleted data
            foreach (var investigation in allInvestigationsToDelete)
            {
                foreach (var notebook in investigation.NotebookList)
                {
                    // Clears the current analysis if it points at a notebook of an investigation
                    // that is about to be removed.
                    if (ApplicationState.CurrentAnalysisID == notebook.NotebookId)
                    {
                        ApplicationState.CurrentAnalysisID = null;
                    }
                }
                // Directly delete from in-memory project to ensure database context is synchronized
                project.DeleteInvestigation(investigation.InvestigationId);
            }

            // delete related dashboard panels from in memory project
            // database cleanup is handled by cascade delete, but we need to update the in-memory state
            foreach (var record in RelatedDashboardPanels)
            {
                // Panels whose dashboard is no longer in the project are skipped by the
                // null-conditional call.
                var dashboard = project.FindDashboardById(record.DashboardId);
                dashboard?.RemoveDashboardPanel(record.Id);
            }

            // delete related dashboards from in memory project
            foreach (var dashboard in RelatedDashboards)
            {
                // Uses the dashboards computed at first render, so only those whose panels were
                // all related are removed.
                project.DeleteDashboard(dashboard.DashboardId);
            }

            // Reached only when every step above succeeded.
            DeletingDataset = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Removes each related dashboard through ApplicationState, one await at a time. A null
        /// list is a no-op.
        /// </summary>
        private async Task DeleteDashboards()
        {
            if (RelatedDashboards == null)
            {
                return;
            }

            foreach (var valdetorDashboard in RelatedDashboards)
            {
                await ApplicationState.DeleteDashboard(valdetorDashboard);
            }
        }

        /// <summary>
        /// For each related pipeline, deletes its target dataset through DatasetService and then
        /// removes the pipeline record through PipelineIO, using a notebook IO bound to the current
        /// tenant.
        /// </summary>
        private async Task DeletePipelines()
        {
            ArgumentNullException.ThrowIfNull(PipelineIO, nameof(PipelineIO));

            if (RelatedPipelines == null)
            {
                return;
            }

            var tenant = ApplicationState.GetCurrentTenant();
            var project = ApplicationState.GetCurrentProject();
            var notebookIO = new DatasetNotebookIO(tenant.TenantId, DbService.Database);
            foreach (var pipeline in RelatedPipelines)
            {
                await DatasetService.DeleteDataset(tenant, project.ProjectId, pipeline.TargetDatasetId);
                PipelineIO.Delete(pipeline, notebookIO);
            }
        }

        /// <summary>
        /// Deletes each related investigation through ApplicationState. Null and empty lists return
        /// without doing anything.
        /// </summary>
        private async Task DeleteInvestigations()
        {
            if (RelatedInvestigations == null)
            {
                return;
            }

            if (RelatedInvestigations.Any())
            {
                var project = ApplicationState.GetCurrentProject();
                foreach (var investigation in RelatedInvestigations)
                {
                    await ApplicationState.DeleteInvestigation(investigation.InvestigationId);
                }
            }
        }

        /// <summary>
        /// Passes the whole related panel list to ApplicationState in one call. A null list is a
        /// no-op.
        /// </summary>
        private async Task DeleteDashboardPanels()
        {
            if (RelatedDashboardPanels == null)
            {
                return;
            }

            await ApplicationState.DeleteDashboardPanels(RelatedDashboardPanels);
        }

        /// <summary>
        /// Deletes only the dataset itself. Failures are reported through OnException and not
        /// rethrown, so a caller cannot tell that the delete failed.
        /// </summary>
        private async Task DeleteDataset()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Dataset, nameof(Dataset));
                var tenant = ApplicationState.GetCurrentTenant();
                var project = ApplicationState.GetCurrentProject();

                await DatasetService.DeleteDataset(tenant, project.ProjectId, Dataset.DatasetId);
            }
            catch (Exception ex)
            {
                await OnException.InvokeAsync(ex);
            }
        }

        /// <summary>
        /// A null Dataset or a blank Name throws inside the try block and is shown as an error
        /// message. Otherwise the name is written to the clipboard and a toast confirms it.
        /// </summary>
        async Task CopyDatasetNameToClipboard()
        {
            try
            {                
                ArgumentNullException.ThrowIfNull(Dataset, nameof(Dataset));
                ArgumentException.ThrowIfNullOrWhiteSpace(Dataset.Name);

                await ClipboardService.WriteTextAsync(Dataset.Name);
                MessageService.ShowToast(new Super.Components.Toast.ToastMessage()
                {
                    Content = $"Dataset copied!",
                });
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Leaves closing to the parent through the OnClose callback. HandleOnDeleteDataset also
        /// calls this after a successful delete.
        /// </summary>
        async Task HandleOnClose()
        {
            await OnClose.InvokeAsync();
        }
    }
}
