using valdetor.Engine.IO.Csv;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Pages.Dataset.DataGrid;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Pages.Dataset;

public class DatasetUploader : ComponentBase
{
    #region Services
    [Inject]
    private Microsoft.Extensions.Logging.ILogger<DatasetUploader> Logger { get; set; } = null!;

    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required IStringLocalizer<Resources.SharedResources> L { get; set; }

    #endregion Services

    [Parameter]
    public CsvFileSettings CSVFileSettings { get; set; }

    [Parameter]
    public CsvFileEncodingEtc EncodingSettings { get; set; }

    [Parameter]
    public DetectColumnsResult DetectedColumnsResult { get; set; }

    [Parameter]
    public string FilePath { get; set; }

    [Parameter]
    public string OriginalFileName { get; set; }

    [Parameter]
    public bool Reupload { get; set; }

    [Parameter]
    public valdetor.DatabaseRepository.Models.TblDataset ExistingDataset { get; set; }

    [Parameter]
    public EventCallback<bool> OnClose { get; set; }

    [Parameter]
    public EventCallback<LogCreationResult> OnLogCreated { get; set; }

    [Parameter]
    public EventCallback<(int stepNumber, string completedStepName)> OnStepChange { get; set; }

    [Parameter]
    public bool RenderInline { get; set; } = false;

    /// <summary>
    /// Gets the file extension from the FilePath (e.g., ".xes" or ".csv")
    /// </summary>
    public string FileExtension { get; private set; }

    /// <summary>
    /// Indicates whether the processing dialog should be shown during log generation.
    /// </summary>
    public bool ShowProcessingDialog { get; private set; } = false;

    /// <summary>
    /// The current status message to display in the loading indicator.
    /// </summary>
    public string CurrentLoadingStatus { get; private set; } = null;

    public bool Ready { get; private set; }

    /// <summary>
    /// Initialize extension after parameters are set (called for every new Log Creation Upload)
    /// </summary>
    protected override void OnInitialized()
    {
        base.OnInitialized();

        // Extract file extension for use in file type detection
        if (!string.IsNullOrEmpty(FilePath))
        {
            this.FileExtension = Path.GetExtension(FilePath);
        }
    }

    public SuperLog ExistingLog
    {
        get;
        private set;
    }

    /// <summary>
    /// Reupload loading happens after the first render so the processing indicator can be shown
    /// while the existing log loads; nothing type-specific renders until Ready is set.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender)
            {
                // Only attempt to load the dataset if we are in reupload mode
                if (Reupload)
                {
                    // A reupload without a dataset is reported through the catch below, so Ready
                    // stays false and no uploader is ever rendered.
                    ArgumentNullException.ThrowIfNull(ExistingDataset, nameof(ExistingDataset));
                    // This can be null when loading fails, because GetExistingDatasetLog shows its
                    // own error and returns null; the child dialogs then receive a null
                    // ExistingLog.
                    ExistingLog = await GetExistingDatasetLog(ExistingDataset.DatasetId); // only used if the file has not changed
                }

                Ready = true;
                // Ready is set outside the render cycle, so a re-render must be requested
                // explicitly or the uploader would never appear.
                StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Renders the uploader that matches the file type, plus the processing indicator.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Ready)
        {
            // The match ignores case, so ".CSV" or ".XES" select the same uploader as their
            // lower-case forms. An empty or missing FilePath leaves
            // FileExtension null, which also renders nothing here.
            switch (FileExtension?.ToLowerInvariant())
            {
                case ".csv":
                    if (RenderInline)
                    {
                        builder.OpenElement(0, "div");
                        builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-overflow-hidden tw-p-4");
                        RenderDatasetBuilderGrid(builder);
                        builder.CloseElement();
                    }
                    else
                    {
                        // Sequence numbers differ per branch (0-15, 20-28, 30-38, 40-43, 50-51) so
                        // the diff algorithm never mistakes one uploader for another when the
                        // branch changes.
                        builder.OpenComponent<SuperDialog>(10);
                        builder.AddAttribute(11, "Height", "98%");
                        builder.AddAttribute(12, "Width", "98%");
                        builder.AddAttribute(13, "IsDialogShown", true);
                        builder.AddAttribute(14, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync(true)));
                        builder.AddAttribute(15, "Body", (RenderFragment)RenderDatasetBuilderGrid);
                        builder.CloseComponent();
                    }
                    break;

                case ".xes":
                // Compressed logs go to the same dialog as plain XES; only the extension is
                // checked, not the inner file type.
                case ".gz":
                    builder.OpenComponent<XESUploaderDialog>(20);
                    builder.AddAttribute(21, "FilePath", FilePath);
                    builder.AddAttribute(22, "OriginalFileName", OriginalFileName);
                    builder.AddAttribute(23, "ExistingLog", ExistingLog);
                    builder.AddAttribute(24, "IsReupload", Reupload);
                    builder.AddAttribute(25, "ExistingDataset", ExistingDataset);
                    builder.AddAttribute(26, "OnLogCreated", EventCallback.Factory.Create<LogCreationResult>(this, HandleLogCreation));
                    builder.AddAttribute(27, "OnSaved", EventCallback.Factory.Create<bool>(this, () => OnClose.InvokeAsync(true)));
                    builder.AddAttribute(28, "OnCancel", EventCallback.Factory.Create<bool>(this, () => OnClose.InvokeAsync(true)));
                    builder.CloseComponent();
                    break;

                case ".mzz":
                    builder.OpenComponent<BinaryLogUploaderDialog>(30);
                    builder.AddAttribute(31, "FilePath", FilePath);
                    builder.AddAttribute(32, "OriginalFileName", OriginalFileName);
                    builder.AddAttribute(33, "IsReupload", Reupload);
                    builder.AddAttribute(34, "ExistingLog", ExistingLog);
                    builder.AddAttribute(35, "ExistingDataset", ExistingDataset);
                    builder.AddAttribute(36, "OnLogCreated", EventCallback.Factory.Create<LogCreationResult>(this, HandleLogCreation));
                    builder.AddAttribute(37, "OnSaved", EventCallback.Factory.Create<bool>(this, () => OnClose.InvokeAsync(true)));
                    builder.AddAttribute(38, "OnCancel", EventCallback.Factory.Create<bool>(this, () => OnClose.InvokeAsync(true)));
                    builder.CloseComponent();
                    break;

                // Zip archives are recognized but only get a message dialog; no uploader is opened
                // for them.
                case ".zip":
                    builder.OpenComponent<SuperDialog>(40);
                    builder.AddAttribute(41, "IsDialogShown", true);
                    builder.AddAttribute(42, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync(true)));
                    builder.AddAttribute(43, "Body", (RenderFragment)(body =>
                    {
                        body.OpenElement(0, "div");
                        body.AddAttribute(1, "class", "tw-p-4");
                        body.AddContent(2, L["Dataset.Upload.UnsupportedFileType"].Value);
                        body.CloseElement();
                    }));
                    builder.CloseComponent();
                    break;
            }
        }

        // This sits outside the Ready check because the indicator has to be visible while the
        // existing log loads, which is before Ready becomes true.
        if (ShowProcessingDialog)
        {
            builder.OpenComponent<SuperProgressComponent>(50);
            builder.AddAttribute(51, "CurrentLoadingStatus", CurrentLoadingStatus);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Renders the CSV dataset builder grid.
    /// </summary>
    private void RenderDatasetBuilderGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DatasetBuilderGrid>(0);
        builder.AddAttribute(1, "FilePath", FilePath);
        builder.AddAttribute(2, "OriginalFileName", OriginalFileName);
        builder.AddAttribute(3, "DetectedColumnsResult", DetectedColumnsResult);
        builder.AddAttribute(4, "CSVFileSettings", CSVFileSettings);
        builder.AddAttribute(5, "IsReupload", Reupload);
        builder.AddAttribute(6, "FileEncodingEtc", EncodingSettings);
        builder.AddAttribute(7, "ExistingDataset", ExistingDataset);
        builder.AddAttribute(8, "EnableFooter", true);
        builder.AddAttribute(9, "ExistingLog", ExistingLog);
        builder.AddAttribute(10, "OnLogCreated", EventCallback.Factory.Create<LogCreationResult>(this, HandleLogCreation));
        // The parent's callback is forwarded unchanged, so step changes bypass this component.
        builder.AddAttribute(11, "OnStepChange", OnStepChange);
        builder.AddAttribute(12, "OnCancel", EventCallback.Factory.Create<bool>(this, () => OnClose.InvokeAsync(true)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Handles the LogCreationResult from the DataGrid and applies case limiting if needed.
    /// </summary>
    private async Task HandleLogCreation(LogCreationResult results)
    {
        try
        {
            Logger.LogInformation("HandleLogCreation started for file {FileName}", this.OriginalFileName);
            ArgumentNullException.ThrowIfNull(results, nameof(results));
            ArgumentNullException.ThrowIfNull(results.EventLog, nameof(results.EventLog));

            results.FinalLog = results.EventLog;

            // Get MaxAllowedCases FIRST so we can pass it to the grid for pagination and footer display
            results.MaxAllowedCases = ApplicationState.GetMaxAllowedCurrentTenantCases();

            // Determine if case count reduction will be needed
            if (results.EventLog.CaseView.Rows.Count > results.MaxAllowedCases)
            {
                Logger.LogInformation(
                    "Reducing log from {ActualCases} to {MaxCases} cases",
                    results.EventLog.CaseView.Rows.Count,
                    results.MaxAllowedCases);

                // EventLog keeps the full log, and only FinalLog holds the reduced one.
                results.FinalLog = results.EventLog.ReduceLogToNCases(results.MaxAllowedCases);
                results.CaseCountWasReduced = true;
            }
            else
            {
                results.FinalLog = results.EventLog;
                results.CaseCountWasReduced = false;
            }
            // Notify parent
            await OnLogCreated.InvokeAsync(results);
            Logger.LogInformation("HandleLogCreation completed successfully");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error in HandleLogCreation for file {FileName}", OriginalFileName);
            MessageService.ShowError(ex);
        }
    }

    /// <summary>
    /// Loads the existing dataset log from the repository for reupload scenarios.
    /// If the dataset or its log cannot be loaded, an error is shown and null is returned.
    /// </summary>
    /// <param name="existingDatasetId">The dataset ID to load</param>
    /// <returns>The loaded SuperLog, or null if the dataset was not found or has no log data</returns>
    private async Task<SuperLog> GetExistingDatasetLog(Guid? existingDatasetId)
    {
        try
        {
            // Log the existing dataset ID
            Logger.LogInformation("Loading existing dataset log for DatasetId: {DatasetId}", existingDatasetId);

            // The indicator is shown before the argument checks, so every exit path below must
            // hide it again; all three exits do.
            this.ShowProcessingDialog = true;
            this.CurrentLoadingStatus = L["Dataset.Upload.LoadingExistingLog"];
            await InvokeAsync(StateHasChanged);

            // A null id is only reported through the catch, which shows the exception and returns
            // null.
            ArgumentNullException.ThrowIfNull(existingDatasetId, nameof(existingDatasetId));

            if (ExistingDataset == null)
            {
                this.ShowProcessingDialog = false;
                this.CurrentLoadingStatus = null;
                await InvokeAsync(StateHasChanged);
                MessageService.ShowError(L["Dataset.Upload.DatasetNotFound"]);
                return null;
            }

            // Load the log directly via DatasetReadHelper.
            var log = await valdetor.DatabaseRepository.DatasetReadHelper.LoadSuperLogAsync(
                this.ApplicationState.GetCurrentTenant(), ExistingDataset);

            // A null log is turned into an exception so it takes the same cleanup-and-error path
            // as a load failure.
            ArgumentNullException.ThrowIfNull(log, nameof(log));

            this.ShowProcessingDialog = false;
            this.CurrentLoadingStatus = null;
            await InvokeAsync(StateHasChanged);
            return log;
        }
        catch (Exception ex)
        {
            this.ShowProcessingDialog = false;
            this.CurrentLoadingStatus = null;
            await InvokeAsync(StateHasChanged);
            MessageService.ShowError(ex);
            return null;
        }
    }
}
