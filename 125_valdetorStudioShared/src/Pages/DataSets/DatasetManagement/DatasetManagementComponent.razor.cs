/*
 * Backs the dataset management page with handlers for each per-dataset action. These actions are
 * recreating the dataset's base knowledge investigation, opening the enrichment wizard and
 * re-running its pipeline, moving a dataset and everything tied to it into another project,
 * downloading it, and taking a new or replacement file through the upload stepper. Handlers share
 * state through component fields (the selected dataset for each dialog, visibility flags, upload
 * settings) that the markup reads. Most handlers set those fields, yield with Task.Delay(1) and
 * then call StateHasChanged so the change paints. Long work is wrapped in LoadingEvent on/off
 * messages on SessionBus, and changes that affect base knowledge publish
 * BaseKnowledgeInvalidatedEvent. For uploads, PromptUpdateDataset marks the update target,
 * HandleFileUploaded picks a stepper by file extension, and CSV files continue into
 * AutoDetectAndShowColumnMapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Api.Dto;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.IO.Package;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Storage;
using valdetor.Shared.Enums;
using valdetor.SolutionIO.Helpers;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.CoPilot;
using valdetor.Studio.DatasetPipelines;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared.Components.Dataset.UploadStepper;

namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement
{
    public partial class DatasetManagementComponent : Microsoft.AspNetCore.Components.ComponentBase, IDisposable
    {
        // ============================================
        // BASE KNOWLEDGE MANAGEMENT
        // ============================================

        /// <summary>
        /// Confirms and executes the recreation of a base knowledge investigation
        /// </summary>
        private async Task ConfirmRecreateBaseKnowledge()
        {
            // A confirm with no dataset selected does nothing, and no dialog state or loader is
            // touched.
            if (DatasetToRecreateBaseKnowledge == null)
                return;

            // The dataset is copied to a local because the field is cleared just below, and the
            // rest of the method, including the catch block, still needs its name and id.
            var dataset = DatasetToRecreateBaseKnowledge;

            // Close the confirmation dialog
            ShowRecreateBaseKnowledgeDialog = false;
            // Clearing the selection before the long work starts means a repeated confirm finds
            // null and returns at the guard above.
            DatasetToRecreateBaseKnowledge = null;
            // Re-render here so the dialog disappears before the loader is published.
            await InvokeAsync(StateHasChanged);

            try
            {
                // These are declared before use and assigned only inside the try, so the catch
                // block depends only on the local dataset.
                Guid currentProjectId;
                Guid currentUserId;
                valdetor.SolutionIO.InvestigationIO investigationIO;
                valdetor.DatabaseRepository.Models.TblInvestigation? existingBaseKnowledge;
                valdetor.Engine.Project.ValdetorProject? updatedProject;

                Log.LogInformation("Starting recreate base knowledge for dataset '{DatasetName}' (ID: {DatasetId})",
                    dataset.DatasetName, dataset.DatasetId);

                // Show loading indicator
                SessionBus.Publish(new valdetor.Shared.Events.LoadingEvent
                {
                    IsLoading = true,
                    Message = "Recreating Base Knowledge Investigation..."
                });

                // Yield dispatcher so the browser can paint the loader before
                // the synchronous DB/file work begins.
                await Task.Delay(1);
                // Paired with the delay above, this yields so the loader message can render before
                // the database and file work runs.
                await this.InvokeAsync(StateHasChanged);

                // Get project info
                currentProjectId = this.ApplicationState.GetCurrentProjectId();
                // The user id is used both as the creator of the new investigation and for the
                // cache reload below.
                currentUserId = this.ApplicationState.GetCurrentUserId();
                // This InvestigationIO is bound to the current project and database and is used
                // only to create the replacement investigation.
                investigationIO = new valdetor.SolutionIO.InvestigationIO(currentProjectId, DbService.Database);

                // Find and delete the existing base knowledge investigation
                existingBaseKnowledge = DbService.Database.Investigations.GetBaseKnowledgeInvestigation(dataset.DatasetId);
                // If no base knowledge investigation exists, deletion is skipped and a new one is
                // still created, so confirming also works for a dataset that never had one.
                if (existingBaseKnowledge != null)
                {
                    Log.LogInformation("Deleting existing base knowledge investigation '{InvestigationName}' (ID: {InvestigationId})",
                        existingBaseKnowledge.InvestigationName, existingBaseKnowledge.InvestigationId);

                    // The delete runs before the create. If creation then throws, the old
                    // investigation is already removed and the catch block only logs and shows an
                    // error.
                    DbService.Database.Investigations.Delete(currentProjectId, existingBaseKnowledge.InvestigationId);
                }

                // Create a new base knowledge investigation
                var newInvestigationId = investigationIO.CreateBaseKnowledgeInvestigation(
                    currentProjectId,
                    dataset.DatasetId,
                    dataset.DatasetName,
                    currentUserId);

                Log.LogInformation("Successfully recreated base knowledge investigation with ID {InvestigationId}", newInvestigationId);

                // Invalidate all project caches so the new investigation is always fetched fresh
                await valdetor.Studio.TenantCache.ValdetorCache.ReloadProject(currentUserId, this.ApplicationState.GetCurrentRoleName(), currentProjectId);

                // Reload the project to pick up the new investigation
                await this.ApplicationState.ReloadCurrentProject();
                // This is read after ReloadCurrentProject, so the list should include the
                // investigation just created.
                updatedProject = this.ApplicationState.GetCurrentProject();

                // The lookup is by the id returned from creation. A miss is not an error, and the
                // else branch reports only the id.
                ValdetorInvestigation? newInvestigation = updatedProject.Investigations
                    .FirstOrDefault(i => i.InvestigationId == newInvestigationId);

                // Hide loading indicator
                SessionBus.Publish(new valdetor.Shared.Events.LoadingEvent
                {
                    IsLoading = false
                });

                // Yield so the loader actually renders away before any toasts.
                await Task.Delay(1);
                await this.InvokeAsync(StateHasChanged);

                // Both branches report success. They differ only in whether the toast can show the
                // investigation's name and notebook count.
                if (newInvestigation != null)
                {
                    MessageService.ShowToast(new valdetor.Super.Components.Toast.ToastMessage
                    {
                        Title = "Base Knowledge Recreated",
                        Content = $"Investigation '{newInvestigation.Name}' recreated with {newInvestigation.NotebookList.Count} analysis notebooks.",
                        Type = valdetor.Super.Components.Toast.EToastType.Success
                    });

                    Log.LogInformation("Base knowledge recreation completed successfully for dataset '{DatasetName}'. New ID: {NewId}",
                        dataset.DatasetName, newInvestigationId);
                }
                else
                {
                    MessageService.ShowToast(new valdetor.Super.Components.Toast.ToastMessage
                    {
                        Title = "Base Knowledge Recreated",
                        Content = $"Investigation recreated successfully with ID {newInvestigationId}.",
                        Type = valdetor.Super.Components.Toast.EToastType.Success
                    });

                    Log.LogInformation("Base knowledge recreation completed for dataset '{DatasetName}'. New ID: {NewId}",
                        dataset.DatasetName, newInvestigationId);
                }

                // Notify subscribers that the dataset's base knowledge was invalidated
                SessionBus.Publish(new BaseKnowledgeInvalidatedEvent
                {
                    DatasetId = dataset.DatasetId,
                    Reason = "Manual Recreate"
                });
            }
            catch (Exception ex)
            {
                // Any step can land here, including the delete, create or cache reload, so the
                // loader is switched off here as well as on the success path.
                Log.LogError(ex, "Error recreating base knowledge investigation for dataset '{DatasetName}' (ID: {DatasetId})",
                    dataset.DatasetName, dataset.DatasetId);

                // Hide loading indicator on error
                SessionBus.Publish(new valdetor.Shared.Events.LoadingEvent
                {
                    IsLoading = false
                });

                // Yield so the loader actually renders away before the error toast.
                await Task.Delay(1);
                await this.InvokeAsync(StateHasChanged);

                // The user sees only a generic message, and the exception details go to the log
                // above.
                MessageService.ShowError("Failed to recreate base knowledge investigation. Check logs for details.");
            }
        }

        /// <summary>
        /// Cancels the recreate base knowledge operation
        /// </summary>
        private void CancelRecreateBaseKnowledge()
        {
            // Only the two fields are cleared and there is no explicit StateHasChanged here,
            // unlike the confirm path.
            ShowRecreateBaseKnowledgeDialog = false;
            DatasetToRecreateBaseKnowledge = null;
        }

        #region Enrichment Modal Actions

        /// <summary>
        /// Navigate to the enrichment page for the dataset's enrichment notebook.
        /// </summary>
        private void GoToLogEnrichment(TblDataset dataset)
        {
            try
            {
                // A null or empty Source throws, and the catch below turns it into an error
                // message.
                ArgumentException.ThrowIfNullOrEmpty(dataset.Source);
                ArgumentNullException.ThrowIfNull(PipelineIO);

                // Only pipeline-sourced datasets navigate. Any other source falls through without
                // a message.
                if (dataset.Source.Equals("pipeline", StringComparison.OrdinalIgnoreCase))
                {
                    // A missing pipeline or a pipeline without Enrichment throws and is reported
                    // by the catch.
                    DatasetPipeline? pipeline = PipelineIO.GetDatasetPipeline(dataset.DatasetId);
                    ArgumentNullException.ThrowIfNull(pipeline);
                    ArgumentNullException.ThrowIfNull(pipeline.Enrichment);

                    // Only the first notebook in the enrichment's list is used as the target.
                    var notebook = pipeline.Enrichment.NotebookList.FirstOrDefault();
                    if (notebook != null)
                    {
                        // This navigates inside the app without forcing a page reload, and it does
                        // not replace the current history entry.
                        NavManager.NavigateTo($"enrichment/{notebook.EnrichmentNotebookId}", false, false);
                    }
                    else
                    {
                        MessageService.ShowError("No valid notebooks");
                    }
                }
            }
            catch (Exception ex)
            {
                // This reports both guard failures and errors from the pipeline lookup.
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Open the Dataset Wizard dialog for an enriched dataset.
        /// The wizard provides a streamlined UI for entering required configuration values.
        /// </summary>
        private async Task OpenDatasetWizard(TblDataset dataset)
        {
            try
            {
                ArgumentException.ThrowIfNullOrEmpty(dataset.Source);
                ArgumentNullException.ThrowIfNull(PipelineIO);

                // Unlike GoToLogEnrichment, a missing pipeline gets a specific message instead of
                // an exception.
                if (dataset.Source.Equals("pipeline", StringComparison.OrdinalIgnoreCase))
                {
                    DatasetPipeline? pipeline = PipelineIO.GetDatasetPipeline(dataset.DatasetId);
                    if (pipeline == null)
                    {
                        MessageService.ShowError("Could not find pipeline for this dataset.");
                        return;
                    }
                    // These three fields carry the wizard's context to HandleDatasetWizardSave and
                    // HandleDatasetWizardCancel, which both reset them.
                    DatasetForWizard = dataset;
                    WizardEnrichmentId = pipeline.EnrichmentId;
                    DatasetWizardDialogVisible = true;

                    // The dropdown hook runs only when its reference has been captured. The
                    // re-render follows it.
                    if (ValdetorDropdownReference != null)
                    {
                        await ValdetorDropdownReference.HandleSelect();
                    }
                    await Task.Delay(1);
                    await this.InvokeAsync(StateHasChanged);
                }
                else
                {
                    // Non-pipeline datasets get a message and no dialog opens.
                    MessageService.ShowError("Dataset wizard is only available for enriched datasets.");
                }
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }
        }

        /// <summary>
        /// Handle save event from Dataset Wizard dialog
        /// </summary>
        private async Task HandleDatasetWizardSave(bool anyFeaturesConfigured)
        {
            // The dataset and enrichment id are captured before the fields are reset, because the
            // wizard closes immediately in all cases.
            TblDataset? datasetToProcess = DatasetForWizard;
            Guid enrichmentId = WizardEnrichmentId;

            // Close the wizard dialog
            DatasetWizardDialogVisible = false;
            DatasetForWizard = null;
            // Guid.Empty is the cleared value for the enrichment id, matching the cancel handler.
            WizardEnrichmentId = Guid.Empty;

            // Apply the configuration changes if any features were configured
            if (anyFeaturesConfigured && datasetToProcess != null)
            {
                // A null PipelineIO leaves pipeline null, so the user sees the plain success
                // message and no pipeline run happens.
                DatasetPipeline? pipeline = PipelineIO?.GetDatasetPipeline(datasetToProcess.DatasetId);
                if (pipeline != null)
                {
                    // Without a database, nothing is applied and the plain success message is
                    // shown.
                    if (DbService?.Database != null)
                    {
                        // The flag is rendered before the inline run and is reset in the finally
                        // block on every path.
                        WizardApplyingChanges = true;
                        await InvokeAsync(StateHasChanged);

                        try
                        {
                            // The run is awaited inline, so the handler does not continue until
                            // the existing pipeline has finished.
                            PipelineRunResult runResult = await DatasetPipelineHelper.RunExistingPipelineInline(
                                DbService.Database,
                                pipeline.DatasetPipelineId, null, null);

                            // On success the dataset cache is reloaded before the event is
                            // published, so subscribers reacting to it read the new metadata. A
                            // failed run shows its ErrorMessage instead.
                            if (runResult.Success)
                            {
                                // Reload dataset in cache (picks up new metadata)
                                await TenantCache.ValdetorCache.ReloadDataset(this.ApplicationState.GetCurrentUserId(), this.ApplicationState.GetCurrentRoleName(),
                                    datasetToProcess.DatasetId);

                                Log.LogInformation("Publishing BaseKnowledgeInvalidatedEvent for re-configured dataset (ID: {DatasetId})",
                                    datasetToProcess.DatasetId);

                                // Unlike the manual recreate, this event also carries the
                                // enrichment id captured from the wizard.
                                SessionBus.Publish(new BaseKnowledgeInvalidatedEvent
                                {
                                    DatasetId = datasetToProcess.DatasetId,
                                    EnrichmentId = enrichmentId,
                                    Reason = "Dataset Configuration Updated"
                                });

                                MessageService.ShowSuccess("Dataset configuration updated and applied.");
                            }
                            else
                            {
                                MessageService.ShowError("Configuration saved but failed to apply: " + runResult.ErrorMessage);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from the run or cache reload are logged with the dataset
                            // id and shown with the same prefix as a failed run.
                            Log.LogError(ex, "Failed to apply enrichment after wizard save for dataset {DatasetId}", datasetToProcess.DatasetId);
                            MessageService.ShowError("Configuration saved but failed to apply: " + ex.Message);
                        }
                        finally
                        {
                            // Resetting here clears the applying indicator whether the run
                            // succeeded, failed or threw.
                            WizardApplyingChanges = false;
                        }
                    }
                    else
                    {
                        MessageService.ShowSuccess("Dataset configuration updated successfully.");
                    }
                }
                else
                {
                    MessageService.ShowSuccess("Dataset configuration updated successfully.");
                }
            }

            // This re-render runs on every path, including when anyFeaturesConfigured is false and
            // nothing besides closing the dialog happened.
            await Task.Delay(1);
            await this.InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Handle cancel event from Dataset Wizard dialog
        /// </summary>
        private async Task HandleDatasetWizardCancel()
        {
            // Cancel resets the same three fields as save but applies nothing and shows no
            // message.
            DatasetWizardDialogVisible = false;
            DatasetForWizard = null;
            WizardEnrichmentId = Guid.Empty;
            await Task.Delay(1);

            await this.InvokeAsync(StateHasChanged);
        }

        #endregion
        private void HandleOnDatasetPipelineClick()
        {
            // Dataset Source navigates to the Pipeline Queue dashboard.
            NavManager.NavigateTo("admin/pipeline-queue", false, false);
        }

        /// <summary>
        /// Handle close event from Dataset Info dialog
        /// </summary>
        private void HandleOnCloseDatasetInfoDialog()
        {
            // The dataset is cleared along with the flag so a later open starts without the old
            // dataset.
            InfoDataset = null;
            ShowDatasetInfoDialogVisible = false;
        }

        /// <summary>
        /// Handle checkbox change for column anonymization in download dialog
        /// </summary>
        private void HandleDownloadDatasetColumnOnCheckboxChanged(
            ChangeEventArgs args,
            string columnName)
        {
            // bool.TryParse accepts "true" or "false" in any letter case. Other or null values
            // leave the set unchanged.
            if (bool.TryParse(args.Value?.ToString(), out var value))
            {
                // The set is created lazily on the first parsable change.
                DownloadDatasetColumnsToAnonymize ??= new HashSet<string>();

                if (value)
                {
                    // HashSet.Add ignores a column that is already present, so repeated checks
                    // keep one entry.
                    DownloadDatasetColumnsToAnonymize.Add(columnName);
                }
                else if (DownloadDatasetColumnsToAnonymize.Contains(columnName))
                {
                    // Unchecking removes the column only if it was selected.
                    DownloadDatasetColumnsToAnonymize.Remove(columnName);
                }
            }
        }

        // ============================================
        // DELETE DATASET
        // ============================================

        private async Task OpenDeleteDatasetDialog(TblDataset dataset)
        {
            // The markup reads these fields to show the delete dialog for this dataset.
            DatasetToBeDeleted = dataset;
            DeleteDatasetDialogVisible = true;

            if (ValdetorDropdownReference != null)
            {
                await ValdetorDropdownReference.HandleSelect();
            }

            await Task.Delay(1);
            await this.InvokeAsync(StateHasChanged);
        }

        private async Task HandleDatasetDeletions(TblDataset dataset)
        {
            // The dialog closes before the list reloads, so the deleted dataset's dialog state is
            // gone before LoadData runs.
            await CloseDeleteDatasetDialog();
            // LoadData refreshes the page's dataset list after the deletion.
            await LoadData();
        }

        private async Task CloseDeleteDatasetDialog()
        {
            // Clearing both fields returns the delete dialog to its closed, empty state.
            DatasetToBeDeleted = null;
            DeleteDatasetDialogVisible = false;
            await Task.Delay(1);

            await this.InvokeAsync(StateHasChanged);
        }

        // ============================================
        // GENERATE SYNTHETIC DATA
        // ============================================

        private async Task OpenGenerateSyntheticDataDialog(TblDataset dataset)
        {
            // The synthetic data dialog reads this dataset and flag, and they follow the same open
            // pattern as the delete dialog.
            DatasetForSyntheticGeneration = dataset;
            GenerateSyntheticDataDialogVisible = true;

            if (ValdetorDropdownReference != null)
            {
                await ValdetorDropdownReference.HandleSelect();
            }

            await Task.Delay(1);
            await this.InvokeAsync(StateHasChanged);
        }

        private async Task CloseGenerateSyntheticDataDialog()
        {
            // Clearing the dataset along with the flag keeps a later open from showing the
            // previous dataset.
            DatasetForSyntheticGeneration = null;
            GenerateSyntheticDataDialogVisible = false;
            await Task.Delay(1);

            await this.InvokeAsync(StateHasChanged);
        }

        // ============================================
        // UPLOAD / UPDATE DATASET WORKFLOW
        // ============================================

        private async Task PromptUpdateDataset(TblDataset dataset, EDataSourceType fileType)
        {
            // The action is logged before the try, so it is recorded even if opening the file
            // picker fails.
            ActionLogScoped.LogSimpleAction("EditBegin", "PromptUpdateDataset", "Dataset", dataset.DatasetId, dataset.DatasetName);

            try
            {
                // These fields mark the upload as a replacement. HandleFileUploaded keeps
                // IsUpdateDataset only while DatasetToUpdate is set.
                DatasetToUpdate = dataset;
                IsUpdateDataset = true;

                // For a file type not listed, no picker opens but the update fields stay set.
                switch (fileType)
                {
                    case EDataSourceType.Csv:
                        // Each case clicks the matching hidden uploader only if its reference has
                        // been captured.
                        if (CSVFileUploaderRef != null)
                        {
                            await CSVFileUploaderRef.TriggerClick();
                        }
                        break;
                    case EDataSourceType.XES:
                        if (XESFileUploaderRef != null)
                        {
                            await XESFileUploaderRef.TriggerClick();
                        }
                        break;
                    case EDataSourceType.ValdetorBinary:
                        if (BinaryFileUploaderRef != null)
                        {
                            await BinaryFileUploaderRef.TriggerClick();
                        }
                        break;
                }
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }
        }

        private void PromptEditDataset(TblDataset dataset)
        {
            // This logs the same action and method names as PromptUpdateDataset, with the same
            // dataset id and name.
            ActionLogScoped?.LogSimpleAction("EditBegin", "PromptUpdateDataset", "Dataset", dataset.DatasetId, dataset.DatasetName);

            DatasetToBeEdited = dataset;
            EditDatasetDialogVisible = true;
            // StateHasChanged is called directly here, with no yield, unlike the async dialog
            // openers.
            StateHasChanged();
        }

        private async Task ReloadDataset(TblDataset dataset)
        {
            // The cached dataset list is refreshed for this one dataset id only.
            await this.ApplicationState.UpdateDatasets(new List<Guid> { dataset.DatasetId }, false);
        }

        private void ShowDatasetHistory(TblDataset dataset)
        {
            // The history dialog shares CurrentDataset with the project selector, and this method
            // does not trigger a re-render.
            CurrentDataset = dataset;
            ShowDatasetHistoryDialog = true;
        }

        // ============================================
        // PROJECT SELECTION
        // ============================================

        private void OpenProjectSelector(TblDataset dataset)
        {
            // CurrentDataset is set here and cleared by CloseProjectSelectorDialog.
            CurrentDataset = dataset;
            ProjectSelectorDialogVisible = true;
            StateHasChanged();
        }

        private void CloseProjectSelectorDialog()
        {
            // Closing also clears CurrentDataset, which MoveToOtherProject relies on not needing
            // because it receives the dataset as a parameter.
            CurrentDataset = null;
            ProjectSelectorDialogVisible = false;
            StateHasChanged();
        }

        private async Task MoveToOtherProject(TblDataset originalDataset, TblProject project)
        {
            try
            {
                // The selector closes first, so validation errors below appear after the dialog is
                // gone.
                CloseProjectSelectorDialog();

                // get the list of datasets we have to move
                var enrichedDatasets = DbService.Database.Datasets.GetEnrichedDatasets(originalDataset.DatasetId);
                // The original and all its enriched datasets move as one group, with the original
                // first.
                var datasets = new List<TblDataset> { originalDataset };
                datasets.AddRange(enrichedDatasets);

                // figure out if this dataset is also used by dashboards that are in the current project
                var dashboardGuidList = new List<Guid>();
                // Every dashboard that reads any dataset in the group is collected so it can move
                // along with the group.
                foreach (var ds in datasets)
                {
                    var dashboards = DbService.Database.Dashboards.GetDashboardsFromDataset(ds.DatasetId);
                    dashboardGuidList.AddRange(dashboards.Select(p => p.DashboardId));
                }

                // Distinct removes repeats, for example a dashboard that reads both the original
                // and one of its enriched datasets.
                var distinctDashboardGuids = dashboardGuidList.Distinct().ToList();
                if (distinctDashboardGuids.Count > 0)
                {
                    foreach (var dashboardGuid in distinctDashboardGuids)
                    {
                        // Each dashboard may move only if all its datasets are in the group. For
                        // example, a dashboard using the group's dataset A and an outside dataset
                        // C stops the move with nothing changed yet.
                        var dashboardDatasets = DbService.Database.Datasets.GetDatasetsForDashboard(dashboardGuid);
                        // A dashboard that returns no datasets passes the check.
                        if (dashboardDatasets.Any())
                        {
                            // need to check that all datasets are present
                            if (!dashboardDatasets.All(x => datasets.Any(y => y.DatasetId == x.DatasetId)))
                            {
                                var dashboard = DbService.Database.Dashboards.Find(dashboardGuid);
                                MessageService.ShowError($"Cannot move dataset.\n\nDashboard: {dashboard?.Name} uses other datasets.");
                                return;
                            }
                        }
                    }
                }

                // This check runs only after the dashboard validation, and still before any
                // database change.
                if (project == null)
                {
                    MessageService.ShowError("No other projects available to move dataset to.");
                    return;
                }

                // The loader starts only once validation has passed.
                SessionBus.Publish(new valdetor.Shared.Events.LoadingEvent
                {
                    IsLoading = true,
                    Message = "Moving Project..."
                });

                await Task.Delay(1);
                await this.InvokeAsync(StateHasChanged);

                // collect the investigations that use the datasets and move the datasets to the new project
                var datasetInvestigationsList = new List<Guid>();
                // Each dataset's investigations are gathered before that dataset's project is
                // changed.
                foreach (var ds in datasets)
                {
                    var investigations = DbService.Database.Investigations.GetInvestigationsForDataset(ds.DatasetId);
                    if (investigations.Length > 0)
                    {
                        datasetInvestigationsList.AddRange(investigations.Select(x => x.InvestigationId));
                    }

                    DbService.Database.Datasets.MoveToProject(ds.DatasetId, project.ProjectId);
                }

                // move investigations and dashboards to the new project
                if (datasetInvestigationsList.Count > 0)
                {
                    foreach (var guid in datasetInvestigationsList)
                    {
                        DbService.Database.Investigations.MoveToProject(guid, project.ProjectId);
                    }
                }

                // Dashboards move last, after their datasets and investigations.
                if (distinctDashboardGuids.Count > 0)
                {
                    foreach (var dashboardGuid in distinctDashboardGuids)
                    {
                        DbService.Database.Dashboards.MoveToProject(dashboardGuid, project.ProjectId);
                    }
                }

                // The source project id comes from the dataset object passed in, which still holds
                // the old project. Both the source and target project caches are reloaded.
                await TenantCache.ValdetorCache.ReloadProject(this.ApplicationState.GetCurrentUserId(), this.ApplicationState.GetCurrentRoleName(), originalDataset.ProjectId);
                await TenantCache.ValdetorCache.ReloadProject(this.ApplicationState.GetCurrentUserId(), this.ApplicationState.GetCurrentRoleName(), project.ProjectId);

                SessionBus.Publish(new valdetor.Shared.Events.LoadingEvent
                {
                    IsLoading = false
                });

                await Task.Delay(1);
                await this.InvokeAsync(StateHasChanged);

                // The quarter-second pause comes after the loader is hidden and before the toast
                // is shown.
                await Task.Delay(250);

                MessageService.ShowToast(new valdetor.Super.Components.Toast.ToastMessage()
                {
                    Title = "Dataset Moved!",
                    Content = $"Dataset '{originalDataset.DatasetName}' has been moved to Project '{project.Name}'."
                });

                // LoadData refreshes the list so the moved dataset no longer appears under the
                // current project.
                await LoadData();
            }
            catch (Exception ex)
            {
                // The catch only hides the loader and shows the error. Rows already moved before
                // the exception stay moved.
                SessionBus.Publish(new valdetor.Shared.Events.LoadingEvent
                {
                    IsLoading = false
                });

                MessageService.ShowError(ex);
            }
        }

        // ============================================
        // DOWNLOAD DATASET
        // ============================================

        private async Task DownloadDataset(TblDataset dataset)
        {
            // A missing application state, container or tenant ends the download with a message.
            if (this.ApplicationState?.ApplicationStateContainer?.CurrentTenant == null)
            {
                MessageService?.ShowError("Unable to download dataset.");
                return;
            }

            var tenant = this.ApplicationState.ApplicationStateContainer.CurrentTenant;

            byte[]? array;
            ITenantStorage storage = ValdetorStorageHelper.GetTenantStorage();
            // The file at this path holds the stored original upload in encrypted form.
            string path = DatasetStoragePathHelper.GetEncryptedDatasetOriginalPath(dataset.ProjectId, dataset.DatasetId);

            // If the stored original exists, its bytes are unpacked with the tenant's AES key and
            // IV. Otherwise the dataset is loaded and written out as CSV.
            bool exists = storage.FileExists(tenant.Name, path);
            if (exists)
            {
                byte[]? dataArray = await storage.ReadAllBytesAsync(tenant.Name, path);
                // A null read throws here. This method has no catch, so the exception propagates
                // to the caller.
                ArgumentNullException.ThrowIfNull(dataArray);
                array = valdetor.Compress.CompressAndEncryptHelper.UnpackArray(dataArray, tenant.AesEncryptionKey, tenant.AesEncryptionIv);
            }
            else
            {
                // load the dataset once
                SuperLog superLog = await DatasetReadHelper.LoadSuperLogAsync(tenant, dataset);
                valdetor.Engine.IO.Csv.CsvHelper csv = new valdetor.Engine.IO.Csv.CsvHelper();

                // render as CSV and serialize into a byte array
                ValdetorCancellationTokenSource = new CancellationTokenSource();
                // A new token source replaces the field's previous one. Derived attributes are
                // written and calculated attributes are not.
                array = await csv.WriteToCsvMemoryArrayAsync(superLog.CaseView,
                    ValdetorCancellationTokenSource.Token,
                    saveDerivedAttributes: true,
                    saveCalculatedAttributes: false);
            }

            // The bytes go straight to the client under the dataset's original file name. A
            // missing export service or null array shows an error.
            if (ExportDataService != null && array != null)
            {
                // download directly to the client - without an ITenantStorage file
                await ExportDataService.Download(array, dataset.OriginalFileName);
            }
            else
            {
                MessageService?.ShowError("Unable to export data.");
            }
        }

        private async Task ResetUploader()
        {
            // Hiding the uploader and clearing the loading status returns the page to its idle
            // upload state.
            DatasetUploaderVisible = false;
            CurrentLoadingStatus = null;
            await Task.Delay(1);

            await this.InvokeAsync(StateHasChanged);
        }

        private async Task HandleColumnMappingCancelled()
        {
            // The stepper is cancelled first. The update fields are cleared only after the reset
            // has re-rendered.
            UploadStepper.Cancel();
            await ResetUploader();
            IsUpdateDataset = false;
            DatasetToUpdate = null;
        }

        public async Task HandleFileUploaded((string FilePath, string? OriginalFileName) args)
        {
            // With no target dataset, a stale IsUpdateDataset is cleared so the upload is handled
            // as a new dataset.
            if (DatasetToUpdate == null)
            {
                IsUpdateDataset = false;
            }

            FilePath = args.FilePath;
            OriginalFileName = args.OriginalFileName;
            // The progress dialog and loading status are cleared because the stepper takes over
            // reporting progress.
            ShowProgressDialog = false;
            CurrentLoadingStatus = null;

            // Start timing session
            TimingLogger.StartSession(args.OriginalFileName);

            // Determine file type and create appropriate stepper state
            var fileExtension = Path.GetExtension(args.FilePath).ToLowerInvariant();
            // The extension is lowercased first, so "Data.CSV" maps to ".csv". ".gz" gets the XES
            // state, and unknown extensions get a CSV state that the switch below then cancels.
            UploadStepperState uploadStepperState = fileExtension switch
            {
                ".csv" => UploadStepperState.CreateForCsv(),
                ".xes" => UploadStepperState.CreateForXes(),
                ".mzz" => UploadStepperState.CreateForBinary(),
                ".gz" => UploadStepperState.CreateForXes(),
                _ => UploadStepperState.CreateForCsv() // Default to CSV for unknown types
            };
            UploadStepper = uploadStepperState;

            // Advance to Step 1: File uploaded, now detecting format
            UploadStepper.AdvanceToStep(0, "File uploaded");
            // Step indices are zero-based here: 0 uploaded, 1 detecting, 2 mapping, 3 processing.
            await Task.Delay(1);
            await this.InvokeAsync(StateHasChanged);

            // Route based on file type
            switch (fileExtension)
            {
                case ".csv":
                    await AutoDetectAndShowColumnMapping();
                    break;
                case ".xes" or ".mzz":
                    // XES and Binary files don't need column detection or column mapping -
                    // start the dataset creation immediately and skip straight to Step 4
                    UploadStepper.AdvanceToStep(3, "Processing file...");
                    // Showing the uploader at step 3 lets XES and binary files go straight to
                    // processing.
                    DatasetUploaderVisible = true;
                    break;
                case ".gz":
                    // ".gz" follows the same path as XES and binary files.
                    UploadStepper.AdvanceToStep(3, "Processing file...");
                    DatasetUploaderVisible = true;
                    break;
                default:
                    // An unsupported extension cancels the stepper and shows a warning, and the
                    // uploader stays hidden.
                    UploadStepper.Cancel();
                    MessageService.ShowWarning($"Unsupported file type: {fileExtension}");
                    break;
            }

            // This final re-render shows whichever step or warning the switch produced.
            await Task.Delay(1);
            await this.InvokeAsync(StateHasChanged);
        }

        private async Task AutoDetectAndShowColumnMapping()
        {
            try
            {
                // For a new upload, any leftover update target is cleared so the mapped file is
                // not applied to an earlier dataset.
                if (!IsUpdateDataset)
                {
                    DatasetToUpdate = null;
                }

                // Advance to Step 2: Auto-detecting file format
                UploadStepper.AdvanceToStep(1, "Detecting file format...");
                await Task.Delay(1);
                await this.InvokeAsync(StateHasChanged);

                ArgumentNullException.ThrowIfNull(FilePath);
                // The detected encoding settings are stored on the component and feed the
                // CsvFileSettings built below.
                CSVEncodingSetting = valdetor.Engine.IO.Csv.CsvHelper.DetectEncodingEtc(FilePath);

                // Still Step 2: Detecting columns
                UploadStepper.UpdateMessage("Detecting columns...");
                await Task.Delay(1);
                await this.InvokeAsync(StateHasChanged);
                // Unsubscribe from previous helper if exists
                if (DatasetCsvHelper != null)
                {
                    // The previous helper's progress handlers are detached before the replacement
                    // is created, so only the new helper reports progress to this component.
                    DatasetCsvHelper.LoadProgressChanged -= CsvHelper_LoadProgressChanged;
                    DatasetCsvHelper.DetectProgressChanged -= CsvHelper_DetectProgressChanged;
                    DatasetCsvHelper.ConvertProgressChanged -= CsvHelper_ConvertProgressChanged;
                }

                DatasetCsvHelper = new valdetor.Engine.IO.Csv.CsvHelper();
                DatasetCsvHelper.LoadProgressChanged += CsvHelper_LoadProgressChanged;
                DatasetCsvHelper.DetectProgressChanged += CsvHelper_DetectProgressChanged;
                DatasetCsvHelper.ConvertProgressChanged += CsvHelper_ConvertProgressChanged;

                CsvFileSettings = new valdetor.Engine.IO.Csv.CsvFileSettings(CSVEncodingSetting);
                // A fresh token source replaces the field's previous one for this detection run.
                ValdetorCancellationTokenSource = new CancellationTokenSource();

                // Log column detection start
                TimingLogger.LogColumnDetectionStart(this.FilePath);

                DetectColumnResult = await DatasetCsvHelper.DetectColumnTypesFromCsvAsync(
                    this.FilePath,
                    CsvFileSettings,
                    ValdetorCancellationTokenSource.Token,
                    10000);

                // Missing column data throws, and the catch marks the stepper as failed.
                ArgumentNullException.ThrowIfNull(DetectColumnResult.ColumnInfoList.Data);
                var columns = DetectColumnResult.ColumnInfoList.Data;
                ArgumentNullException.ThrowIfNull(columns);
                // The detected columns are stored on the settings so the mapping step shown next
                // starts from them.
                CsvFileSettings.CsvColumns = columns;

                // Log column detection end
                TimingLogger.LogColumnDetectionEnd(columns.Length, DetectColumnResult.TotalRowCount);

                // Advance to Step 3: Column mapping
                UploadStepper.AdvanceToStep(2, "Map your columns");
                // The uploader becomes visible only after detection succeeds, and the failure path
                // leaves it hidden.
                DatasetUploaderVisible = true;

                await Task.Delay(1);
                await this.InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // On failure the stepper shows the error first, then the page re-renders, and then
                // the same message appears as an error.
                UploadStepper.MarkError(ex.Message);
                await Task.Delay(1);
                await this.InvokeAsync(StateHasChanged);
                MessageService?.ShowError(ex.Message);
            }
        }
    }
}
