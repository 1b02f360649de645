/*
 * Handles the dataset management page's events: CSV column detection, progress reporting, the
 * upload stepper during log conversion, saving and enrichment, and the edit, export and
 * investigation dialogs. HandleSaveCSVSettings builds a fresh CsvHelper, hooks its three progress
 * events, runs column detection under a new cancellation token source, and stores the detected
 * columns in CsvFileSettings before showing the uploader. The helper and the token source are
 * shared state: CancelCSVTask and HandleUploadCancel cancel through the token source, and
 * CancelCSVTask and Dispose unhook the progress handlers. Each state change is followed by
 * StateHasChanged through InvokeAsync, which runs the re-render on the component's dispatcher.
 */
using System.ComponentModel;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using valdetor.Engine.IO.Csv;
using valdetor.Studio.Shared.Components.Dataset;
using valdetor.Studio.Shared.Components.Dataset.UploadStepper;
using valdetor.Studio.Shared.Pages.Dataset;
using valdetor.Studio.Shared.Pages.Project;

namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement;

public partial class DatasetManagementComponent : IDisposable
{

    /// <summary>
    /// Public method to update upload step from external components.
    /// </summary>
    public async Task UpdateUploadStep(int stepIndex, string? message = null)
    {
        // Moves the stepper first and then re-renders through InvokeAsync, so it can be called
        // from other components outside the render flow.
        UploadStepper.AdvanceToStep(stepIndex, message);
        await InvokeAsync(StateHasChanged);
    }

    #region CSV Upload Events
    public async Task HandleSaveCSVSettings(CsvFileEncodingEtc encodingSettings)
    {
        try
        {
            // A new upload clears any dataset left over from an earlier update, so the upload does
            // not target that dataset.
            if (!this.IsUpdateDataset)
            {
                DatasetToUpdate = null;
            }

            this.CSVSettingVisible = false;
            ShowProcessingDialog = true;

            CurrentLoadingStatus = "Detecting Columns";
            // The short delay yields control so the processing dialog and its "Detecting Columns"
            // status can render before detection begins.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // Handlers are removed from the previous helper before it is replaced, so it no longer
            // holds this component or writes stale progress into CurrentLoadingStatus.
            if (DatasetCsvHelper != null)
            {
                DatasetCsvHelper.LoadProgressChanged -= this.CsvHelper_LoadProgressChanged;
                DatasetCsvHelper.DetectProgressChanged -= this.CsvHelper_DetectProgressChanged;
                DatasetCsvHelper.ConvertProgressChanged -= this.CsvHelper_ConvertProgressChanged;
            }

            DatasetCsvHelper = new CsvHelper();
            DatasetCsvHelper.LoadProgressChanged += this.CsvHelper_LoadProgressChanged;
            DatasetCsvHelper.DetectProgressChanged += this.CsvHelper_DetectProgressChanged;
            DatasetCsvHelper.ConvertProgressChanged += this.CsvHelper_ConvertProgressChanged;

            // These settings get their CsvColumns only after detection succeeds further down.
            this.CsvFileSettings = new CsvFileSettings(encodingSettings);
            this.CSVEncodingSetting = encodingSettings;

            // FilePath must already be set by the file upload step; if it is null, this throws
            // into the catch below and the message is shown to the user.
            ArgumentNullException.ThrowIfNull(this.FilePath, "FilePath");

            // A new source is created for each detection; CancelCSVTask and HandleUploadCancel
            // cancel through this field.
            ValdetorCancellationTokenSource = new CancellationTokenSource();

            TimingLogger.LogColumnDetectionStart(this.FilePath);
            // Detection reports progress through DetectProgressChanged and can be stopped through
            // the token; the numeric argument is passed unchanged.
            this.DetectColumnResult = await DatasetCsvHelper.DetectColumnTypesFromCsvAsync(this.FilePath, this.CsvFileSettings,
                ValdetorCancellationTokenSource.Token, 10000);

            // If detection yields no column data, this throws, so CsvColumns is never set to null.
            ArgumentNullException.ThrowIfNull(this.DetectColumnResult.ColumnInfoList.Data, "DetectColumnResult.ColumnInfoList.Data");
            var columns = DetectColumnResult.ColumnInfoList.Data;
            ArgumentNullException.ThrowIfNull(columns);

            this.CsvFileSettings.CsvColumns = columns;
            TimingLogger.LogColumnDetectionEnd(columns.Length, DetectColumnResult.TotalRowCount);

            // On success the processing dialog is swapped for the uploader dialog in the same
            // render.
            ShowProcessingDialog = false;
            DatasetUploaderVisible = true;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            // Any exception hides the processing dialog and renders before the error is shown; the
            // uploader dialog stays hidden.
            ShowProcessingDialog = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            MessageService?.ShowError(ex.Message);
        }
    }

    private void CsvHelper_ConvertProgressChanged(ProgressChangedEventArgs e)
    {
        // A non-empty string in UserState replaces the percentage text; for example, a null
        // UserState at 40 gives "Converting Data 40%".
        var percentage = e.ProgressPercentage;
        // UserState can contain a custom status message, otherwise show percentage
        if (e.UserState is string statusMessage && !string.IsNullOrEmpty(statusMessage))
        {
            CurrentLoadingStatus = statusMessage;
        }
        else
        {
            CurrentLoadingStatus = $"Converting Data {percentage}%";
        }
        // The handler is void, so the re-render is queued through InvokeAsync and not awaited.
        InvokeAsync(StateHasChanged);
    }


    private void CsvHelper_DetectProgressChanged(ProgressChangedEventArgs e)
    {
        var percentage = e.ProgressPercentage;
        // For example, 25 percent shows "Analyzing Data 25%" until the next event arrives.
        CurrentLoadingStatus = $"Analyzing Data {percentage}%";
        InvokeAsync(StateHasChanged);
    }

    private void CsvHelper_LoadProgressChanged(ProgressChangedEventArgs e)
    {
        var percentage = e.ProgressPercentage;
        CurrentLoadingStatus = $"Loading Data {percentage}%";
        InvokeAsync(StateHasChanged);
    }

    #endregion

    #region Dataset editor

    /// <summary>
    /// Clears CurrentDataset; CloseDatasetEditDialog hides the same DatasetLoaderDialogVisible flag
    /// but clears DatasetToBeEdited instead.
    /// </summary>
    private void CloseDatasetLoaderDialog()
    {
        CurrentDataset = null;
        DatasetLoaderDialogVisible = false;
        this.StateHasChanged();
    }

    private void CloseDatasetEditDialog()
    {
        DatasetToBeEdited = null;
        DatasetLoaderDialogVisible = false;
        this.StateHasChanged();
    }

    private async Task HandleDatasetEdited()
    {
        // The dialog is closed before LoadData so the reloaded list renders without it.
        CloseDatasetEditDialog();
        await LoadData();
    }

    #endregion

    #region CSV settings

    private void ViewDatasetInvestigations(TblDataset dataset)
    {
        // A null dataset is ignored and no dialog opens.
        if (dataset != null)
        {
            // Set up to view investigations for this dataset
            CurrentDataset = dataset;
            ShowDatasetInvestigationDialogVisible = true;
        }
    }

    private void NavigateToProjectTree(TblDataset dataset)
    {
        // The route is relative and built from the dataset's ProjectId; for example, ProjectId 7
        // navigates to "project-overview/7".
        NavManager.NavigateTo($"project-overview/{dataset.ProjectId}");
    }

    #endregion

    #region Log Upload

    /// <summary>
    /// Handles log creation completion - opens the upload dialog with the converted log results
    /// </summary>
    private async Task HandleLogCreation(LogCreationResult convertedLogResults)
    {
        TimingLogger.Log("HANDLE_LOG_CREATION", "Starting LogUploadResultsDialog");
        // The results are stored and the stepper is set to Process with sub-step 1 before the
        // uploader is reset and the upload dialog is opened; sub-steps 2 and 3 are set later by
        // HandleSaveStarted and HandleEnrichmentStarted.
        ConvertedLogResults = convertedLogResults;
        // Advance to Process step
        UploadStepper.AdvanceToStepByName(UploadStepName.Process);
        UploadStepper.SetProcessSubStep(1, "Converting to event log...");
        await ResetUploader();
        ShowDatasetUploadDialog = true;

        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    private void HandleException(Exception ex)
    {
        MessageService.ShowError(ex);
    }

    #endregion

    #region Export Features

    private async Task ExportDataset(TblDataset dataset)
    {
        try
        {
            // Only the dialog state is set here; the export itself is left to the dialog that
            // opens.
            DatasetToExport = dataset;
            ExportDatasetDialog = true;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }

    private async Task CloseExportDatasetDialog()
    {
        DatasetToExport = null;
        ExportDatasetDialog = false;

        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    #endregion

    #region Log Upload Results Events

    private async Task HandleLogUploadResultsComplete()
    {
        // Marks the stepper complete, drops the converted results and reloads the list so the new
        // dataset appears.
        UploadStepper.Complete();
        ShowDatasetUploadDialog = false;
        ConvertedLogResults = null;
        await LoadData();
    }

    private async Task HandleEnrichmentStarted()
    {
        // Sub-step 3 follows sub-step 2 from HandleSaveStarted.
        UploadStepper.SetProcessSubStep(3, "Running enrichments...");
        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleSaveStarted()
    {
        UploadStepper.SetProcessSubStep(2, "Saving dataset...");
        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleWizardReady()
    {
        // All processing is complete, advance to Summary step
        UploadStepper.AdvanceToStepByName(UploadStepName.Summary, "Upload complete");
        // Re-renders so the Summary step and its message appear.
        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleStepperStepChange(UploadStepName stepName)
    {
        UploadStepper.AdvanceToStepByName(stepName);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Handles step changes from LogUploadResults - updates the stepper UI.
    /// </summary>
    private async Task HandleStepChange((int StepIndex, string? Message) args)
    {
        // The tuple carries the step index and an optional message that go to the stepper
        // unchanged.
        UploadStepper.AdvanceToStep(args.StepIndex, args.Message);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Updates the stepper message only (no step change).
    /// </summary>
    public void UpdateUploadMessage(string message)
    {
        UploadStepper.UpdateMessage(message);
        // Not awaited, because the method is void; the render is queued.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Gets the name of the current upload step as the processing message.
    /// </summary>
    private string GetProcessingMessage()
    {
        // Until a step is current, the generic text is returned.
        if (UploadStepper.CurrentStep == null)
            return "Processing...";
        return UploadStepper.CurrentStep.Name;
    }

    private async Task HandleUploadCancel()
    {
        // Cancels any running token-bound work first; HandleLogUploadClose runs the same reset
        // without cancelling.
        if (ValdetorCancellationTokenSource != null)
        {
            await ValdetorCancellationTokenSource.CancelAsync();
        }

        UploadStepper.Cancel();
        await ResetUploader();
        ShowDatasetUploadDialog = false;
        ConvertedLogResults = null;

        // Force UI refresh to ensure clean state
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleLogUploadClose()
    {
        // Close resets the stepper and uploader like cancel but leaves the token source untouched.
        UploadStepper.Cancel();
        await ResetUploader();
        ShowDatasetUploadDialog = false;
        ConvertedLogResults = null;

        // Force UI refresh to ensure clean state
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    #endregion

    #region File upload

    private async Task CancelCSVTask()
    {
        // The current status is captured before it is overwritten with "Cancelling...", so a
        // cancellation log can record what was running.
        string currentCancellationStatus = CurrentLoadingStatus ?? string.Empty;

        try
        {
            if (ValdetorCancellationTokenSource != null)
            {
                // Only acts when a detection has created a token source; the status renders before
                // the token is cancelled and the dialog is hidden.
                CurrentLoadingStatus = "Cancelling...";
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // Cancel the task first
                await ValdetorCancellationTokenSource.CancelAsync();

                // Then update UI - do this as quickly as possible
                ShowProcessingDialog = false;
                // Called directly here, since this method already runs on the component's
                // dispatcher.
                StateHasChanged();

                // Evict progress reporter
                if (DatasetCsvHelper != null)
                {
                    // Unhooking keeps late progress events from the cancelled helper from
                    // overwriting the status.
                    DatasetCsvHelper.LoadProgressChanged -= this.CsvHelper_LoadProgressChanged;
                    DatasetCsvHelper.DetectProgressChanged -= this.CsvHelper_DetectProgressChanged;
                    DatasetCsvHelper.ConvertProgressChanged -= this.CsvHelper_ConvertProgressChanged;
                }

                await ResetUploader();
            }
        }
        catch (Exception ex)
        {
            // An OperationCanceledException is logged at information level with the captured
            // status; any other exception is shown to the user.
            if (ex is OperationCanceledException)
                Log.LogInformation("User cancelled. Current status was: " + currentCancellationStatus );                     else
                MessageService.ShowError(ex);
        }

    }


    #endregion

    /// <summary>
    /// Gets the list of dataset names for validation
    /// </summary>
    /// <returns>List of dataset names in the current data</returns>
    private List<string> GetDatasetNames()
    {
        // A null Data gives an empty list; duplicate names are kept.
        return Data?.Select(x => x.DatasetName).ToList() ?? new List<string>();
    }

    /// <summary>
    /// Invalidates the base knowledge investigation cache for a dataset.
    /// </summary>
    private async Task InvalidateBaseKnowledgeCacheAsync(Guid datasetId)
    {
        // Deletes the execution cache of each notebook in the dataset's base knowledge
        // investigation; all errors are logged and not rethrown, so callers continue.
        try
        {
            // Get base knowledge investigation for this dataset
            var baseKnowledge = DbService.Database.Investigations.GetBaseKnowledgeInvestigation(datasetId);
            // A dataset without a base knowledge investigation has nothing to invalidate and
            // returns early.
            if (baseKnowledge == null)
            {
                Log.LogInformation("No base knowledge investigation to invalidate for dataset {DatasetId}", datasetId);
                return;
            }

            // Get notebooks in base knowledge investigation
            var notebooks = DbService.Database.Notebooks.GetAll(baseKnowledge.InvestigationId);

            // Counts one deletion per notebook; if a deletion throws, the loop stops, earlier
            // deletions stay, and the catch logs the error.
            int deletedCount = 0;
            foreach (var notebook in notebooks)
            {
                // Delete execution cache for each notebook
                await DbService.Database.NotebookExecutions.DeleteExecutionAsync(notebook.NotebookId);
                deletedCount++;
                Log.LogDebug("Deleted execution cache for notebook {NotebookId} ({NotebookName})",
                    notebook.NotebookId, notebook.Name);
            }

            Log.LogInformation("Invalidated base knowledge cache for dataset {DatasetId} - deleted {Count} execution records",
                datasetId, deletedCount);
        }
        catch (Exception ex)
        {
            // Log but don't fail
            Log.LogError(ex, "Error invalidating base knowledge cache for dataset {DatasetId}", datasetId);
        }
    }

    #region Cleanup

    void IDisposable.Dispose()
    {
        // Detaches the three progress handlers so the helper no longer calls into this disposed
        // component.
        if (DatasetCsvHelper != null)
        {
            DatasetCsvHelper.LoadProgressChanged -= this.CsvHelper_LoadProgressChanged;
            DatasetCsvHelper.DetectProgressChanged -= this.CsvHelper_DetectProgressChanged;
            DatasetCsvHelper.ConvertProgressChanged -= this.CsvHelper_ConvertProgressChanged;
        }
    }

    #endregion
}
