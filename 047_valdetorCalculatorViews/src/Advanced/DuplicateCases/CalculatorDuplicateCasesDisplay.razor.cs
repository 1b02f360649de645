/*
 * Shows the tables produced by a duplicate-cases calculator block in a grid, and keeps the block's
 * display settings (selected table, sort column and direction) stored as JSON on the block. Data
 * is loaded by SetData after the first render and again whenever the block raises its executed
 * event. SetData reads the stored settings before it picks a table, so any change to the selection
 * must be written back to the block first. Grid sorting, row clicks and link clicks update the
 * settings or publish a ShowDataDialogEvent on the session bus with the clicked row's case view.
 */
namespace valdetor.CalculatorViews.Advanced.DuplicateCases;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Studio.Blazor.Grid.DataTable;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Shared;
using valdetor.Shared.Events;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents;
using valdetor.Studio.Blazor.Grid;
using valdetor.Teams;

public partial class CalculatorDuplicateCasesDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
{
    #region Properties

    /// <summary>
    /// The table currently bound to the grid: the selected calculator table, replaced by the grid's
    /// sorted copy after a sort, or null when the stored table name matches no output table.
    /// </summary>
    private DataTable Data { get; set; }

    private CalculatorDuplicateCasesDisplaySettings DisplaySettings { get; set; }

    private List<string> ValidLinkColumns { get; set; }

    /// <summary>
    /// Stays false until the first SetData pass has finished; while false, settings changes are
    /// written to the block but not published.
    /// </summary>
    private bool Ready { get; set; }

    private SuperCaseView FilteredData { get; set; }

    private IGridFormatter Formatter { get; set; }

    public ValdetorDataTableGrid DataTableGridRef { get; set; }

    public List<DataTable> CalculatorTables { get; set; }

    public bool ReloadingGrid { get; private set; }

    public string Selectedtable { get; set; }

    public List<string> DisplayedColumnNames { get; private set; }

    public DataTable ExtendedDatatable { get; set; }

    public List<string> ValidExtendedColumns { get; private set; }

    #endregion

    #region Init

    protected override void OnInitialized()
    {
        try
        {
            this.Formatter = new DefaultGridFormatter();
            if (this.ExistingBlock != null)
            {
                // Re-runs SetData each time the block executes, so the grid follows new calculator
                // output; Dispose removes this handler.
                this.ExistingBlock.ExecutedEvent += this.OnBlockExecuted;
            }

            this.ValidLinkColumns = new List<string>();
            this.DisplaySettings = new CalculatorDuplicateCasesDisplaySettings();
        }
        catch (Exception exception)
        {
            // Handles exceptions in initialization process.
            this.RaiseException(exception, "Components\\valdetor.CalculatorViews\\Advanced\\DuplicateCases\\CalculatorDuplicateCasesDisplay.razor.cs", "OnInitialized");
        }

        this.Ready = false;
    }

    private void OnBlockExecuted(BaseBlock run)
    {
        this.SetData();
    }

    public void Dispose()
    {
        if (this.ExistingBlock != null)
        {
            this.ExistingBlock.ExecutedEvent -= this.OnBlockExecuted;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading happens after render rather than in OnInitialized; SetData catches its own
        // errors, so Ready becomes true even when loading fails and this branch runs only once.
        if (firstRender || !this.Ready)
        {
            try
            {
                this.SetData();
                this.Ready = true;

                // The short delay yields before StateHasChanged so that the re-render with the
                // loaded data is queued as a separate render.
                await Task.Delay(1);
                await InvokeAsync(this.StateHasChanged);
            }
            catch (Exception exception)
            {
                // Handles exceptions after rendering.
                this.RaiseException(exception, "Components\\valdetor.CalculatorViews\\Advanced\\DuplicateCases\\CalculatorDuplicateCasesDisplay.razor.cs", "OnAfterRenderAsync");
            }
        }
    }

    private void HandleOnException(System.Exception ex)
    {
        this.RaiseException(ex, "Components\\valdetor.CalculatorViews\\Advanced\\DuplicateCases\\CalculatorDuplicateCasesDisplay.razor.cs", "HandleOnException");
    }

    // Sets the duplicate cases calculator data.
    private void SetData()
    {
        try
        {
            // Both casts use "as", so a block of another type or another output type yields null
            // and the method leaves all current data unchanged.
            var calculator = (this.ExistingBlock as CalculatorBlock)?.OutputData as OutputDuplicateCases;

            if (calculator != null)
            {
                // Settings are loaded first because the table choice below depends on
                // DisplaySettings.SelectedTable from the deserialized JSON.
                this.SetDisplaySettings();
                this.SetExtendedDataTable();

                // Copies the output's tables into a new list, which is the list of tables the user
                // can choose from.
                this.CalculatorTables = new List<DataTable>(calculator.Tables);

                if (string.IsNullOrEmpty(this.DisplaySettings.SelectedTable))
                {
                    // With no stored selection the output's first table is shown and its name is
                    // saved as the selection; a null table leaves the selection null.
                    this.Data = calculator.GetFirstTable();
                    this.DisplaySettings.SelectedTable = this.Data?.TableName;
                }
                else
                {
                    // Matching is exact and case-sensitive, so a renamed or missing table leaves
                    // Data null.
                    this.Data = calculator.Tables.FirstOrDefault(x => x.TableName == this.DisplaySettings.SelectedTable);
                }

                this.SetValidLinkColumns();
            }
        }
        catch (Exception exception)
        {
            // Handles exceptions in creating calculator.
            this.RaiseException(exception, "Components\\valdetor.CalculatorViews\\Advanced\\DuplicateCases\\CalculatorDuplicateCasesDisplay.razor.cs", "SetData");
        }
    }

    private void SetValidLinkColumns()
    {
        this.ValidLinkColumns.Clear();

        if (this.Data != null && this.Data.Columns.Count > 0)
        {
            foreach (DataColumn column in this.Data.Columns)
            {
                // Only the first column without a "Hidden" extended property becomes a link
                // column; for columns Id(Hidden), Name, Score the list is just [Name].
                if (column.ExtendedProperties.ContainsKey("Hidden") == false)
                {
                    this.ValidLinkColumns.Add(column.ColumnName);
                    break;
                }
            }
        }
    }

    private void SetDisplaySettings()
    {
        try
        {
            if (string.IsNullOrEmpty(this.ExistingBlock.DisplaySettings))
            {
                this.SetDefaultDisplaySettings();
            }
            else
            {
                // Replaces the whole settings object with what is stored on the block; if the JSON
                // fails to parse, the error is reported and the previous object stays in place.
                this.DisplaySettings = JsonSerializer.Deserialize<CalculatorDuplicateCasesDisplaySettings>(this.ExistingBlock.DisplaySettings);
            }
        }
        catch (Exception exception)
        {
            // handles exception if any exception is arose on setting display settings.
            this.RaiseException(exception, "Components\\valdetor.CalculatorViews\\Advanced\\DuplicateCases\\CalculatorDuplicateCasesDisplay.razor.cs", "SetDisplaySettings");
        }
    }

    private void SetDefaultDisplaySettings()
    {
        // Sorts by the first column ascending, taking it from whatever table Data holds when this
        // runs.
        if (this.Data != null && this.Data.Columns.Count > 0)
        {
            this.DisplaySettings.SortedColumn = this.Data.Columns[0].ColumnName;
            this.DisplaySettings.IsAsc = true;
        }
    }

    private void UpdateBlockDisplaySettings()
    {
        try
        {
            if (this.DisplaySettings != null)
            {
                string displaySettingsString = JsonSerializer.Serialize(this.DisplaySettings);
                // Writes only when the block has no settings yet or the new JSON differs, so an
                // unchanged sort does not publish again.
                if (string.IsNullOrEmpty(this.ExistingBlock.DisplaySettings) || (this.ExistingBlock.DisplaySettings != null && !this.ExistingBlock.DisplaySettings.Equals(displaySettingsString)))
                {
                    this.ExistingBlock.DisplaySettings = displaySettingsString;
                    if (this.Ready)
                    {
                        this.PublishDisplaySettings();
                    }
                }
            }
        }
        catch (Exception exception)
        {
            // Handles exceptions in updating block display settings.
            this.RaiseException(exception, "Components\\valdetor.CalculatorViews\\Advanced\\DuplicateCases\\CalculatorDuplicateCasesDisplay.razor.cs", "UpdateBlockDisplaySettings");
        }
    }

    private void HandleOnGridSorted((string ColumnName, bool IsAsc, DataTable Data) args)
    {
        try
        {
            // The grid hands back its sorted table, which replaces Data so later row lookups use
            // the sorted order.
            this.Data = args.Data;

            if (this.DisplaySettings != null)
            {
                this.DisplaySettings.SortedColumn = args.ColumnName;
                this.DisplaySettings.IsAsc = args.IsAsc;
                this.UpdateBlockDisplaySettings();
            }
        }
        catch (Exception exception)
        {
            // Handles exceptions in grid sorted.
            this.RaiseException(exception, "Components\\valdetor.CalculatorViews\\Advanced\\DuplicateCases\\CalculatorDuplicateCasesDisplay.razor.cs", "HandleOnGridSorted");
        }
    }

    private void HandleOnRowClicked(GridSelectionResult selectionResult)
    {
        try
        {
            this.FilteredData = null;
            // Needs a "CaseView" column holding a SuperCaseView; clicking a row in a table without
            // one clears FilteredData and opens no dialog.
            if (selectionResult.Row != null && selectionResult.Column != null && this.Data.Columns.Contains("CaseView"))
            {
                this.FilteredData = selectionResult.Row.Field<SuperCaseView>("CaseView");
                // The dialog is titled with the current table's name and scoped to this view's
                // investigation.
                this.SessionBus.Publish(new ShowDataDialogEvent()
                {
                    CaseView = this.FilteredData,
                    InvestigationId = this.InvestigationId,
                    Title = this.Data.TableName
                });
            }
        }
        catch (Exception exception)
        {
            // Handles Exception for selecting grid row
            this.RaiseException(exception, "Components\\valdetor.CalculatorViews\\Advanced\\DuplicateCases\\CalculatorDuplicateCasesDisplay.razor.cs", "HandleOnRowClicked");
        }
    }

    private void HandleOnLinkClicked((DataColumn Column, DataRow Row) args)
    {
        try
        {
            this.FilteredData = null;
            if (args.Column != null && args.Row != null)
            {
                // Unlike a row click, this does not check for a "CaseView" column first; a missing
                // column throws and is reported through the catch below.
                this.FilteredData = args.Row.Field<SuperCaseView>("CaseView");
                this.SessionBus.Publish(new ShowDataDialogEvent()
                {
                    CaseView = this.FilteredData,
                    InvestigationId = this.InvestigationId,
                    Title = this.Data.TableName
                });
            }
        }
        catch (Exception exception)
        {
            // Handles exceptions in handling link clicked action.
            this.RaiseException(exception, "Components\\valdetor.CalculatorViews\\Advanced\\DuplicateCases\\CalculatorDuplicateCasesDisplay.razor.cs", "HandleOnLinkClicked");
        }
    }

    private async Task HandleOnTableChanged(ChangeEventArgs args)
    {
        try
        {
            if (args != null)
            {
                // Sets the reloading flag and renders before the switch, so the loading message is
                // visible while the new table is being loaded.
                this.ReloadingGrid = true;
                await Task.Delay(1); // added to help force the dialog to refresh and display the loading message bfore starting the data change. 
                await InvokeAsync(this.StateHasChanged);
                // A null value interpolates to an empty string, which makes SetData fall back to
                // the first table.
                this.DisplaySettings.SelectedTable = $"{args.Value}";
                // Must run before SetData, because SetData reloads DisplaySettings from the
                // block's JSON; without this the new selection would be overwritten by the old
                // one.
                this.UpdateBlockDisplaySettings();
                this.SetData();
                this.ReloadingGrid = false;
                await Task.Delay(1);
                await InvokeAsync(this.StateHasChanged);
            }
        }
        catch (Exception exception)
        {
            // Handles exception if any exception is arisen when the selected table is changed.
            this.RaiseException(exception, "Components\\valdetor.CalculatorViews\\Advanced\\DuplicateCases\\CalculatorDuplicateCasesDisplay.razor.cs", "HandleOnTableChanged");
        }
    }
    #endregion

    #region Private methods

    // Gets valid columns to export
    private List<string> GetValidExportColumns()
    {
        this.DataTableGridRef?.SetValidDisplayColumns();
        // Asks the grid to recompute its visible columns first; falls back to the grid's displayed
        // names, and returns null when there is no grid reference.
        return this.DataTableGridRef?.ValidDisplayColumns?.Select(x => x.ColumnName).ToList() ?? this.DataTableGridRef?.DisplayedColumnNames;
    }

    private void SetExtendedDataTable()
    {
        try
        {
            var calculator = (this.ExistingBlock as CalculatorBlock)?.OutputData as OutputDuplicateCases;

            if (calculator != null)
            {
                // The expanded table is found by name "Expanded", ignoring case, among the
                // calculator's tables.
                this.ExtendedDatatable = calculator.Tables.FirstOrDefault(x => String.Equals(x.TableName, "Expanded", StringComparison.OrdinalIgnoreCase));

                if (this.ExtendedDatatable != null)
                {
                    // Only refreshed when an expanded table exists; otherwise ValidExtendedColumns
                    // keeps its earlier value.
                    this.ValidExtendedColumns = this.GetValidExtendedExportColumns();
                }
            }
        }
        catch (Exception exception)
        {
            // Handles exceptions in setting extended data table.
            this.RaiseException(exception, "Components\\valdetor.CalculatorViews\\Advanced\\DuplicateCases\\CalculatorDuplicateCasesDisplay.razor.cs", "SetExtendedDataTable");
        }
    }

    private List<string> GetValidExtendedExportColumns()
    {
        var data = this.GetValidDisplayColumns();

        if (data != null)
        {
            return data.Select(x => x.ColumnName).ToList();
        }
        return new List<string>();
    }

    private DataColumn[] GetValidColumns()
    {
        var items = new List<DataColumn>();
        // Expects ExtendedDatatable to be set; callers reach this only after SetExtendedDataTable
        // has found the expanded table.
        foreach (DataColumn column in this.ExtendedDatatable.Columns)
        {
            if (this.IsValidColumn(column.ColumnName))
            {
                items.Add(column);
            }
        }
        return items.ToArray();
    }

    // Gets if currnet column is valid or not
    private bool IsValidColumn(string current)
    {
        try
        {
            // A null or empty name list accepts every column; otherwise the match is exact and
            // case-sensitive.
            return this.DisplayedColumnNames == null || !this.DisplayedColumnNames.Any() || this.DisplayedColumnNames?.Any(column => column.Equals(current)) == true;
        }
        catch (Exception exception)
        {
            // Handles exception in if current column is valid or not.
            this.HandleOnException(exception);
            return false;
        }
    }

    public List<DataColumn> GetValidDisplayColumns()
    {
        try
        {
            var validColumns = this.GetValidColumns();
            if (validColumns == null)
            {
                return new List<DataColumn>();
            }

            // Without a name list, columns marked "Hidden" are dropped: for Id, Name(Hidden),
            // Score this gives Id and Score. With a list, only the listed columns are kept and
            // "Hidden" is not checked.
            return this.DisplayedColumnNames == null || !this.DisplayedColumnNames.Any()
                ? validColumns.Where(x => !x.ExtendedProperties.ContainsKey("Hidden")).ToList()
                : validColumns.Where(x => this.DisplayedColumnNames.Contains(x.ColumnName)).ToList();
        }
        catch (Exception exception)
        {
            // Handles exception in gettting valid display columns.
            this.HandleOnException(exception);
            return new List<DataColumn>();
        }
    }

    private string GetDisplayStyle()
    {
        // Export mode takes full height, a view off the dashboard gets a fixed height, and a
        // dashboard panel uses eleven twelfths of its height.
        if (this.IsExportMode)
        {
            return "tw-h-full";
        }
        if (!this.IsDisplayingOnDashboard)
        {
            return "tw-h-96";
        }

        return "tw-h-11/12";
    }
    #endregion

    #region Dashboard Panel Interface Methods

    /// <summary>
    /// This panel offers no alternative display types, so the current type is an empty string.
    /// </summary>
    public List<string> GetDashboardPanelDisplayTypes()
    {
        return new List<string>();
    }

    public string GetCurrentDisplayType()
    {
        return string.Empty;
    }

    public string GetCurrentDisplaySettings()
    {
        if (this.DisplaySettings != null)
        {
            // Returns the in-memory settings as JSON, which can be newer than the block's stored
            // string before a write; null when no settings object exists.
            return JsonSerializer.Serialize(this.DisplaySettings);
        }

        return null;
    }

    #endregion
}
