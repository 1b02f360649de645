using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using valdetor.Blazor.Components.DragDrop;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Logging;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Enums;
using valdetor.Studio.Shared.Models;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Shared.Services.ColumnAnalysis;
using valdetor.Studio.Types;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Pages.Dataset.DataGrid;

/// <summary>
/// Passes itself as a fixed cascading value to the header, cell and column editor children, so they
/// can call back into it. It implements IDisposable so that it can detach from the CSV helper's
/// progress events and cancel any CSV operation still running.
/// </summary>
public class DatasetBuilderGrid : ComponentBase, IDisposable
{
    /// <summary>
    /// Supplies the current project id, which is used for naming and duplicate checks and goes into
    /// the created log, and the tenant id that is passed to the column selection service.
    /// </summary>
    [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

    /// <summary>
    /// Holds the parsed table, the per-column statistics and the total row count. It must be set
    /// before initialization: if it is null, OnInitializedAsync throws, shows the error and leaves
    /// the grid without rows. ReanalyzeWithNewSettings replaces it, so after a reanalysis it no
    /// longer matches the value the parent passed in.
    /// </summary>
    [Parameter] public DetectColumnsResult? DetectedColumnsResult { get; set; }

    /// <summary>
    /// Column confidence scores from LLM detection (column name -> confidence 0-100).
    /// Only populated when UsedLlmDetection is true.
    /// </summary>
    public Dictionary<string, int> ColumnConfidenceScores { get; private set; } = new Dictionary<string, int>();

    /// <summary>
    /// LLM column selection result, if LLM detection was used.
    /// </summary>
    public ColumnSelectionResult? LlmColumnSuggestion { get; private set; }

    /// <summary>
    /// Whether LLM-based column detection was successfully used.
    /// </summary>
    public bool UsedLlmDetection { get; private set; } = false;

    /// <summary>
    /// Whether LLM is currently detecting columns (shows spinner).
    /// </summary>
    public bool IsDetectingColumns { get; private set; } = false;

    /// <summary>
    /// Starts as the parent's value and is replaced by a fresh CsvFileSettings built from
    /// FileEncodingEtc on each reanalysis. Its CultureInfo is needed for the typed-table
    /// conversions in the column editor paths. SetCSVFileInformation writes the role column names
    /// into it just before the final conversion.
    /// </summary>
    [Parameter] public CsvFileSettings? CSVFileSettings { get; set; }

    /// <summary>
    /// Maps each role to one column name, so a role can hold at most one column.
    /// HandleSetColumnType only removes other roles that share the column when it reassigns a role
    /// that is already present. Adding a role for the first time leaves other roles alone, so two
    /// roles can name the same column.
    /// </summary>
    private Dictionary<DatasetColumnType, string>? DatasetColumnDefinitions { get; set; } = new Dictionary<DatasetColumnType, string>();

    /// <summary>
    /// A list snapshot of GridData's rows that feeds the virtualized body. Its first ten entries
    /// are sent as samples for column selection. It is rebuilt whenever GridData is replaced. While
    /// it is null, BuildGridContent renders only the name header.
    /// </summary>
    public List<DataRow>? GridDataRows { get; set; }

    /// <summary>
    /// Holds the encoding, delimiter and culture chosen for reading the file. The advanced-settings
    /// handlers change it in place before they reanalyze. When it is null, those handlers return at
    /// once and the settings panel and its summary are not rendered.
    /// </summary>
    [Parameter] public CsvFileEncodingEtc? FileEncodingEtc { get; set; }

    /// <summary>
    /// Last cell or row selection received from a cell template. It is stored here and also
    /// forwarded to OnDataSelected.
    /// </summary>
    public GridSelectionResult? CurrentSelectedItem { get; private set; }

    /// <summary>
    /// The column shown in the column editor. BuildRenderTree reads its ColumnName while the editor
    /// is visible, and the editor's close callback sets it back to null.
    /// </summary>
    public ColumnInfo? CurrentColumnInformation { get; set; }

    /// <summary>
    /// The table whose columns become the grid headers and cells. Role matching compares column
    /// names against this table's DataColumn names.
    /// </summary>
    public DataTable? GridData { get; set; }

    public bool ColumnEditorVisible { get; private set; } = false;

    /// <summary>
    /// Raised once conversion has finished, carrying the event log together with the name,
    /// description, project and toggle values. It is raised whether the conversion reports success
    /// or not; the Success flag is passed through unchanged.
    /// </summary>
    [Parameter] public EventCallback<LogCreationResult> OnLogCreated { get; set; }

    /// <summary>
    /// Set from the existing dataset on a reupload, or from a unique name based on the file name
    /// for a new dataset. The name input in the dataset editor changes it and runs validation
    /// again.
    /// </summary>
    public string? DatasetDisplayName { get; set; }

    /// <summary>
    /// Cached result of HasValidName. It is recomputed only at initialization and when the name
    /// input changes, not on every render.
    /// </summary>
    public bool ValidName{ get; private set; }= true;

    /// <summary>
    /// Filled by GenerateDescription each time the dataset editor opens, and then bound two-way to
    /// the editor's textarea.
    /// </summary>
    public string? DatasetDescription { get; set; }

    /// <summary>
    /// Set by the toggle under the grid. It is passed to the log creation result; nothing else in
    /// this component reads it.
    /// </summary>
    public bool UseOnlyEventColumns { get; private set; } = false;

    /// <summary>
    /// Set by the toggle under the grid and only passed on to the log creation result.
    /// </summary>
    public bool IsLocalTime { get; private set; } = false;

    /// <summary>
    /// When true, a footer under the grid shows how many rows are loaded against the file's total
    /// row count.
    /// </summary>
    [Parameter] public bool EnableFooter { get; set; } = false;

    /// <summary>
    /// Switches three behaviours: the name comes from ExistingDataset and is never validated,
    /// detection uses ExistingLog's column names, and the Next button's title lists any missing
    /// roles.
    /// </summary>
    [Parameter] public bool IsReupload { get; set; } = false;

    /// <summary>
    /// Required when IsReupload is true. Its case id, activity and time column names must be
    /// non-blank, or detection throws.
    /// </summary>
    [Parameter] public SuperLog? ExistingLog { get; set; }

    /// <summary>
    /// Read only on a reupload, and only for its DatasetName; initialization throws if it is
    /// missing then.
    /// </summary>
    [Parameter] public valdetor.DatabaseRepository.Models.TblDataset? ExistingDataset { get; set; }

    [Parameter] public EventCallback<GridSelectionResult> OnDataSelected { get; set; }

    [Parameter] public EventCallback<bool> OnCancel { get; set; }

    /// <summary>
    /// Receives a wizard step number with a status message: step 2 when AI column detection starts
    /// and step 3 when conversion to an event log starts.
    /// </summary>
    [Parameter] public EventCallback<(int Step, string? Message)> OnStepChange { get; set; }

    /// <summary>
    /// Text shown in the progress component. The CSV helper's progress events overwrite it while a
    /// load, detection or conversion runs.
    /// </summary>
    public string? CurrentLoadingStatus { get; private set; }

    /// <summary>
    /// Shows the progress component. It is raised during reanalysis and column-type changes, and
    /// lowered again on both success and failure.
    /// </summary>
    public bool ShowProcessingDialog { get; private set; } = false;

    /// <summary>
    /// Created in OnInitializedAsync and set back to null in Dispose. The reanalysis, conversion
    /// and column-editing paths all check it, or throw, before they use it.
    /// </summary>
    public CsvHelper? DatasetCsvHelper { get; private set; }

    public bool DatasetEditorVisible { get; private set; } = false;

    /// <summary>
    /// Tooltip for the disabled Next button. It is written only on the reupload path of
    /// VerifyRequiredColumnsSelected, and holds one line for each missing requirement.
    /// </summary>
    public string? DisabledTitle { get; private set; }

    /// <summary>
    /// A pending request to change a mapped column's value type. HandleSetColumnType sets it, and
    /// CheckIfProperColumnType or the dialog's close handler consume it and clear it again.
    /// </summary>
    public DatasetColumnDefinition? CurrentChangeColumnInfo { get; private set; }

    /// <summary>
    /// Shows the confirmation dialog for time and requestor columns whose desired type differs from
    /// the one the role needs.
    /// </summary>
    public bool ConvertColumnConfirmationVisible { get; private set; } = false;

    [Inject] public required DatasetService DatasetService { get; set;}

    [Inject] public required valdetor.Shared.Services.MessageService MessageService { get; set;}

    [Inject] public required ILogger<DatasetBuilderGrid> Log { get; set;}

    [Inject] public required Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; }

    /// <summary>
    /// Its SelectColumnsAsync receives the detected column statistics, the sample rows and the
    /// tenant id, and returns the suggested role columns with their confidence values.
    /// </summary>
    [Inject] public required ColumnSelectionService ColumnSelectionService { get; set; }

    /// <summary>
    /// Records start and end markers for detection, reanalysis and conversion. The calls only log;
    /// they have no effect on control flow.
    /// </summary>
    [Inject] public required UploadTimingLogger TimingLogger { get; set; }

    /// <summary>
    /// Looks up localized UI text. Some messages built in this component, such as missing-column
    /// lines, progress text and the conversion dialog text, are literal English instead.
    /// </summary>
    [Inject] public required IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

    /// <summary>
    /// An empty string after a successful validation, otherwise the main error from
    /// ValidateDatasetName. It is shown next to the name in both the header and the dataset editor.
    /// </summary>
    public string? HasValidNameErrorMessage { get; private set; }

    /// <summary>
    /// Path of the CSV file on disk. Reanalysis quietly does nothing when it is null, while
    /// Continue throws and shows an error if it is null or blank.
    /// </summary>
    [Parameter] public string? FilePath { get; set; }

    /// <summary>
    /// Used only to build the default dataset name for a new upload, by removing the extension; a
    /// null value falls back to "Dataset".
    /// </summary>
    [Parameter] public string? OriginalFileName { get; set; }

    public bool IsValdetorOnly { get; set; }

    /// <summary>
    /// Whether the advanced settings section is expanded.
    /// </summary>
    public bool AdvancedSettingsExpanded { get; private set; } = false;

    /// <summary>
    /// The currently selected country/region for culture formatting.
    /// </summary>
    public RegionInfo? CurrentRegion { get; private set; }

    /// <summary>
    /// Whether a custom delimiter is being used (not one of the standard options).
    /// </summary>
    public bool CustomDelimiter { get; private set; } = false;

    /// <summary>
    /// Whether the CSV is being re-analyzed with new encoding/culture/delimiter settings.
    /// </summary>
    public bool IsReanalyzing { get; private set; } = false;

    /// <summary>
    /// Whether to show the cancel confirmation dialog.
    /// </summary>
    public bool ShowCancelConfirmation { get; private set; } = false;

    /// <summary>
    /// Each long CSV operation (reanalysis and final conversion) gets a new source just before it
    /// starts. CancelCSVTask and Dispose cancel whichever source is current at that moment.
    /// </summary>
    public CancellationTokenSource? ValdetorCancellationTokenSource { get; private set; } = new CancellationTokenSource();

    /// <summary>
    /// Encodings offered in the advanced settings.
    /// </summary>
    public List<Encoding> EncodingValues { get; private set; } = new List<Encoding>();

    /// <summary>
    /// Standard delimiters offered in the advanced settings (display name -> delimiter).
    /// </summary>
    public Dictionary<string, string> DelimiterValidValues { get; private set; } = new Dictionary<string, string>();

    /// <summary>
    /// Countries offered for culture formatting.
    /// </summary>
    public List<RegionInfo> Countries { get; private set; } = new List<RegionInfo>();

    /// <summary>
    /// The culture used for each offered country.
    /// </summary>
    public Dictionary<RegionInfo, CultureInfo> CountryCultures { get; private set; } = new Dictionary<RegionInfo, CultureInfo>();

    /// <summary>
    /// Starts as the "$Other" option value and is replaced by the custom delimiter text once one is
    /// entered or loaded from FileEncodingEtc. HandleDelimiterChange checks a selection against
    /// both this value and the literal "$Other".
    /// </summary>
    public string? OtherDelimiterValue { get; set; } = "$Other";

    /// <summary>
    /// Parameters are already set when this runs, which InitializeAdvancedSettingsOptions relies on
    /// because it reads FileEncodingEtc. Any exception, including a missing DetectedColumnsResult
    /// or ExistingDataset, is shown through MessageService; the component then renders with
    /// whatever state was set up to that point.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            // The progress handlers are attached before any CSV operation can run, so every load,
            // detect or convert phase updates the status text.
            DatasetCsvHelper = new CsvHelper();
            DatasetCsvHelper.LoadProgressChanged += CsvHelper_LoadProgressChanged;
            DatasetCsvHelper.DetectProgressChanged += CsvHelper_DetectProgressChanged;
            DatasetCsvHelper.ConvertProgressChanged += CsvHelper_ConvertProgressChanged;

            InitializeAdvancedSettingsOptions();

            DatasetColumnDefinitions = new Dictionary<DatasetColumnType, string>();

            ArgumentNullException.ThrowIfNull(DetectedColumnsResult);
            // The grid shows the table that came with the detection result, so the headers and the
            // ColumnInfoList describe the same columns.
            GridData = DetectedColumnsResult.CsvDataTable;
            ArgumentNullException.ThrowIfNull(GridData);
            // Copies the rows into a list, because the virtualized body needs an indexable
            // collection and DataRowCollection is not generic.
            GridDataRows = GridData.Rows.OfType<DataRow>().Select(x => x).ToList();

            if (IsReupload == true)
            {
                ArgumentNullException.ThrowIfNull(ExistingDataset);
                DatasetDisplayName = ExistingDataset.DatasetName;
            }
            else
            {
                // For example, an OriginalFileName of "orders_2023.csv" gives "orders_2023" as the
                // base name. A null OriginalFileName gives null here, which then falls back to
                // "Dataset".
                var defaultLogName = Path.GetFileNameWithoutExtension(OriginalFileName);
                var projectId = ApplicationState.GetCurrentProjectId();
                DatasetDisplayName = DatasetService.GetUniqueDatasetName(projectId, defaultLogName ?? "Dataset");
            }

            // Validation runs only after the name has been chosen, so the header shows the right
            // check or error icon on the first render.
            ValidName = HasValidName();

            // Detection runs last because it needs GridData and the column statistics. On a
            // reupload it can throw if ExistingLog lacks required names; the catch above then
            // shows that error.
            await TryToDetectColumns();
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }


    /// <summary>
    /// Fills DatasetColumnDefinitions automatically. On a reupload it uses the previous log's
    /// column names. For a new dataset it tries AI selection and, unless that succeeds, falls back
    /// to fixed name lists. Either way each role goes through SetColumnIfPossible, which leaves a
    /// role empty when no suitable column matches. ReanalyzeWithNewSettings calls it again after
    /// the mappings have been cleared.
    /// </summary>
    private async Task TryToDetectColumns()
    {
        if (GridData == null)
            return;

        // For reupload, use heuristic detection based on existing log settings
        if (IsReupload)
        {
            ArgumentNullException.ThrowIfNull(ExistingLog);

            if (ExistingLog != null)
            {
                // The case id, activity and time names are required on a reupload; a blank one
                // throws out of detection, so no later role is set.
                ArgumentException.ThrowIfNullOrWhiteSpace(ExistingLog.CaseTable.CaseIdColumnName);
                await SetColumnIfPossible(
                    GridData, DatasetColumnType.CaseId,
                    new[] { ExistingLog.CaseTable.CaseIdColumnName });

                ArgumentException.ThrowIfNullOrWhiteSpace(ExistingLog.EventTable.ActivityColumnName);
                await SetColumnIfPossible(
                    GridData, DatasetColumnType.Activity,
                    new[] { ExistingLog.EventTable.ActivityColumnName });

                ArgumentException.ThrowIfNullOrWhiteSpace(ExistingLog.EventTable.TimeColumnName);
                await SetColumnIfPossible(
                    GridData, DatasetColumnType.EndTime,
                    new[] { ExistingLog.EventTable.TimeColumnName });

                // The optional roles reuse the previous log's column when it had one, and
                // otherwise try the same candidate names as the fallback detection.
                if (!String.IsNullOrWhiteSpace(ExistingLog.EventTable.StartTimeColumnName))
                    await SetColumnIfPossible(
                        GridData, DatasetColumnType.StartTime,
                        new[] { ExistingLog.EventTable.StartTimeColumnName });
                else
                    await SetColumnIfPossible(
                        GridData, DatasetColumnType.StartTime,
                        new[] { "Start Time", "Start Date" });

                if (!String.IsNullOrWhiteSpace(ExistingLog.EventTable.ResourceColumnName))
                    await SetColumnIfPossible(
                        GridData, DatasetColumnType.Resource,
                        new[] { ExistingLog.EventTable.ResourceColumnName });
                else
                    await SetColumnIfPossible(
                        GridData, DatasetColumnType.Resource,
                        new[] { "Resource", "User", "Employee", "event org:resource" });
            }
        }
        else
        {
            // For new datasets, try LLM detection first, then fall back to heuristics
            bool llmSuccess = false;

            if (IsLlmAvailable())
            {
                try
                {
                    // The spinner overlay is raised and rendered before the service call, because
                    // that call may take several seconds.
                    IsDetectingColumns = true;
                    await InvokeAsync(StateHasChanged);

                    // Notify stepper that we're entering step 2
                    if (OnStepChange.HasDelegate)
                    {
                        await OnStepChange.InvokeAsync((2, "AI is analyzing your columns..."));
                    }

                    Log.LogInformation("Attempting LLM-based column detection");
                    TimingLogger.LogColumnSelectionStart("LLM");
                    // Returns false without assigning anything when the suggestion is missing,
                    // marked as an error or incomplete. An exception thrown here is caught below
                    // and also leads to the fallback.
                    llmSuccess = await TryLlmColumnDetectionAsync();
                    IsDetectingColumns = false;
                    await InvokeAsync(StateHasChanged);

                    // A successful AI pass returns early, so name matching never runs on top of
                    // it, even when some suggested columns could not be assigned.
                    if (llmSuccess)
                    {
                        TimingLogger.LogColumnSelectionEnd(DatasetColumnDefinitions.Count);
                        return; // LLM detection successful, skip heuristics
                    }

                    TimingLogger.Log("LLM_DETECTION_FAILED", "Falling back to heuristics");
                }
                catch (Exception ex)
                {
                    // The overlay flag is reset here as well, so a service exception never leaves
                    // the spinner covering the page.
                    IsDetectingColumns = false;
                    await InvokeAsync(StateHasChanged);
                    TimingLogger.Log("LLM_DETECTION_ERROR", ex.Message);
                    Log.LogWarning(ex, "LLM column detection failed, falling back to standard detection");
                }
            }

            // Fall back to standard heuristic detection
            UsedLlmDetection = false;
            // Reached when the service is unavailable, fails or throws. UsedLlmDetection is reset
            // first so the headers show no confidence badges for name-matched columns.
            TimingLogger.LogColumnSelectionStart("Heuristic");
            await StandardColumnDetection();
            TimingLogger.LogColumnSelectionEnd(DatasetColumnDefinitions.Count);
        }
    }

    /// <summary>
    /// Checks if LLM service is available for column detection.
    /// </summary>
    private bool IsLlmAvailable()
    {
        // Check if application is in offline mode
        if (CyraNexStaticInfo.IsOfflineMode)
        {
            // Offline mode is the only condition checked; in every other case the method reports
            // the service as available.
            Log.LogDebug("LLM not available: server is in offline mode");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Asks the LLM to pick the case id, activity, timestamp and resource columns
    /// and assigns the suggested columns with their confidence scores.
    /// </summary>
    private async Task<bool> TryLlmColumnDetectionAsync()
    {
        ArgumentNullException.ThrowIfNull(DetectedColumnsResult);
        ArgumentNullException.ThrowIfNull(DetectedColumnsResult.ColumnInfoList);
        ArgumentNullException.ThrowIfNull(GridData);

        // Turns each column's statistics into the shape the selection service expects. A null
        // column name is sent as an empty string, and the detected type is sent as its enum name.
        var detectedColumns = DetectedColumnsResult.ColumnInfoList.Data.Select(columnInfo => new DetectedColumn()
        {
            Name = columnInfo.ColumnName ?? "",
            DetectedType = columnInfo.DetectedColumnType.ToString(),
            DateTimeFormat = columnInfo.ColumnFormat,
            NullCount = columnInfo.NullCount,
            ErrorCount = columnInfo.ErrorCount,
            RowCount = columnInfo.RowCount
        }).ToList();

        var sampleRows = GetSampleRows();
        var tenantId = ApplicationState.GetCurrentTenantId();

        // Uses CancellationToken.None, so CancelCSVTask has no effect on this call.
        LlmColumnSuggestion = await ColumnSelectionService.SelectColumnsAsync(detectedColumns, sampleRows, tenantId, CancellationToken.None);

        // Any of these three conditions rejects the whole suggestion. Nothing has been assigned
        // yet at this point, so the caller's fallback starts from an empty mapping.
        if (LlmColumnSuggestion == null || LlmColumnSuggestion.HasError || !LlmColumnSuggestion.IsComplete)
        {
            Log.LogWarning("LLM column detection returned incomplete or error result: {Error}",
                LlmColumnSuggestion?.ErrorMessage ?? "null result");
            return false;
        }

        // The flag is set and the old scores are cleared before assignment, so the headers only
        // show confidences from this suggestion.
        UsedLlmDetection = true;
        ColumnConfidenceScores.Clear();

        // Confidence is stored under the suggested name even when SetColumnIfPossible cannot use
        // that column. For example, a suggested case id column whose DataColumn type is DateTime
        // stays unassigned but still has a score.
        if (!String.IsNullOrEmpty(LlmColumnSuggestion.CaseIdColumn))
        {
            await SetColumnIfPossible(GridData, DatasetColumnType.CaseId, new[] { LlmColumnSuggestion.CaseIdColumn });
            ColumnConfidenceScores[LlmColumnSuggestion.CaseIdColumn] = LlmColumnSuggestion.CaseIdConfidence;
        }

        if (!String.IsNullOrEmpty(LlmColumnSuggestion.ActivityColumn))
        {
            await SetColumnIfPossible(GridData, DatasetColumnType.Activity, new[] { LlmColumnSuggestion.ActivityColumn });
            ColumnConfidenceScores[LlmColumnSuggestion.ActivityColumn] = LlmColumnSuggestion.ActivityConfidence;
        }

        // The suggested timestamp becomes the end time only if its detected type is DateTime,
        // because SetColumnIfPossible looks up time roles with FindFirstDateTimeColumn.
        if (!String.IsNullOrEmpty(LlmColumnSuggestion.TimestampColumn))
        {
            await SetColumnIfPossible(GridData, DatasetColumnType.EndTime, new[] { LlmColumnSuggestion.TimestampColumn });
            ColumnConfidenceScores[LlmColumnSuggestion.TimestampColumn] = LlmColumnSuggestion.TimestampConfidence;
        }

        // Resource is optional. If it is empty, the role stays unassigned and the log line below
        // prints "(none)".
        if (!String.IsNullOrEmpty(LlmColumnSuggestion.ResourceColumn))
        {
            await SetColumnIfPossible(GridData, DatasetColumnType.Resource, new[] { LlmColumnSuggestion.ResourceColumn });
            ColumnConfidenceScores[LlmColumnSuggestion.ResourceColumn] = LlmColumnSuggestion.ResourceConfidence;
        }

        Log.LogInformation(
            "LLM column detection successful: CaseId={CaseId} ({CaseIdConf}%), Activity={Activity} ({ActivityConf}%), Timestamp={Timestamp} ({TimestampConf}%), Resource={Resource} ({ResourceConf}%)",
            LlmColumnSuggestion.CaseIdColumn, LlmColumnSuggestion.CaseIdConfidence,
            LlmColumnSuggestion.ActivityColumn, LlmColumnSuggestion.ActivityConfidence,
            LlmColumnSuggestion.TimestampColumn, LlmColumnSuggestion.TimestampConfidence,
            LlmColumnSuggestion.ResourceColumn ?? "(none)", LlmColumnSuggestion.ResourceConfidence);

        // Returns true even if a required role could not be matched; in that case
        // VerifyRequiredColumnsSelected keeps Next disabled until the user drags a column onto the
        // empty target.
        return true;
    }

    /// <summary>
    /// Gets sample rows from grid data for LLM analysis.
    /// </summary>
    private List<string[]> GetSampleRows()
    {
        // Returns an empty list when the grid is missing. Otherwise it returns up to ten rows,
        // each with one string per column.
        var sampleRows = new List<string[]>();

        if (GridDataRows == null || GridData == null)
            return sampleRows;

        var columnCount = GridData.Columns.Count;
        var rowsToSample = GridDataRows.Take(10).ToList(); // Sample first 10 rows

        foreach (var row in rowsToSample)
        {
            var values = new string[columnCount];
            for (int i = 0; i < columnCount; i++)
            {
                // Null cells, and DBNull cells whose ToString is empty, both become an empty
                // string, so every row array has the full column count.
                values[i] = row[i]?.ToString() ?? "";
            }
            sampleRows.Add(values);
        }

        return sampleRows;
    }


    /// <summary>
    /// Roles are tried in a fixed order: case id, activity, end time, resource, start time. Within
    /// a role, the candidate names are searched in list order and the first candidate that matches
    /// any column wins. For example, with columns "Order ID" and "Case ID", the candidate "Case Id"
    /// comes first, so "Case ID" becomes the case id.
    /// </summary>
    private async Task StandardColumnDetection()
    {
        ArgumentNullException.ThrowIfNull(GridData);

        // Candidates are compared after removing spaces, hyphens, underscores and dots and
        // ignoring case. For example, "Purchase_Order_Id" matches the candidate "PurchaseOrderId".
        await SetColumnIfPossible(
            GridData, DatasetColumnType.CaseId, new[] { "Case Id", "CaseId", "Case", "Case #", "case concept:name",
                "OrderId", "Order Id", "Order ID", "PurchaseOrderId", "Purchase Order Id", "PurchaseOrderLineId", "PurchaseOrderLineID",
                "SalesOrderId", "Sales Order Id", "InvoiceId", "Invoice Id", "TicketId", "Ticket Id", "Ticket Number",
                "DocumentNumber", "Doc Number" });


        await SetColumnIfPossible(
            GridData, DatasetColumnType.Activity, new[] { "ActivityName", "Activity Name", "Activity", "Task", "Task Name", "event concept:name", "ProcessName"});


        // The end-time candidates only match columns whose detected type is DateTime; a column
        // named "Time" that was detected as text is skipped.
        await SetColumnIfPossible(
            GridData, DatasetColumnType.EndTime, new[] { "Activity Time", "Time", "Time Stamp", "End Time", "event time:timestamp", "End Date" });

        await SetColumnIfPossible(GridData, DatasetColumnType.Resource, new[] { "Resource", "User", "Employee", "event org:resource" });

        await SetColumnIfPossible(
            GridData, DatasetColumnType.StartTime, new[] { "Start Time", "Start Date" });
    }

    /// <summary>
    /// Gets the confidence score for a column (0-100).
    /// Returns 0 if not using LLM detection or column not found.
    /// </summary>
    public int GetColumnConfidence(string? columnName)
    {
        if (String.IsNullOrEmpty(columnName))
            return 0;

        // Scores are keyed by column name, so a column that is not in the dictionary, or any
        // column after a name-matching pass, reports 0.
        return ColumnConfidenceScores.TryGetValue(columnName, out var confidence) ? confidence : 0;
    }

    /// <summary>
    /// Gets the column name assigned to a specific column type, or a "none assigned" text if not assigned.
    /// </summary>
    public string GetAssignedColumnName(DatasetColumnType columnType)
    {
        // Unassigned roles show localized placeholder text under their drag target instead of an
        // empty string.
        return DatasetColumnDefinitions.TryGetValue(columnType, out var columnName) ? columnName : L["Dataset.Grid.NoneAssigned"];
    }

    /// <summary>
    /// Initializes the advanced settings options (encodings, delimiters, cultures).
    /// </summary>
    private void InitializeAdvancedSettingsOptions()
    {
        // Initialize encoding options
        EncodingValues = new[]
        {
            Encoding.ASCII,
            Encoding.Latin1,
            Encoding.Unicode,
            Encoding.UTF8,
            Encoding.UTF32
        }.ToList();

        // Initialize delimiter options
        DelimiterValidValues = new Dictionary<string, string>
        {
            { "Tab", "\t" },
            { "Semicolon", ";" },
            { "Comma", "," },
            { "Space", " " }
        };

        // Initialize country/culture options
        var cultureInfos = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
        // Builds one entry per region from all specific cultures. For a region with several
        // languages, such as Switzerland, only the first culture met for that region's English
        // name is kept as its culture.
        Countries = new List<RegionInfo>();
        CountryCultures = new Dictionary<RegionInfo, CultureInfo>();

        foreach (var currentCulture in cultureInfos)
        {
            var region = new RegionInfo(currentCulture.Name);
            if (!Countries.Any(x => x.EnglishName == region.EnglishName))
            {
                Countries.Add(region);
                CountryCultures.Add(region, currentCulture);
            }
        }
        // Sorts by English name, which is the order the culture dropdown lists them in.
        Countries = Countries.OrderBy(x => x.EnglishName).ToList();

        // Set current region from file settings or default to US
        if (FileEncodingEtc?.DesiredCulture != null)
        {
            try
            {
                // RegionInfo throws for a culture name with no region part. That case, and any
                // other failure here, falls back to the United States entry.
                CurrentRegion = new RegionInfo(FileEncodingEtc.DesiredCulture.Name);
            }
            catch
            {
                // If no US entry exists, CurrentRegion stays null and the culture dropdown shows
                // no selection.
                CurrentRegion = Countries.FirstOrDefault(x => x.TwoLetterISORegionName == "US");
            }
        }
        else
        {
            CurrentRegion = Countries.FirstOrDefault(x => x.TwoLetterISORegionName == "US");
        }

        // Check if custom delimiter is being used
        if (FileEncodingEtc is not null)
        {
            // Only the four standard characters count as standard; any other value, including
            // null, marks the delimiter as custom and copies it into the text box value.
            CustomDelimiter = FileEncodingEtc.DesiredDelimiter is not ("\t" or ";" or "," or " ");
            if (CustomDelimiter)
            {
                OtherDelimiterValue = FileEncodingEtc.DesiredDelimiter;
            }
        }
    }

    /// <summary>
    /// Toggles the visibility of advanced CSV settings.
    /// </summary>
    public void ToggleAdvancedSettings()
    {
        AdvancedSettingsExpanded = !AdvancedSettingsExpanded;
    }

    /// <summary>
    /// Gets a display name for a delimiter character.
    /// </summary>
    public string GetDelimiterDisplayName(string delimiter)
    {
        // Maps the four standard delimiters to names and quotes any other value. For example, "|"
        // is shown as '|' in the settings summary.
        return delimiter switch
        {
            "\t" => "Tab",
            ";" => "Semicolon",
            "," => "Comma",
            " " => "Space",
            null => "Unknown",
            _ => $"'{delimiter}'"
        };
    }

    /// <summary>
    /// Handles encoding dropdown change.
    /// </summary>
    public async Task HandleEncodingChange(ChangeEventArgs args)
    {
        // Does nothing when FileEncodingEtc is null, since there are no settings to change.
        if (FileEncodingEtc is null)
            return;

        var encodingName = $"{args.Value}";
        // The dropdown's option values are EncodingName display strings, so the selection is
        // matched back to an Encoding by that same string. An unknown value leaves the setting
        // unchanged and starts no reanalysis.
        var encoding = EncodingValues?.FirstOrDefault(x => x.EncodingName == encodingName);
        if (encoding is not null)
        {
            FileEncodingEtc.DesiredEncoding = encoding;
            await ReanalyzeWithNewSettings();
        }
    }

    /// <summary>
    /// Handles standard delimiter dropdown change.
    /// </summary>
    public async Task HandleDelimiterChange(ChangeEventArgs args)
    {
        if (FileEncodingEtc is null)
            return;

        // The option value is the delimiter character itself, not the display name from
        // DelimiterValidValues.
        var delimiterKey = $"{args.Value}";

        // Check if it's the "Other" option
        if (delimiterKey == OtherDelimiterValue || delimiterKey == "$Other")
        {
            // Choosing Other only shows the custom text box. The file is not re-read until that
            // box receives a non-empty value.
            CustomDelimiter = true;
            // Don't reanalyze yet - wait for custom input
        }
        else
        {
            // Choosing a standard delimiter hides the custom box and re-reads the file at once.
            CustomDelimiter = false;
            FileEncodingEtc.DesiredDelimiter = delimiterKey;
            await ReanalyzeWithNewSettings();
        }
    }

    /// <summary>
    /// Handles custom delimiter input change.
    /// </summary>
    public async Task HandleCustomDelimiterChange(ChangeEventArgs args)
    {
        if (FileEncodingEtc is null)
            return;

        var customDelimiter = $"{args.Value}";
        // An empty entry is ignored, so clearing the box keeps the previous delimiter.
        // Multi-character text is stored as entered.
        if (!String.IsNullOrEmpty(customDelimiter))
        {
            OtherDelimiterValue = customDelimiter;
            FileEncodingEtc.DesiredDelimiter = customDelimiter;
            await ReanalyzeWithNewSettings();
        }
    }

    /// <summary>
    /// Handles culture/country dropdown change.
    /// </summary>
    public async Task HandleCultureChange(ChangeEventArgs args)
    {
        if (FileEncodingEtc is null)
            return;

        try
        {
            var twoLetterISORegionName = $"{args.Value}";
            // The option value is the two-letter region code. A code not in Countries sets
            // CurrentRegion to null and starts no reanalysis.
            CurrentRegion = Countries?.FirstOrDefault(x => x.TwoLetterISORegionName == twoLetterISORegionName);

            // The culture is taken from the region-to-culture table built at startup, so a region
            // always maps to the same culture it was listed with.
            if (CurrentRegion is not null && CountryCultures?.TryGetValue(CurrentRegion, out var culture) == true)
            {
                FileEncodingEtc.DesiredCulture = culture;
                await ReanalyzeWithNewSettings();
            }
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to change culture setting");
            MessageService.ShowError(L["Dataset.Grid.UnableToSetCulture"], ex);
        }
    }

    /// <summary>
    /// Re-analyzes the CSV with the updated encoding/culture/delimiter settings.
    /// </summary>
    private async Task ReanalyzeWithNewSettings()
    {
        // Returns without re-reading when the path, settings or helper is missing. The new setting
        // has already been stored in FileEncodingEtc by then.
        if (FilePath is null || FileEncodingEtc is null || DatasetCsvHelper is null)
            return;

        try
        {
            TimingLogger.LogPhaseStart("Reanalysis");
            // Both flags are raised and rendered before the long read starts, so the dropdowns are
            // disabled and the progress dialog is visible while it runs.
            IsReanalyzing = true;
            ShowProcessingDialog = true;
            CurrentLoadingStatus = L["Dataset.Grid.ReanalyzingSettings"];
            await InvokeAsync(StateHasChanged);

            // Clear any existing column selections since data structure will change
            DatasetColumnDefinitions.Clear();
            // Column names can change with a new delimiter or encoding, so every mapping and score
            // is dropped before re-reading rather than pointing at columns that may no longer
            // exist.
            ColumnConfidenceScores.Clear();
            UsedLlmDetection = false;
            LlmColumnSuggestion = null;

            // Update CSV file settings with new values
            CSVFileSettings = new CsvFileSettings(FileEncodingEtc);

            // Re-analyze the CSV
            ValdetorCancellationTokenSource = new CancellationTokenSource();
            // A new token is used for this read, so CancelCSVTask can stop it.
            TimingLogger.LogColumnDetectionStart(FilePath);
            DetectedColumnsResult = await DatasetCsvHelper.DetectColumnTypesFromCsvAsync(
                FilePath, CSVFileSettings, ValdetorCancellationTokenSource.Token, 10000);

            // The read must produce column statistics; if it does not, the exception is handled by
            // the catch below.
            ArgumentNullException.ThrowIfNull(DetectedColumnsResult.ColumnInfoList.Data);
            // The settings object was just recreated, so the detected columns have to be stored in
            // it again before any later conversion uses these settings.
            CSVFileSettings.CsvColumns = DetectedColumnsResult.ColumnInfoList.Data;
            TimingLogger.LogColumnDetectionEnd(DetectedColumnsResult.ColumnInfoList.Length, DetectedColumnsResult.TotalRowCount);

            // Update grid data
            GridData = DetectedColumnsResult.CsvDataTable;
            // The grid switches to the newly read table, and the row snapshot is rebuilt from it.
            ArgumentNullException.ThrowIfNull(GridData);
            GridDataRows = GridData.Rows.OfType<DataRow>().ToList();

            // The flags are lowered before detection runs again, so the AI spinner overlay
            // replaces the progress dialog and the dropdowns are enabled again.
            ShowProcessingDialog = false;
            IsReanalyzing = false;

            // Re-run column detection
            await TryToDetectColumns();
            TimingLogger.LogPhaseEnd("Reanalysis", "");
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            // On failure only the busy state is reset. The mappings cleared above are not
            // restored, and the grid keeps whichever table had been loaded by the time of the
            // failure.
            IsReanalyzing = false;
            ShowProcessingDialog = false;
            TimingLogger.LogPhaseEnd("Reanalysis", $"ERROR: {ex.Message}");
            Log.LogError(ex, "Failed to re-analyze CSV with new settings");
            MessageService.ShowError(L["Dataset.Grid.ReanalyzeFailed"], ex);
            await InvokeAsync(StateHasChanged);
        }
    }


    /// <summary>
    /// Assigns a role to the first matching column through HandleSetColumnType. Identifier-like
    /// roles look for a column whose DataColumn type is not DateTime, and time roles look for a
    /// column whose detected type is DateTime. Other roles, such as Requestor or None, do nothing.
    /// Any exception thrown during the attempt is caught here, so detection moves on to the next
    /// role.
    /// </summary>
    private async Task SetColumnIfPossible(DataTable gridData, DatasetColumnType columnType, string[] validColumnNames)
    {
        try
        {
            DataColumn? foundColumn = null;
            switch (columnType)
            {
                case DatasetColumnType.CaseId:
                case DatasetColumnType.Activity:
                case DatasetColumnType.Resource:
                    foundColumn = FindFirstNonDateTimeColumn(gridData, validColumnNames);

                    if (foundColumn is not null)
                    {
                        // Throws into the catch below when the matched column has no statistics
                        // entry, which leaves the role unassigned.
                        ArgumentNullException.ThrowIfNull(GetColumnInformation(foundColumn));
                        await HandleSetColumnType(new DatasetColumnDefinition()
                        {
                            ColumnName = foundColumn.ColumnName,
                            ColumnType = columnType
                        });
                    }

                    break;
                case DatasetColumnType.StartTime:
                case DatasetColumnType.EndTime:
                    foundColumn = FindFirstDateTimeColumn(gridData, validColumnNames);
                    if (foundColumn is not null)
                    {
                        await HandleSetColumnType(new DatasetColumnDefinition()
                        {
                            ColumnName = foundColumn.ColumnName,
                            ColumnType = columnType
                        });
                    }

                    break;
                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            var test = ex.Message;
        }
    }

    /// <summary>
    /// The candidate names form the outer loop, so their order decides priority rather than the
    /// column order. For example, with candidates "Start Time" and "Start Date", and columns "START
    /// TIME" (detected as text) and "start_date" (detected as DateTime), the first candidate
    /// matches but is not DateTime, and "start_date" is returned.
    /// </summary>
    private DataColumn? FindFirstDateTimeColumn(DataTable gridData, string[] columnNames)
    {
        foreach (var columnName in columnNames)
        {
            foreach (DataColumn column in gridData.Columns)
            {
                if (
                    CompareStringsIgnoreCaseAndWhiteSpace(columnName, column.ColumnName))
                {
                    var columnInfo = GetColumnInformation(column);
                    // A name match without a statistics entry throws here rather than being
                    // skipped. Callers catch this in SetColumnIfPossible.
                    ArgumentNullException.ThrowIfNull(columnInfo);
                    if (columnInfo.DetectedColumnType == TypeEnum.DateTime)
                        return column;
                }
            }
        }

        return null;
    }


    /// <summary>
    /// Checks the DataColumn's own DataType rather than the detected type that the time-column
    /// search uses.
    /// </summary>
    private DataColumn? FindFirstNonDateTimeColumn(DataTable gridData, string[] columnNames)
    {
        foreach (var columnName in columnNames)
        {
            foreach (DataColumn column in gridData.Columns)
            {
                if (CompareStringsIgnoreCaseAndWhiteSpace(columnName, column.ColumnName) && column.DataType != typeof(DateTime))
                {
                    return column;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Two strings are equal when they match after removing spaces, hyphens, underscores and dots,
    /// ignoring case. A null on either side is never equal. For example, "Case_Id" and "case id"
    /// both reduce to "CaseId" and match.
    /// </summary>
    private static bool CompareStringsIgnoreCaseAndWhiteSpace(string string1, string string2)
    {
        if (string1 == null || string2 == null)
            return false;

        var cleanString1 = RemoveNoiceCharacters(string1);
        var cleanString2 = RemoveNoiceCharacters(string2);

        // The true argument makes the comparison case-insensitive under the current culture.
        return String.Compare(cleanString1, cleanString2, true) == 0;
    }

    /// <summary>
    /// Only these four characters are removed. Tabs, colons and other punctuation remain, so "case
    /// concept:name" reduces to "caseconcept:name".
    /// </summary>
    private static string? RemoveNoiceCharacters(string stringValue)
    {
        return stringValue
            .Replace(" ", string.Empty)
            .Replace("-", string.Empty)
            .Replace("_", string.Empty)
            .Replace(".", string.Empty);
    }

    /// <summary>
    /// Runs validation and updates the error message as a side effect. On a reupload it returns
    /// true and leaves the message unchanged.
    /// </summary>
    private bool HasValidName()
    {
        if (IsReupload)
            return true; // For reupload, skip name validation (name is already set)

        var validName = ValidateDatasetName(DatasetDisplayName);
        if (validName.IsSuccess)
        {
          HasValidNameErrorMessage = string.Empty;
        }
        else
        {
          HasValidNameErrorMessage = validName.GetMainError();
        }
        return validName.IsSuccess;
    }

    /// <summary>
    /// Finds a column's statistics by exact, case-sensitive name. It returns null when there is no
    /// match. Any exception, such as missing detection results, is shown to the user and also gives
    /// null.
    /// </summary>
    private ColumnInfo? GetColumnInformation(DataColumn column)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(column);
            ArgumentNullException.ThrowIfNull(DetectedColumnsResult);
            ArgumentNullException.ThrowIfNull(DetectedColumnsResult.ColumnInfoList);
            return DetectedColumnsResult.ColumnInfoList.Data.FirstOrDefault(x => x.ColumnName == column.ColumnName);
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
        return null;
    }

    /// <summary>
    /// Ignores a null selection; otherwise it remembers the selection and passes it on to the
    /// parent.
    /// </summary>
    private async Task HandleSelection(GridSelectionResult selectionResult)
    {
        if (selectionResult == null)
            return;

        CurrentSelectedItem = selectionResult;
        await OnDataSelected.InvokeAsync(selectionResult);
    }

    /// <summary>
    /// Returns true when the Next button must be disabled, not when the selection is valid. Case
    /// id, activity, end time and a valid name are required; start time and resource are
    /// optional. This runs on every render of the grid content.
    /// </summary>
    public bool VerifyRequiredColumnsSelected()
    {
        try
        {
            // Collects one line per missing requirement. The lines only reach the user through
            // DisabledTitle on a reupload.
            var stringBuilder = new StringBuilder();
            var disable = false;

            ArgumentNullException.ThrowIfNull(DatasetColumnDefinitions);
            // Required: Case Id
            if (!DatasetColumnDefinitions.ContainsKey(DatasetColumnType.CaseId))
            {
                stringBuilder.AppendLine("Missing Case Id Column Selection");
                disable = true;
            }

            // Required: Activity
            if (!DatasetColumnDefinitions.ContainsKey(DatasetColumnType.Activity))
            {
                stringBuilder.AppendLine("Missing Activity Column Selection");
                disable = true;
            }

            // EndTime is required for both new datasets and reuploads
            if (!DatasetColumnDefinitions.ContainsKey(DatasetColumnType.EndTime))
            {
                stringBuilder.AppendLine("Missing End Time Column Selection");
                disable = true;
            }

            // A reupload's name always passes, so this stops only a new dataset's invalid name.
            if(ValidName == false)
            {
                stringBuilder.AppendLine(HasValidNameErrorMessage);
                disable = true;
            }

            // For a new dataset nothing here writes DisabledTitle, so the button's title does not
            // list what is missing.
            if (IsReupload)
            {
                if (disable)
                {
                    DisabledTitle = stringBuilder.ToString();
                }
                else
                {
                    DisabledTitle = string.Empty;
                }
            }

            return disable;
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
        // If the check throws, the error is shown and the button stays enabled.
        return false;
    }

    public void HandleEditColumnInformation(DataColumn column)
    {
        // If the column has no statistics entry, the editor opens with null information.
        CurrentColumnInformation = GetColumnInformation(column);
        ColumnEditorVisible = true;
    }

    /// <summary>
    /// Clears only the status text; the dialog's visibility is controlled separately by
    /// ShowProcessingDialog.
    /// </summary>
    public void ResetProcessingDialog()
    {
        CurrentLoadingStatus = string.Empty;
    }

    /// <summary>
    /// Applies a new value type to one column. It shows the progress dialog, converts the current
    /// string table into a typed log table using the file's culture, and asks the CSV helper to
    /// change the column's type in that result. The header's edit callback, the column editor's
    /// save and CheckIfProperColumnType all come through here. Missing state throws before the
    /// dialog opens, and the error is shown.
    /// </summary>
    public async Task HandleColumnInformationUpdated(ColumnInfo columnInfo)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(DetectedColumnsResult);
            ArgumentNullException.ThrowIfNull(DetectedColumnsResult.ColumnInfoList);
            ArgumentNullException.ThrowIfNull(CSVFileSettings);
            ArgumentNullException.ThrowIfNull(CSVFileSettings.CultureInfo);
            ArgumentNullException.ThrowIfNull(DatasetCsvHelper);
            ArgumentNullException.ThrowIfNull(GridData);
            ArgumentNullException.ThrowIfNull(FileEncodingEtc);
            ArgumentException.ThrowIfNullOrWhiteSpace(columnInfo.ColumnName);
            // The requested type is saved before rendering, because rendering can reset it on the
            // shared ColumnInfo instance.
            var desiredColumnType = columnInfo.DesiredColumnType;
            ResetProcessingDialog();
            ShowProcessingDialog = true;
            // Yields once, so the progress dialog can be drawn before the synchronous conversion
            // blocks the thread.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            // A header first drawn by that render resets its column to the detected type; the type asked for is put back.
            columnInfo.DesiredColumnType = desiredColumnType;
            // Converts every column of the current grid table, not just the edited one, each time
            // a type changes.
            var eventLogResult = DatasetCsvHelper.ConvertStringTableToTypedLogTable(GridData, DetectedColumnsResult.ColumnInfoList, CSVFileSettings.CultureInfo);
            eventLogResult.EncodingEtc = FileEncodingEtc;
            CsvHelper.ChangeColumnType(columnInfo.ColumnName, columnInfo.DesiredColumnType, eventLogResult);
            ShowProcessingDialog = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            // On failure the dialog is hidden and rendered away before the localized error
            // appears, so the dialog never stays over the message.
            ShowProcessingDialog = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            MessageService?.ShowError(L["Dataset.Grid.UnableToChangeColumnType"], ex);
        }
    }

    /// <summary>
    /// Reverse lookup by column name. When several roles hold the same column, the one returned
    /// depends on dictionary order. No match gives None.
    /// </summary>
    public DatasetColumnType GetColumnType(string columnName)
    {
        if (DatasetColumnDefinitions is null)
        {
            return DatasetColumnType.None;
        }

        // The guard is needed because FirstOrDefault on a missing value would return the enum's
        // default key, which need not be None.
        if (DatasetColumnDefinitions.ContainsValue(columnName))
        {
          return DatasetColumnDefinitions.FirstOrDefault(x => x.Value == columnName).Key;
        }

        return DatasetColumnType.None;
    }

    /// <summary>
    /// The single path for putting a column into a role, used both by detection and by drops onto a
    /// header. If the column exists in the table, the role is added or reassigned. Then the role's
    /// current column is checked against the value type that role needs: String for case id,
    /// activity, requestor and resource, and DateTime for the time roles. Depending on the role,
    /// the type is changed at once or the confirmation dialog is opened.
    /// </summary>
    public async Task HandleSetColumnType(DatasetColumnDefinition columnDefinition)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(DetectedColumnsResult);
            ArgumentNullException.ThrowIfNull(DetectedColumnsResult.CsvDataTable);
            ArgumentNullException.ThrowIfNull(DatasetColumnDefinitions);
            // A name that is not in the table leaves the mapping unchanged, but the type checks
            // below still run against whatever column the role held before.
            if (DetectedColumnsResult.CsvDataTable.Columns.Contains(columnDefinition.ColumnName))
            {
                // Update or Add
                if (DatasetColumnDefinitions.ContainsKey(columnDefinition.ColumnType))
                {
                    // Check to see if the same ColumnName is being used by another ColumnType and remove it if found
                    if (DatasetColumnDefinitions.ContainsValue(columnDefinition.ColumnName))
                    {
                        // Only runs when the role already exists. For example, with CaseId set to
                        // "OrderNo", dropping "OrderNo" onto an existing Activity role removes
                        // CaseId and sets Activity to "OrderNo". Dropping a column onto a role
                        // that has no mapping yet skips this step.
                        var items = DatasetColumnDefinitions.Where(x => x.Value == columnDefinition.ColumnName &&
                                                                        x.Key != columnDefinition.ColumnType);

                        if (items != null && items.Any())
                        {
                            foreach (var item in items)
                            {
                                DatasetColumnDefinitions.Remove(item.Key);
                            }
                        }
                    }

                    DatasetColumnDefinitions[columnDefinition.ColumnType] = columnDefinition.ColumnName;
                }
                else
                {
                    DatasetColumnDefinitions.Add(columnDefinition.ColumnType, columnDefinition.ColumnName);
                }
            }

            // Case id, activity and resource roles set the column's DesiredColumnType to String at
            // once through CheckIfProperColumnType, with no dialog. The start time, end time and
            // requestor branches below instead only open the confirmation dialog and wait for the
            // user.
            if (columnDefinition.ColumnType == DatasetColumnType.CaseId)
            {
                // Looks up the statistics for the column the role now holds. If the column was not
                // in the table above, this is the role's earlier column, or null when the role is
                // unmapped.
                var columnInfo = DetectedColumnsResult.ColumnInfoList.Data.FirstOrDefault(x => x.ColumnName == DatasetColumnDefinitions.GetValueOrDefault(DatasetColumnType.CaseId));
                if (columnInfo is not null && columnInfo.DesiredColumnType != TypeEnum.String)
                {
                    CurrentChangeColumnInfo = new DatasetColumnDefinition()
                    {
                        ColumnName = columnInfo.ColumnName,
                        ColumnType = DatasetColumnType.CaseId,
                        DesiredColumnType = TypeEnum.String
                    };

                    await CheckIfProperColumnType();
                }
            }

            if (columnDefinition.ColumnType == DatasetColumnType.EndTime)
            {
                    var columnInfo = DetectedColumnsResult.ColumnInfoList.Data.FirstOrDefault(x => x.ColumnName == DatasetColumnDefinitions.GetValueOrDefault(DatasetColumnType.EndTime));
                    if (columnInfo is not null && columnInfo.DesiredColumnType != TypeEnum.DateTime)
                    {
                        CurrentChangeColumnInfo = new DatasetColumnDefinition()
                        {
                            ColumnName = columnInfo.ColumnName,
                            ColumnType = DatasetColumnType.EndTime,
                            DesiredColumnType = TypeEnum.DateTime
                        };
                        // Only opens the dialog. Confirming runs CheckIfProperColumnType; closing
                        // or cancelling removes the end-time mapping just made.
                        ConvertColumnConfirmationVisible = true;
                    }
                }

            if (columnDefinition.ColumnType == DatasetColumnType.StartTime)
            {
                var columnInfo = DetectedColumnsResult.ColumnInfoList.Data.FirstOrDefault(x => x.ColumnName == DatasetColumnDefinitions.GetValueOrDefault(DatasetColumnType.StartTime));
                if (columnInfo is not null && columnInfo.DesiredColumnType != TypeEnum.DateTime)
                {
                    CurrentChangeColumnInfo = new DatasetColumnDefinition()
                    {
                        ColumnName = columnInfo.ColumnName,
                        ColumnType = DatasetColumnType.StartTime,
                        DesiredColumnType = TypeEnum.DateTime
                    };
                    ConvertColumnConfirmationVisible = true;
                }
            }

            if (columnDefinition.ColumnType == DatasetColumnType.Activity)
            {
                var columnInfo = DetectedColumnsResult.ColumnInfoList.Data.FirstOrDefault(x => x.ColumnName == DatasetColumnDefinitions.GetValueOrDefault(DatasetColumnType.Activity));
                if (columnInfo is not null && columnInfo.DesiredColumnType != TypeEnum.String)
                {
                    CurrentChangeColumnInfo = new DatasetColumnDefinition()
                    {
                        ColumnName = columnInfo.ColumnName,
                        ColumnType = DatasetColumnType.Activity,
                        DesiredColumnType = TypeEnum.String
                    };

                    await CheckIfProperColumnType();
                }
            }

            if (columnDefinition.ColumnType == DatasetColumnType.Requestor)
            {
                var columnInfo = DetectedColumnsResult.ColumnInfoList.Data.FirstOrDefault(x => x.ColumnName == DatasetColumnDefinitions.GetValueOrDefault(DatasetColumnType.Requestor));
                if (columnInfo is not null && columnInfo.DesiredColumnType != TypeEnum.String)
                {
                    CurrentChangeColumnInfo = new DatasetColumnDefinition()
                    {
                        ColumnName = columnInfo.ColumnName,
                        ColumnType = DatasetColumnType.Requestor,
                        DesiredColumnType = TypeEnum.String
                    };

                    // Requestor has no drag target in this grid; it is reached only when a header
                    // or editor sends a Requestor definition.
                    ConvertColumnConfirmationVisible = true;
                }
            }

            if (columnDefinition.ColumnType == DatasetColumnType.Resource)
            {
                var columnInfo = DetectedColumnsResult.ColumnInfoList.Data.FirstOrDefault(x => x.ColumnName == DatasetColumnDefinitions.GetValueOrDefault(DatasetColumnType.Resource));
                if (columnInfo is not null && columnInfo.DesiredColumnType != TypeEnum.String)
                {
                    CurrentChangeColumnInfo = new DatasetColumnDefinition()
                    {
                        ColumnName = columnInfo.ColumnName,
                        ColumnType = DatasetColumnType.Resource,
                        DesiredColumnType = TypeEnum.String
                    };

                    await CheckIfProperColumnType();
                }
            }


            // Rendered directly instead of through InvokeAsync, so this expects to be running on
            // the component's own dispatcher, as it is from event callbacks and initialization.
            StateHasChanged();
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }

    /// <summary>
    /// Carries out the pending type change. It only does so if the role in the request is still
    /// mapped and that column's desired type still differs, and then converts through
    /// HandleColumnInformationUpdated. Either way it clears the request and hides the dialog. If it
    /// throws, the request and the dialog are left as they were.
    /// </summary>
    private async Task CheckIfProperColumnType()
    {
        try
        {
            ArgumentNullException.ThrowIfNull(DetectedColumnsResult);
            ArgumentNullException.ThrowIfNull(DetectedColumnsResult.ColumnInfoList);
            ArgumentNullException.ThrowIfNull(DatasetColumnDefinitions);
            ArgumentNullException.ThrowIfNull(CurrentChangeColumnInfo);


            if (DatasetColumnDefinitions.ContainsKey(CurrentChangeColumnInfo.ColumnType))
            {
                var columnInfo = DetectedColumnsResult.ColumnInfoList.Data.FirstOrDefault(x => x.ColumnName == DatasetColumnDefinitions.GetValueOrDefault(CurrentChangeColumnInfo.ColumnType));
                if (columnInfo is not null && columnInfo.DesiredColumnType  != CurrentChangeColumnInfo.DesiredColumnType)
                {
                    columnInfo.DesiredColumnType = CurrentChangeColumnInfo.DesiredColumnType;
                    // The desired type is written to the shared ColumnInfo first, because
                    // HandleColumnInformationUpdated reads it from there.
                    await HandleColumnInformationUpdated(columnInfo);
                }
            }

            CurrentChangeColumnInfo = null;
            ConvertColumnConfirmationVisible = false;
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }

    /// <summary>
    /// Declining a conversion removes the role assignment completely rather than keeping a column
    /// of the wrong type. A missing pending request is shown as a general error.
    /// </summary>
    private void HandleOnConvertColumnDialogClose()
    {
        try
        {
            ArgumentNullException.ThrowIfNull(CurrentChangeColumnInfo);
            RemoveColumnDefinition(CurrentChangeColumnInfo.ColumnType);
            CurrentChangeColumnInfo = null;
            ConvertColumnConfirmationVisible = false;
        }
        catch (Exception ex)
        {
            MessageService.ShowError(new valdetor.Shared.Exceptions.ValdetorException("An unexpected error has occurred", ex));
        }
    }

    private void RemoveColumnDefinition(DatasetColumnType columnType)
    {
        ArgumentNullException.ThrowIfNull(DatasetColumnDefinitions);
        if (DatasetColumnDefinitions.ContainsKey(columnType))
        {
            DatasetColumnDefinitions.Remove(columnType);
        }
    }

    private void HandleSetDatasetDisplayName(ChangeEventArgs args)
    {
        // A null input value becomes an empty string, which fails validation with the invalid-name
        // message.
        DatasetDisplayName = $"{args.Value}";
        ValidName = HasValidName();
        // The render request is not awaited; validation has already finished synchronously by this
        // point.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The tuple holds the anonymize flag and the column name. The flag is stored on that column's
    /// statistics when they are found, and the typed table is rebuilt and passed to the CSV
    /// helper's anonymize step even when they are not.
    /// </summary>
    private async Task HandleAnonymizeColumn((bool, string) args)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(DetectedColumnsResult);
            ArgumentNullException.ThrowIfNull(DetectedColumnsResult.ColumnInfoList);
            ArgumentNullException.ThrowIfNull(CSVFileSettings);
            ArgumentNullException.ThrowIfNull(CSVFileSettings.CultureInfo);
            ArgumentNullException.ThrowIfNull(DatasetCsvHelper);
            ArgumentNullException.ThrowIfNull(GridData);
            ArgumentNullException.ThrowIfNull(FileEncodingEtc);
            var columnInfo =
                DetectedColumnsResult.ColumnInfoList.Data.FirstOrDefault(x => x.ColumnName == args.Item2);
            if (columnInfo is not null)
            {
                columnInfo.Anonymized = args.Item1;
            }


            var eventLogResult = DatasetCsvHelper.ConvertStringTableToTypedLogTable(GridData, DetectedColumnsResult.ColumnInfoList, CSVFileSettings.CultureInfo);
            eventLogResult.EncodingEtc = FileEncodingEtc;
            CsvHelper.AnonymizeColumn(args.Item2, eventLogResult);
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }

    }

    /// <summary>
    /// The description is rebuilt from the current mappings every time the editor opens, so role
    /// changes made since the last edit are reflected.
    /// </summary>
    private void OpenDatasetEditor()
    {
        DatasetDescription = GenerateDescription();
        DatasetEditorVisible = true;
        StateHasChanged();
    }

    private void SetCSVFileInformation()
    {
        ArgumentNullException.ThrowIfNull(CSVFileSettings);
        ArgumentNullException.ThrowIfNull(DatasetColumnDefinitions);
        // Unmapped roles produce null names, which is how the optional start-time and resource
        // roles reach the conversion when they are unused.
        CSVFileSettings.CaseIdColumnName = DatasetColumnDefinitions.GetValueOrDefault(DatasetColumnType.CaseId);
        CSVFileSettings.ActivityColumnName = DatasetColumnDefinitions.GetValueOrDefault(DatasetColumnType.Activity);
        CSVFileSettings.ActivityTimeColumnName = DatasetColumnDefinitions.GetValueOrDefault(DatasetColumnType.EndTime);
        CSVFileSettings.StartTimeColumnName = DatasetColumnDefinitions.GetValueOrDefault(DatasetColumnType.StartTime);
        CSVFileSettings.ResourceColumnName = DatasetColumnDefinitions.GetValueOrDefault(DatasetColumnType.Resource);
    }

    /// <summary>
    /// Writes one "Role = Column" line per mapping, for example "CaseId = Order Id" followed by
    /// "Activity = Step". An empty description, or one identical to that text, is replaced by the
    /// mapping lines. Any other text is kept, followed by a space, a newline and the mapping lines.
    /// </summary>
    private string GenerateDescription()
    {
        var stringBuilder = new StringBuilder();

        if (DatasetColumnDefinitions != null)
        {
            foreach (var columnDefinition in DatasetColumnDefinitions)
            {
                stringBuilder.AppendLine($"{columnDefinition.Key} = {columnDefinition.Value}");
            }
            if (String.IsNullOrEmpty(DatasetDescription))
            {
                return stringBuilder.ToString();
            }
            else
            {
                if (String.Equals(DatasetDescription, stringBuilder.ToString()))
                {
                    return stringBuilder.ToString();
                }
                else
                {
                    return $"{DatasetDescription} {Environment.NewLine}{stringBuilder}";
                }

            }

        }
        else
        {
            // With no mapping dictionary the builder is empty, so only the existing description
            // and a newline remain.
            return $"{DatasetDescription} {Environment.NewLine}{stringBuilder}";
        }


    }

    /// <summary>
    /// Checks a new dataset name in order: blank, invalid characters, duplicate within the current
    /// project, then length. ArgumentNullException and ArgumentOutOfRangeException keep their own
    /// messages. Any other ArgumentException gives the generic invalid-name message, and
    /// DuplicateNameException gives the duplicate message. Other exception types propagate to the
    /// caller.
    /// </summary>
    private ValdetorGenericResult<object> ValidateDatasetName(string? datasetName)
    {
        try
        {
            if(IsReupload == true)
            {
                // Existing dataset
                return new ValdetorGenericResult<object>(true);
            }
            // Check to see if the dataset name is empty
            if (String.IsNullOrWhiteSpace(datasetName))
            {
                return new ValdetorGenericResult<object>(false, valdetor.Shared.Utils.ValdetorConstants.INVALID_DATASET_NAME_MESSAGE);
            }

            // Check to see if there are any invalid characters
            DatasetService.CheckDatasetName(datasetName);

            // Check to see if there is already a duplicate name
            CheckForDuplicateDatasetName(datasetName);

            // Check the length of the name
            DatasetService.CheckDatasetNameLenght(datasetName);

            return new ValdetorGenericResult<object>(true);
        }
        catch (ArgumentException ex)
        {
            // Both checked types derive from ArgumentException, so they have to be tested inside
            // this catch before the generic message is returned.
            if (ex is ArgumentNullException)
            {
                return new ValdetorGenericResult<object>(false, ex.Message);
            }

            if (ex is ArgumentOutOfRangeException)
            {
                return new ValdetorGenericResult<object>(false, ex.Message);
            }

            return new ValdetorGenericResult<object>(false, valdetor.Shared.Utils.ValdetorConstants.INVALID_DATASET_NAME_MESSAGE);
        }
        catch (DuplicateNameException)
        {
            return new ValdetorGenericResult<object>(false, valdetor.Shared.Utils.ValdetorConstants.DUPLICATE_DATASET_NAME_MESSAGE);
        }
    }


    /// <summary>
    /// Rejects a null or empty name with ArgumentNullException and a name over 100 characters with
    /// ArgumentOutOfRangeException. For example, a 101-character name fails with "Length:101".
    /// </summary>
    private void CheckDatasetNameLength(string? datasetName)
    {
        if (String.IsNullOrEmpty(datasetName))
        {
            throw new ArgumentNullException(nameof(datasetName),
                "An empty dataset name is not valid.");
        }
        var length = datasetName.Length;
        if (length > 100)
        {
            throw new ArgumentOutOfRangeException(nameof(datasetName),
                $"Dataset name must be between 1 and 100 characters in length. Length:{length}.");
        }
    }

    private void CheckForDuplicateDatasetName(string name)
    {
        // Without a current project the user sees an error, but the duplicate check returns
        // normally, so validation can still pass.
        if (this.ApplicationState?.ApplicationStateContainer?.CurrentProject == null)
        {
            MessageService?.ShowError(L["Dataset.Grid.ValidProjectRequired"]);
            return;
        }

        // A DuplicateNameException thrown by the service is turned into the duplicate-name message
        // by ValidateDatasetName.
        DatasetService.CheckForDuplicateDatasetName(this.ApplicationState.GetCurrentProjectId(), name);
    }

    private void CsvHelper_ConvertProgressChanged(ProgressChangedEventArgs e)
    {
        // Phase-based progress sends a status string in UserState, which is shown as is; otherwise
        // the text is built from the percentage, for example "Converting Data 45%".
        if (e.UserState is string statusMessage && !string.IsNullOrEmpty(statusMessage))
        {
            // Use the provided status message directly (for phase-based progress)
            CurrentLoadingStatus = statusMessage;
        }
        else
        {
            // Fall back to percentage-based message
            CurrentLoadingStatus = $"Converting Data {e.ProgressPercentage}%";
        }
        // The helper may raise progress events off the render thread, so the render request goes
        // through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    private void CsvHelper_DetectProgressChanged(ProgressChangedEventArgs e)
    {
        CurrentLoadingStatus = $"Analyzing Data {e.ProgressPercentage}%";
        InvokeAsync(StateHasChanged);
    }

    private void CsvHelper_LoadProgressChanged(ProgressChangedEventArgs e)
    {
        CurrentLoadingStatus = $"Loading Data {e.ProgressPercentage}%";
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Handles the Next button. Any mapped column whose error fraction is above 0.2 stops the
    /// process and lists those columns. Otherwise the role names are copied into the settings, the
    /// whole file is converted to an event log with a new cancellation token, and a
    /// LogCreationResult is raised to the parent. Any exception is shown and no result is raised.
    /// </summary>
    private async Task HandleVerifyAndContinueDatasetCreation()
    {
        try
        {
            ArgumentNullException.ThrowIfNull(DatasetColumnDefinitions);
            // Checks only mapped columns. Errors in unmapped columns do not block continuing.
            var errorColumns = DatasetColumnDefinitions.Where(x => IsMoreThan20PercentError(x.Value));
            if (errorColumns.Any())
            {
                var errorList = new List<string>();
                foreach (var column in errorColumns)
                {
                    var errorString = column.Value + " has too many errors to proceed.";
                    errorList.Add(errorString);
                }
                MessageService.ShowErrors(errorList);
                return;
            }

            ConvertCsvReturn eventLogResult;
            LogCreationResult logCreationResult;
            ArgumentNullException.ThrowIfNull(CSVFileSettings);
            ArgumentNullException.ThrowIfNull(DatasetCsvHelper);
            ArgumentException.ThrowIfNullOrWhiteSpace(FilePath);
            var datasetCsvHelper = DatasetCsvHelper;
            var csvSettings = CSVFileSettings;
            var sourceCsvFilePath = FilePath;

            // Re-convert the CSV with the user-configured settings (which may differ from startup settings)
            TimingLogger.Log("CONTINUE_CLICKED", "User clicked Continue");
            TimingLogger.LogDialogClose("Column Mapping");
            // Tells the stepper that step 3 has started before the slow conversion begins.
            await OnStepChange.InvokeAsync((3, "Converting to event log..."));

            CurrentLoadingStatus = "Processing Dataset";
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // The role names have to be in the settings before conversion, because the conversion
            // reads its columns from those settings.
            SetCSVFileInformation();
            // The stored file name is taken from FilePath, not from the OriginalFileName
            // parameter.
            string originalFileName = System.IO.Path.GetFileName(sourceCsvFilePath);
            TimingLogger.Log("CSV_CONVERT_START", "Converting " + System.IO.Path.GetFileName(sourceCsvFilePath));
            ValdetorCancellationTokenSource = new CancellationTokenSource();
            eventLogResult = await datasetCsvHelper.ConvertCsvFileToEventLogAsync(sourceCsvFilePath,
                csvSettings, ValdetorCancellationTokenSource.Token);
            // Logs the number of rows in the case view, or 0 when the log or view is missing.
            TimingLogger.Log("CSV_CONVERT_END", $"Converted {eventLogResult.EventLog?.CaseView?.Rows.Count ?? 0} cases");

            // A conversion without an event log throws here and is shown; OnLogCreated is not
            // raised.
            ArgumentNullException.ThrowIfNull(eventLogResult.EventLog);
            logCreationResult = new LogCreationResult()
            {
                Success = eventLogResult.Success,
                EventLog = eventLogResult.EventLog,
                OriginalFileName = originalFileName,
                DatasetName = DatasetDisplayName,
                DatasetDescription = DatasetDescription,
                ProjectId = this.ApplicationState.GetCurrentProjectId(),
                ErrorMessageList = eventLogResult.ErrorMessageList,
                WarningMessageList = eventLogResult.WarningMessageList,
                UseOnlyEventColumns = UseOnlyEventColumns,
                IsLocalTime = IsLocalTime
            };
            TimingLogger.Log("INVOKING_NEXT_STEP", "Calling OnLogCreated - CSV conversion complete");
            await OnLogCreated.InvokeAsync(logCreationResult);

        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
        }
    }

    private bool IsMoreThan20PercentError(string columnName)
    {
        ArgumentNullException.ThrowIfNull(DetectedColumnsResult);
        // ErrorPercent is a fraction, and the test is strictly greater than 0.2. For example, 0.25
        // blocks the column while exactly 0.2 lets it through.
        var column = DetectedColumnsResult.ColumnInfoList.Data.FirstOrDefault(x => x.ErrorPercent > .2 && x.ColumnName == columnName);
        if (column == null)
        {
            return false;
        }
        return true;

    }




    /// <summary>
    /// Only writes a debug entry naming the file; no file is deleted here.
    /// </summary>
    private async Task CleanupAsync()
    {
        // Temporary files are only deleted by the age-based cleanup process
        Log.LogDebug("Skipping immediate temp file cleanup for: {FilePath}. Files will be cleaned up by age-based process.", FilePath);
    }

    #region CancSVTask

    /// <summary>
    /// Cancels the current CSV operation and hides the progress dialog. It also detaches the
    /// progress handlers, which are not attached again, so later operations in this instance show
    /// no percentage text.
    /// </summary>
    private async Task CancelCSVTask()
    {
        // The status text is captured before it is replaced, so a cancellation can log which phase
        // was running.
        var currentCancellationStatus = CurrentLoadingStatus ?? "";

        try
        {
            if (ValdetorCancellationTokenSource != null)
            {
                CurrentLoadingStatus = "Cancelling...";
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // Cancellation is requested only after the "Cancelling..." text has been rendered.
                await ValdetorCancellationTokenSource.CancelAsync();
                ShowProcessingDialog = false;
                StateHasChanged();

                if (DatasetCsvHelper != null)
                {
                    // Unsubscribe from progress events
                    DatasetCsvHelper.LoadProgressChanged -= CsvHelper_LoadProgressChanged;
                    DatasetCsvHelper.DetectProgressChanged -= CsvHelper_DetectProgressChanged;
                    DatasetCsvHelper.ConvertProgressChanged -= CsvHelper_ConvertProgressChanged;
                }

            }
        }
        catch (Exception ex)
        {
            // An OperationCanceledException is logged as a user cancellation; any other exception
            // is shown to the user.
            if (ex is OperationCanceledException)
            {
                Log.LogInformation("User cancelled. Current status was: " + currentCancellationStatus);
            }
            else
            {
                MessageService.ShowError(ex);
            }
        }
    }

    #endregion

    /// <summary>
    /// Detaches the handlers before disposing or releasing the helper, so no progress event can
    /// reach a disposed component. It then cancels and disposes the current token source and starts
    /// CleanupAsync in the background after a short delay.
    /// </summary>
    public void Dispose()
    {
        // Clean up CSV helper resources
        if (DatasetCsvHelper != null)
        {
            DatasetCsvHelper.LoadProgressChanged -= CsvHelper_LoadProgressChanged;
            DatasetCsvHelper.DetectProgressChanged -= CsvHelper_DetectProgressChanged;
            DatasetCsvHelper.ConvertProgressChanged -= CsvHelper_ConvertProgressChanged;
            // The helper is disposed only when it implements IDisposable; either way the reference
            // is dropped.
            if (DatasetCsvHelper is IDisposable disposableHelper)
            {
                disposableHelper.Dispose();
            }
            DatasetCsvHelper = null;
        }

        // Dispose cancellation token source
        ValdetorCancellationTokenSource?.Cancel();
        ValdetorCancellationTokenSource?.Dispose();

        // Perform cleanup before component is disposed
        _ = Task.Run(async () => 
        {
            await Task.Delay(100); // Small delay to allow any final operations to complete
            await CleanupAsync();
        });
    }

    /// <summary>
    /// Requests confirmation before cancelling the upload.
    /// </summary>
    private void HandleCancel()
    {
        ShowCancelConfirmation = true;
        StateHasChanged();
    }

    /// <summary>
    /// Confirms the cancel action and closes the dialog.
    /// </summary>
    private async Task ConfirmCancel()
    {
        ShowCancelConfirmation = false;
        await OnCancel.InvokeAsync(true);
    }

    /// <summary>
    /// Dismisses the cancel confirmation and returns to the wizard.
    /// </summary>
    private void DismissCancelConfirmation()
    {
        ShowCancelConfirmation = false;
        StateHasChanged();
    }

    /// <summary>
    /// The main grid content sits inside an ErrorBoundary, so an exception thrown while rendering
    /// it shows only a localized error panel. The editor, spinner, progress and dialog overlays are
    /// rendered after the boundary closes, so the boundary does not cover them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ErrorBoundary>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(boundaryBuilder =>
        {
            boundaryBuilder.OpenComponent<CascadingValue<DatasetBuilderGrid>>(2);
            // IsFixed tells the framework the cascaded value never changes, so children do not
            // subscribe to updates of this instance.
            boundaryBuilder.AddComponentParameter(3, "IsFixed", true);
            boundaryBuilder.AddComponentParameter(4, "Value", this);
            boundaryBuilder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildGridContent);
            boundaryBuilder.CloseComponent();
        }));
        builder.AddAttribute(310, "ErrorContent", (RenderFragment<Exception>)(context => errorBuilder =>
        {
            errorBuilder.OpenElement(311, "div");
            errorBuilder.AddAttribute(312, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-1 tw-h-full tw-bg-background tw-text-danger");
            errorBuilder.OpenElement(313, "div");
            errorBuilder.AddAttribute(314, "class", "tw-font-Poppins tw-font-semibold tw-text-danger");
            errorBuilder.AddContent(315, L["Common.Error"].Value);
            errorBuilder.CloseElement();
            errorBuilder.CloseElement();
        }));
        builder.CloseComponent();

        if (ColumnEditorVisible)
        {
            builder.OpenComponent<CascadingValue<DatasetBuilderGrid>>(316);
            builder.AddComponentParameter(317, "IsFixed", true);
            builder.AddComponentParameter(318, "Value", this);
            builder.AddComponentParameter(319, "ChildContent", (RenderFragment)(editorBuilder =>
            {
                editorBuilder.OpenComponent<DatasetBuilderColumnEditor>(320);
                editorBuilder.AddComponentParameter(321, "ColumnInformation", CurrentColumnInformation);
                // The editor receives the role currently held by the edited column, or None when
                // it has no role.
                editorBuilder.AddComponentParameter(322, "DatasetColumnType", GetColumnType(CurrentColumnInformation.ColumnName));
                editorBuilder.AddComponentParameter(323, "OnSaveColumnInformation", EventCallback.Factory.Create<ColumnInfo>(this, HandleColumnInformationUpdated));
                editorBuilder.AddComponentParameter(324, "OnAnonymizeColumn", EventCallback.Factory.Create<(bool, string)>(this, HandleAnonymizeColumn));
                // Closing the editor clears the edited column as well, so the next edit starts
                // with no leftover information.
                editorBuilder.AddComponentParameter(325, "OnClose", EventCallback.Factory.Create<bool>(this, () =>
                {
                    ColumnEditorVisible = false;
                    CurrentColumnInformation = null;
                }));
                editorBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // A full-screen overlay shown only while AI column detection is running. It is drawn above
        // the grid.
        if (IsDetectingColumns)
        {
            builder.OpenElement(326, "div");
            builder.AddAttribute(327, "class", "tw-fixed tw-inset-0 tw-bg-black/30 tw-z-50 tw-flex tw-items-center tw-justify-center");
            builder.OpenElement(328, "div");
            builder.AddAttribute(329, "class", "tw-bg-background tw-rounded-lg tw-p-8 tw-shadow-xl tw-flex tw-flex-col tw-items-center tw-space-y-4");
            builder.AddMarkupContent(330, "<div class=\"tw-animate-spin tw-h-12 tw-w-12 tw-border-4 tw-border-primary tw-border-t-transparent tw-rounded-full\"></div>");
            builder.OpenElement(331, "div");
            builder.AddAttribute(332, "class", "tw-text-headertext tw-font-medium tw-text-lg");
            builder.AddContent(333, L["Dataset.Grid.AnalyzingColumnsAI"].Value);
            builder.CloseElement();
            builder.OpenElement(335, "div");
            builder.AddAttribute(336, "class", "tw-text-bodytext tw-text-sm");
            builder.AddContent(337, L["Dataset.Grid.MayTakeFewSeconds"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        if (ShowProcessingDialog)
        {
            builder.OpenComponent<SuperProgressComponent>(338);
            builder.AddComponentParameter(339, "CurrentLoadingStatus", CurrentLoadingStatus);
            builder.CloseComponent();
        }

        if (DatasetEditorVisible)
        {
            builder.OpenComponent<SuperDialog>(340);
            builder.AddComponentParameter(341, "Width", "55%");
            builder.AddComponentParameter(342, "IsDialogShown", true);
            builder.AddComponentParameter(343, "OnCloseDialog", EventCallback.Factory.Create(this, () => { DatasetEditorVisible = false; }));
            builder.AddAttribute(344, "Header", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenElement(345, "div");
                headerBuilder.AddAttribute(346, "class", "tw-font-Poppins tw-font-semibold tw-text-xl tw-text-headertext");
                headerBuilder.AddContent(347, L["Dataset.Grid.EditDataset"].Value);
                headerBuilder.CloseElement();
            }));
            builder.AddAttribute(348, "Body", (RenderFragment)(bodyBuilder =>
            {
                bodyBuilder.OpenElement(349, "div");
                bodyBuilder.AddAttribute(350, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-8");

                bodyBuilder.OpenElement(351, "div");
                bodyBuilder.AddAttribute(352, "class", "tw-w-full");
                bodyBuilder.OpenElement(353, "div");
                bodyBuilder.AddAttribute(354, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-2");
                bodyBuilder.OpenElement(355, "label");
                bodyBuilder.AddAttribute(356, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext tw-m-0");
                bodyBuilder.AddAttribute(357, "for", "datasetName");
                bodyBuilder.AddContent(358, L["Label.Name"].Value);
                bodyBuilder.CloseElement();
                // The same check or error icon as in the page header, driven by the cached
                // ValidName.
                if (ValidName)
                {
                    bodyBuilder.AddMarkupContent(359, "<i class=\"fas fa-check-circle tw-text-green-600 tw-text-sm\"></i>");
                }
                else
                {
                    bodyBuilder.AddMarkupContent(360, "<i class=\"fas fa-exclamation-circle tw-text-red-600 tw-text-sm\"></i>");
                }
                bodyBuilder.OpenElement(361, "div");
                bodyBuilder.AddAttribute(362, "class", "tw-text-xs tw-font-medium tw-text-red-700");
                bodyBuilder.AddContent(363, HasValidNameErrorMessage);
                bodyBuilder.CloseElement();
                bodyBuilder.CloseElement();
                bodyBuilder.OpenElement(365, "input");
                bodyBuilder.AddAttribute(366, "id", "datasetName");
                bodyBuilder.AddAttribute(367, "value", DatasetDisplayName);
                bodyBuilder.AddAttribute(368, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                bodyBuilder.AddAttribute(369, "type", "text");
                bodyBuilder.AddAttribute(370, "placeholder", L["Dataset.Grid.EnterDatasetName"].Value);
                // Validation runs on change, that is when the input is committed, not on each
                // keystroke.
                bodyBuilder.AddAttribute(371, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleSetDatasetDisplayName));
                bodyBuilder.CloseElement();
                bodyBuilder.CloseElement();

                bodyBuilder.OpenElement(373, "div");
                bodyBuilder.AddAttribute(374, "class", "tw-w-full");
                bodyBuilder.OpenElement(375, "label");
                bodyBuilder.AddAttribute(376, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext");
                bodyBuilder.AddAttribute(377, "for", "datasetDescription");
                bodyBuilder.AddContent(378, L["Label.Description"].Value);
                bodyBuilder.CloseElement();
                bodyBuilder.OpenElement(380, "textarea");
                bodyBuilder.AddAttribute(381, "type", "text");
                bodyBuilder.AddAttribute(382, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50 tw-resize-none");
                bodyBuilder.AddAttribute(383, "id", "datasetDescription");
                bodyBuilder.AddAttribute(384, "placeholder", L["Dataset.Grid.EnterDatasetDescription"].Value);
                bodyBuilder.AddAttribute(385, "rows", "6");
                bodyBuilder.AddAttribute(386, "value", BindConverter.FormatValue(DatasetDescription));
                // A two-way binding: a change event writes the textarea value back into
                // DatasetDescription.
                bodyBuilder.AddAttribute(387, "onchange", EventCallback.Factory.CreateBinder(this, new Action<string?>(value => DatasetDescription = value), DatasetDescription));
                bodyBuilder.SetUpdatesAttributeName("value");
                bodyBuilder.CloseElement();
                bodyBuilder.CloseElement();

                bodyBuilder.CloseElement();
            }));
            builder.AddAttribute(388, "Footer", (RenderFragment)(footerBuilder =>
            {
                footerBuilder.OpenElement(389, "div");
                footerBuilder.AddAttribute(390, "class", "tw-w-full tw-flex tw-justify-end");
                footerBuilder.OpenComponent<SuperButton>(391);
                // Save only closes the dialog; the name and description have already been stored
                // by their change handlers.
                footerBuilder.AddComponentParameter(392, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { DatasetEditorVisible = false; }));
                footerBuilder.AddAttribute(393, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddContent(394, L["Action.Save"].Value);
                }));
                footerBuilder.CloseComponent();
                footerBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }

        if (ConvertColumnConfirmationVisible)
        {
            // The display name of the requested type is worked out once for the dialog text, and
            // stays null when no request is pending.
            var desiredTypeName = CurrentChangeColumnInfo == null
                ? null
                : valdetor.Super.Components.Extensions.EnumExtensions.GetDisplayName(CurrentChangeColumnInfo.DesiredColumnType);

            builder.OpenComponent<SuperConfirmationDialog>(395);
            // Closing and cancelling share one handler, and both drop the role that triggered the
            // dialog.
            builder.AddComponentParameter(396, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnConvertColumnDialogClose));
            builder.AddComponentParameter(397, "OnCancelClick", EventCallback.Factory.Create(this, HandleOnConvertColumnDialogClose));
            builder.AddComponentParameter(398, "OnConfirmClick", EventCallback.Factory.Create(this, CheckIfProperColumnType));
            builder.AddComponentParameter(399, "IsDialogShown", true);
            builder.AddComponentParameter(400, "Title", L["Dataset.Grid.ConvertColumnTitle"].Value);
            builder.AddComponentParameter(401, "Width", "450px");
            builder.AddComponentParameter(402, "Text", $"{CurrentChangeColumnInfo?.ColumnName} column will now change to {desiredTypeName} type. Continue?");
            builder.CloseComponent();
        }

        if (ShowCancelConfirmation)
        {
            builder.OpenElement(403, "div");
            builder.AddAttribute(404, "class", "tw-fixed tw-inset-0 tw-bg-black/50 tw-flex tw-items-center tw-justify-center tw-z-[60]");
            builder.OpenElement(405, "div");
            builder.AddAttribute(406, "class", "tw-bg-background tw-rounded-lg tw-shadow-xl tw-w-[400px] tw-p-6");

            builder.OpenElement(407, "div");
            builder.AddAttribute(408, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-4");
            builder.AddMarkupContent(409, "<div class=\"tw-w-10 tw-h-10 tw-rounded-full tw-bg-warning/20 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-exclamation-triangle tw-text-warning\"></i></div>");
            builder.OpenElement(410, "h3");
            builder.AddAttribute(411, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
            builder.AddContent(412, L["Dataset.Grid.CancelUploadTitle"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(414, "p");
            builder.AddAttribute(415, "class", "tw-text-bodytext tw-mb-6");
            builder.AddContent(416, L["Dataset.Grid.CancelUploadMessage"].Value);
            builder.CloseElement();

            builder.OpenElement(418, "div");
            builder.AddAttribute(419, "class", "tw-flex tw-justify-end tw-space-x-3");
            builder.OpenComponent<SuperButton>(420);
            builder.AddComponentParameter(421, "ButtonClassColor", "secondary");
            builder.AddComponentParameter(422, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissCancelConfirmation));
            builder.AddAttribute(423, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.OpenElement(424, "span");
                buttonBuilder.AddContent(425, L["Dataset.Grid.NoContinue"].Value);
                buttonBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.OpenComponent<SuperButton>(427);
            builder.AddComponentParameter(428, "ButtonClassColor", "danger");
            // Confirming closes nothing here; it raises OnCancel with true and leaves it to the
            // parent to end the upload.
            builder.AddComponentParameter(429, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmCancel));
            builder.AddAttribute(430, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.OpenElement(431, "span");
                buttonBuilder.AddContent(432, L["Dataset.Grid.YesCancel"].Value);
                buttonBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Renders the column targets, the advanced settings, the data grid and the wizard buttons.
    /// </summary>
    private void BuildGridContent(RenderTreeBuilder builder)
    {
        // Lays out, top to bottom: the name header and instructions, the role drag targets, the
        // advanced settings, the data grid, the option toggles and the wizard buttons. Everything
        // after the header needs GridDataRows.
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "tw-overflow-hidden tw-h-full tw-flex tw-flex-col");

        // Dataset name and instructions
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "tw-flex tw-flex-col tw-space-y-4");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tw-flex tw-space-x-3 tw-items-center tw-font-Poppins tw-text-headertext tw-text-2xl tw-font-bold");
        builder.OpenElement(12, "div");
        builder.AddContent(13, DatasetDisplayName);
        builder.CloseElement();
        // Editing and validation icons appear only for new datasets; a reupload keeps the existing
        // dataset's name.
        if (!IsReupload)
        {
            builder.OpenElement(14, "i");
            builder.AddAttribute(15, "class", "fas fa-edit tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDatasetEditor));
            builder.CloseElement();
            if (ValidName)
            {
                builder.AddMarkupContent(17, "<i class=\"fas fa-check-circle tw-text-green-600\"></i>");
            }
            else
            {
                builder.AddMarkupContent(18, "<i class=\"fas fa-exclamation-circle tw-text-red-600\"></i>");
            }
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-text-xs tw-font-medium tw-text-red-700");
            builder.AddContent(21, HasValidNameErrorMessage);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "tw-text-sm tw-font-medium");
        builder.AddContent(25, L["Dataset.Grid.DragDropInstructions"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Without a row snapshot, for example after a failed initialization, only the name header
        // is rendered.
        if (GridDataRows != null)
        {
            // Column targets
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-flex tw-w-full tw-items-center tw-pb-4");

            // Required columns
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "tw-flex-1 tw-flex tw-flex-col");
            builder.AddMarkupContent(30, "<div class=\"tw-text-center w-font-Poppins tw-text-headertext tw-font-bold tw-pb-4\">&nbsp;</div>");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "tw-flex-1 tw-flex tw-space-x-8 tw-py-4 tw-items-center tw-justify-around");

            // Case Id
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "tw-flex tw-flex-col tw-space-y-3 tw-items-center tw-justify-center");
            builder.OpenComponent<DragableComponent>(35);
            // The role enum is the drag payload, so a drop on a header can tell which role was
            // dragged.
            builder.AddComponentParameter(36, "Data", (object)DatasetColumnType.CaseId);
            builder.AddAttribute(37, "ChildContent", (RenderFragment)(iconBuilder =>
            {
                iconBuilder.AddMarkupContent(38, "<div class=\"tw-h-8 tw-w-8 tw-text-primary hover:tw-opacity-50 tw-cursor-pointer\"><svg class=\"tw-h-8 tw-w-8 tw-fill-current\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 585.55 525.09\"><g id=\"Layer_2\" data-name=\"Layer 2\"><g id=\"Layer_1-2\" data-name=\"Layer 1\"><path d=\"M184.63,325.17c14.29-15.73,13.72-33.67,13.65-51.66-.19-44.55-.12-89.10,0-133.650,0-18.68,10.34-32.3,27.38-36.21a49,49,0,0,1,10.9-.89q102.21-.08,204.4,0c23.76,0,38,14.24,38.05,37.9q.07,73.25,0,146.47c0,23.72-14.27,38-37.93,38.05q-124.770,0-249.550,0Z\"></path><path d=\"M425.68,85.24h-8.32q-90,0-180,0c-18.6,0-34.24,5.86-45.8,20.93-7.61,9.91-10.68,21.25-10.65,33.62.06,24.82,0,49.64,0,74.46s.14,49.64-.06,74.46c-.12,15.38-6.69,27.56-21.13,33.44s-28.8,4.82-41.24-5.72a32.86,32.86,0,0,1-11.82-25.17c-.21-8.34-.09-16.68-.09-25q0-114.43,0-228.87c0-18.59,9.77-31.88,26.65-36.11A48.25,48.25,0,0,1,144.72.14C175,.06,205.34.3,235.64,0c12.910-.12,23.25,4.4,31.73,14C275.45,23.14,284,31.9,292,41.12c5.62,6.48,12.32,9.29,20.89,9.21q38.43-.34,76.88,0c17.36.11,30.2,10,34.59,26.22C425,79,425.13,81.64,425.68,85.24Z\"></path><path d=\"M386.12,384.63c0-5.89-.11-11.79,0-17.69s3.66-9.82,8.63-9.8,8.5,3.87,8.58,9.82c.13,10,0,19.93.06,29.89.23,25.73,16.65,42.9,42.39,43.75,14.63.49,29.28,0,43.91.16,3.26,0,4.46-1.16,5.28-4.33,6.64-25.75,31.28-40.79,55.87-34.33,25.22,6.64,39.56,31.12,33.16,56.65-4.55,18.17-21.89,32.62-40.36,33.65-21.28,1.18-39.66-9.87-46.38-28.48-1.68-4.67-3.89-6-8.71-5.95-16.65.11-33.42.81-49.940-.85-31-3.13-51.66-26.71-52.49-57.85C386,394.4,386.13,389.51,386.12,384.63Z\"></path><path d=\"M118,458.11c-7.53,0-15.06.17-22.58-.08-3.57-.11-5.28,1-6.6,4.5-8.71,23.24-32.490,35-56.29,28.2-22.21-6.38-36.16-29.68-31.75-53,4.36-23,26.35-39.11,50.26-36.75,18.41,1.83,34.79,15.93,39.19,34.36,1,4.24,2.59,5.56,6.86,5.46,15.45-.37,31,.54,46.34-.71,23.55-1.91,38.2-18.53,38.67-42.17.19-9.76,0-19.53.05-29.3,0-7.4,3.31-11.62,8.78-11.48s8.45,4.18,8.48,11.21c.06,9.77.1,19.54,0,29.31-.36,34.85-25.12,59.78-60.050,60.43C132.27,458.22,125.15,458.1,118,458.11Z\"></path><path d=\"M299.5,433.38c10.11,2.22,19,6.24,26.17,13.63,14,14.37,17.15,36.67,7.43,54.08C323,519.24,302.9,528.42,283,524c-19.55-4.35-34.74-21.42-36-40.44-1.42-21.76,10.27-40.62,29.84-47.37,4.29-1.47,5.43-3.57,5.38-7.86-.22-18.71-.09-37.42-.09-56.13,0-1.43,0-2.85,0-4.27.16-6.86,3.54-11,8.86-10.79,5.15.18,8.4,4.12,8.43,10.68.07,17.89,0,35.79,0,53.69Z\"></path></g></g></svg></div>");
            }));
            builder.CloseComponent();
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "tw-flex tw-space-x-4 tw-items-center");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "tw-font-Poppins tw-text-headertext tw-text-sm tw-font-semibold");
            builder.AddContent(44, L["Dataset.Grid.CaseId"].Value);
            builder.CloseElement();
            // The trash icon only appears while the role is mapped, and removes only that mapping.
            if (DatasetColumnDefinitions.ContainsKey(DatasetColumnType.CaseId))
            {
                builder.OpenElement(45, "i");
                builder.AddAttribute(46, "class", "fas fa-trash tw-text-headertext hover:tw-opacity-50 tw-cursor-pointer tw-text-xs");
                builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveColumnDefinition(DatasetColumnType.CaseId)));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(49, "div");
            // Mapped roles get a coloured, medium-weight label with the column name; unmapped
            // roles show grey placeholder text.
            builder.AddAttribute(50, "class", "tw-text-xs " + (DatasetColumnDefinitions.ContainsKey(DatasetColumnType.CaseId) ? "tw-text-blue-600 tw-font-medium" : "tw-text-gray-400"));
            builder.AddContent(51, GetAssignedColumnName(DatasetColumnType.CaseId));
            builder.CloseElement();
            builder.CloseElement();

            // Activity
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "tw-flex tw-flex-col tw-space-y-3 tw-items-center tw-justify-center");
            builder.OpenComponent<DragableComponent>(55);
            builder.AddComponentParameter(56, "Data", (object)DatasetColumnType.Activity);
            builder.AddAttribute(57, "ChildContent", (RenderFragment)(iconBuilder =>
            {
                iconBuilder.AddMarkupContent(58, "<div class=\"tw-h-8 tw-w-8 tw-text-warning hover:tw-opacity-50 tw-cursor-pointer\"><svg class=\"tw-h-8 tw-w-8 tw-fill-current\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 408.89 408.93\"><g id=\"Layer_2\" data-name=\"Layer 2\"><g id=\"Layer_1-2\" data-name=\"Layer 1\"><path d=\"M250,408.93c-7.29-2.86-10.09-8.24-9.71-16s.2-15.17,0-22.74a5.94,5.94,0,0,0-2.33-3.88c-1.86-1.45-4.43-2-6.17-3.58-4.37-3.86-8.23-3.61-12.95-.31-5.43,3.79-11.42,6.78-17.2,10.06-7.79,4.41-14.55,2.72-19-4.91q-13.64-23.43-27.09-47c-4.18-7.33-2.36-14.13,4.85-18.41s14.21-8.34,21.42-12.32a4.65,4.65,0,0,0,2.77-5,75.77,75.77,0,0,1,0-10.76c.18-2.52-.79-3.79-2.9-5-7-3.86-13.85-7.89-20.72-11.93-7.9-4.63-9.73-11.27-5.19-19.2q13.27-23.17,26.71-46.26c4.56-7.84,11.31-9.58,19.25-5.07,6.82,3.88,13.66,7.72,20.36,11.78,2.33,1.41,4.18,1.85,6.38-.07a12.63,12.63,0,0,1,4.38-2.73c6.94-2,8.25-6.74,7.65-13.28-.56-6.2-.17-12.49-.1-18.75.08-8.14,5.06-13.36,13.1-13.41q27.53-.15,55.07,0c8.1,0,13.2,5.21,13.28,13.26.09,8.25.15,16.5-.05,24.74-.07,2.7.75,4.19,3.22,5.13a15.31,15.31,0,0,1,4.9,2.62c4.78,4.39,9.1,4,14.28.25,5.49-3.92,11.6-7,17.55-10.23,6.42-3.48,13.36-1.9,17,4.3,9.67,16.36,19.06,32.88,28.55,49.34.59,1,1.06,2.1,1.58,3.16v5.59c-1.7,4.59-5,7.59-9.27,9.85-4.92,2.59-9.47,5.95-14.51,8.22-5.77,2.6-8.83,6.07-7.32,12.69a18.32,18.32,0,0,1-.1,5.95c-.26,2.28.53,3.6,2.57,4.72,6.38,3.51,12.57,7.37,19,10.84,4.35,2.35,7.87,5.29,9.65,10v5.59c-.63,1.3-1.19,2.64-1.91,3.88-9.27,16.1-18.47,32.230-27.88,48.24-3.89,6.62-10.82,8.33-17.55,4.63-6.28-3.44-12.66-6.77-18.57-10.79-4.5-3.06-8.11-3.22-12.22.34A23.07,23.07,0,0,1,324.5,366c-2.2.92-2.74,2.36-2.7,4.62.13,7.44-.23,14.89.13,22.31.37,7.69-2.45,13.06-9.66,16ZM281,228c-28.4.08-51.62,23.33-51.51,51.6s23.41,51.63,51.64,51.53A51.57,51.57,0,0,0,281,228Z\"></path><path d=\"M103.73,210.24c-6.92,0-13.84,0-20.75,0-9-.08-13.74-4.79-13.92-13.8-.12-5.58.16-11.18-.15-16.75A8,8,0,0,0,66.35,175c-4.25-4.09-8.56-3.79-13.28-.26-3.59,2.690-7.72,4.7-11.7,6.82-6.67,3.54-13.43,1.86-17.26-4.61q-11.3-19-22.15-38.31C-1.92,131.75.09,125,7,120.87q7.52-4.53,15.2-8.76c1.81-1,2.44-2.14,2.72-4.27.78-5.9-1-9.71-6.75-12-4-1.64-7.69-4.19-11.42-6.49C.09,85.21-1.880,78.51,1.91,71.77Q12.76,52.48,24.05,33.45C28,26.84,34.84,25.17,41.66,28.9,46.9,31.77,52,35,57.25,37.77a6.41,6.41,0,0,0,4.57.18c5.62-1.94,8.36-5.59,7.33-12-.65-4-.22-8.23-.09-12.35C69.32,4.9,74.23.07,82.86,0Q104,0,125.16,0c8.56,0,13.64,5.08,13.76,13.64.08,5.72.13,11.44,0,17.16-.07,2.33,1,3.34,2.72,4.69,4.62,3.65,8.71,3.57,13.38,0,3.34-2.57,7.26-4.41,11-6.45,7.19-3.95,14-2.25,18.16,4.75q11,18.72,21.72,37.63c4,7.06,2,13.85-5,18.07-4.9,2.94-9.83,5.85-14.85,8.56-2.16,1.16-2.67,2.64-3,5-.73,5.51,1.1,8.92,6.27,11.16,4.12,1.78,7.92,4.34,11.77,6.69,6.8,4.17,8.77,10.94,4.88,17.83q-10.77,19.09-21.93,38c-4,6.82-10.85,8.48-17.87,4.61-5.24-2.89-10.31-6.08-15.61-8.85a6.62,6.62,0,0,0-4.56,0c-5.69,1.78-8,5.54-7.14,11.68.58,4.17.18,8.5.09,12.75-.17,8.19-5.08,13.17-13.22,13.3C118.36,210.33,111,210.24,103.73,210.24ZM60.58,105A43.44,43.44,0,1,0,104,61.66,43.36,43.36,0,0,0,60.58,105Z\"></path></g></g></svg></div>");
            }));
            builder.CloseComponent();
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "tw-flex tw-space-x-4 tw-items-center");
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "tw-font-Poppins tw-text-headertext tw-text-sm tw-font-semibold");
            builder.AddContent(64, L["Dataset.Grid.Activity"].Value);
            builder.CloseElement();
            if (DatasetColumnDefinitions.ContainsKey(DatasetColumnType.Activity))
            {
                builder.OpenElement(65, "i");
                builder.AddAttribute(66, "class", "fas fa-trash tw-text-headertext hover:tw-opacity-50 tw-cursor-pointer tw-text-xs");
                builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveColumnDefinition(DatasetColumnType.Activity)));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "tw-text-xs " + (DatasetColumnDefinitions.ContainsKey(DatasetColumnType.Activity) ? "tw-text-amber-600 tw-font-medium" : "tw-text-gray-400"));
            builder.AddContent(71, GetAssignedColumnName(DatasetColumnType.Activity));
            builder.CloseElement();
            builder.CloseElement();

            // End time
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "tw-flex tw-flex-col tw-space-y-3 tw-items-center tw-justify-center");
            builder.OpenComponent<DragableComponent>(75);
            builder.AddComponentParameter(76, "Data", (object)DatasetColumnType.EndTime);
            builder.AddAttribute(77, "ChildContent", (RenderFragment)(iconBuilder =>
            {
                iconBuilder.AddMarkupContent(78, "<div class=\"tw-h-8 tw-w-8 tw-text-danger hover:tw-opacity-50 tw-cursor-pointer\"><svg class=\"tw-h-8 tw-w-8 tw-fill-current\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 383.57 384\"><g data-name=\"Layer 2\"><path d=\"M162.47 384c-6.65-.94-13.36-1.54-19.93-2.88-50.36-10.25-88.08-38.19-109.81-84.64C6.92 241.32 12.14 187.4 47.78 137.83c22.93-31.91 55.54-49.94 93.77-57.48 35.91-7.08 70.58-2.82 103.13 14.35 35.75 18.84 58.76 48.65 72 86.44a14.81 14.81 0 0 1-9.12 18.86c-7.94 2.82-16.29-1.14-19.23-9.54-5.69-16.25-13.94-31-25.7-43.53-26.33-28.12-58.81-42.28-97.29-40.13-35.57 2-66.3 15.41-89.52 43.47-15.47 18.67-24.14 40.4-26.82 64.39-3.51 31.14 2.73 60.23 20.26 86.39 18.4 27.47 44.63 43.26 76.64 49.88 15.27 3.16 30.61 3.9 46.08 1.15 8.73-1.54 16 3.77 17.5 12.35 1.45 8.34-4 15.83-12.77 17.23-5.89.95-11.83 1.57-17.74 2.34ZM174.44 0c3.26.79 6.56 1.4 9.75 2.4a43.66 43.66 0 0 1 30.17 42.46c-.22 8.29-5.88 14.2-14 14.63s-14.4-4.67-15.6-12.91c-.18-1.24-.31-2.48-.47-3.72-1-7.72-6.75-12.84-14.48-12.91s-13.71 4.81-14.92 12.42c-.19 1.23-.34 2.48-.49 3.72-1 8.61-7.56 14.21-15.81 13.54-8.59-.7-14.29-7.26-13.87-16C125.82 20.58 140.14 4.46 163 .6a11.3 11.3 0 0 0 1.75-.6Z\"></path>\r\n                                                    <path d=\"M156.53 180.65v-29.59c0-9.48 6.22-16.13 14.94-16.14s15 6.55 15 16c0 19.85 0 39.71.11 59.56a9.59 9.59 0 0 0 2 5.58 22.72 22.72 0 0 1-1.74 31.16 22.37 22.37 0 0 1-30.84-.12 22.75 22.75 0 0 1-1.4-31.21 8.35 8.35 0 0 0 1.81-4.9c.2-10.11.12-20.23.12-30.34ZM68.35 72.67c-1.78 3.3-2.94 7.21-5.44 9.81-12.1 12.58-24.48 24.89-36.91 37.14-6.58 6.49-15.13 6.48-21.31.34S-1.61 105 5 98.32q18.22-18.52 36.7-36.8c4.82-4.78 11.06-5.89 16.85-3.32a14.86 14.86 0 0 1 8.88 14ZM287.21 56.18c6.16-.15 9.75 1.7 12.77 4.71C312.34 73.22 324.71 85.53 337 98a14.91 14.91 0 0 1 .2 21.2 14.64 14.64 0 0 1-21.130.09q-18.93-18.63-37.52-37.6c-4.45-4.55-5.93-10.1-3.22-16.17 2.58-5.89 7.19-9.05 11.88-9.34ZM359 377.93H258.2c-13.58 0-24.63-10.54-24.63-23.49v-103c0-13 11.05-23.5 24.63-23.5H359c13.58 0 24.62 10.54 24.62 23.5v103c-.05 12.95-11.09 23.49-24.62 23.49Zm-98.86-25.3h97v-99.4h-97Z\"></path></g></svg></div>");
            }));
            builder.CloseComponent();
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "tw-flex tw-space-x-4 tw-items-center");
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "tw-font-Poppins tw-text-headertext tw-text-sm tw-font-semibold");
            builder.AddContent(84, L["Dataset.Grid.Time"].Value);
            builder.CloseElement();
            if (DatasetColumnDefinitions.ContainsKey(DatasetColumnType.EndTime))
            {
                builder.OpenElement(85, "i");
                builder.AddAttribute(86, "class", "fas fa-trash tw-text-headertext hover:tw-opacity-50 tw-cursor-pointer tw-text-xs");
                builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveColumnDefinition(DatasetColumnType.EndTime)));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "tw-text-xs " + (DatasetColumnDefinitions.ContainsKey(DatasetColumnType.EndTime) ? "tw-text-red-600 tw-font-medium" : "tw-text-gray-400"));
            builder.AddContent(91, GetAssignedColumnName(DatasetColumnType.EndTime));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Optional columns
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "tw-flex-1 tw-flex tw-flex-col");
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "tw-text-center tw-font-Poppins tw-text-headertext tw-font-bold tw-pb-4");
            builder.AddContent(97, L["Dataset.Grid.Optional"].Value);
            builder.CloseElement();
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "tw-w-full tw-flex tw-space-x-8 tw-py-4 tw-items-center tw-justify-around tw-bg-containerwrapper tw-rounded-lg tw-border tw-border-primary tw-bg-opacity-20");

            // Resource
            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "tw-flex tw-flex-col tw-space-y-3 tw-items-center tw-justify-center");
            builder.OpenComponent<DragableComponent>(103);
            builder.AddComponentParameter(104, "Data", (object)DatasetColumnType.Resource);
            builder.AddAttribute(105, "ChildContent", (RenderFragment)(iconBuilder =>
            {
                iconBuilder.AddMarkupContent(106, "<div class=\"tw-h-8 tw-w-8  tw-text-primary hover:tw-opacity-50 tw-cursor-pointer\"><svg class=\"tw-h-8 tw-w-8 tw-fill-current\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 383.29 384\"><g id=\"Layer_2\" data-name=\"Layer 2\"><g id=\"Layer_1-2\" data-name=\"Layer 1\"><path d=\"M126.54,0a37.82,37.82,0,0,1,4.58,3c4.5,4,4.85,10.68.91,15.54-.93,1.14-2,2.19-3.34,3.67,1.46.11,2.5.25,3.54.25,14.09,0,28.19,0,42.28,0,16.54,0,27.58,11.17,27.63,27.82,0,4.37.07,8.75,0,13.12C202,70.1,197.12,75,190.84,75s-11-5-11.14-11.68c-.07-4.62,0-9.25,0-13.87,0-2.89-1.46-4.43-4.37-4.43H128.45c1.41,1.52,2.38,2.52,3.29,3.58,4.11,4.77,4,11.33-.27,15.6a10.94,10.94,0,0,1-15.54.23q-11.73-11.3-23-23.07a10.7,10.7,0,0,1,0-15.26c7.52-7.83,15.27-15.45,23-23.06a28.4,28.4,0,0,1,4.58-3Z\"></path><path d=\"M256.79,384a37.76,37.76,0,0,1-4.58-3,11.11,11.11,0,0,1-.93-15.53c.93-1.15,2-2.19,3.46-3.74-1.64-.09-2.8-.2-4-.2-14,0-27.92,0-41.88,0-16.57,0-27.67-11.12-27.72-27.68,0-4.12,0-8.24,0-12.37,0-7.3,4.59-12.37,11.12-12.43s11.29,5.07,11.33,12.61q0,6.38,0,12.74c0,2.63,1.06,4.56,3.8,4.58,15.54.09,31.08,0,47.34,0-1.29-1.44-2.16-2.4-3-3.37-4.3-4.88-4.22-11.55.17-15.87a11,11,0,0,1,15.53-.11Q279,330.79,290.2,342.4c4.52,4.7,4.46,11.1-.1,15.82-7.37,7.62-14.91,15.08-22.48,22.5a31,31,0,0,1-4.85,3.28Z\"></path><path d=\"M383.29,126.75c-.76,1.25-1.44,2.55-2.3,3.73a11.11,11.11,0,0,1-16.23,1.77c-1.15-.93-2.18-2-3.72-3.43-.08,1.65-.2,2.81-.2,4,0,14,0,28,0,42,0,16.61-11.13,27.66-27.76,27.71-4.36,0-8.73.07-13.1,0-6.6-.13-11.55-5-11.52-11.29s5-11.07,11.63-11.17c4.61-.08,9.23,0,13.85,0,2.88,0,4.43-1.45,4.43-4.36,0-15.36,0-30.72,0-47-1.52,1.41-2.52,2.38-3.57,3.29-4.78,4.12-11.32,4-15.58-.27a11,11,0,0,1-.23-15.57q11.28-11.76,23-23.06a10.65,10.65,0,0,1,15.23,0c7.83,7.53,15.43,15.3,23,23.07a28.58,28.58,0,0,1,3,4.58Z\"></path><path d=\"M38.21,0c4.7,1.88,9.83,3.08,14,5.76A33.24,33.24,0,0,1,65,46.21C59.38,60.54,43.77,69.63,29.08,67.14,12.71,64.37.83,51.47.09,35.67A33.7,33.7,0,0,1,25.32,1.14C26.63.79,27.93.38,29.23,0Z\"></path><path d=\"M383.29,38.25c-.94,3-1.63,6-2.85,8.86a33.35,33.35,0,0,1-36.87,19.76,33.65,33.65,0,0,1-2.72-65.61c1.43-.39,2.84-.84,4.26-1.26h9c.69.23,1.38.53,2.090.69,11.55,2.52,19.68,9.27,24.41,20a78.84,78.84,0,0,1,2.69,8.52Z\"></path><path d=\"M29.23,384c-5.2-2.25-10.93-3.72-15.49-6.9C.72,368-3.48,350.84,3,336.42a33.74,33.74,0,0,1,38.28-19.06c15.1,3.33,26.19,17.46,26.07,33.22a33.85,33.85,0,0,1-26.71,32.68c-.84.18-1.65.49-2.47.74Z\"></path><path d=\"M345.11,384c-4.9-2-10.28-3.34-14.62-6.22a33,33,0,0,1-12.65-38.63,33.75,33.75,0,0,1,33.91-22.58c14.7.81,27.3,11.62,30.73,26.33.22,1,.54,1.9.81,2.85v9c-.27.95-.57,1.89-.81,2.85-3,11.86-10.18,20.06-21.63,24.41-2.19.83-4.5,1.33-6.75,2Z\"></path><path d=\"M191.56,285.75c-7.11,0-14.22,0-21.33,0-6.55,0-10.51-3.13-12.17-9.45-1.07-4.1-2-8.23-3.070-12.34-1-3.81-3.41-5.23-7.22-4.17-4.44,1.24-8.84,2.61-13.31,3.75-5,1.28-9.68-.39-12.3-4.84Q110.58,239,99.35,219.12c-2.62-4.65-1.77-9.53,2-13.42,3.21-3.31,6.63-6.43,9.92-9.67,2.66-2.62,2.67-5.44,0-8.060-3-3-6.13-5.88-9.15-8.86-4.75-4.7-5.54-9.54-2.29-15.24Q110.6,145,121.54,126.24c3.15-5.4,7.64-7.18,13.64-5.59,4.21,1.12,8.38,2.39,12.58,3.56,3.81,1.06,6.27-.35,7.23-4.15,1-4.11,2-8.24,3.07-12.35,1.65-6.33,5.6-9.43,12.16-9.45q21.51-.06,43,0c6.34,0,10.33,3.12,12,9.23,1.12,4.22,2.080,8.48,3.15,12.71.92,3.61,3.38,5.05,7,4.06,4.44-1.21,8.85-2.59,13.3-3.75,5.22-1.36,9.86.29,12.59,4.93q11.49,19.52,22.62,39.24c2.74,4.85,1.9,9.71-2,13.74-3.23,3.3-6.63,6.43-9.92,9.68-2.45,2.41-2.46,5.34,0,7.76,3.1,3.08,6.3,6.06,9.390,9.15,4.6,4.6,5.41,9.4,2.26,14.94q-10.83,19-21.88,38c-3.09,5.29-7.67,7-13.73,5.39-4.22-1.13-8.38-2.43-12.58-3.58-3.61-1-6.1.46-7,4-1.08,4.23-2,8.49-3.16,12.71-1.62,6.1-5.62,9.21-11.94,9.26C206,285.79,198.8,285.75,191.56,285.75Zm.15-127.49a33.74,33.74,0,1,0,33.62,34A33.81,33.81,0,0,0,191.71,158.26Z\"></path><path d=\"M45.32,255c1.26-1.16,2.29-2.16,3.38-3.09a11.21,11.21,0,0,1,15.3.32,10.83,10.83,0,0,1,.65,15.25Q53.1,279.71,40.84,291.29c-4.3,4.07-10.57,3.69-14.920-.53Q14.37,279.56,3.18,268a11,11,0,0,1,.07-15.57c4.21-4.32,10.78-4.51,15.57-.43,1,.88,2,1.86,3.47,3.24.08-1.65.19-2.8.2-4,0-14.12,0-28.24,0-42.36.05-16.1,11.25-27.31,27.3-27.38,4.49,0,9-.06,13.47,0,6.66.11,11.59,4.9,11.6,11.19S70,203.85,63.34,204c-4.49.09-9,.06-13.47,0-3.2-.05-4.93,1.31-4.92,4.64q0,22.5,0,45A6.84,6.84,0,0,0,45.32,255Z\"></path></g></g></svg></div>");
            }));
            builder.CloseComponent();
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "tw-flex tw-space-x-4 tw-items-center");
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "tw-font-Poppins tw-text-headertext tw-text-sm tw-font-semibold");
            builder.AddContent(112, L["Dataset.Grid.Resource"].Value);
            builder.CloseElement();
            if (DatasetColumnDefinitions.ContainsKey(DatasetColumnType.Resource))
            {
                builder.OpenElement(113, "i");
                builder.AddAttribute(114, "class", "fas fa-trash tw-text-headertext hover:tw-opacity-50 tw-cursor-pointer tw-text-xs");
                builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveColumnDefinition(DatasetColumnType.Resource)));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "tw-text-xs " + (DatasetColumnDefinitions.ContainsKey(DatasetColumnType.Resource) ? "tw-text-teal-600 tw-font-medium" : "tw-text-gray-400"));
            builder.AddContent(119, GetAssignedColumnName(DatasetColumnType.Resource));
            builder.CloseElement();
            builder.CloseElement();

            // Start time
            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "tw-flex tw-flex-col tw-space-y-3 tw-items-center tw-justify-center");
            builder.OpenComponent<DragableComponent>(123);
            builder.AddComponentParameter(124, "Data", (object)DatasetColumnType.StartTime);
            builder.AddAttribute(125, "ChildContent", (RenderFragment)(iconBuilder =>
            {
                iconBuilder.AddMarkupContent(126, "<div class=\"tw-h-8 tw-w-8 tw-text-success hover:tw-opacity-50 tw-cursor-pointer\"><svg class=\"tw-h-8 tw-w-8 tw-fill-current\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 383.29 384\"><g data-name=\"Layer 2\"><g data-name=\"Layer 1\"><path d=\"M162.47 384c-6.65-.94-13.36-1.54-19.93-2.88-50.36-10.25-88.08-38.19-109.81-84.64C6.92 241.32 12.14 187.4 47.78 137.83c22.93-31.91 55.54-49.94 93.77-57.48 35.91-7.08 70.58-2.82 103.13 14.35 35.75 18.84 58.76 48.65 72 86.44a14.81 14.81 0 0 1-9.12 18.86c-7.94 2.82-16.29-1.14-19.23-9.54-5.69-16.25-13.94-31-25.7-43.53-26.33-28.12-58.81-42.28-97.29-40.13-35.57 2-66.3 15.41-89.52 43.47-15.47 18.67-24.14 40.4-26.82 64.39-3.51 31.14 2.73 60.23 20.26 86.39 18.4 27.47 44.63 43.26 76.64 49.88 15.27 3.16 30.61 3.9 46.08 1.15 8.73-1.54 16 3.77 17.5 12.35 1.45 8.34-4 15.83-12.77 17.23-5.89.95-11.83 1.57-17.74 2.34Z\"></path>\r\n                                                        <path d=\"M271 384c-3.47-1-7-1.69-10.38-2.94-16.72-6.27-27-21-27-38.89q-.06-39.35 0-78.71a41.46 41.46 0 0 1 62.61-35.75c22.12 13 44.12 26.26 66.24 39.3 11.1 6.55 17.89 16 20.15 28.71a5.11 5.11 0 0 0 .64 1.28v11.25a5.74 5.74 0 0 0-.58 1.36c-2.18 13.05-9.16 22.66-20.52 29.3-11.73 6.85-23.18 14.21-35.08 20.75-15.3 8.4-28.95 20-46.37 24.34Zm-7.43-81.38v38.21c0 11.15 9.08 16.33 18.71 10.64q32-18.93 63.93-38c9.75-5.82 9.81-15.33.11-21.12q-32.08-19.15-64.26-38.18c-9.34-5.530-18.46-.27-18.49 10.62-.02 12.6.01 25.21.01 37.83ZM174.44 0c3.26.79 6.56 1.4 9.75 2.4a43.66 43.66 0 0 1 30.17 42.46c-.22 8.29-5.88 14.2-14 14.63s-14.4-4.67-15.6-12.91c-.18-1.24-.31-2.48-.47-3.72-1-7.72-6.75-12.84-14.48-12.91s-13.71 4.81-14.92 12.42c-.19 1.23-.34 2.48-.49 3.72-1 8.61-7.56 14.21-15.81 13.54-8.59-.7-14.29-7.26-13.87-16C125.82 20.58 140.14 4.46 163 .6a11.3 11.3 0 0 0 1.75-.6ZM156.53 180.65v-29.59c0-9.48 6.22-16.13 14.94-16.14s15 6.55 15 16c0 19.85 0 39.71.11 59.56a9.59 9.59 0 0 0 2 5.58 22.72 22.72 0 0 1-1.74 31.16 22.37 22.37 0 0 1-30.84-.12 22.75 22.75 0 0 1-1.4-31.21 8.35 8.35 0 0 0 1.81-4.9c.2-10.11.12-20.23.12-30.34ZM68.35 72.67c-1.78 3.3-2.94 7.21-5.44 9.81-12.1 12.58-24.48 24.89-36.91 37.14-6.58 6.49-15.13 6.48-21.31.34S-1.61 105 5 98.32q18.22-18.52 36.7-36.8c4.82-4.78 11.06-5.89 16.85-3.32a14.86 14.86 0 0 1 8.88 14ZM287.21 56.18c6.16-.15 9.75 1.7 12.77 4.71C312.34 73.22 324.71 85.53 337 98a14.91 14.91 0 0 1 .2 21.2 14.64 14.64 0 0 1-21.13.09q-18.93-18.63-37.52-37.6c-4.45-4.55-5.93-10.1-3.22-16.17 2.58-5.89 7.19-9.05 11.88-9.34Z\"></path></g></g></svg></div>");
            }));
            builder.CloseComponent();
            builder.OpenElement(128, "div");
            builder.AddAttribute(129, "class", "tw-flex tw-space-x-4 tw-items-center");
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "tw-font-Poppins tw-text-headertext tw-text-sm tw-font-semibold");
            builder.AddContent(132, L["Dataset.Grid.StartTime"].Value);
            builder.CloseElement();
            if (DatasetColumnDefinitions.ContainsKey(DatasetColumnType.StartTime))
            {
                builder.OpenElement(133, "i");
                builder.AddAttribute(134, "class", "fas fa-trash tw-text-headertext hover:tw-opacity-50 tw-cursor-pointer tw-text-xs");
                builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveColumnDefinition(DatasetColumnType.StartTime)));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "tw-text-xs " + (DatasetColumnDefinitions.ContainsKey(DatasetColumnType.StartTime) ? "tw-text-green-600 tw-font-medium" : "tw-text-gray-400"));
            builder.AddContent(139, GetAssignedColumnName(DatasetColumnType.StartTime));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Advanced settings
            builder.OpenElement(140, "div");
            // A collapsible panel whose header always shows the current encoding and delimiter
            // when settings exist.
            builder.AddAttribute(141, "class", "tw-w-full tw-mb-2");
            builder.OpenElement(142, "div");
            builder.AddAttribute(143, "class", "tw-border tw-rounded-lg tw-border-gray-300 tw-bg-containerwrapper tw-bg-opacity-10");
            builder.OpenElement(144, "button");
            builder.AddAttribute(145, "type", "button");
            builder.AddAttribute(146, "class", "tw-w-full tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 tw-text-sm tw-font-medium tw-text-headertext hover:tw-bg-opacity-20 tw-transition-colors");
            builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAdvancedSettings));
            builder.OpenElement(148, "span");
            builder.AddAttribute(149, "class", "tw-flex tw-items-center tw-gap-2");
            builder.OpenElement(150, "i");
            builder.AddAttribute(151, "class", "fas " + (AdvancedSettingsExpanded ? "fa-chevron-down" : "fa-chevron-right") + " tw-text-xs");
            builder.CloseElement();
            builder.OpenElement(153, "span");
            builder.AddContent(154, L["Dataset.Grid.AdvancedSettings"].Value);
            builder.CloseElement();
            if (FileEncodingEtc is not null)
            {
                builder.OpenElement(155, "span");
                builder.AddAttribute(156, "class", "tw-text-xs tw-text-bodytext tw-opacity-70");
                builder.AddContent(157, "(");
                builder.AddContent(158, FileEncodingEtc.DesiredEncoding?.EncodingName);
                builder.AddContent(159, ", ");
                // Standard delimiters appear by name and any other delimiter in quotes, using
                // GetDelimiterDisplayName.
                builder.AddContent(160, GetDelimiterDisplayName(FileEncodingEtc.DesiredDelimiter));
                builder.AddContent(161, ")");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // The panel body is rendered only when it is expanded and there are settings to edit.
            if (AdvancedSettingsExpanded && FileEncodingEtc is not null)
            {
                builder.OpenElement(162, "div");
                builder.AddAttribute(163, "class", "tw-px-4 tw-pb-4 tw-border-t tw-border-gray-200");
                builder.OpenElement(164, "div");
                builder.AddAttribute(165, "class", "tw-flex tw-items-center tw-gap-6 tw-pt-3 tw-flex-wrap");

                // Encoding
                builder.OpenElement(166, "div");
                builder.AddAttribute(167, "class", "tw-flex tw-flex-col tw-gap-1");
                builder.OpenElement(168, "label");
                builder.AddAttribute(169, "class", "tw-text-xs tw-font-medium tw-text-headertext");
                builder.AddContent(170, L["Dataset.Grid.Encoding"].Value);
                builder.CloseElement();
                builder.OpenElement(172, "select");
                // The selected option is matched by EncodingName, the same string
                // HandleEncodingChange uses to find the encoding again.
                builder.AddAttribute(173, "value", FileEncodingEtc.DesiredEncoding?.EncodingName);
                builder.AddAttribute(174, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleEncodingChange));
                builder.AddAttribute(175, "disabled", IsReanalyzing);
                builder.AddAttribute(176, "class", "tw-bg-background tw-rounded-lg tw-border tw-py-1.5 tw-px-2 tw-text-sm tw-font-Poppins tw-min-w-32");
                foreach (var encoding in EncodingValues)
                {
                    builder.OpenElement(177, "option");
                    builder.AddAttribute(178, "value", encoding.EncodingName);
                    builder.AddContent(179, encoding.EncodingName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // Delimiter
                builder.OpenElement(181, "div");
                builder.AddAttribute(182, "class", "tw-flex tw-flex-col tw-gap-1");
                builder.OpenElement(183, "label");
                builder.AddAttribute(184, "class", "tw-text-xs tw-font-medium tw-text-headertext");
                builder.AddContent(185, L["Dataset.Grid.Delimiter"].Value);
                builder.CloseElement();
                builder.OpenElement(187, "div");
                builder.AddAttribute(188, "class", "tw-flex tw-items-center tw-gap-2");
                builder.OpenElement(189, "select");
                // A custom delimiter selects the "$Other" option, so the dropdown stays on Other
                // while the custom text box is shown.
                builder.AddAttribute(190, "value", CustomDelimiter ? "$Other" : FileEncodingEtc.DesiredDelimiter);
                builder.AddAttribute(191, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleDelimiterChange));
                builder.AddAttribute(192, "disabled", IsReanalyzing);
                builder.AddAttribute(193, "class", "tw-bg-background tw-rounded-lg tw-border tw-py-1.5 tw-px-2 tw-text-sm tw-font-Poppins tw-min-w-28");
                foreach (var delimiter in DelimiterValidValues)
                {
                    builder.OpenElement(194, "option");
                    builder.AddAttribute(195, "value", delimiter.Value);
                    builder.AddContent(196, delimiter.Key);
                    builder.CloseElement();
                }
                builder.OpenElement(197, "option");
                builder.AddAttribute(198, "value", "$Other");
                builder.AddContent(199, L["Dataset.Grid.Other"].Value);
                builder.CloseElement();
                builder.CloseElement();
                if (CustomDelimiter)
                {
                    builder.OpenElement(200, "input");
                    builder.AddAttribute(201, "type", "text");
                    builder.AddAttribute(202, "value", OtherDelimiterValue);
                    builder.AddAttribute(203, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleCustomDelimiterChange));
                    builder.AddAttribute(204, "disabled", IsReanalyzing);
                    builder.AddAttribute(205, "placeholder", "Custom");
                    builder.AddAttribute(206, "class", "tw-bg-background tw-rounded-lg tw-border tw-py-1.5 tw-px-2 tw-text-sm tw-font-Poppins tw-w-20");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // Culture
                builder.OpenElement(208, "div");
                builder.AddAttribute(209, "class", "tw-flex tw-flex-col tw-gap-1");
                builder.OpenElement(210, "label");
                builder.AddAttribute(211, "class", "tw-text-xs tw-font-medium tw-text-headertext");
                builder.AddContent(212, L["Dataset.Grid.CultureFormat"].Value);
                builder.CloseElement();
                builder.OpenElement(214, "select");
                // The selection is the two-letter code of CurrentRegion; a null region leaves
                // nothing selected.
                builder.AddAttribute(215, "value", CurrentRegion?.TwoLetterISORegionName);
                builder.AddAttribute(216, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleCultureChange));
                builder.AddAttribute(217, "disabled", IsReanalyzing);
                builder.AddAttribute(218, "class", "tw-bg-background tw-rounded-lg tw-border tw-py-1.5 tw-px-2 tw-text-sm tw-font-Poppins tw-min-w-48");
                foreach (var country in Countries)
                {
                    builder.OpenElement(219, "option");
                    builder.AddAttribute(220, "value", country.TwoLetterISORegionName);
                    builder.AddContent(221, country.EnglishName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // An inline spinner that shows next to the settings while the file is being
                // re-read.
                if (IsReanalyzing)
                {
                    builder.OpenElement(222, "div");
                    builder.AddAttribute(223, "class", "tw-flex tw-items-center tw-gap-2 tw-text-sm tw-text-bodytext");
                    builder.AddMarkupContent(224, "<i class=\"fas fa-spinner fa-spin\"></i>");
                    builder.OpenElement(225, "span");
                    builder.AddContent(226, L["Dataset.Grid.Reanalyzing"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Data grid
            builder.OpenElement(227, "div");
            builder.AddAttribute(228, "class", "tw-w-full tw-flex tw-flex-1 tw-overflow-hidden");
            builder.OpenElement(229, "div");
            builder.AddAttribute(230, "class", "tw-h-full tw-w-full tw-flex tw-items-center tw-justify-center");
            builder.OpenElement(231, "div");
            builder.AddAttribute(232, "class", "tw-flex tw-bg-background tw-flex-col tw-h-full tw-min-w-full tw-border tw-rounded-lg tw-border-primary tw-flex-1 tw-flex-shrink-0 tw-h-full tw-overflow-hidden");
            builder.OpenElement(233, "div");
            builder.AddAttribute(234, "class", "tw-flex-grow tw-overflow-auto tw-scrollbar-thin tw-scrollbar-thumb-gray-300 tw-scrollbar-track-transparent tw-scrollbar-thumb-rounded-full");
            builder.OpenElement(235, "table");
            builder.AddAttribute(236, "class", "tw-relative tw-w-full tw-border tw-table-auto tw-border-collapse");
            builder.OpenElement(237, "thead");
            builder.AddAttribute(238, "class", "tw-sticky tw-top-0");
            builder.OpenElement(239, "tr");
            builder.AddAttribute(240, "class", "tw-bg-background tw-sticky tw-top-0 tw-text-headertext tw-font-Poppins tw-font-medium");
            builder.AddAttribute(241, "style", "box-shadow: inset 0px 0px #000, 0 1px #dbdff1; transform: translate(0px,-1px);");
            if (GridData != null && DetectedColumnsResult != null)
            {
                foreach (DataColumn column in GridData.Columns)
                {
                    builder.OpenElement(242, "th");
                    builder.AddAttribute(243, "class", "tw-sticky tw-top-0 tw-divide-x");
                    // Each header receives its column's statistics, current role, row count and
                    // confidence. Through its callbacks it can open the editor, change the
                    // column's type, assign a role or anonymize the column.
                    builder.OpenComponent<DatasetBuilderHeaderTemplate>(244);
                    builder.AddComponentParameter(245, "Column", column);
                    builder.AddComponentParameter(246, "ColumnInformation", GetColumnInformation(column));
                    builder.AddComponentParameter(247, "ColumnType", GetColumnType(column.ColumnName));
                    builder.AddComponentParameter(248, "OnEditColumn", EventCallback.Factory.Create<DataColumn>(this, HandleEditColumnInformation));
                    builder.AddComponentParameter(249, "OnEditColumnInformation", EventCallback.Factory.Create<ColumnInfo>(this, HandleColumnInformationUpdated));
                    // A drop onto a header reaches HandleSetColumnType through this callback.
                    builder.AddComponentParameter(250, "OnColumnTypeSet", EventCallback.Factory.Create<DatasetColumnDefinition>(this, HandleSetColumnType));
                    builder.AddComponentParameter(251, "RowCount", DetectedColumnsResult.TotalRowCount);
                    builder.AddComponentParameter(252, "OnAnonymizeColumn", EventCallback.Factory.Create<(bool, string)>(this, HandleAnonymizeColumn));
                    builder.AddComponentParameter(253, "UsedLlmDetection", UsedLlmDetection);
                    builder.AddComponentParameter(254, "Confidence", GetColumnConfidence(column.ColumnName));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(256, "tbody");
            builder.AddAttribute(257, "class", "tw-divide-y ");
            builder.OpenComponent<Virtualize<DataRow>>(258);
            // Passes at most 100000 rows, copied into a new list on each render; Virtualize then
            // creates row elements only for the visible part.
            builder.AddComponentParameter(259, "Items", GridDataRows?.Take(100000).ToList());
            builder.AddAttribute(260, "ChildContent", (RenderFragment<DataRow>)(row => rowBuilder =>
            {
                rowBuilder.OpenElement(261, "tr");
                rowBuilder.AddAttribute(262, "class", "tw-group");
                // A new key on every render means each visible row element is treated as new and
                // recreated rather than reused.
                rowBuilder.SetKey(Guid.NewGuid());
                if (GridData != null)
                {
                    foreach (DataColumn column in GridData.Columns)
                    {
                        rowBuilder.OpenComponent<DatasetBuilderCellTemplate>(263);
                        rowBuilder.AddComponentParameter(264, "Column", column);
                        rowBuilder.AddComponentParameter(265, "Row", row);
                        rowBuilder.AddComponentParameter(266, "SelectionMode", GridSelectionMode.Row);
                        rowBuilder.AddComponentParameter(267, "OnSelected", EventCallback.Factory.Create<GridSelectionResult>(this, HandleSelection));
                        rowBuilder.CloseComponent();
                    }
                }
                rowBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            if (EnableFooter)
            {
                builder.OpenElement(268, "div");
                builder.AddAttribute(269, "class", "tw-flex tw-items-center tw-justify-end tw-min-w-full tw-sticky tw-bottom-0 tw-left-0 tw-flex-shrink-0 tw-text-headertext tw-font-Poppins tw-font-medium tw-p-2 tw-text-sm tw-border-t tw-w-full tw-bg-background");
                if (GridDataRows != null)
                {
                    // Shows the number of loaded rows next to the file's total row count, which
                    // can be larger than the loaded table.
                    builder.AddContent(270, L["Dataset.Grid.ShowingRows", GridDataRows.Count, DetectedColumnsResult?.TotalRowCount ?? 0].Value);
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Event column and local time options
            builder.OpenElement(271, "div");
            builder.AddAttribute(272, "class", "tw-w-full tw-flex tw-space-x-8 tw-py-4 tw-items-center tw-justify-between");
            builder.AddMarkupContent(273, "<div class=\"tw-flex-1\">&nbsp;</div>");
            builder.OpenElement(274, "div");
            builder.AddAttribute(275, "class", "tw-flex tw-space-x-8  tw-items-center");
            builder.OpenElement(276, "div");
            builder.AddAttribute(277, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.OpenElement(278, "div");
            builder.AddAttribute(279, "class", "tw-font-Poppins tw-text-headertext tw-text-sm tw-font-semibold");
            builder.AddContent(280, L["Dataset.Grid.UseOnlyEventColumns"].Value);
            builder.CloseElement();
            builder.OpenComponent<SuperToggle>(282);
            builder.AddComponentParameter(283, "ToggleState", UseOnlyEventColumns);
            // The toggle writes straight into the field; the value is only used when the log
            // creation result is built.
            builder.AddComponentParameter(284, "OnToggled", EventCallback.Factory.Create<bool>(this, (bool value) => { UseOnlyEventColumns = value; }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(286, "div");
            builder.AddAttribute(287, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.OpenElement(288, "div");
            builder.AddAttribute(289, "class", "tw-font-Poppins tw-text-headertext tw-text-sm tw-font-semibold");
            builder.AddContent(290, L["Dataset.Grid.LocalTime"].Value);
            builder.CloseElement();
            builder.OpenComponent<SuperToggle>(292);
            builder.AddComponentParameter(293, "ToggleState", IsLocalTime);
            builder.AddComponentParameter(294, "OnToggled", EventCallback.Factory.Create<bool>(this, (bool value) => { IsLocalTime = value; }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Wizard buttons
            builder.OpenElement(295, "div");
            builder.AddAttribute(296, "class", "tw-flex tw-w-full tw-justify-between");
            builder.OpenComponent<SuperButton>(297);
            builder.AddComponentParameter(298, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
            builder.AddComponentParameter(299, "ButtonClassColor", "secondary");
            builder.AddAttribute(300, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.OpenElement(301, "span");
                buttonBuilder.AddContent(302, L["Action.Cancel"].Value);
                buttonBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.OpenComponent<SuperButton>(304);
            builder.AddComponentParameter(305, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleVerifyAndContinueDatasetCreation));
            // This call runs before the title line below, because it updates DisabledTitle on
            // reuploads and the title then reads the updated value. It also runs on every render.
            builder.AddComponentParameter(306, "Disabled", VerifyRequiredColumnsSelected());
            builder.AddComponentParameter(307, "title", DisabledTitle);
            builder.AddAttribute(308, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(309, L["Action.Next"].Value);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
