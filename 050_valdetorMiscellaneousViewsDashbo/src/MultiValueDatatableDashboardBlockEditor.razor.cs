/*
 * Builds a hand-written Blazor editor for a dashboard block that shows several chosen columns of
 * one table from a parent calculator block's output. On start, SetDefaultValuesAsync either starts
 * fresh from the first table (add mode) or copies the stored selector and restores the choices
 * through InitEditValues (edit mode). Every user change writes into MultiColumnSelector, which is
 * the one object that ends up in the saved block, and most changes then call GenerateOutput to
 * rerun the selector for the preview and the list of panel types. ValidateInputSettings checks the
 * selector and NotifyParent hands either a new DashboardBlock or the error list to EditorWrapper.
 * Several handlers flip a flag, yield for a millisecond and re-render twice, so a child component
 * is dropped and then rebuilt with fresh parameters.
 */
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews;
using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Dashboard;
using valdetor.Studio.Dashboard.Panels.BarChart;
using valdetor.Studio.Dashboard.Panels.ColumnChart;
using valdetor.Studio.Dashboard.Panels.Grid;
using valdetor.SuperCharts;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Grid;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Super.Components.Status;
using valdetor.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.Data;
using System.Text.Json;

namespace valdetor.MiscellaneousViews.Dashboard
{
    /// <summary>
    /// MultiColumnSelector is the shared state here: the dropdowns, the sort controls and the max
    /// rows input all write into it, and the preview and the saved block both read from it.
    /// </summary>
    public class MultiValueDatatableDashboardBlockEditor : ValdetorEditorBase
    {
        [Inject]
        public required ILogger<MultiValueDatatableDashboardBlockEditor> Log { get; set; }

        /// <summary>
        /// Filled in SetDefaultValuesAsync with Ascending and Descending only. These become the
        /// options of the Sort Direction select.
        /// </summary>
        public List<SortOrderEnum> ValidSortDirection { get; private set; } = new List<SortOrderEnum>();
        /// <summary>
        /// Filled by GetValidPanelTypes from the factory's answer for the current output, minus the
        /// calculator and no-data panels.
        /// </summary>
        public List<DashboardPanelBase> DashboardPanelTypes { get; set; } = new List<DashboardPanelBase>();
        /// <summary>
        /// Holds the parent output's tables. The list is new, but the DataTable objects in it are
        /// the parent's own, so renaming a table here renames it in the parent output as well.
        /// </summary>
        public List<DataTable> Datatables { get; set; } = new List<DataTable>();
        /// <summary>
        /// Replaced by a fresh instance in SetDefaultValuesAsync. In edit mode the stored
        /// selector's fields are then copied into it one by one.
        /// </summary>
        public SelectorMultiColumns MultiColumnSelector { get; private set; } = new SelectorMultiColumns();
        /// <summary>
        /// Only refreshed when at least two columns are selected. Until then the preview keeps
        /// whatever output it last had.
        /// </summary>
        public SelectorOutput OutputValue { get; set; }

        /// <summary>
        /// Kept in step with MultiColumnSelector.SortAscending. It defaults to Descending, matching
        /// SortAscending = false in the fresh selector.
        /// </summary>
        public SortOrderEnum CurrentSortOrder { get; private set; }

        /// <summary>
        /// Its class name is stored as MultiColumnSelector.DefaultPanelType. NotifyParent also uses
        /// it to decide which display settings get serialized.
        /// </summary>
        public DashboardPanelBase? CurrentDashboardPanelType { get; set; }

        /// <summary>
        /// Its position in Datatables is what gets saved as MultiColumnSelector.TableIndex.
        /// </summary>
        public DataTable SelectedDatatable { get; private set; }

        public SuperDataGrid<string>? SelectedColumnGrid { get; set; }

        /// <summary>
        /// Bound to the column multi-select. It also supplies the items of the sort column
        /// dropdown, the columns for the format dialog and the TimeSpan check in
        /// AllowTimeSpanSelection.
        /// </summary>
        public DataColumn[] SelectedDataColumns { get; private set; } = Array.Empty<DataColumn>();

        /// <summary>
        /// Holds the selected table's columns, except any column named CaseView.
        /// </summary>
        public List<DataColumn>? ValidColumns { get; set; }

        /// <summary>
        /// Maps each selected column name to its data type for the format dialog. It is rebuilt
        /// every time the dialog opens.
        /// </summary>
        public Dictionary<string, Type> ColumnMap { get; private set; } = new Dictionary<string, Type>();

        /// <summary>
        /// Holds the block whose output is being displayed. While it is null, BuildRenderTree
        /// renders nothing but the format dialog.
        /// </summary>
        public CalculatorBlock? ParentBlock { get; set; }

        public string? Title { get; set; }
        public string? Description { get; set; }

        /// <summary>
        /// Only set in edit mode. InitEditValues reads its DisplaySettings to restore the time
        /// unit.
        /// </summary>
        public DashboardBlock? Block { get; set; }

        public bool ReverseData { get; set; } = false;
        /// <summary>
        /// None means no time unit was chosen. In that case no bar chart display settings are
        /// written.
        /// </summary>
        private TimeUnit SelectedTimeUnit { get; set; } = TimeUnit.None;
        private bool TimeUnitSelectionVisible { get; set; } = false;
        /// <summary>
        /// Holds every TimeUnit value except None, built by SetValidTimeUnits.
        /// </summary>
        private IEnumerable<TimeUnit> ValidTimeUnits { get; set; }

        /// <summary>
        /// Any failure, including a missing EditorWrapper or CaseView, is shown through
        /// MessageService instead of being thrown. This lets the component still render.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(EditorWrapper);
                ArgumentNullException.ThrowIfNull(EditorWrapper.CaseView);
                await SetDefaultValuesAsync(EditorWrapper.CaseView);
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }
        }

        /// <summary>
        /// Does nothing; this editor never builds a title automatically.
        /// </summary>
        public override Task AutoGenerateTitle()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns an empty dictionary whatever block is passed in.
        /// </summary>
        public override Dictionary<string, object> GetParameters(BaseBlock block)
        {
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Walks the enum in declaration order and skips None, so the Time Duration select offers
        /// every unit except None.
        /// </summary>
        private void SetValidTimeUnits()
        {
            List<TimeUnit> validTimeUnits = new List<TimeUnit>();
            foreach (TimeUnit timeUnitSelection in Enum.GetValues<TimeUnit>())
            {
                if (timeUnitSelection != TimeUnit.None)
                {
                    validTimeUnits.Add(timeUnitSelection);
                }
            }
            ValidTimeUnits = validTimeUnits;
        }

        /// <summary>
        /// On success this builds a new DashboardBlock from the parent, the selector and display
        /// settings chosen by panel type. On failure it only forwards ValidationErrorMessages to
        /// the wrapper. Any exception is shown and not rethrown.
        /// </summary>
        protected override void NotifyParent(bool success)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(EditorWrapper);
                if (success)
                {
                    string displaySettings = string.Empty;

                    // Both bar chart types share one branch. Panel types not listed here, and a
                    // null panel, leave the display settings as an empty string.
                    switch (CurrentDashboardPanelType)
                    {
                        case DashboardPanelHorizontalBarChart _:
                        case DashboardPanelBarChart _:
                            if (SelectedTimeUnit != TimeUnit.None)
                            {
                                // For example, choosing a bar chart with a chosen unit stores JSON
                                // holding only that unit. With no unit, the block gets an empty
                                // string.
                                displaySettings = JsonSerializer.Serialize(new BarChartPanelDisplaySettings() { SelectedTimeUnit = SelectedTimeUnit });
                            }
                            break;
                        case DashboardPanelGrid _:
                            // Grid panels store the column formats from the Set Formats dialog,
                            // when any were submitted.
                            if (DisplaySettings != null) displaySettings = JsonSerializer.Serialize(DisplaySettings);
                            break;
                    }

                    DashboardBlock tempBlock = new DashboardBlock()
                    {
                        ParentBlock = ParentBlock!,
                        DataSelector = MultiColumnSelector!,
                        DisplaySettings = displaySettings,
                    };

                    EditorWrapper.SetValidBlock(tempBlock);
                }
                else
                {
                    EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
                }

            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Resets all editor state first, so both branches start from a descending, empty selector.
        /// SettingsViewState values other than Add and Edit leave only those defaults.
        /// </summary>
        private async Task SetDefaultValuesAsync(SuperCaseView caseView)
        {
            try
            {
                ValidationErrorMessages = new List<string>();
                ValidColumns = new List<DataColumn>();
                OutputValue = new SelectorOutput();
                SetValidTimeUnits();
                ValidSortDirection = new List<SortOrderEnum>() { SortOrderEnum.Ascending, SortOrderEnum.Descending };
                CurrentSortOrder = SortOrderEnum.Descending;
                MultiColumnSelector = new SelectorMultiColumns() { SortAscending = false, ColumnNames = new List<string>() };

                ArgumentNullException.ThrowIfNull(EditorWrapper);
                switch (EditorWrapper.SettingsViewState)
                {
                    case ESettingsViewState.Add:
                        ParentBlock = EditorWrapper.ParentBlock as CalculatorBlock;
                        ArgumentNullException.ThrowIfNull(ParentBlock);
                        ArgumentNullException.ThrowIfNull(ParentBlock.OutputData);
                        // With no tables, this shows an error and stops before Datatables or
                        // SelectedDatatable are set. BuildRenderTree then still shows the
                        // controls, with an empty table list.
                        if (ParentBlock.OutputData.TableCount < 1 || ParentBlock.OutputData.Tables == null)
                        {
                            MessageService.ShowError("No tables to select from.");
                            return;
                        }

                        //Getting the maxlimit for the parent tables
                        int rowCount = ParentBlock.OutputData.GetFirstTable().Rows.Count;
                        // The row limit comes from the first table and is capped at 1000. A first
                        // table of 250 rows gives 250; one of 5000 gives 1000.
                        MultiColumnSelector.MaxRows = rowCount > 1000 ? 1000 : rowCount;
                        Datatables = new List<DataTable>(ParentBlock.OutputData.Tables);

                        // The counter only advances for tables it renames. Tables named "",
                        // "Sales" and "" become "Table 1", "Sales" and "Table 2".
                        int counter = 1;
                        foreach (var table in Datatables)
                        {
                            if (string.IsNullOrWhiteSpace(table.TableName))
                            {
                                table.TableName = $"Table {counter++}";
                            }
                        }

                        // Safe here because the earlier check guarantees at least one table.
                        SelectedDatatable = Datatables.First();
                        MultiColumnSelector.TableIndex = Datatables.IndexOf(SelectedDatatable);
                        ValidColumns = GetValidDataColumns();
                        // DataTablesChanged sets the sort column to the first valid column and
                        // clears ColumnNames for the new table.
                        await DataTablesChanged();
                        break;
                    case ESettingsViewState.Edit:
                        Block = EditorWrapper.ExistingBlock as DashboardBlock;
                        ArgumentNullException.ThrowIfNull(Block);
                        ParentBlock = Block.ParentBlock as CalculatorBlock;
                        ArgumentNullException.ThrowIfNull(ParentBlock);
                        ArgumentNullException.ThrowIfNull(ParentBlock.OutputData);

                        // A stored selector of any other type leaves this null. The null check
                        // then throws and the error is shown.
                        var tempSelectorMultiColumns = Block.DataSelector as SelectorMultiColumns;
                        ArgumentNullException.ThrowIfNull(tempSelectorMultiColumns);
                        MultiColumnSelector.SortAscending = tempSelectorMultiColumns.SortAscending;
                        MultiColumnSelector.MaxRows = tempSelectorMultiColumns.MaxRows;
                        MultiColumnSelector.ColumnNames = tempSelectorMultiColumns.ColumnNames;
                        MultiColumnSelector.SortColumnName = tempSelectorMultiColumns.SortColumnName;
                        MultiColumnSelector.FormatText = tempSelectorMultiColumns.FormatText;
                        MultiColumnSelector.DefaultPanelType = tempSelectorMultiColumns.DefaultPanelType;
                        MultiColumnSelector.DefaultPanelSize = tempSelectorMultiColumns.DefaultPanelSize;
                        MultiColumnSelector.TableIndex = tempSelectorMultiColumns.TableIndex;
                        MultiColumnSelector.PanelDataReversed = tempSelectorMultiColumns.PanelDataReversed;

                        Title = Block.Title;
                        Description = Block.Description;

                        // The stored fields must be copied first, because InitEditValues reads
                        // TableIndex, ColumnNames and the sort settings from MultiColumnSelector.
                        await InitEditValues();
                        await GenerateOutput();
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Runs the selector against the parent block and refreshes the panel type list, but only
        /// when two or more columns are chosen. With zero or one column, it only refreshes the
        /// selected-column grid flag.
        /// </summary>
        public async Task GenerateOutput()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(ParentBlock);
                if (MultiColumnSelector.ColumnNames.Count > 1)
                {
                    OutputValue = MultiColumnSelector.Select(ParentBlock);
                    GetValidPanelTypes();
                }
                await RefreshSelectedColumnGrid();
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }
        }

        /// <summary>
        /// Runs when the table dropdown changes and once in add mode. It points TableIndex at the
        /// chosen table and drops any earlier column choice. A table whose only column is CaseView
        /// has no sort column to offer, so it throws here and the error is shown.
        /// </summary>
        public async Task DataTablesChanged()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Datatables);
                ArgumentNullException.ThrowIfNull(SelectedDatatable);

                MultiColumnSelector ??= new SelectorMultiColumns();
                MultiColumnSelector.TableIndex = Datatables.IndexOf(SelectedDatatable);
                ValidColumns = GetValidDataColumns();
                ArgumentNullException.ThrowIfNull(ValidColumns);
                // The sort column defaults to the table's first valid column even though no
                // columns are selected yet. ValidateInputSettings later requires that the sort
                // column is among the selected ones.
                DataColumn? sortColumn = ValidColumns.FirstOrDefault();
                ArgumentNullException.ThrowIfNull(sortColumn);
                MultiColumnSelector.SortColumnName = sortColumn.ColumnName;
                MultiColumnSelector.ColumnNames = new List<string>();
                await RefreshSelectedColumnGrid();
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }
        }

        /// <summary>
        /// Asks the factory which panels suit the current output and removes two of them by display
        /// name. It then picks the current panel: an existing choice is kept as it is, otherwise
        /// the stored DefaultPanelType is matched by class name, otherwise the first panel is used.
        /// A failure is shown, not thrown.
        /// </summary>
        private void GetValidPanelTypes()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(OutputValue);
                ArgumentNullException.ThrowIfNull(OutputValue.OutputValue);
                // If the factory returns something other than a DashboardPanelBase array, the cast
                // yields null and the check below throws.
                var panelTypes = DashboardPanelFactory.Instance.GetValidPanels(OutputValue.OutputValue) as DashboardPanelBase[];

                ArgumentNullException.ThrowIfNull(panelTypes);
                DashboardPanelTypes = new List<DashboardPanelBase>(panelTypes);

                var calculatorPanel = DashboardPanelTypes.FirstOrDefault(x => x.GetPanelTypeDisplayName() == "Calculator Panel");
                if (calculatorPanel != null)
                {
                    DashboardPanelTypes.Remove(calculatorPanel);
                }

                var defaultNoData = DashboardPanelTypes.FirstOrDefault(x => x.GetPanelTypeDisplayName() == "No Data Panel");
                if (defaultNoData != null)
                {
                    DashboardPanelTypes.Remove(defaultNoData);
                }

                // In add mode DefaultPanelType starts empty, so the first suitable panel becomes
                // the default.
                if (DashboardPanelTypes.Count > 0 && string.IsNullOrEmpty(MultiColumnSelector.DefaultPanelType))
                {
                    MultiColumnSelector.DefaultPanelType = DashboardPanelTypes.First().GetType().Name;
                }

                if (!string.IsNullOrEmpty(MultiColumnSelector.DefaultPanelType) && CurrentDashboardPanelType == null)
                {
                    // In edit mode, a stored name such as DashboardPanelGrid selects the grid
                    // panel when it is still suitable. If it is not, this yields null and the next
                    // step falls back to the first panel.
                    CurrentDashboardPanelType = DashboardPanelTypes.FirstOrDefault(x => x.GetType().Name == MultiColumnSelector.DefaultPanelType);
                }

                if (CurrentDashboardPanelType == null && DashboardPanelTypes.Count > 0)
                {
                    CurrentDashboardPanelType = DashboardPanelTypes.First();
                    // Overwrites the stored default so it names the panel actually in use.
                    MultiColumnSelector.DefaultPanelType = CurrentDashboardPanelType.GetType().Name;
                }

                // This is recomputed here because both the panel and the selected columns may have
                // just changed.
                AllowTimeSpan = AllowTimeSpanSelection();
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Rebuilds the edit-mode selections from the copied selector: the table by index, the
        /// DataColumn objects from the stored names, the sort order, the sort column and the time
        /// unit. Tables are not renamed on this path.
        /// </summary>
        private async Task InitEditValues()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(ParentBlock);
                ArgumentNullException.ThrowIfNull(ParentBlock.OutputData);
                ArgumentNullException.ThrowIfNull(ParentBlock.OutputData.Tables);
                Datatables = new List<DataTable>(ParentBlock.OutputData.Tables);
                // A stored index past the end gives null here. The next check then throws and the
                // error is shown.
                SelectedDatatable = Datatables.ElementAtOrDefault(MultiColumnSelector.TableIndex);
                ArgumentNullException.ThrowIfNull(SelectedDatatable);
                ValidColumns = GetValidDataColumns();

                var tempSelectedDataColumns = new List<DataColumn>();

                if (MultiColumnSelector.ColumnNames.Any())
                {
                    // Keeps the stored order and silently skips names that the table no longer has
                    // or that name the CaseView column.
                    foreach (string name in MultiColumnSelector.ColumnNames)
                    {
                        DataColumn? column = ValidColumns?.FirstOrDefault(x => x.ColumnName == name);
                        if (column != null)
                        {
                            tempSelectedDataColumns.Add(column);
                        }
                    }
                }

                SelectedDataColumns = tempSelectedDataColumns.ToArray();

                // Only Ascending needs setting, since the reset in SetDefaultValuesAsync already
                // left Descending.
                if (MultiColumnSelector.SortAscending)
                {
                    CurrentSortOrder = SortOrderEnum.Ascending;
                }

                if (!string.IsNullOrWhiteSpace(MultiColumnSelector.SortColumnName))
                {
                    // Looks in all the table's columns, CaseView included, not only in
                    // ValidColumns. A stored name that no longer exists leaves SortColumn null.
                    SortColumn = SelectedDatatable.Columns
                        .OfType<DataColumn>()
                        .FirstOrDefault(x => x.ColumnName == MultiColumnSelector.SortColumnName);
                }

                if (!string.IsNullOrEmpty(Block?.DisplaySettings))
                {
                    try
                    {
                        // Any parse failure is ignored, so unreadable settings simply leave the
                        // time unit at None.
                        BarChartPanelDisplaySettings? displaySettings = JsonSerializer.Deserialize<BarChartPanelDisplaySettings>(Block.DisplaySettings);
                        if (displaySettings != null && displaySettings.SelectedTimeUnit != TimeUnit.None)
                        {
                            SelectedTimeUnit = displaySettings.SelectedTimeUnit;
                        }
                    }
                    catch
                    {

                    }
                }
                await RefreshSelectedColumnGrid();
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }
        }

        /// <summary>
        /// The dropdown's SelectedItemChanged binding has already set CurrentDashboardPanelType.
        /// This stores its class name, rechecks the time span option and regenerates the preview
        /// before re-rendering.
        /// </summary>
        private async Task DashboardPanelTypeChanged()
        {
            MultiColumnSelector.DefaultPanelType = CurrentDashboardPanelType?.GetType().Name;
            AllowTimeSpan = AllowTimeSpanSelection();
            await GenerateOutput();
            // Delay to let values render
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// A cleared dropdown writes null here, which ValidateInputSettings then reports as a
        /// missing sort column.
        /// </summary>
        private async Task HandleSortColumnChange()
        {
            MultiColumnSelector.SortColumnName = SortColumn?.ColumnName;
            await GenerateOutput();
        }

        /// <summary>
        /// The Max Rows input's ValueChanged binding has already written the new value into the
        /// selector. This only regenerates the output.
        /// </summary>
        private async Task HandleMaxRowsChanged()
        {
            await GenerateOutput();
        }

        /// <summary>
        /// Returns true only in edit mode and only when the column's name is among the saved column
        /// names. Errors are shown and give false.
        /// </summary>
        private bool IsChecked(DataColumn value)
        {
            try
            {
                if (EditorWrapper?.SettingsViewState == ESettingsViewState.Edit)
                {
                    if (MultiColumnSelector.ColumnNames.Any())
                    {
                        if (MultiColumnSelector.ColumnNames.Contains(value.ColumnName))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }

            return false;
        }

        /// <summary>
        /// Copies CurrentSortOrder into the selector, then regenerates the preview.
        /// </summary>
        private async Task HandleSortCheck()
        {
            if (CurrentSortOrder == SortOrderEnum.Ascending)
            {
                MultiColumnSelector.SortAscending = true;
            }
            else
            {
                MultiColumnSelector.SortAscending = false;
            }

            await GenerateOutput();
        }


        /// <summary>
        /// The select posts the enum name, so "Ascending" sets SortAscending to true. A value that
        /// does not parse changes nothing and does not regenerate.
        /// </summary>
        private async Task HandleSortOrderChanged(ChangeEventArgs e)
        {
            if (Enum.TryParse(e.Value?.ToString(), out SortOrderEnum value))
            {
                CurrentSortOrder = value;
                MultiColumnSelector.SortAscending = value == SortOrderEnum.Ascending;
                await GenerateOutput();
            }
        }

        /// <summary>
        /// Flips the flag on the selector only. No output is regenerated, because the preview
        /// receives the selector itself.
        /// </summary>
        public void ReverseGrid()
        {
            MultiColumnSelector.PanelDataReversed = !MultiColumnSelector.PanelDataReversed;
        }

        /// <summary>
        /// The first two checks stop at one message. The rest add up: with no columns chosen and a
        /// sort column set, three messages are reported. With only column "A" chosen and "A" as the
        /// sort column, only the fewer-than-two message appears.
        /// </summary>
        public override void ValidateInputSettings()
        {
            ValidationErrorMessages = new List<string>();

            if (MultiColumnSelector == null)
            {
                ValidationErrorMessages.Add("Valid data is required");
                NotifyParent(false);
                return;
            }

            if (string.IsNullOrEmpty(MultiColumnSelector.SortColumnName))
            {
                ValidationErrorMessages.Add("Sort Column is required");
                NotifyParent(false);
                return;
            }

            if (MultiColumnSelector.ColumnNames.Count == 0)
            {
                ValidationErrorMessages.Add("Column selection required");
            }

            if (MultiColumnSelector.ColumnNames.Count < 2)
            {
                ValidationErrorMessages.Add("Please select more that 1 column");
            }

            // The sort column must be one of the selected columns, not just any column of the
            // table.
            if (!MultiColumnSelector.ColumnNames.Contains(MultiColumnSelector.SortColumnName))
            {
                ValidationErrorMessages.Add("Sort Column not found in selected columns");
            }

            if (ValidationErrorMessages.Any())
            {
                NotifyParent(false);
            }
            else
            {
                NotifyParent(true);
            }
        }

        /// <summary>
        /// Returns null when no table is selected. The CaseView test ignores case, so a column
        /// named "caseview" is dropped as well.
        /// </summary>
        private List<DataColumn>? GetValidDataColumns()
        {
            return SelectedDatatable?.Columns
                .OfType<DataColumn>()
                .ToList()
                .Where(c => !c.ColumnName.Equals("CaseView", StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        /// <summary>
        /// Runs when the column multi-select changes. It stores the names in the order given and
        /// regenerates output. It then hides the sort column dropdown for one render and shows it
        /// again, so the dropdown is rebuilt with the new SelectedDataColumns as its items.
        /// Failures go to RaiseException, not MessageService.
        /// </summary>
        private async Task HandleOnCaseColumnNamesChanged(DataColumn[] columns)
        {
            try
            {
                // A null column name is stored as an empty string.
                MultiColumnSelector.ColumnNames = columns.Select(x => x.ColumnName ?? "").ToList();

                // This only fills the sort column when nothing was chosen, in the dropdown and in
                // the selector alike. An existing sort column is kept even if it is no longer
                // among the selected columns.
                if (SortColumn == null)
                {
                    SortColumn = columns.FirstOrDefault();
                    MultiColumnSelector.SortColumnName = SortColumn?.ColumnName;
                }
                await GenerateOutput();
                ResetSortColumnNames = true;

                // Delay to let grid render
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                ResetSortColumnNames = false;

                // Delay to let grid render
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }


        /// <summary>
        /// Builds CurrentGrid with the same names, types and captions as the selected columns. It
        /// fills it with up to MaxRows rows of the selected table, sorted by the sort column and
        /// direction. It then drops and rebuilds the grid by toggling ResetGrid.
        /// </summary>
        private async Task GenerateCurrentGrid()
        {
            CurrentGrid = new DataTable();

            foreach (var column in SelectedDataColumns)
            {
                CurrentGrid.Columns.Add(new DataColumn(column.ColumnName, column.DataType)
                {
                    Caption = column.Caption
                });
            }

            if (SelectedDatatable?.Rows != null)
            {
                string sortDirection = CurrentSortOrder == SortOrderEnum.Ascending ? "ASC" : "DESC";
                // This sets the sort on the table's own DefaultView, so the table keeps that sort
                // after this method ends. For column "Amount" in descending order, the string is
                // "Amount DESC".
                SelectedDatatable.DefaultView.Sort = $"{SortColumn?.ColumnName} {sortDirection}";
                foreach (DataRow row in SelectedDatatable.DefaultView
                    .ToTable().Rows
                    .OfType<DataRow>()
                    .Take(MultiColumnSelector.MaxRows).ToList())
                {
                    // ImportRow copies the whole row into the narrower table, and values of
                    // columns CurrentGrid lacks are left out.
                    CurrentGrid.ImportRow(row);
                }
            }

            ResetGrid = true;

            // Delay to let grid render
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            ResetGrid = false;

            // Delay to let grid render
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Only stores the unit and re-renders. The preview gets SelectedTimeUnit as a parameter,
        /// so no output is regenerated.
        /// </summary>
        private async Task HandleTimeUnitChanged(ChangeEventArgs e)
        {
            if (Enum.TryParse(e.Value?.ToString(), out TimeUnit selection))
            {
                SelectedTimeUnit = selection;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Sets SelectedColumnGridLoad to true for one render and then back to false, each step
        /// separated by a one-millisecond yield.
        /// </summary>
        private async Task RefreshSelectedColumnGrid()
        {
            SelectedColumnGridLoad = true;

            // Delay to let grid render
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            SelectedColumnGridLoad = false;

            // Delay to let grid render
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Prepares and opens the column format dialog: it maps each selected column to its type
        /// and trims the stored formats to the selected columns. Dictionary.Add would throw on a
        /// repeated column name.
        /// </summary>
        private async Task ShowColumnFormatDialog()
        {
            ColumnMap = new Dictionary<string, Type>();
            if (SelectedDataColumns != null)
            {
                foreach (var column in SelectedDataColumns)
                {
                    ColumnMap.Add(column.ColumnName, column.DataType);
                }
            }

            // show the dialog
            ColumnFormatDialogVisible = true;

            DisplaySettings ??= new DataColumnDisplaySettings();

            if (DisplaySettings != null && DisplaySettings.DataColumnSettings != null)
            {
                // only keep columns that are selected
                if (SelectedDataColumns != null)
                {
                    // ToList takes a snapshot before removing, so the list is not changed while it
                    // is being enumerated. With formats for A, B and C and only A and C selected,
                    // the format for B is removed.
                    DisplaySettings.DataColumnSettings.Where(x => !SelectedDataColumns.Select(c => c.ColumnName).Contains(x.ColumnName)).ToList().ForEach(x =>
                    {
                        DisplaySettings.DataColumnSettings.Remove(x);

                    });
                }
            }

            // Delay to let the component load before state change
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// With no columns selected there is nothing to format, so the Set Formats button is
        /// disabled.
        /// </summary>
        private bool DisableSetFormatButton()
        {
            return SelectedDataColumns == null || !SelectedDataColumns.Any();
        }

        /// <summary>
        /// Receives the dialog's result and closes the dialog. NotifyParent only serializes these
        /// settings for grid panels.
        /// </summary>
        private async Task UpdateDisplaySettings(DataColumnDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
            ColumnFormatDialogVisible = false;

            // Delay to let the component load before state change
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// True only for the two bar chart types, and only when at least one selected column holds
        /// TimeSpan values. The is checks also accept subclasses of either chart.
        /// </summary>
        private bool AllowTimeSpanSelection()
        {
            if (CurrentDashboardPanelType is DashboardPanelHorizontalBarChart || CurrentDashboardPanelType is DashboardPanelBarChart)
            {
                return SelectedDataColumns.Any(x => x.DataType == typeof(TimeSpan));
            }
            return false;
        }

        /// <summary>
        /// Left empty because all start-up work happens in SetDefaultValuesAsync, called from
        /// OnInitializedAsync.
        /// </summary>
        protected override void SetDefaultValues(SuperCaseView caseView)
        {
        }

        /// <summary>
        /// Lays out, top to bottom: the table and panel type dropdowns, the column multi-select
        /// with its Set Formats button, and a row with sort column, sort direction, max rows, an
        /// optional time duration and an optional reverse checkbox. The preview comes last. The
        /// sequence numbers are fixed literals, which Blazor's diffing needs in order to match
        /// elements between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ParentBlock != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-w-full tw-h-full tw-space-y-4");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex tw-flex-col tw-space-y-3");

                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "tw-flex tw-items-end tw-space-x-4");
                if (Datatables != null)
                {
                    builder.OpenElement(6, "div");
                    builder.AddAttribute(7, "class", "tw-flex-1");
                    builder.OpenComponent<ValdetorDropdownObjectSingle<DataTable>>(8);
                    builder.AddComponentParameter(9, "LabelText", "Tables");
                    builder.AddComponentParameter(10, "DisplayNameFieldSelector", new Func<DataTable, string>(x => x.TableName));
                    // The SelectedItemChanged binding below updates SelectedDatatable, and this
                    // callback reloads the columns for the newly chosen table.
                    builder.AddComponentParameter(11, "OnSelectedItemChanged", EventCallback.Factory.Create<DataTable>(this, DataTablesChanged));
                    builder.AddComponentParameter(12, "Items", Datatables);
                    builder.AddComponentParameter(13, "ItemsChanged", EventCallback.Factory.Create<List<DataTable>>(this, value => Datatables = value));
                    builder.AddComponentParameter(14, "SelectedItem", SelectedDatatable);
                    builder.AddComponentParameter(15, "SelectedItemChanged", EventCallback.Factory.Create<DataTable>(this, value => SelectedDatatable = value));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                if (DashboardPanelTypes != null)
                {
                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "class", "tw-flex-1");
                    builder.OpenComponent<ValdetorDropdownObjectSingle<DashboardPanelBase>>(18);
                    // A fresh copy of the list is passed on each render.
                    builder.AddComponentParameter(19, "Items", DashboardPanelTypes.ToList());
                    builder.AddComponentParameter(20, "LabelText", "Dashboard Panel Type");
                    builder.AddComponentParameter(21, "DisplayNameFieldSelector", new Func<DashboardPanelBase, string?>(x => x?.GetPanelTypeDisplayName()));
                    builder.AddComponentParameter(22, "OnSelectedItemChanged", EventCallback.Factory.Create<DashboardPanelBase>(this, DashboardPanelTypeChanged));
                    builder.AddComponentParameter(23, "SelectedItem", CurrentDashboardPanelType);
                    builder.AddComponentParameter(24, "SelectedItemChanged", EventCallback.Factory.Create<DashboardPanelBase>(this, value => CurrentDashboardPanelType = value));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();

                if (ValidColumns != null)
                {
                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "tw-flex tw-w-full tw-space-x-4 tw-items-end");
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "tw-flex-1");
                    builder.OpenComponent<ValdetorDropdownObjectMulti<DataColumn>>(29);
                    builder.AddComponentParameter(30, "LabelText", "Valid Columns");
                    // Columns are listed by Caption, while selection and saving use ColumnName.
                    builder.AddComponentParameter(31, "DisplayNameFieldSelector", new Func<DataColumn, string>(x => x.Caption));
                    builder.AddComponentParameter(32, "OnSelectedItemsChanged", EventCallback.Factory.Create<DataColumn[]>(this, HandleOnCaseColumnNamesChanged));
                    builder.AddComponentParameter(33, "Items", ValidColumns);
                    builder.AddComponentParameter(34, "ItemsChanged", EventCallback.Factory.Create<List<DataColumn>>(this, value => ValidColumns = value));
                    builder.AddComponentParameter(35, "SelectedItems", SelectedDataColumns);
                    builder.AddComponentParameter(36, "SelectedItemsChanged", EventCallback.Factory.Create<DataColumn[]>(this, value => SelectedDataColumns = value));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.OpenComponent<SuperButton>(38);
                    builder.AddComponentParameter(39, "ButtonType", default(ButtonType));
                    builder.AddComponentParameter(40, "CssClass", "tw-bg-primary tw-px-4 tw-py-2 tw-rounded-lg tw-text-white tw-text-xs tw-flex tw-justify-center tw-items-center");
                    builder.AddComponentParameter(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowColumnFormatDialog));
                    builder.AddComponentParameter(42, "Disabled", DisableSetFormatButton());
                    builder.AddAttribute(43, "ChildContent", (RenderFragment)(content => content.AddContent(44, "Set Formats")));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "tw-flex tw-items-end tw-space-x-4");
                // ResetSortColumnNames is true only during one render inside
                // HandleOnCaseColumnNamesChanged. That render shows a loading indicator in place
                // of the dropdown, so the dropdown is recreated afterwards.
                if (!ResetSortColumnNames)
                {
                    builder.OpenElement(47, "div");
                    builder.AddAttribute(48, "class", "tw-flex-1");
                    builder.OpenComponent<ValdetorDropdownObjectSingle<DataColumn>>(49);
                    // Only selected columns are offered, which keeps the choice in line with the
                    // validation rule.
                    builder.AddComponentParameter(50, "Items", SelectedDataColumns.ToList());
                    builder.AddComponentParameter(51, "LabelText", "Sort Column");
                    builder.AddComponentParameter(52, "DisplayNameFieldSelector", new Func<DataColumn, string?>(x => x?.ColumnName));
                    builder.AddComponentParameter(53, "OnSelectedItemChanged", EventCallback.Factory.Create<DataColumn>(this, HandleSortColumnChange));
                    builder.AddComponentParameter(54, "SelectedItem", SortColumn);
                    builder.AddComponentParameter(55, "SelectedItemChanged", EventCallback.Factory.Create<DataColumn>(this, value => SortColumn = value));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(56, "div");
                    builder.AddAttribute(57, "class", "tw-flex-1");
                    builder.OpenElement(58, "div");
                    builder.AddAttribute(59, "class", "tw-flex tw-space-x-2 tw-items-center tw-justify-center tw-h-10");
                    builder.OpenComponent<SuperLoadingComponent>(60);
                    builder.AddComponentParameter(61, "Size", (int?)8);
                    builder.AddComponentParameter(62, "Text", "Updating...");
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "tw-w-36");
                builder.AddMarkupContent(65, "<label class=\"tw-text-sm tw-font-normal tw-text-bodytext\" for=\"SortDirection\">Sort Direction</label>");
                builder.OpenElement(66, "select");
                builder.AddAttribute(67, "id", "SortDirection");
                // The enum value renders as its name, which HandleSortOrderChanged parses back
                // into the enum.
                builder.AddAttribute(68, "value", CurrentSortOrder);
                builder.AddAttribute(69, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleSortOrderChanged));
                builder.AddAttribute(70, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper tw-w-full tw-p-2 tw-text-sm placeholder:tw-text-bodytext/50");
                foreach (SortOrderEnum sortDirection in ValidSortDirection)
                {
                    builder.OpenElement(71, "option");
                    builder.AddAttribute(72, "value", sortDirection);
                    builder.AddContent(73, (object)sortDirection);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(75, "div");
                builder.AddAttribute(76, "class", "tw-w-24");
                builder.OpenComponent<ValdetorSimpleInputNumber<int>>(77);
                builder.AddComponentParameter(78, "LabelText", "Max Rows");
                builder.AddComponentParameter(79, "Min", "1");
                builder.AddComponentParameter(80, "OnValueChanged", EventCallback.Factory.Create<int>(this, HandleMaxRowsChanged));
                // Value comes straight from the selector, and ValueChanged writes straight back to
                // it.
                builder.AddComponentParameter(81, "Value", MultiColumnSelector.MaxRows);
                builder.AddComponentParameter(82, "ValueChanged", EventCallback.Factory.Create<int>(this, value => MultiColumnSelector.MaxRows = value));
                builder.CloseComponent();
                builder.CloseElement();

                // The Time Duration select only appears for bar charts that have a TimeSpan
                // column.
                if (AllowTimeSpan)
                {
                    builder.OpenElement(83, "div");
                    builder.AddAttribute(84, "class", "tw-w-36");
                    builder.AddMarkupContent(85, "<label class=\"tw-text-sm tw-font-normal tw-text-bodytext\" for=\"TimeUnit\">Time Duration</label>");
                    builder.OpenElement(86, "select");
                    builder.AddAttribute(87, "id", "TimeUnit");
                    builder.AddAttribute(88, "value", SelectedTimeUnit);
                    builder.AddAttribute(89, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleTimeUnitChanged));
                    builder.AddAttribute(90, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper tw-w-full tw-p-2 tw-text-sm placeholder:tw-text-bodytext/50");
                    if (ValidTimeUnits != null)
                    {
                        foreach (TimeUnit timeUnit in ValidTimeUnits)
                        {
                            builder.OpenElement(91, "option");
                            builder.AddAttribute(92, "value", timeUnit);
                            builder.AddContent(93, (object)timeUnit);
                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // This compares exact class names, so unlike AllowTimeSpanSelection it does not
                // show the checkbox for subclasses of either chart.
                if (CurrentDashboardPanelType?.GetType().Name == "DashboardPanelHorizontalBarChart" || CurrentDashboardPanelType?.GetType().Name == "DashboardPanelBarChart")
                {
                    builder.OpenElement(94, "div");
                    builder.AddAttribute(95, "class", "tw-flex tw-items-center tw-pt-5");
                    builder.OpenElement(96, "input");
                    builder.AddAttribute(97, "class", "tw-mr-2");
                    builder.AddAttribute(98, "type", "checkbox");
                    builder.AddAttribute(99, "checked", MultiColumnSelector.PanelDataReversed);
                    builder.AddAttribute(100, "id", "reverseGrid");
                    builder.AddAttribute(101, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ReverseGrid));
                    builder.CloseElement();
                    builder.AddMarkupContent(103, "<label class=\"tw-text-sm tw-font-normal tw-text-bodytext tw-whitespace-nowrap\" for=\"reverseGrid\">Reverse Chart</label>");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(105, "div");
                builder.AddAttribute(106, "class", "tw-flex-1 tw-min-h-64");
                builder.OpenComponent<DashboardPanelPreviewComponent>(107);
                // The preview reads the selector and the time unit directly. OnRefreshRequested
                // lets it ask for a fresh run of GenerateOutput.
                builder.AddComponentParameter(108, "OutputValue", OutputValue);
                builder.AddComponentParameter(109, "PanelType", CurrentDashboardPanelType);
                builder.AddComponentParameter(110, "Selector", MultiColumnSelector);
                builder.AddComponentParameter(111, "SelectedTimeUnit", SelectedTimeUnit);
                builder.AddComponentParameter(112, "HasTimeSpanData", AllowTimeSpan);
                builder.AddComponentParameter(113, "Title", EditorWrapper?.Title);
                builder.AddComponentParameter(114, "OnRefreshRequested", EventCallback.Factory.Create(this, GenerateOutput));
                builder.AddComponentReferenceCapture(115, value => PreviewComponent = (DashboardPanelPreviewComponent)value);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Rendered outside the ParentBlock check, so the dialog can show even while the editor
            // body is hidden.
            if (ColumnFormatDialogVisible)
            {
                builder.OpenComponent<CalculatorDataColumnFormatDialog>(116);
                // Closing only hides the dialog; DisplaySettings keeps its earlier value.
                builder.AddComponentParameter(117, "OnClose", EventCallback.Factory.Create<bool>(this, () => ColumnFormatDialogVisible = false));
                builder.AddComponentParameter(118, "ColumnMap", ColumnMap);
                builder.AddComponentParameter(119, "OnSubmit", EventCallback.Factory.Create<DataColumnDisplaySettings>(this, UpdateDisplaySettings));
                builder.AddComponentParameter(120, "ExistingDisplaySettings", DisplaySettings);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Holds the grid column formats from the Set Formats dialog. It is created empty the first
        /// time the dialog opens.
        /// </summary>
        public DataColumnDisplaySettings? DisplaySettings { get; private set; }

        /// <summary>
        /// Recomputed whenever the panel type changes or the panel list is rebuilt. It controls the
        /// Time Duration select and is passed to the preview.
        /// </summary>
        public bool AllowTimeSpan { get; private set; } = false;

        /// <summary>
        /// Toggled by RefreshSelectedColumnGrid around a render.
        /// </summary>
        public bool SelectedColumnGridLoad { get; private set; }

        public bool ResetSortColumnNames { get; private set; }

        /// <summary>
        /// Holds the DataColumn object shown in the sort dropdown. Its name is what gets stored in
        /// MultiColumnSelector.SortColumnName.
        /// </summary>
        public DataColumn? SortColumn { get; private set; }

        /// <summary>
        /// Built by GenerateCurrentGrid from the selected table's sorted rows.
        /// </summary>
        public DataTable? CurrentGrid { get; private set; }

        /// <summary>
        /// Set by the reference capture on the preview component during rendering.
        /// </summary>
        public DashboardPanelPreviewComponent? PreviewComponent { get; set; }

        /// <summary>
        /// True for one render only while GenerateCurrentGrid rebuilds the grid.
        /// </summary>
        public bool ResetGrid { get; private set; }

        /// <summary>
        /// Set when the Set Formats button is clicked, and cleared on submit or close.
        /// </summary>
        public bool ColumnFormatDialogVisible { get; private set; }
    }
}
