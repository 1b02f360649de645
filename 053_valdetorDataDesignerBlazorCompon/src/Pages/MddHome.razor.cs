/*
 * Hosts the main Data Designer page. It chooses what to render from the tab service's active tab,
 * and for SQL files it runs, validates or exports the editor's query through the active project's
 * connector. RunQuery, ValidateQuery and ExportToCsv each save the tab first, then resolve the
 * project, the connector and the query text. They report failures by setting status fields rather
 * than throwing. The render methods read those shared fields (results, error, success text, row
 * count, elapsed time, export state) on every render, so each operation ends by requesting a
 * render. Change handlers for tabs and project state are attached on initialization and removed in
 * Dispose.
 */
using System.Text;
using System.Data;
using System.Diagnostics;
using Markdig;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.DataDesigner.Blazor.Components.Agent;
using valdetor.DataDesigner.Blazor.Components.Database;
using valdetor.DataDesigner.Blazor.Components.Editors;
using valdetor.DataDesigner.Blazor.Components.Layout;
using valdetor.DataDesigner.Blazor.Components.LocalModel;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Models;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.DataDesigner.Common;
using valdetor.Engine.Transform.Connectors;
using valdetor.Engine.TranformData;
using valdetor.SemanticKernel.DataDesigner.Agents;
using valdetor.Studio.Shared.Components.CodeEditor;

namespace valdetor.DataDesigner.Blazor.Components.Pages;

/// <summary>
/// Main Data Designer home page with tab editor, query results, and welcome page.
/// </summary>
[Authorize]
[Layout(typeof(MddLayout))]
[Route("/mdd")]
public class MddHome : ComponentBase, IDisposable
{
    /// <summary>
    /// Rows from the last run or validation. RenderFileTab opens the results splitter when either
    /// this or _queryError is non-null.
    /// </summary>
    private DataTable? _queryResults;
    /// <summary>
    /// Holds failures and also the duplicate CaseId warning from validation. It is shown in red on
    /// the Messages tab, and a non-null value makes RunQuery open on that tab.
    /// </summary>
    private string? _queryError;
    /// <summary>
    /// Green message, set only when a run returns zero rows or when validation finds no duplicate
    /// CaseIds. On its own it does not open the results panel.
    /// </summary>
    private string? _validationSuccess;
    /// <summary>
    /// True while RunQuery or ValidateQuery is in progress; it is passed to the query toolbar as
    /// IsRunning.
    /// </summary>
    private bool _queryRunning;
    /// <summary>
    /// Null means nothing to report. RenderResultsPanel prints the row count and execution time
    /// only when they have a value.
    /// </summary>
    private int? _queryRowCount;
    private long? _queryElapsedMs;
    /// <summary>
    /// Opens the export dialog. Its content shows success when _exportComplete is set, otherwise
    /// the error when _exportError is set, otherwise the spinner with _exportStatus.
    /// </summary>
    private bool _showExportDialog;
    private bool _exportComplete;
    private string? _exportError;
    /// <summary>
    /// Row count of the exported table, shown both in the Building CSV status and in the completion
    /// message.
    /// </summary>
    private int _exportRowCount;
    [Inject]
    private IJSRuntime JS { get; set; } = null!;
    [Inject]
    private MddTabService TabService { get; set; } = null!;
    [Inject]
    private MddProjectState ProjectState { get; set; } = null!;
    /// <summary>
    /// Handlers attached here are detached in Dispose. Both handlers only clear local state or
    /// request a render.
    /// </summary>
    protected override void OnInitialized()
    {
        TabService.OnTabsChanged += HandleTabsChanged;
        ProjectState.OnStateChanged += HandleStateChanged;
    }

    /// <summary>
    /// Results belong to the query that produced them, so any tab change drops them. It also resets
    /// the results and markdown preview toggles, which are single fields shared by all tabs.
    /// </summary>
    private void HandleTabsChanged()
    {
        // Clear query results when switching tabs
        _queryResults = null;
        _queryError = null;
        _queryRowCount = null;
        _queryElapsedMs = null;
        _activeResultsTab = "results";
        _markdownPreview = false;
        // The event may be raised outside the renderer's synchronization context, so the render
        // request is dispatched through InvokeAsync rather than calling StateHasChanged directly.
        InvokeAsync(StateHasChanged);
    }

    private void HandleStateChanged()
    {
        // Uses the same dispatch as HandleTabsChanged. The operations read ProjectState fresh each
        // time, so a re-render is all that is needed here.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Editor callback that writes each change straight into the tab's file model. The run,
    /// validate and export paths then read the latest text from ProjectFile.Content after saving.
    /// </summary>
    private Task OnContentChanged(string newContent)
    {
        var tab = TabService.ActiveTab;
        if (tab?.ProjectFile != null)
        {
            tab.ProjectFile.Content = newContent;
            // MarkDirty is called only on the first edit after a clean state, not on every change.
            if (!tab.HasChanges)
            {
                TabService.MarkDirty(tab);
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Called from the welcome page's project selection. The old project's tabs are closed before
    /// ProjectState switches, and a welcome tab is opened only afterwards.
    /// </summary>
    private Task OpenProject(string projectName)
    {
        // Close all open file tabs before switching projects
        TabService.CloseAllTabs();
        ProjectState.OpenProject(projectName);

        // Show welcome tab for the newly opened project
        TabService.OpenSpecialTab("Welcome", "welcome", MddTabType.Welcome);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Both dialog helpers set a flag on MddDialogState and then invoke its OnChanged callback so a
    /// listener can show the dialog. The null-conditional call tolerates having no listener.
    /// </summary>
    private void ShowCreateProjectDialog()
    {
        MddDialogState.ShowCreateProject = true;
        MddDialogState.OnChanged?.Invoke();
    }

    private void ShowOpenProjectDialog()
    {
        MddDialogState.ShowOpenProject = true;
        MddDialogState.OnChanged?.Invoke();
    }

    /// <summary>
    /// BuildRenderTree maps MddTabType.CliInfo to MddCliInfoPage.
    /// </summary>
    private void ShowCliInfoTab()
    {
        TabService.OpenSpecialTab("mz-data CLI", "cli-info", MddTabType.CliInfo);
    }

    /// <summary>
    /// BuildRenderTree maps LocalModelSetup to LocalModelSetupPanel and passes StateHasChanged to
    /// it as OnModelLoaded.
    /// </summary>
    private void OpenLocalModelSetupTab()
    {
        TabService.OpenSpecialTab("Local Model Setup", "local-model", MddTabType.LocalModelSetup);
    }

    /// <summary>
    /// Runs the active file's query as a preview capped at 100 rows. Every early exit inside the
    /// try still passes through finally, which records elapsed time, selects the Messages tab when
    /// _queryError is set and the Results tab otherwise, and clears the running flag.
    /// </summary>
    private async Task RunQuery()
    {
        var tab = TabService.ActiveTab;
        // Non-file tabs have nothing to run.
        if (tab?.ProjectFile == null)
            return;

        // Every result field is cleared first, so a stale grid or message never sits beside the
        // spinner.
        _queryRunning = true;
        _queryResults = null;
        _queryError = null;
        _validationSuccess = null;
        _queryRowCount = null;
        _queryElapsedMs = null;
        StateHasChanged(); // Show spinner immediately

        // Small yield to allow the UI to render the spinner
        await Task.Yield();

        // The timing covers the save and the connector lookup, not just query execution.
        var sw = Stopwatch.StartNew();
        try
        {
            // Save file before execution
            await TabService.SaveFileAsync(tab);

            var project = ProjectState.ActiveProject;
            // With no active project the method exits without setting an error. Results and error
            // both stay null, so the results panel stays closed.
            if (project == null)
                return;

            var transformProject = project.GetTransformProject();
            var connector = project.GetConnector(transformProject);

            if (connector == null)
            {
                _queryError = "No data source configured for this project.";
                return;
            }

            // A null Content counts as empty text and is rejected by the whitespace check.
            var query = tab.ProjectFile.Content ?? "";
            if (string.IsNullOrWhiteSpace(query))
            {
                _queryError = "Query is empty.";
                return;
            }

            // maxRows caps the preview grid at 100 rows; ExportToCsv and ValidateQuery pass 0
            // instead.
            _queryResults = connector.ExecuteToDataTable(query, maxRows: 100);
            _queryRowCount = _queryResults?.Rows.Count;

            // Zero rows still produce an empty grid, so a success line explains it. A null table
            // leaves _queryRowCount null and adds no message.
            if (_queryRowCount == 0)
            {
                _validationSuccess = "Query executed. 0 row(s) returned.";
            }
        }
        catch (Exception ex)
        {
            // The user sees the message built from the exception, while the log keeps the full
            // exception and the query text.
            _queryError = BuildUserFacingError(ex);
            Serilog.Log.Error(ex, "Data Designer RunQuery failed. Query: {Query}",
                tab?.ProjectFile?.Content);
        }
        finally
        {
            sw.Stop();
            _queryElapsedMs = sw.ElapsedMilliseconds;
            // Example: a missing connector sets _queryError, so the panel opens on Messages; a
            // successful run returning 5 rows opens on Results.
            _activeResultsTab = _queryError != null ? "messages" : "results";
            _queryRunning = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Progress text shown next to the spinner while an export runs. Each stage updates it before
    /// doing its slow part.
    /// </summary>
    private string _exportStatus = "";

    /// <summary>
    /// Exports the full result of the active file's query as a CSV download in stages: save, run
    /// the query on a thread-pool thread, build the CSV text, then hand it to the browser through
    /// JS interop. Each early exit after the dialog opens sets _exportError, so the dialog ends on
    /// a message. Exceptions are shown from ex.Message and are not logged.
    /// </summary>
    private async Task ExportToCsv()
    {
        var tab = TabService.ActiveTab;
        if (tab?.ProjectFile == null)
            return;

        // The dialog opens before any work is done, so the spinner and status are visible during
        // the save.
        _showExportDialog = true;
        _exportComplete = false;
        _exportError = null;
        _exportStatus = "Saving file...";
        _exportRowCount = 0;
        StateHasChanged();
        // Yields so the dialog render can go out before the save begins.
        await Task.Yield();

        try
        {
            // Save file before exporting
            await TabService.SaveFileAsync(tab);

            var project = ProjectState.ActiveProject;
            if (project == null)
            {
                _exportError = "No project open.";
                return;
            }

            var transformProject = project.GetTransformProject();
            var connector = project.GetConnector(transformProject);

            if (connector == null)
            {
                _exportError = "No data source configured for this project.";
                return;
            }

            var query = tab.ProjectFile.Content ?? "";
            if (string.IsNullOrWhiteSpace(query))
            {
                _exportError = "Query is empty.";
                return;
            }

            // Run full query on background thread to avoid blocking SignalR connection
            _exportStatus = "Running query (no row limit)...";
            // Pushes the new status to the browser before the long query starts.
            await InvokeAsync(StateHasChanged);
            var dataTable = await Task.Run(() => connector.ExecuteToDataTable(query, maxRows: 0));

            // An empty result is treated as an error, so no header-only file is downloaded.
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                _exportError = "Query returned no rows.";
                return;
            }

            _exportRowCount = dataTable.Rows.Count;
            _exportStatus = $"Building CSV ({_exportRowCount} rows)...";
            await InvokeAsync(StateHasChanged);

            var csvContent = BuildCsvString(dataTable);
            // The CSV text is encoded as UTF-8 and sent as base64, so it crosses JS interop as a
            // plain string argument.
            var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(csvContent));

            // Example: a file named orders.sql downloads as orders.csv.
            var csvFileName = Path.GetFileNameWithoutExtension(tab.ProjectFile.Name) + ".csv";

            _exportStatus = "Downloading...";
            await InvokeAsync(StateHasChanged);
            // Calls a browser-side helper by name, passing the file name and the base64 payload.
            await JS.InvokeVoidAsync("mddFileOperations.downloadFile", csvFileName, base64);

            // Set only after the interop call returns, so an interop failure is shown as an error
            // instead.
            _exportComplete = true;
        }
        catch (Exception ex)
        {
            // Only the top-level message is shown here, without the inner details that
            // BuildUserFacingError adds.
            _exportError = ex.Message;
        }
        finally
        {
            // Runs after every outcome, including the early returns, so the dialog always leaves
            // the spinner state.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Resets every export field so the next export starts in the progress state. Both the dialog's
    /// OnClose and the footer Close button call it.
    /// </summary>
    private void CloseExportDialog()
    {
        _showExportDialog = false;
        _exportComplete = false;
        _exportError = null;
        _exportStatus = "";
        _exportRowCount = 0;
    }

    /// <summary>
    /// Builds a CSV string from a DataTable.
    /// </summary>
    private static string BuildCsvString(DataTable dataTable)
    {
        // Rows are written in table order, using the same column order as the header. AppendLine
        // ends each record with Environment.NewLine.
        var sb = new StringBuilder();

        // Header row
        for (int i = 0; i < dataTable.Columns.Count; i++)
        {
            // Commas go only between fields, so no record has a trailing separator.
            if (i > 0) sb.Append(',');
            sb.Append(EscapeCsvField(dataTable.Columns[i].ColumnName));
        }
        sb.AppendLine();

        // Data rows
        foreach (DataRow row in dataTable.Rows)
        {
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                if (i > 0) sb.Append(',');
                // Database nulls become empty fields. Other values use their default ToString, so
                // number and date formatting follow the current culture.
                var value = row.IsNull(i) ? "" : (row[i]?.ToString() ?? "");
                sb.Append(EscapeCsvField(value));
            }
            sb.AppendLine();
        }

        return sb.ToString();
    }

    /// <summary>
    /// Escapes a CSV field per RFC 4180: wraps in quotes if it contains
    /// comma, quote, or newline; doubles any internal quotes.
    /// </summary>
    private static string EscapeCsvField(string field)
    {
        // Example: a,b is written wrapped in quotes, and say "hi" becomes say ""hi"" wrapped in
        // quotes. Plain text such as 42 is returned unchanged. Carriage returns are checked as
        // well as line feeds.
        if (field.Contains(',') || field.Contains('"') || field.Contains('\n') || field.Contains('\r'))
        {
            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }
        return field;
    }

    /// <summary>
    /// Runs the whole query without a row cap, then checks the CaseId column for duplicates. It
    /// applies the same save, project, connector and empty-query checks as RunQuery, but its
    /// finally always selects the Messages tab, where the validation outcome is shown.
    /// </summary>
    private async Task ValidateQuery()
    {
        var tab = TabService.ActiveTab;
        if (tab?.ProjectFile == null)
            return;

        _queryRunning = true;
        _queryResults = null;
        _queryError = null;
        _validationSuccess = null;
        _queryRowCount = null;
        _queryElapsedMs = null;
        StateHasChanged(); // Show spinner immediately

        // Small yield to allow the UI to render the spinner
        await Task.Yield();

        var sw = Stopwatch.StartNew();
        try
        {
            // Save file before validation
            await TabService.SaveFileAsync(tab);

            var project = ProjectState.ActiveProject;
            if (project == null)
            {
                return;
            }

            var transformProject = project.GetTransformProject();
            var connector = project.GetConnector(transformProject);

            if (connector == null)
            {
                _queryError = "No data source configured for this project.";
                return;
            }

            var query = tab.ProjectFile.Content ?? "";
            if (string.IsNullOrWhiteSpace(query))
            {
                _queryError = "Query is empty.";
                return;
            }

            // Execute query with limit 0 to get all rows for validation
            _queryResults = connector.ExecuteToDataTable(query, maxRows: 0);
            _queryRowCount = _queryResults?.Rows.Count;

            // Check for duplicate CaseId values
            CheckForDuplicateCaseIds();
        }
        catch (Exception ex)
        {
            _queryError = BuildUserFacingError(ex);
            Serilog.Log.Error(ex, "Data Designer ValidateQuery failed. Query: {Query}",
                tab?.ProjectFile?.Content);
        }
        finally
        {
            sw.Stop();
            _queryElapsedMs = sw.ElapsedMilliseconds;
            _activeResultsTab = "messages";
            _queryRunning = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Checks the current query results for duplicate CaseId values.
    /// Sets a validation warning if duplicates are found.
    /// </summary>
    private void CheckForDuplicateCaseIds()
    {
        // Files without a CaseId column get no validation message at all, only the row count and
        // timing.
        if (_queryResults == null || !_queryResults.Columns.Contains("CaseId"))
        {
            // No CaseId column - skip check silently
            return;
        }

        // Rows are grouped by the text of CaseId. A database null converts to an empty string, so
        // all null CaseIds fall into one group and count as duplicates when there are two or more.
        var duplicates = _queryResults.AsEnumerable()
            .GroupBy(r => r["CaseId"]?.ToString())
            .Where(g => g.Count() > 1)
            .ToList();

        // Example: CaseIds 1, 1, 2, 3, 3, 3 give two groups with more than one row, so the warning
        // reads 2 duplicate values across 5 rows. GroupBy keeps first-seen order, so the first
        // duplicate reported is 1.
        if (duplicates.Count > 0)
        {
            var firstDuplicate = duplicates[0].Key;
            // The warning goes into _queryError rather than a separate field, so it renders in red
            // like a failure while the rows stay loaded.
            _queryError = $"VALIDATION WARNING: Found {duplicates.Count} duplicate CaseId value(s) " +
                          $"across {duplicates.Sum(g => g.Count())} rows.\n" +
                          $"First duplicate CaseId: {firstDuplicate}";
        }
        else
        {
            _validationSuccess = $"Validation passed. No duplicate CaseId values found across {_queryResults.Rows.Count} row(s).";
        }
    }

    /// <summary>
    /// Builds a user-facing error message from an exception, adding the
    /// inner exception's message as details when there is one.
    /// </summary>
    private static string BuildUserFacingError(Exception ex)
    {
        // Example: an exception with an empty message shows its type name, such as
        // InvalidOperationException. One whose inner exception says timeout gets a second line
        // reading Details: timeout. Only one level of inner exception is read.
        var primary = string.IsNullOrWhiteSpace(ex.Message)
            ? ex.GetType().Name
            : ex.Message;

        if (ex.InnerException != null && !string.IsNullOrWhiteSpace(ex.InnerException.Message))
        {
            return primary + Environment.NewLine + "Details: " + ex.InnerException.Message;
        }

        return primary;
    }

    /// <summary>
    /// Both file-type checks are exact, case-sensitive comparisons against the extension as
    /// MddProjectFile stores it.
    /// </summary>
    private static bool IsSqlFile(MddProjectFile file)
    {
        return file.Extension == ".sql";
    }

    private static bool IsMarkdownFile(MddProjectFile file)
    {
        return file.Extension == ".md";
    }

    /// <summary>
    /// Edit or Preview state for markdown files. It is one field for all tabs and is reset by
    /// HandleTabsChanged.
    /// </summary>
    private bool _markdownPreview;

    /// <summary>
    /// Built once and shared by all instances. DisableHtml makes raw HTML in a file render as text,
    /// and UseAdvancedExtensions enables Markdig's extra syntax such as tables.
    /// </summary>
    private static readonly MarkdownPipeline _markdownPipeline =
        new MarkdownPipelineBuilder().UseAdvancedExtensions().DisableHtml().Build();

    private static string RenderMarkdown(string markdown)
    {
        return Markdown.ToHtml(markdown, _markdownPipeline);
    }

    /// <summary>
    /// Matches a CaseAttributes folder anywhere in the path, case-insensitively, checking both the
    /// platform separator and forward slashes. The name needs a separator on each side, so
    /// proj/CaseAttributes/a.sql matches but proj/CaseAttributes.sql does not.
    /// </summary>
    private static bool IsCaseAttributeFile(MddProjectFile file)
    {
        return file.FullPath.Contains(Path.DirectorySeparatorChar + "CaseAttributes" + Path.DirectorySeparatorChar,
                   StringComparison.OrdinalIgnoreCase) ||
               file.FullPath.Contains("/CaseAttributes/", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Either results or messages; selects which half of RenderResultsPanel is drawn.
    /// </summary>
    private string _activeResultsTab = "results";

    /// <summary>
    /// Bound to the close icon on the results bar. With results and error both null, RenderFileTab
    /// falls back to showing the editor alone.
    /// </summary>
    private void ClearResults()
    {
        _queryResults = null;
        _queryError = null;
        _validationSuccess = null;
        _queryRowCount = null;
        _queryElapsedMs = null;
        _activeResultsTab = "results";
    }

    /// <summary>
    /// Detaches the handlers added in OnInitialized so the services no longer call into this
    /// component after disposal.
    /// </summary>
    public void Dispose()
    {
        TabService.OnTabsChanged -= HandleTabsChanged;
        ProjectState.OnStateChanged -= HandleStateChanged;
    }

    /// <summary>
    /// Shared styling for the markdown Edit/Preview bar and the Results/Messages bar.
    /// </summary>
    private const string BarClass =
        "tw-flex tw-items-center tw-px-2 tw-py-1 tw-bg-neutral-800 tw-border-b tw-border-neutral-700 tw-flex-shrink-0 tw-gap-1";

    /// <summary>
    /// Active buttons get bright text and a background; inactive ones get only dimmer text.
    /// </summary>
    private static string ToggleButtonClass(bool active)
    {
        return "tw-text-xs tw-px-2 tw-py-0.5 tw-rounded " +
               (active ? "tw-text-neutral-100 tw-bg-neutral-700" : "tw-text-neutral-300");
    }

    /// <summary>
    /// Chooses content from the active tab. No tab, or the welcome tab, shows the welcome page;
    /// special tab types map to their own components; a file tab with a file renders the editor
    /// view. Fixed sequence numbers per branch let the renderer diff each branch separately, and
    /// regions give the helpers their own numbering that starts at 0. The export dialog is rendered
    /// after the switch, so it receives its IsOpen state whatever tab is active.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var tab = TabService.ActiveTab;
        if (tab == null)
        {
            RenderWelcomePage(builder, 0);
        }
        else
        {
            switch (tab.TabType)
            {
                case MddTabType.Welcome:
                    RenderWelcomePage(builder, 1);
                    break;
                case MddTabType.DatabaseBrowser:
                    builder.OpenComponent<MddDatabaseBrowser>(2);
                    builder.CloseComponent();
                    break;
                case MddTabType.DataSources:
                    builder.OpenComponent<MddManageDataSources>(3);
                    builder.CloseComponent();
                    break;
                case MddTabType.Databases:
                    builder.OpenComponent<MddManageDatabases>(4);
                    builder.CloseComponent();
                    break;
                case MddTabType.Agent:
                    builder.OpenComponent<MddAgentPanel>(5);
                    builder.AddComponentParameter(6, "Mode", AgentMode.ETL);
                    builder.AddComponentParameter(7, "Title", "ETL Query Assistant");
                    builder.CloseComponent();
                    break;
                case MddTabType.DatabaseAssistant:
                    builder.OpenComponent<MddAgentPanel>(8);
                    builder.AddComponentParameter(9, "Mode", AgentMode.Database);
                    builder.AddComponentParameter(10, "Title", "Database Assistant");
                    builder.CloseComponent();
                    break;
                case MddTabType.CliInfo:
                    builder.OpenComponent<MddCliInfoPage>(11);
                    builder.CloseComponent();
                    break;
                case MddTabType.LocalModelSetup:
                    builder.OpenComponent<LocalModelSetupPanel>(12);
                    builder.AddComponentParameter(13, "OnModelLoaded", EventCallback.Factory.Create(this, StateHasChanged));
                    builder.CloseComponent();
                    break;
                case MddTabType.LocalSqlAssistant:
                    builder.OpenComponent<MddLocalSqlAssistantPanel>(14);
                    builder.CloseComponent();
                    break;
                // A file tab without a ProjectFile matches no case and falls through to the
                // default message.
                case MddTabType.File when tab.ProjectFile != null:
                    builder.OpenRegion(15);
                    RenderFileTab(builder, tab);
                    builder.CloseRegion();
                    break;
                default:
                    builder.AddMarkupContent(16, "<div class=\"tw-p-4 tw-text-neutral-500 tw-text-sm\">No content to display.</div>");
                    break;
            }
        }

        builder.OpenRegion(17);
        RenderExportDialog(builder);
        builder.CloseRegion();
    }

    /// <summary>
    /// The caller passes different sequence numbers for the no-tab and welcome-tab branches. The
    /// region keeps the inner numbering at 0 to 5 in both. The callbacks route the page's buttons
    /// to the dialog, project and special-tab helpers above.
    /// </summary>
    private void RenderWelcomePage(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MddWelcomePage>(0);
        builder.AddComponentParameter(1, "OnCreateProject", EventCallback.Factory.Create(this, ShowCreateProjectDialog));
        builder.AddComponentParameter(2, "OnOpenProject", EventCallback.Factory.Create(this, ShowOpenProjectDialog));
        builder.AddComponentParameter(3, "OnProjectSelected", EventCallback.Factory.Create<string>(this, OpenProject));
        builder.AddComponentParameter(4, "OnTryCli", EventCallback.Factory.Create(this, ShowCliInfoTab));
        builder.AddComponentParameter(5, "OnLocalModelSetup", EventCallback.Factory.Create(this, OpenLocalModelSetupTab));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Lays out a file tab as a column: a query toolbar for .sql files, an Edit/Preview bar for .md
    /// files, then one body. Markdown preview wins over results. Results or an error bring up a
    /// vertical splitter with the editor above the results panel; otherwise the editor fills the
    /// tab.
    /// </summary>
    private void RenderFileTab(RenderTreeBuilder builder, MddTab tab)
    {
        var file = tab.ProjectFile!;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-overflow-hidden");

        if (IsSqlFile(file))
        {
            builder.OpenComponent<MddQueryToolbar>(2);
            builder.AddComponentParameter(3, "OnRun", EventCallback.Factory.Create(this, RunQuery));
            builder.AddComponentParameter(4, "OnExportCsv", EventCallback.Factory.Create(this, ExportToCsv));
            builder.AddComponentParameter(5, "OnValidate", EventCallback.Factory.Create(this, ValidateQuery));
            // The toolbar learns whether the file sits in a CaseAttributes folder, and receives
            // the running flag and row count from the last operation.
            builder.AddComponentParameter(6, "IsCaseAttributeFile", IsCaseAttributeFile(file));
            builder.AddComponentParameter(7, "IsRunning", _queryRunning);
            builder.AddComponentParameter(8, "RowCount", _queryRowCount);
            builder.CloseComponent();
        }

        if (IsMarkdownFile(file))
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", BarClass);
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", ToggleButtonClass(!_markdownPreview));
            // The toggle handlers only set the field. An EventCallback created with this as
            // receiver re-renders the component after the handler runs.
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _markdownPreview = false; }));
            builder.AddContent(14, "Edit");
            builder.CloseElement();
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "class", ToggleButtonClass(_markdownPreview));
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _markdownPreview = true; }));
            builder.AddContent(18, "Preview");
            builder.CloseElement();
            builder.CloseElement();
        }

        // The preview flag is shared by all tabs, so the file type is checked again here.
        if (_markdownPreview && IsMarkdownFile(file))
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-flex-1 tw-overflow-auto tw-p-6");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "tw-prose tw-prose-invert tw-prose-sm tw-max-w-none tw-text-neutral-200");
            // The Markdig output is inserted as raw markup. The pipeline escapes any HTML written in
            // the file, so it shows as text.
            builder.AddContent(23, new MarkupString(RenderMarkdown(file.Content ?? "")));
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_queryResults != null || _queryError != null)
        {
            builder.OpenComponent<MddSplitter>(24);
            builder.AddComponentParameter(25, "Orientation", MddSplitterOrientation.Vertical);
            builder.AddComponentParameter(26, "Panel1Size", "60%");
            builder.AddComponentParameter(27, "Panel1MinSize", 100);
            builder.AddComponentParameter(28, "Panel2MinSize", 80);
            // Panel1 captures the tab, so the same editor rendering is used inside and outside the
            // splitter.
            builder.AddComponentParameter(29, "Panel1", new RenderFragment(b => RenderCodeEditor(b, tab)));
            builder.AddComponentParameter(30, "Panel2", new RenderFragment(RenderResultsPanel));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenRegion(31);
            RenderCodeEditor(builder, tab);
            builder.CloseRegion();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// SetKey on the tab id makes the renderer treat each tab's editor as a separate component
    /// instance. Switching tabs therefore recreates the editor with the new file's text and
    /// language instead of reusing the old one.
    /// </summary>
    private void RenderCodeEditor(RenderTreeBuilder builder, MddTab tab)
    {
        var file = tab.ProjectFile!;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-overflow-hidden tw-relative");
        builder.OpenComponent<ValdetorCodeEditor>(2);
        builder.AddComponentParameter(3, "Text", file.Content);
        // MddEditorLanguage picks the editor language from the file extension.
        builder.AddComponentParameter(4, "Language", MddEditorLanguage.FromExtension(file.Extension));
        builder.AddComponentParameter(5, "ReadOnly", false);
        builder.AddComponentParameter(6, "OnTextChanged", EventCallback.Factory.Create<string>(this, OnContentChanged));
        builder.SetKey(tab.Id);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws a bar with Results and Messages toggles and a clear button, then either the data grid
    /// or the message list. The message list shows the error, success text, row count and elapsed
    /// time in that order, each only when set.
    /// </summary>
    private void RenderResultsPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-overflow-hidden tw-flex tw-flex-col");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", BarClass);
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "class", ToggleButtonClass(_activeResultsTab == "results"));
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _activeResultsTab = "results"; }));
        builder.AddContent(7, "Results");
        builder.CloseElement();
        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "class", ToggleButtonClass(_activeResultsTab == "messages"));
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _activeResultsTab = "messages"; }));
        builder.AddContent(11, "Messages");
        builder.CloseElement();
        builder.AddMarkupContent(12, "<div class=\"tw-flex-1\"></div>");
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "tw-text-neutral-500 hover:tw-text-neutral-200 tw-text-xs tw-px-1");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearResults));
        builder.AddMarkupContent(16, "<i class=\"fas fa-times\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        if (_activeResultsTab == "results")
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-flex-1 tw-overflow-auto tw-min-h-0 mdd-results-grid");
            // The Results tab stays empty when only an error exists.
            if (_queryResults != null)
            {
                builder.OpenComponent<MddDataGrid>(19);
                builder.AddComponentParameter(20, "Data", _queryResults);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "tw-p-3 tw-text-xs tw-font-mono tw-whitespace-pre-wrap");

            if (_queryError != null)
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "tw-text-red-400");
                builder.AddContent(25, _queryError);
                builder.CloseElement();
            }

            if (_validationSuccess != null)
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "tw-text-green-400");
                builder.AddContent(28, _validationSuccess);
                builder.CloseElement();
            }

            if (_queryRowCount.HasValue)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "tw-text-neutral-400 tw-mt-1");
                builder.AddContent(31, _queryRowCount.Value);
                builder.AddContent(32, " row(s) returned");
                builder.CloseElement();
            }

            if (_queryElapsedMs.HasValue)
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "tw-text-neutral-500 tw-mt-1");
                builder.AddContent(35, "Execution time: ");
                builder.AddContent(36, _queryElapsedMs.Value);
                builder.AddContent(37, "ms");
                builder.CloseElement();
            }

            if (_queryError == null && _validationSuccess == null && !_queryRowCount.HasValue)
            {
                builder.AddMarkupContent(38, "<div class=\"tw-text-neutral-500\">No messages.</div>");
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The dialog is always in the tree, and IsOpen carries _showExportDialog. Both the dialog's
    /// own close and the footer button reset the export state.
    /// </summary>
    private void RenderExportDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MddDialog>(0);
        builder.AddComponentParameter(1, "IsOpen", _showExportDialog);
        builder.AddComponentParameter(2, "Title", "Export to CSV");
        builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, CloseExportDialog));
        builder.AddComponentParameter(4, "ChildContent", new RenderFragment(RenderExportDialogContent));
        builder.AddComponentParameter(5, "Footer", new RenderFragment(RenderExportDialogFooter));
        builder.CloseComponent();
    }

    /// <summary>
    /// Completion takes priority over an error. The spinner with the current status shows while
    /// neither is set.
    /// </summary>
    private void RenderExportDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-gap-3");

        if (_exportComplete)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-gap-2 tw-text-green-400");
            builder.AddMarkupContent(4, "<i class=\"fas fa-check-circle\"></i>");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "tw-text-sm tw-font-medium");
            builder.AddContent(7, "Export complete. ");
            builder.AddContent(8, _exportRowCount);
            builder.AddContent(9, " row(s) downloaded.");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_exportError != null)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-p-2 tw-rounded tw-bg-red-900/30 tw-border tw-border-red-700/50");
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "tw-text-red-400 tw-text-xs");
            builder.AddContent(14, _exportError);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-flex tw-items-center tw-gap-3");
            builder.OpenComponent<MddProgressRing>(17);
            builder.AddComponentParameter(18, "Size", 16);
            builder.AddComponentParameter(19, "CssClass", "tw-text-accent");
            builder.CloseComponent();
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "tw-text-neutral-200 tw-text-sm");
            builder.AddContent(22, _exportStatus);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The Close button appears only once the export has finished or failed; while it runs, the
    /// footer is empty.
    /// </summary>
    private void RenderExportDialogFooter(RenderTreeBuilder builder)
    {
        if (_exportComplete || _exportError != null)
        {
            builder.OpenComponent<MddButton>(0);
            builder.AddComponentParameter(1, "Appearance", MddButtonAppearance.Accent);
            builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create(this, CloseExportDialog));
            builder.AddComponentParameter(3, "ChildContent", new RenderFragment(b => b.AddContent(0, "Close")));
            builder.CloseComponent();
        }
    }
}
