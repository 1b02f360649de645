/*
 * Lists, shows and generates HTML reports kept in tenant storage for the current project. On init
 * it loads the project's named datasets and then lists the .html files under
 * Reports/CapacityReport/{projectId}, newest first by a date parsed back from each file name.
 * Generation checks that the chosen dataset belongs to the project, loads its event log, and sends
 * the case view to one of six computer and HTML generator pairs picked by report type key. It then
 * saves the HTML under a timestamped name, reloads the list and selects the new file. Each loading
 * or generating flag is set and rendered before the await and cleared in finally, so the UI
 * re-renders around every step.
 */
using System.Globalization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.ActionSteps.AIReports.CapacityReport;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;

using valdetor.Engine.Model.Super;
using valdetor.SolutionIO;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Pages.Reports;

[Authorize(Policy = "LoggedInPolicy")]
[Layout(typeof(ValdetorLayout))]
[Route("/reports")]
public partial class ReportsPage : ComponentBase
{
    [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }
    [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
    [Inject] public required DatasetService DatasetService { get; set; }
    [Inject] public required ValdetorDbService DbService { get; set; }
    [Inject] public required ILogger<ReportsPage> Logger { get; set; }

    /// <summary>
    /// _reports is replaced as a whole on each list load, while _selectedReport and _htmlContent
    /// hold the report now shown.
    /// </summary>
    private List<ReportListItem> _reports = new();
    private List<TblDataset> _datasets = new();
    private ReportListItem? _selectedReport;
    private string? _htmlContent;
    private bool _isLoadingList = false;
    private bool _isLoadingContent = false;

    // Report generation
    private Guid _selectedDatasetId = Guid.Empty;
    /// <summary>
    /// The default key must be one of the switch cases in GenerateReportAsync, or generation throws
    /// and shows the error.
    /// </summary>
    private string _selectedReportType = "OtCapacity";
    private bool _isGenerating = false;
    private string? _generateError;

    /// <summary>
    /// Keys are the file-name prefixes GenerateReportAsync writes and mirror its switch cases.
    /// ExtractDisplayName matches them, plus a trailing underscore and ignoring case, to turn a
    /// stored file back into a label.
    /// </summary>
    private static readonly Dictionary<string, string> ReportTypeDisplayNames = new()
    {
        { "OtCapacity", "OT Capacity Report" },
        { "ProcedureCapacity", "Procedure Room Capacity" },
        { "PACU", "PACU Capacity Report" },
        { "ProcedureBreakdown", "Procedure Breakdown" },
        { "OtFlowTimeline", "OT Flow Timeline" },
        { "ProcedureFlowTimeline", "Procedure Flow Timeline" },
    };

    /// <summary>
    /// Both loads return early, leaving their lists empty, when no project (or, for reports, no
    /// tenant) is selected.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        LoadDatasets();
        await LoadReportListAsync();
    }

    private void LoadDatasets()
    {
        var projectId = ApplicationState.ApplicationStateContainer?.CurrentProject?.ProjectId;
        if (!projectId.HasValue)
        {
            return;
        }

        // Datasets with a null name are dropped first, which is what makes the null-forgiving
        // OrderBy key hold.
        _datasets = DatasetService.GetAllDatasetsByProjectId(projectId.Value)
            .Where(d => d.DatasetName != null)
            .OrderBy(d => d.DatasetName!)
            .ToList();
    }

    private async Task LoadReportListAsync()
    {
        var tenantName = ApplicationState.ApplicationStateContainer?.CurrentTenant?.Name;
        var projectId = ApplicationState.ApplicationStateContainer?.CurrentProject?.ProjectId;
        if (tenantName == null || !projectId.HasValue)
        {
            return;
        }

        _isLoadingList = true;
        // The flag is rendered before the storage call so the loading state is visible while files
        // are fetched.
        await InvokeAsync(StateHasChanged);

        try
        {
            var storage = valdetor.Engine.Storage.ValdetorStorageHelper.GetTenantStorage();
            var directory = $"Reports/CapacityReport/{projectId}";

            var files = Array.Empty<string>();
            try
            {
                // Any exception here leaves files empty, so the page shows no reports rather than
                // failing.
                files = storage.GetAllFiles(tenantName, directory);
            }
            catch
            {
                // Directory doesn't exist yet
            }

            // Files whose names carry no parsable date get DateTime.MinValue and so sort to the
            // end.
            _reports = files
                .Where(f => f.EndsWith(".html", StringComparison.OrdinalIgnoreCase))
                .Select(f =>
                {
                    var fileName = Path.GetFileNameWithoutExtension(f);
                    return new ReportListItem
                    {
                        FilePath = f,
                        DisplayName = ExtractDisplayName(fileName),
                        DateGenerated = ExtractDateFromFileName(fileName),
                    };
                })
                .OrderByDescending(r => r.DateGenerated)
                .ToList();
        }
        finally
        {
            _isLoadingList = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task SelectReportAsync(ReportListItem report)
    {
        // Paths are the identity of a report, so clicking the one already shown does nothing.
        if (_selectedReport?.FilePath == report.FilePath)
        {
            return;
        }

        _selectedReport = report;
        // Content is cleared first so the previous report is not shown while the new one loads.
        _htmlContent = null;
        _isLoadingContent = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            var tenantName = ApplicationState.ApplicationStateContainer?.CurrentTenant?.Name;
            // This early return still runs the finally block, clearing the loading flag with
            // content left null.
            if (tenantName == null) return;

            var storage = valdetor.Engine.Storage.ValdetorStorageHelper.GetTenantStorage();
            _htmlContent = await storage.ReadAllTextAsync(tenantName, report.FilePath);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to load report {Path}", report.FilePath);
            _htmlContent = null;
        }
        finally
        {
            _isLoadingContent = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task GenerateReportAsync()
    {
        // With no dataset chosen the method returns silently and sets no error.
        if (_selectedDatasetId == Guid.Empty)
        {
            return;
        }

        _isGenerating = true;
        _generateError = null;
        await InvokeAsync(StateHasChanged);

        try
        {
            var tenantName = ApplicationState.ApplicationStateContainer?.CurrentTenant?.Name;
            var projectId = ApplicationState.ApplicationStateContainer?.CurrentProject?.ProjectId;
            if (tenantName == null || !projectId.HasValue)
            {
                _generateError = "No tenant or project selected";
                return;
            }

            // The field is copied once so the ownership check, the log load and the name lookup
            // all use the same id even if the selection changes during the awaits.
            var selectedDatasetId = _selectedDatasetId;
            // Ids from another project are rejected with the same message as a failed load.
            var belongsToProject = DatasetService.GetAllDatasetsByProjectId(projectId.Value)
                .Any(d => d.DatasetId == selectedDatasetId);
            if (!belongsToProject)
            {
                _generateError = "Could not load dataset";
                return;
            }

            // Load the event log for the selected dataset
            var superLog = await LoadEventLogAsync(selectedDatasetId, tenantName);
            if (superLog == null)
            {
                _generateError = "Could not load dataset";
                return;
            }

            var caseView = superLog.CaseView;

            // Generate the report
            string html;
            // An unknown key throws, and the catch below turns that into the shown error.
            switch (_selectedReportType)
            {
                case "OtCapacity":
                    html = GenerateOtCapacityReport(caseView);
                    break;
                case "ProcedureCapacity":
                    html = GenerateProcedureCapacityReport(caseView);
                    break;
                case "PACU":
                    html = GeneratePacuReport(caseView);
                    break;
                case "ProcedureBreakdown":
                    html = GenerateProcedureBreakdownReport(caseView);
                    break;
                case "OtFlowTimeline":
                    html = GenerateOtFlowTimelineReport(caseView);
                    break;
                case "ProcedureFlowTimeline":
                    html = GenerateProcedureFlowTimelineReport(caseView);
                    break;
                default:
                    throw new InvalidOperationException($"Unknown report type: {_selectedReportType}");
            }

            // Save to storage
            var datasetName = DatasetService.GetDataset(selectedDatasetId)?.DatasetName ?? "Unknown";
            // Splitting on invalid file-name characters and joining with underscores replaces each
            // one, so "Q1/Q2" becomes "Q1_Q2".
            var safeName = string.Join("_", datasetName.Split(Path.GetInvalidFileNameChars()));
            // The UTC stamp is always 17 characters in the exact format ExtractDateFromFileName
            // parses from the end of the name.
            var timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd_HHmmss");
            var fileName = $"{_selectedReportType}_{safeName}_{timestamp}.html";
            var directory = $"Reports/CapacityReport/{projectId}";
            var filePath = $"{directory}/{fileName}";

            var storage = valdetor.Engine.Storage.ValdetorStorageHelper.GetTenantStorage();
            storage.SaveText(tenantName, filePath, html);

            Logger.LogInformation("Generated {ReportType} report: {Path}",
                _selectedReportType, filePath);

            // Refresh the report list and select the new report
            await LoadReportListAsync();

            // If the reloaded list does not contain the file, nothing is selected and no error is
            // set.
            var newReport = _reports.FirstOrDefault(r => r.FilePath.Contains(fileName));
            if (newReport != null)
            {
                await SelectReportAsync(newReport);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to generate report");
            // The exception message is shown to the user as it stands.
            _generateError = $"Error: {ex.Message}";
        }
        finally
        {
            // This also runs after the early returns that set _generateError, so the flag is
            // always cleared.
            _isGenerating = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Both capacity reports share one computer and generator and differ only in the preset config
    /// passed to both.
    /// </summary>
    private static string GenerateOtCapacityReport(SuperCaseView caseView)
    {
        var config = OtReportPreset.CreateOtCapacityConfig("Northgate Medical Centre - Operating Theater Capacity Report");
        var computer = new CapacityReportComputer();
        var output = computer.Compute(caseView, config);

        var generator = new CapacityReportHtmlGenerator();
        return generator.GenerateHtml(output, config);
    }

    private static string GenerateProcedureCapacityReport(SuperCaseView caseView)
    {
        var config = OtReportPreset.CreateProcedureCapacityConfig();
        var computer = new CapacityReportComputer();
        var output = computer.Compute(caseView, config);

        var generator = new CapacityReportHtmlGenerator();
        return generator.GenerateHtml(output, config);
    }

    private static string GeneratePacuReport(SuperCaseView caseView)
    {
        // PACU and procedure breakdown reports take their title as a string passed to the
        // generator, not through a config.
        var computer = new PacuReportComputer();
        var output = computer.Compute(caseView);

        var generator = new PacuReportHtmlGenerator();
        return generator.GenerateHtml(output, "Northgate Medical Centre - PACU Capacity Report");
    }

    private static string GenerateProcedureBreakdownReport(SuperCaseView caseView)
    {
        var computer = new ProcedureReportComputer();
        var output = computer.Compute(caseView);

        var generator = new ProcedureReportHtmlGenerator();
        return generator.GenerateHtml(output, "Northgate Medical Centre - Procedure Type Analysis");
    }

    private static string GenerateOtFlowTimelineReport(SuperCaseView caseView)
    {
        // Both flow timelines use the same computer and generator, and differ only in the room set
        // from the preset.
        var computer = new FlowTimelineComputer();
        var output = computer.Compute(caseView, OtReportPreset.OrRooms);

        var generator = new FlowTimelineHtmlGenerator();
        return generator.GenerateHtml(output);
    }

    private static string GenerateProcedureFlowTimelineReport(SuperCaseView caseView)
    {
        var computer = new FlowTimelineComputer();
        var output = computer.Compute(caseView, OtReportPreset.ProcedureRooms);

        var generator = new FlowTimelineHtmlGenerator();
        return generator.GenerateHtml(output);
    }

    /// <summary>
    /// Returns null when the tenant, the dataset or the tenant's AES key is missing, which the
    /// caller reports as "Could not load dataset". The loaded log goes through
    /// TopUpActivityInfoList and then has its VariantInfoList filled from the database for this
    /// dataset before it is returned.
    /// </summary>
    private async Task<SuperLog?> LoadEventLogAsync(Guid datasetId, string tenantName)
    {
        var tenant = DbService.Database.Tenants.GetTenantByName(tenantName);
        if (tenant == null) return null;

        var dataset = DbService.Database.Datasets.Get(datasetId);
        if (dataset == null) return null;
        if (tenant.AesEncryptionKey == null) return null;

        var superLog = await valdetor.DatabaseRepository.DatasetReadHelper.LoadSuperLogAsync(tenant, dataset);
        superLog.TopUpActivityInfoList();

        var datasetVariantInfoIO = new DatasetVariantInfoIO(DbService.Database);
        datasetVariantInfoIO.FillVariantInfoList(superLog.VariantInfoList, datasetId);

        return superLog;
    }

    /// <summary>
    /// A known type prefix returns its fixed label, so for those types the dataset name is not
    /// shown. Otherwise the last two underscore-separated parts (date and time) are cut off and the
    /// rest has its underscores turned into spaces. For example, "Ward_A_x_y" becomes "Ward_A" and
    /// then "Ward A". An underscore at index 0 does not count as a cut point.
    /// </summary>
    private static string ExtractDisplayName(string fileName)
    {
        foreach (var kvp in ReportTypeDisplayNames)
        {
            if (fileName.StartsWith(kvp.Key + "_", StringComparison.OrdinalIgnoreCase))
            {
                return kvp.Value;
            }
        }

        var lastUnderscore = fileName.LastIndexOf('_');
        if (lastUnderscore > 0)
        {
            var secondLastUnderscore = fileName.LastIndexOf('_', lastUnderscore - 1);
            if (secondLastUnderscore > 0)
            {
                fileName = fileName.Substring(0, secondLastUnderscore);
            }
        }

        return fileName.Replace('_', ' ');
    }

    /// <summary>
    /// First tries the last 17 characters in the exact generated stamp format. Then it tries the
    /// last 10 characters with culture-dependent parsing, such as a yyyy-MM-dd suffix, and
    /// otherwise returns MinValue. A parsed stamp has kind Unspecified even though it was written
    /// as UTC.
    /// </summary>
    private static DateTime ExtractDateFromFileName(string fileName)
    {
        if (fileName.Length >= 17
            && DateTime.TryParseExact(fileName[^17..], "yyyy-MM-dd_HHmmss",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var stamp))
        {
            return stamp;
        }

        if (fileName.Length >= 10)
        {
            var tail = fileName[^10..];
            if (DateTime.TryParse(tail, out var date))
            {
                return date;
            }
        }
        return DateTime.MinValue;
    }
}

/// <summary>
/// Built by LoadReportListAsync from each stored file. FilePath is the storage path used both to
/// read the report and to tell whether it is already selected.
/// </summary>
public class ReportListItem
{
    public string FilePath { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public DateTime DateGenerated { get; set; }
}
