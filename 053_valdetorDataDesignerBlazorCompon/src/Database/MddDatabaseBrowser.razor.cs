/*
 * Blazor component that lists the active project's tables in a filterable side pane and shows the
 * selected table's column schema, or up to 1000 of its rows, in a grid. Table names load on
 * initialization and again whenever the tab service reports that a database browser tab was
 * activated. A click on a table, or on the Schema/Data toggle, reloads the content pane through
 * LoadTable, which reads the current view flag at call time. Refresh deletes UsedTableNames.json
 * from the project's schema directory before reloading. The markup is built by hand in
 * BuildRenderTree from the private fields.
 */
using System.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DataDesigner.Blazor.Components.Dialogs;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Models;
using valdetor.DataDesigner.Blazor.Services;

namespace valdetor.DataDesigner.Blazor.Components.Database;

/// <summary>
/// Implements IDisposable so Dispose can detach the handler attached in OnInitializedAsync;
/// otherwise the tab service would keep a reference to this instance and keep calling it after
/// removal.
/// </summary>
public class MddDatabaseBrowser : ComponentBase, IDisposable
{
    [Inject]
    public required MddProjectState ProjectState { get; set; }

    [Inject]
    public required MddTabService TabService { get; set; }

    /// <summary>
    /// Never null: every assignment is either a new list or a sorted list with an empty-list
    /// fallback.
    /// </summary>
    private List<string> _tableNames = new List<string>();
    /// <summary>
    /// Empty or whitespace means no filtering, so the full list is shown.
    /// </summary>
    private string _tableFilter = "";
    private string? _selectedTable;
    private bool _isLoading;
    private bool _tableLoading;
    /// <summary>
    /// False selects the schema view and true the data view; the value carries over when a
    /// different table is picked.
    /// </summary>
    private bool _showData;
    /// <summary>
    /// Holds either the column schema or the row data, depending on _showData; null while a table
    /// is loading, when the load failed, or when there is no active project.
    /// </summary>
    private DataTable? _currentData;
    /// <summary>
    /// Shared by both loaders, but it is only rendered in the content pane while a table is
    /// selected and not loading, so a table-list failure stays hidden until then.
    /// </summary>
    private string? _errorMessage;
    private bool _showSchemaReportDialog;

    /// <summary>
    /// Case-insensitive substring match, computed again on every render; for example, the filter
    /// "ord" keeps "Orders" and "CustomerOrders".
    /// </summary>
    private IEnumerable<string> FilteredTables
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(_tableFilter))
            {
                return _tableNames.Where(t => t.Contains(_tableFilter, StringComparison.OrdinalIgnoreCase));
            }
            return _tableNames;
        }
    }

    protected override async Task OnInitializedAsync()
    {
        TabService.OnTabActivated += HandleTabActivated;
        await LoadTablesAsync();
    }

    /// <summary>
    /// The event may be raised outside the renderer's context, so InvokeAsync marshals the reload;
    /// the returned task is not awaited.
    /// </summary>
    private void HandleTabActivated(MddTab tab)
    {
        if (tab.TabType == MddTabType.DatabaseBrowser)
        {
            InvokeAsync(async () => await LoadTablesAsync());
        }
    }

    public void Dispose()
    {
        TabService.OnTabActivated -= HandleTabActivated;
    }

    /// <summary>
    /// Sets the loading flag and renders first, so the list pane shows a spinner and the toolbar
    /// buttons are disabled during the load. The early return on a missing project still runs the
    /// finally block, which clears the flag and renders again.
    /// </summary>
    private async Task LoadTablesAsync()
    {
        _isLoading = true;
        _errorMessage = null;
        StateHasChanged();

        // Gives the renderer a chance to paint the spinner before the synchronous GetTableNames
        // call runs.
        await Task.Yield();

        try
        {
            var project = ProjectState.ActiveProject;
            if (project == null)
            {
                _tableNames = new List<string>();
                return;
            }

            var tableNames = project.GetTableNames();
            // Sorted with the default string comparer; a null result becomes an empty list, which
            // shows the "No tables found" hint.
            _tableNames = tableNames?.OrderBy(t => t).ToList() ?? new List<string>();
        }
        catch (Exception ex)
        {
            _errorMessage = $"Failed to load tables: {ex.Message}";
            _tableNames = new List<string>();
        }
        finally
        {
            _isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Records the selection before loading, so the clicked row is highlighted and the content pane
    /// shows "Loading &lt;name&gt;..." straight away. Old data and errors are cleared so a failed
    /// load never leaves the previous table's grid visible.
    /// </summary>
    private async Task LoadTable(string tableName)
    {
        _selectedTable = tableName;
        _tableLoading = true;
        _currentData = null;
        _errorMessage = null;
        StateHasChanged();

        await Task.Yield();

        try
        {
            var project = ProjectState.ActiveProject;
            if (project == null)
            {
                // Leaves _currentData null with no error, so the grid is rendered with null Data.
                return;
            }

            var transformProject = project.GetTransformProject();
            // The connector is resolved from the transform project; a null result is reported as a
            // missing configuration.
            var connector = project.GetConnector(transformProject);

            if (connector == null)
            {
                _errorMessage = "No database connector configured for this project.";
                return;
            }

            if (_showData)
            {
                // Caps the data view at 1000 rows.
                _currentData = connector.GetTableData(tableName, 1000);
            }
            else
            {
                _currentData = connector.GetColumnsSchema(tableName);
            }
        }
        catch (Exception ex)
        {
            _errorMessage = $"Failed to load table: {ex.Message}";
        }
        finally
        {
            _tableLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The flag is set before the reload because LoadTable chooses between data and schema from it.
    /// With nothing selected, only the toggle styling changes.
    /// </summary>
    private async Task SetView(bool showData)
    {
        _showData = showData;
        if (_selectedTable != null)
        {
            await LoadTable(_selectedTable);
        }
    }

    private void OpenSchemaReport()
    {
        _showSchemaReportDialog = true;
    }

    private void CloseSchemaReport()
    {
        _showSchemaReportDialog = false;
    }

    private async Task RefreshTables()
    {
        var project = ProjectState.ActiveProject;
        if (project != null)
        {
            var usedTableNamesPath = Path.Combine(project.SchemaDirectory.FullName, "UsedTableNames.json");
            if (File.Exists(usedTableNamesPath))
            {
                File.Delete(usedTableNamesPath);
            }
        }

        // Clearing the selection returns the content pane to the "Select a table" prompt instead
        // of leaving a table that may no longer be listed.
        _selectedTable = null;
        _currentData = null;
        await LoadTablesAsync();
    }

    /// <summary>
    /// Sequence numbers are fixed per source position. Every button produced by the table loop
    /// reuses 51–55 without keys, so the renderer matches those buttons by position when the
    /// filtered list changes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-bg-neutral-900");

        // Toolbar
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-gap-2 tw-px-3 tw-py-2 tw-border-b tw-border-neutral-700 tw-flex-shrink-0");
        builder.AddMarkupContent(4, "<span class=\"tw-text-neutral-300 tw-text-xs tw-font-semibold\">Database Browser</span>\r\n        <div class=\"tw-flex-1\"></div>\r\n        ");

        builder.OpenComponent<MddButton>(5);
        builder.AddComponentParameter(6, "Appearance", MddButtonAppearance.Ghost);
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create(this, OpenSchemaReport));
        // Both toolbar buttons are disabled while the table list is loading.
        builder.AddComponentParameter(8, "Disabled", _isLoading);
        builder.AddComponentParameter(9, "Title", "Generate SchemaSpy schema report");
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(11, "<i class=\"fas fa-project-diagram tw-text-xs\"></i>")));
        builder.CloseComponent();
        builder.AddMarkupContent(12, "\r\n        ");

        builder.OpenComponent<MddButton>(13);
        builder.AddComponentParameter(14, "Appearance", MddButtonAppearance.Ghost);
        builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, RefreshTables));
        builder.AddComponentParameter(16, "Disabled", _isLoading);
        builder.AddComponentParameter(17, "Title", "Refresh table list");
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(19, "<i class=\"fas fa-sync-alt tw-text-xs\"></i>")));
        builder.CloseComponent();
        builder.AddMarkupContent(20, "\r\n        ");

        // Schema / Data toggle
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "tw-flex tw-items-center tw-border tw-border-neutral-600 tw-rounded tw-overflow-hidden");

        builder.OpenElement(23, "button");
        // The active view's button gets the accent style; the Data button uses the inverse
        // condition.
        builder.AddAttribute(24, "class", "tw-px-2 tw-py-0.5 tw-text-xs " + (_showData ? "tw-bg-neutral-700 tw-text-neutral-300" : "tw-bg-accent tw-text-white"));
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetView(false)));
        builder.AddContent(26, "Schema");
        builder.CloseElement();
        builder.AddMarkupContent(27, "\r\n            ");

        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "class", "tw-px-2 tw-py-0.5 tw-text-xs " + (_showData ? "tw-bg-accent tw-text-white" : "tw-bg-neutral-700 tw-text-neutral-300"));
        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetView(true)));
        builder.AddContent(31, "Data");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(32, "\r\n\r\n    ");

        // Body
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "tw-flex tw-flex-1 tw-overflow-hidden tw-min-h-0");

        // Table list
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "tw-w-48 tw-flex-shrink-0 tw-border-r tw-border-neutral-700 tw-overflow-auto");

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "tw-p-2");
        builder.OpenElement(39, "input");
        builder.AddAttribute(40, "type", "text");
        builder.AddAttribute(41, "class", "tw-w-full tw-bg-neutral-800 tw-border tw-border-neutral-600 tw-rounded tw-px-2 tw-py-1 tw-text-neutral-300 tw-text-xs focus:tw-border-accent focus:tw-outline-none");
        builder.AddAttribute(42, "placeholder", "Filter tables...");
        builder.AddAttribute(43, "value", BindConverter.FormatValue(_tableFilter));
        // Bound to oninput, so the filter updates on every keystroke and the list narrows as the
        // user types.
        builder.AddAttribute(44, "oninput", EventCallback.Factory.CreateBinder(this, value => _tableFilter = value, _tableFilter));
        // Tells the renderer that the oninput binder keeps the value attribute updated, so the
        // typed value is kept in sync during diffing.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // Loading takes precedence. The empty hint checks the unfiltered list, so a filter that
        // matches nothing renders an empty pane rather than the hint.
        if (_isLoading)
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "tw-p-3 tw-flex tw-justify-center");
            builder.OpenComponent<MddProgressRing>(47);
            builder.AddComponentParameter(48, "Size", 16);
            builder.AddComponentParameter(49, "CssClass", "tw-text-accent");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_tableNames.Count == 0)
        {
            builder.AddMarkupContent(50, "<div class=\"tw-p-2 tw-text-neutral-500 tw-text-xs\">No tables found. Check data source configuration.</div>");
        }
        else
        {
            foreach (var table in FilteredTables)
            {
                var stateClass = _selectedTable == table ? "tw-bg-accent/20 tw-text-neutral-100" : "tw-text-neutral-400 hover:tw-bg-neutral-800";
                builder.OpenElement(51, "button");
                builder.AddAttribute(52, "class", "tw-w-full tw-text-left tw-px-2 tw-py-1 tw-text-xs tw-truncate " + stateClass);
                builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadTable(table)));
                builder.AddMarkupContent(54, "<i class=\"fas fa-table tw-text-[10px] tw-mr-1 tw-text-neutral-500\"></i>");
                builder.AddContent(55, table);
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.AddMarkupContent(56, "\r\n\r\n        ");

        // Table content
        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "tw-flex-1 tw-overflow-auto");

        // Precedence in the content pane: no selection, then loading, then error, then the grid.
        if (_selectedTable == null)
        {
            builder.AddMarkupContent(59, "<div class=\"tw-p-4 tw-text-neutral-500 tw-text-sm\">Select a table to view its schema or data.</div>");
        }
        else if (_tableLoading)
        {
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "tw-p-4 tw-flex tw-items-center tw-gap-2");
            builder.OpenComponent<MddProgressRing>(62);
            builder.AddComponentParameter(63, "Size", 16);
            builder.AddComponentParameter(64, "CssClass", "tw-text-accent");
            builder.CloseComponent();
            builder.AddMarkupContent(65, "\r\n                    ");
            builder.OpenElement(66, "span");
            builder.AddAttribute(67, "class", "tw-text-neutral-400 tw-text-sm");
            builder.AddContent(68, "Loading ");
            builder.AddContent(69, _selectedTable);
            builder.AddContent(70, "...");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_errorMessage != null)
        {
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "tw-p-4 tw-text-red-400 tw-text-sm");
            builder.AddContent(73, _errorMessage);
            builder.CloseElement();
        }
        else
        {
            // Receives whichever DataTable LoadTable produced, schema or rows.
            builder.OpenComponent<MddDataGrid>(74);
            builder.AddComponentParameter(75, "Data", _currentData);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(76, "\r\n\r\n");

        // Always part of the tree; its visibility is driven only by IsOpen, which the toolbar
        // button sets and OnClose clears.
        builder.OpenComponent<MddSchemaReportDialog>(77);
        builder.AddComponentParameter(78, "IsOpen", _showSchemaReportDialog);
        builder.AddComponentParameter(79, "OnClose", EventCallback.Factory.Create(this, CloseSchemaReport));
        builder.CloseComponent();
    }
}
