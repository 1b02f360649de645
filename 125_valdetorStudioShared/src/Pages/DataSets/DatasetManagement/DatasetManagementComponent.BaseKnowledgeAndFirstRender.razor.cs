/*
 * Backs a Blazor dataset management page: it opens a dataset's base knowledge investigation and
 * prepares the page on its first render. Opening base knowledge looks the investigation up in the
 * database and creates it if missing. It then refreshes the tenant cache and the current project
 * so the new investigation appears in the project's investigation list, and goes to that
 * investigation's lowest-ordered notebook. First render makes sure the project named by ProjectId
 * is loaded, from cache or else from the database after its tenant. It then sets up the tenant
 * temp directory and pipeline IO before LoadData runs.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Storage;
using valdetor.Shared.Events;
using valdetor.Shared.Models;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.CoPilot.Services;
using jalleTia;
using valdetor.Studio.Shared.Components.Dataset.UploadStepper;
using valdetor.Studio.Shared.Resources;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net.Http;

using Microsoft.JSInterop;
using System.IO;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using valdetor.Engine.Project;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.Api.Dto;


namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement
{
	public partial class DatasetManagementComponent : ComponentBase, IDisposable
    {
        /// <summary>
        /// Browser files picked for upload in this component instance; starts empty for each
        /// instance.
        /// </summary>
        private List<IBrowserFile> LoadedFiles = new List<IBrowserFile>();
        /// <summary>
        /// The literal is long, so the math does not overflow: 17179869184 / 16 = 1073741824, times
        /// 15 = 16106127360 bytes.
        /// </summary>
        public long MaxFileSize { get; set; } =                          17179869184 / 16 * 15; // 15 GB max file size

        /// <summary>
        /// Created with the component, so the token starts uncancelled.
        /// </summary>
        public CancellationTokenSource ValdetorCancellationTokenSource { get; set; } = new CancellationTokenSource ();

        /// <summary>
        /// State for the dataset upload stepper component.
        /// Must be a property (not field) for proper Blazor parameter binding detection.
        /// </summary>
        public UploadStepperState UploadStepper { get; private set; } = new UploadStepperState();

        /// <summary>
        /// URL to the valdetor sample datasets page for users without their own data.
        /// </summary>
        public string SampleDataUrl { get; } = "https://docs.vendor.example/resources/sample-datasets";

        /// <summary>
        /// Each failure is logged and shown through MessageService, and the method returns without
        /// navigating; it never throws to the caller.
        /// </summary>
        private async Task OpenBaseKnowledge(TblDataset dataset)
        {
            try
            {
                Log.LogInformation("Opening base knowledge investigation for dataset '{DatasetName}' (ID: {DatasetId})",
                    dataset.DatasetName, dataset.DatasetId);

                // The current project ID is used as the tenant ID for the InvestigationIO
                // constructor and the create call.
                var tenantId = ApplicationState.GetCurrentProjectId();
                var userId = ApplicationState.GetCurrentUserId();

                // Try to find existing Base Knowledge investigation
                var baseKnowledgeInvestigation = DbService.Database.Investigations.GetBaseKnowledgeInvestigation(dataset.DatasetId);

                // If not found, create it on-demand (for datasets uploaded before this feature, or if creation failed during upload)
                if (baseKnowledgeInvestigation == null)
                {
                    Log.LogInformation("Base knowledge investigation not found for dataset '{DatasetName}', creating it now...", dataset.DatasetName);

                    // Show loading overlay
                    SessionBus.Publish(new LoadingEvent { IsLoading = true, Message = "Creating Base Knowledge Investigation..." });
                    // The one-millisecond delay yields so the loading event can be handled before
                    // the UI re-renders and the slow creation starts.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    // Create the base knowledge investigation
                    var investigationIO = new valdetor.SolutionIO.InvestigationIO(tenantId, DbService.Database);
                    // Creation reports failure by returning Guid.Empty, not by throwing, so the
                    // result is checked below.
                    var newInvestigationId = investigationIO.CreateBaseKnowledgeInvestigation(
                        tenantId,
                        dataset.DatasetId,
                        dataset.DatasetName,
                        userId);

                    if (newInvestigationId == Guid.Empty)
                    {
                        Log.LogError("Failed to create base knowledge investigation for dataset '{DatasetName}'", dataset.DatasetName);
                        // The overlay is cleared before the error message so the message is not
                        // left hidden under it.
                        SessionBus.Publish(new LoadingEvent { IsLoading = false });
                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);
                        MessageService.ShowError("Failed to create base knowledge investigation. Check logs for details.");
                        return;
                    }

                    // Reload project to pick up the new investigation
                    await valdetor.Studio.TenantCache.ValdetorCache.ReloadProject(userId, ApplicationState.GetCurrentRoleName(), tenantId);
                    // Both reloads must finish before the investigation is read back and matched
                    // against the project's investigation list further down. Without them, a newly
                    // created investigation would not be found in that list.
                    await ApplicationState.ReloadCurrentProject();

                    // Hide loading overlay
                    SessionBus.Publish(new LoadingEvent { IsLoading = false });
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    // Retrieve the newly created investigation
                    baseKnowledgeInvestigation = DbService.Database.Investigations.GetBaseKnowledgeInvestigation(dataset.DatasetId);

                    // Creation succeeded but the database lookup still came back empty; the
                    // overlay is already hidden at this point.
                    if (baseKnowledgeInvestigation == null)
                    {
                        Log.LogError("Base knowledge investigation created but not found after reload for dataset '{DatasetName}'", dataset.DatasetName);
                        MessageService.ShowError("Base knowledge investigation created but could not be loaded. Try again.");
                        return;
                    }

                    Log.LogInformation("Base knowledge investigation created successfully for dataset '{DatasetName}' with ID {InvId}",
                        dataset.DatasetName, newInvestigationId);
                }

                // Get the corresponding ValdetorInvestigation from project cache
                var valdetorInvestigation = ApplicationState.GetCurrentProject()?.Investigations
                    .FirstOrDefault(i => i.InvestigationId == baseKnowledgeInvestigation.InvestigationId);

                // The project list can lag behind the database, for example if the reload above
                // failed silently or the record existed before this project was loaded.
                if (valdetorInvestigation == null)
                {
                    Log.LogError("Base knowledge investigation exists in database but not loaded in project for dataset '{DatasetName}'", dataset.DatasetName);
                    MessageService.ShowError("Base knowledge investigation found but not loaded. Try reloading the project.");
                    return;
                }

                // Get the first notebook from the investigation
                var firstNotebook = valdetorInvestigation.NotebookList.OrderBy(n => n.NotebookOrder).FirstOrDefault();

                // Notebooks are ordered by NotebookOrder, so a notebook with order 0 beats one
                // with order 1 whatever its list position; an investigation with no notebooks
                // stops here.
                if (firstNotebook == null)
                {
                    Log.LogError("Base knowledge investigation '{InvName}' has no notebooks", valdetorInvestigation.Name);
                    MessageService.ShowError("Base knowledge investigation has no notebooks to display.");
                    return;
                }

                // Navigate to the dataset summary notebook
                Log.LogInformation("Navigating to base knowledge notebook '{NotebookName}' (ID: {NotebookId})",
                    firstNotebook.Name, firstNotebook.NotebookId);

                // The route is relative, so it resolves against the app's base URI.
                NavManager.NavigateTo($"analysis/{firstNotebook.NotebookId}");
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error opening base knowledge investigation for dataset '{DatasetName}' (ID: {DatasetId})",
                    dataset.DatasetName, dataset.DatasetId);

                // Make sure to hide loading overlay on error
                SessionBus.Publish(new LoadingEvent { IsLoading = false });
                // The overlay is cleared here too, because an exception can occur after the
                // loading event was published.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                MessageService.ShowError($"Error opening base knowledge: {ex.Message}");
            }
        }

        /// <summary>
        /// All setup runs only when firstRender is true; later renders do nothing here.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    // Ensure project is loaded - if not, try loading from cache
                    if (ApplicationState.ApplicationStateContainer?.CurrentProject?.ProjectId != ProjectId)
                    {
                        // A null or empty ProjectId skips loading, and the page keeps whatever
                        // project is current.
                        if (ProjectId.HasValue && ProjectId.Value != Guid.Empty)
                        {
                            // The cache is tried first; the database is queried only when the
                            // cache load returns false.
                            if (!await ApplicationState.TryLoadProjectFromCache(ProjectId.Value))
                            {
                                // If project still not available, try to fetch it from database
                                var project = DbService?.Database.Projects.GetById(ProjectId.Value);
                                // An unknown project ID leaves nothing loaded, but LoadData still
                                // runs below.
                                if (project != null)
                                {
                                    // Ensure the project's tenant is loaded first
                                    if (ApplicationState.ApplicationStateContainer?.CurrentTenant?.TenantId != project.TenantId)
                                    {
                                        // The project's tenant must be current before the project
                                        // loads; the tenant is reloaded only when it differs.
                                        await ApplicationState.LoadTenant(project.TenantId, false);
                                    }

                                    // Now load the project
                                    await ApplicationState.LoadProjectWithProgress(project.ProjectId);
                                }
                            }
                        }
                    }

                    // The path is set only once. If no tenant name is available, it stays null and
                    // PipelineIO is not created, since this block does not run again on later
                    // renders.
                    if (BaseFilePath == null)
                    {
                        if (ApplicationState.ApplicationStateContainer?.CurrentTenant?.Name != null)
                        {
                            // The temp directory is named after the tenant and created if it does
                            // not exist.
                            BaseFilePath = TenantStorageDirectory.GetTenantTempDirectory (ApplicationState.ApplicationStateContainer.CurrentTenant.Name);
                            if (!Directory.Exists(BaseFilePath))
                            {
                                Directory.CreateDirectory(BaseFilePath);
                            }
                            PipelineIO = new DatasetPipelineIO(DbService.Database);
                        }
                    }
                    // Runs whether or not project loading succeeded, so LoadData sees whatever
                    // project is current.
                    await LoadData();
                }
            }
            catch (Exception e)
            {
                // Errors from project loading, directory creation and LoadData are all shown to
                // the user instead of being rethrown.
                MessageService.ShowError(e);
            }
        }
    }
}
