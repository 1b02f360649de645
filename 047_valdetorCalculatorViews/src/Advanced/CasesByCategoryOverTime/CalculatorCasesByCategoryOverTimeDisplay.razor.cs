/*
 * Blazor component that shows a calculator block's cases-by-category-over-time output as a grid, a
 * line chart or a stacked bar chart. After the first render, and again each time the block
 * executes, it reads the block's first output table and derives the column lists. It then restores
 * display settings from JSON, taken from the dashboard selector or from the block, and prepares a
 * sorted copy for the charts. Changes to chart type or sort order are serialized back onto the
 * block and published once the component is Ready. Clicking a grid cell fetches the matching cases
 * and publishes a dialog event.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.AMCharts.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.SuperCharts;
using valdetor.Studio.Blazor.Grid;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Super.Components.Grid.SuperDataTable;

namespace valdetor.CalculatorViews.Advanced.CasesByCategoryOverTime
{
    /// <summary>
    /// Rendering and publishing both wait on Ready, which is set only after the first data load in
    /// OnAfterRender.
    /// </summary>
    public class CalculatorCasesByCategoryOverTimeDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        /// <summary>
        /// Table the charts draw. After ProcessDataBasedOnChartType it is sorted by its first
        /// column and its first row has been moved into RowHeaderGrid. The grid sort handler and a
        /// chart type change also replace it.
        /// </summary>
        private DataTable Data { get; set; }
        /// <summary>
        /// The grid's own copy, with Year and SubYear marked hidden. It is never sorted or
        /// stripped, so the grid keeps every row, including the one the charts lose.
        /// </summary>
        private DataTable NewGridData { get; set; }
        /// <summary>
        /// Unprocessed output table. A chart type change restores Data from it so that the
        /// first-row removal starts from the full table and does not strip a second row.
        /// </summary>
        private DataTable OriginalData { get; set; }
        private CalculatorCasesByCategoryOverTime Calculator { get; set; }
        private CalculatorCasesByCategoryOverTimeDisplaySettings DisplaySettings { get; set; }
        private List<string> ValidSortColumns { get; set; }
        /// <summary>
        /// While true, the render omits the chart or grid. The handlers set it, render, then clear
        /// it, so the chart component is torn down and built again.
        /// </summary>
        private bool ResetChartUI { get; set; }
        /// <summary>
        /// Stays false until the first load finishes. Until then BuildRenderTree draws nothing and
        /// UpdateBlockDisplaySettings stores settings without publishing them.
        /// </summary>
        private bool Ready { get; set; }
        /// <summary>
        /// Maps the label shown in the chart picker to the enum value used as the option's value.
        /// </summary>
        private Dictionary<string, CasesByCategoryOverTimeChartType> SupportedCharts { get; set; }
        private ValdetorChartType ChartType { get; set; }
        private string CategoryColumn { get; set; }
        private List<string> ValueColumns { get; set; }
        /// <summary>
        /// All output column names except Year and SubYear.
        /// </summary>
        private List<string> ValidColumns { get; set; }
        private DataTable RowHeaderGrid { get; set; }
        private IRowHeaderFormatter RowHeaderFormatter { get; set; }
        private IGridFormatter GridFormatter { get; set; }
        /// <summary>
        /// Columns whose cells open the case dialog: the valid columns minus PeriodDate.
        /// </summary>
        private List<string> ValidLinkColumns { get; set; }
        /// <summary>
        /// Cases matched by the last link click. It is reset to null on each click, so a failed
        /// lookup publishes a dialog with no cases.
        /// </summary>
        private SuperCaseView FilteredData { get; set; }

        /// <summary>
        /// Creates the objects the render and handlers rely on. The output data itself is loaded
        /// later, in OnAfterRender, and not here.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                GridFormatter = new CasesByCategoryOverTimeFormatter();
                RowHeaderFormatter = new CasesByCategoryOverTimeRowHeaderFormatter();
                DisplaySettings = new CalculatorCasesByCategoryOverTimeDisplaySettings();
                SetSupportedChartType();
                if (ExistingBlock != null)
                {
                    // Re-runs the load whenever the block executes. Dispose removes this handler
                    // again.
                    ExistingBlock.ExecutedEvent += HandleOnBlockExecuted;
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Detaches from the block's event so the block no longer calls into a disposed component.
        /// </summary>
        public void Dispose()
        {
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent -= HandleOnBlockExecuted;
            }
        }

        /// <summary>
        /// Clears the block's stored settings before SetData reads them, so SetData falls back to
        /// defaults: Grid, sorted by the first column ascending. This happens when not on a
        /// dashboard and the event's block is ExistingBlock. The user's chart type is kept from
        /// before the reload and put back afterwards; SetChartType and the final update then write
        /// the combined settings back to the block.
        /// </summary>
        private void HandleOnBlockExecuted(BaseBlock block)
        {
            try
            {
                var chartType = DisplaySettings.ChartType;
                ResetDisplaySettings(block);
                SetData();
                DisplaySettings.ChartType = chartType;
                SetChartType();
                UpdateBlockDisplaySettings();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Only on the first render, the load runs on a pool thread. Because of that, the re-render
        /// is requested through InvokeAsync, which runs StateHasChanged back on the component's
        /// dispatcher. Ready is set before that call so the render actually draws the content.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender) _ = Task.Run(async () =>
            {
                try
                {
                    if (ExistingBlock != null)
                    {
                        SetData();
                        SetChartType();
                        Ready = true;
                        await Task.Delay(1);
                        await InvokeAsync(StateHasChanged);
                    }
                }
                catch (Exception e)
                {
                    RaiseException(e);
                }
            });
        }
        /// <summary>
        /// Sets the stored JSON to an empty string, which SetDisplaySettings treats as "use
        /// defaults".
        /// </summary>
        private void ResetDisplaySettings(BaseBlock block)
        {
            try
            {
                if (block != null)
                {
                    block.DisplaySettings = string.Empty;
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// The order matters. The column lists are built before the settings, because
        /// SetDefaultSort reads the first column. Chart processing comes last, because it replaces
        /// Data. A throw anywhere is caught below and skips the remaining steps.
        /// </summary>
        private void SetData()
        {
            try
            {
                var block = ExistingBlock as CalculatorBlock;
                Calculator = (CalculatorCasesByCategoryOverTime)block.Calculator;
                var outputData = block?.OutputData as OutputCasesByCategoryOverTime;
                Data = outputData.GetFirstTable();
                // The grid gets a separate copy so that marking columns hidden and the chart
                // processing never touch each other's table.
                NewGridData = outputData.GetFirstTable().Copy();
                FilterGridData(NewGridData);
                OriginalData = outputData.GetFirstTable();
                SetValidColumns();
                SetCategoryColumnName();
                SetValueColumnNames();
                SetValidSortedColumns();
                // On a dashboard the settings come from the panel selector's JSON; otherwise they
                // come from the block itself.
                if (IsDisplayingOnDashboard)
                {
                    SetDisplaySettings(FullCalculatorSelector.JsonText);
                }
                else
                {
                    SetDisplaySettings(ExistingBlock.DisplaySettings);
                }
                ProcessDataBasedOnChartType();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }
        
        /// <summary>
        /// Example: first-column values B, A, C are sorted to A, B, C. Row A goes into
        /// RowHeaderGrid and Data keeps B and C. The sort is always on the first column, whatever
        /// the chart type. With no rows, RowHeaderGrid is an empty table with the same columns.
        /// </summary>
        private void ProcessDataBasedOnChartType()
        {
            try
            {
                if (Data != null)
                {
                    var dv = Data.DefaultView;
                    if (Data.Columns != null && Data.Columns.Count > 0)
                    {
                        // Brackets let the DataView sort expression accept column names that
                        // contain spaces or special characters.
                        dv.Sort = $"[{Data.Columns[0].ColumnName}] asc";
                        // ToTable produces a new table in the sorted order, so removing the first
                        // row below does not alter the table Data pointed to before.
                        Data = dv.ToTable();
                        // Clone copies only the schema; ImportRow then adds the single first row.
                        RowHeaderGrid = Data.Clone();
                        if (Data?.Rows.Count > 0)
                        {
                            RowHeaderGrid.ImportRow(Data.Rows[0]);
                            Data.Rows.RemoveAt(0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Marks the time-part columns through the column's ExtendedProperties, which the grid can
        /// read. Missing columns are skipped by the null-conditional.
        /// </summary>
        private void FilterGridData(DataTable data)
        {
            if (data != null)
            {
                data.Columns["Year"]?.ExtendedProperties.Add("Hidden", true);
                data.Columns["SubYear"]?.ExtendedProperties.Add("Hidden", true);
            }
        }

        /// <summary>
        /// Column names are compared case-sensitively here, while the grid click handler matches
        /// link columns case-insensitively.
        /// </summary>
        private void SetValidColumns()
        {
            try
            {
                ValidColumns = new List<string>();
                ValidLinkColumns = new List<string>();
                if (Data != null && Data.Columns.Count > 0)
                {
                    foreach (DataColumn column in Data.Columns)
                    {
                        if (!column.ColumnName.Equals("Year") && !column.ColumnName.Equals("SubYear"))
                        {
                            ValidColumns.Add(column.ColumnName);
                            if (!column.ColumnName.Equals("PeriodDate"))
                            {
                                ValidLinkColumns.Add(column.ColumnName);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        private void SetCategoryColumnName()
        {
            try
            {
                if (Data != null && Data.Columns.Count > 0)
                {
                    // The first column always serves as the chart category axis.
                    CategoryColumn = Data.Columns[0].ColumnName;
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Example: with columns X, A, Year, B, the category is X and the value columns are A and
        /// B; Year is dropped because it is not valid. If Data has no columns, ValueColumns keeps
        /// its previous value.
        /// </summary>
        private void SetValueColumnNames()
        {
            if (Data != null && Data.Columns.Count > 0)
            {
                ValueColumns = new List<string>();
                foreach (DataColumn column in Data.Columns)
                {
                    if (!column.ColumnName.Equals(CategoryColumn) && ValidColumns.Contains(column.ColumnName))
                    {
                        ValueColumns.Add(column.ColumnName);
                    }
                }
            }
        }
        /// <summary>
        /// The insertion order of this dictionary is the order of the options in the chart picker.
        /// </summary>
        private void SetSupportedChartType()
        {
            SupportedCharts = new Dictionary<string, CasesByCategoryOverTimeChartType>
            {
                { "Grid", CasesByCategoryOverTimeChartType.Grid },
                { "Line Chart",  CasesByCategoryOverTimeChartType.LineChart },
                { "Stacked Bar Chart", CasesByCategoryOverTimeChartType.StackedBarChart }
            };
        }
        /// <summary>
        /// Unlike ValidColumns, this list includes Year and SubYear.
        /// </summary>
        private void SetValidSortedColumns()
        {
            ValidSortColumns = new List<string>();
            if (Data != null && Data.Columns.Count > 0)
            {
                foreach (DataColumn column in Data.Columns)
                {
                    ValidSortColumns.Add(column.ColumnName);
                }
            }
        }

        /// <summary>
        /// Null or empty JSON gives the defaults. Invalid JSON throws and is reported, leaving the
        /// previous settings in place. The JSON literal null deserializes to null, which
        /// SetChartType then reports as an error.
        /// </summary>
        private void SetDisplaySettings(string jsonSettings)
        {
            try
            {
                if (string.IsNullOrEmpty(jsonSettings))
                {
                    SetDefaultDisplaySettings();
                }
                else
                {
                    DisplaySettings = JsonSerializer.Deserialize<CalculatorCasesByCategoryOverTimeDisplaySettings>(jsonSettings);
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Grid with an ascending sort on the first column, applied only when Data has columns.
        /// </summary>
        private void SetDefaultDisplaySettings()
        {
            DisplaySettings = new CalculatorCasesByCategoryOverTimeDisplaySettings
            {
                ChartType = CasesByCategoryOverTimeChartType.Grid
            };

            SetDefaultSort();
        }

        private void SetDefaultSort()
        {
            try
            {
                if (Data != null && Data.Columns.Count > 0 && DisplaySettings != null)
                {
                    DisplaySettings.SortedColumn = Data.Columns[0].ColumnName;
                    DisplaySettings.IsAsc = true;
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Translates the panel's chart enum into the chart library's type. Grid leaves ChartType
        /// unchanged, because the grid branch of the render does not use it.
        /// </summary>
        private void SetChartType()
        {
            try
            {
                if (DisplaySettings != null)
                {
                    switch (DisplaySettings.ChartType)
                    {
                        case CasesByCategoryOverTimeChartType.LineChart:
                            ChartType = ValdetorChartType.Line;
                            break;
                        case CasesByCategoryOverTimeChartType.StackedBarChart:
                            ChartType = ValdetorChartType.StackedColumn;
                            break;
                    }
                }
                else
                {
                    RaiseError("Error determining chart type. Cannot load dispaly setting.");
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Stores the chosen sort column and forces the chart to rebuild through the ResetChartUI
        /// toggle.
        /// </summary>
        private async Task HandleOnChartSortedColumnChanged(ChangeEventArgs args)
        {
            try
            {
                DisplaySettings.SortedColumn = args?.Value?.ToString();
                UpdateBlockDisplaySettings();
                ResetChartUI = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                ResetChartUI = false;
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }
        
        /// <summary>
        /// The option values are "true" and "false", matching IsAsc.ToString().ToLower() in the
        /// render. Any other value is ignored. The component re-renders with ResetChartUI false
        /// once the callback completes, which recreates the chart.
        /// </summary>
        private async Task HandleOnChartSortChanged(ChangeEventArgs args)
        {
            try
            {
                if (bool.TryParse(args?.Value?.ToString(), out var isAsc))
                {
                    DisplaySettings.IsAsc = isAsc;
                    UpdateBlockDisplaySettings();
                    ResetChartUI = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    ResetChartUI = false;
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Unknown enum names are ignored. A valid change resets the sort to its default,
        /// reprocesses the data from the original table, stores the settings and rebuilds the
        /// chart.
        /// </summary>
        private async Task HandleOnChartTypeChanged(ChangeEventArgs args)
        {
            try
            {
                if (Enum.TryParse(typeof(CasesByCategoryOverTimeChartType), args.Value?.ToString(), out var chartType))
                {
                    Data = OriginalData;
                    DisplaySettings.ChartType = (CasesByCategoryOverTimeChartType)chartType;
                    SetDefaultSort();
                    SetChartType();
                    ProcessDataBasedOnChartType();
                    UpdateBlockDisplaySettings();
                    ResetChartUI = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    ResetChartUI = false;
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        /// <summary>
        /// Takes the grid's sorted table as the new Data and records the column and direction in
        /// the settings.
        /// </summary>
        private void HandleOnGridSorted((string column, bool isAsc, DataTable table) args)
        {
            try
            {
                Data = args.table;
                if (DisplaySettings != null)
                {
                    DisplaySettings.SortedColumn = args.column;
                    DisplaySettings.IsAsc = args.isAsc;
                    UpdateBlockDisplaySettings();
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }
        
        /// <summary>
        /// The row's PeriodDate is parsed as a date and, together with the clicked column, selects
        /// cases from the parent block's output. If the date does not parse, the dialog is still
        /// published, with a null case view.
        /// </summary>
        private void HandleOnLinkClicked((DataColumn column, DataRow row) args)
        {
            try
            {
                FilteredData = null;
                if (args.column != null && args.row != null)
                {
                    if (DateTime.TryParse(args.row["PeriodDate"]?.ToString(), out var date))
                    {
                        FilteredData = Calculator.GetSelectedData(args.column.ColumnName, date,
                            ExistingBlock.ParentBlock.OutputCaseView);
                    }
                    SessionBus.Publish(new ShowDataDialogEvent()
                    {
                        CaseView = FilteredData,
                        InvestigationId = InvestigationId,
                        Title = Data.TableName
                    });
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }
        
        /// <summary>
        /// Only cells in link columns open the dialog. Year, SubYear and PeriodDate cells do
        /// nothing.
        /// </summary>
        private void HandleOnLinkClicked(GridSelectionResult args)
        {
            try
            {
                if (args != null && ValidLinkColumns != null &&
                    ValidLinkColumns.Any(l => args.Column.ColumnName.Equals(l, StringComparison.OrdinalIgnoreCase)))
                {
                    HandleOnLinkClicked((args.Column, args.Row));
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }
        
        /// <summary>
        /// Selects cases by column alone, with no date. Unlike the cell handler, it publishes the
        /// dialog even when column or row is null.
        /// </summary>
        private void HandleOnRowHeaderLinkClicked((DataColumn column, DataRow row) args)
        {
            try
            {
                FilteredData = null;
                if (args.column != null && args.row != null)
                {
                    FilteredData = Calculator.GetSelectedData(args.column.ColumnName,
                        ExistingBlock.ParentBlock.OutputCaseView);
                }
                SessionBus.Publish(new ShowDataDialogEvent()
                {
                    CaseView = FilteredData,
                    InvestigationId = InvestigationId,
                    Title = Data.TableName
                });
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }
        
        /// <summary>
        /// Writes to the block only when its stored JSON is empty or differs from the current
        /// settings. This avoids redundant writes and publishes.
        /// </summary>
        private void UpdateBlockDisplaySettings()
        {
            try
            {
                if (DisplaySettings != null)
                {
                    var json = JsonSerializer.Serialize(DisplaySettings);
                    if (string.IsNullOrEmpty(ExistingBlock.DisplaySettings) ||
                        (ExistingBlock.DisplaySettings != null && !ExistingBlock.DisplaySettings.Equals(json)))
                    {
                        ExistingBlock.DisplaySettings = json;
                        // Before the first load completes, settings are stored on the block but
                        // not published.
                        if (Ready)
                        {
                            PublishDisplaySettings();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }
        
        /// <summary>
        /// Returns the enum names, which are the values the dashboard passes back as display types.
        /// </summary>
        public List<string> GetDashboardPanelDisplayTypes()
        {
            return new List<string>()
            {
                $"{CasesByCategoryOverTimeChartType.Grid}", 
                $"{CasesByCategoryOverTimeChartType.LineChart}",
                $"{CasesByCategoryOverTimeChartType.StackedBarChart}"
            };
        }

        public string GetCurrentDisplayType()
        {
            return $"{DisplaySettings.ChartType}";
        }

        /// <summary>
        /// Returns null when no settings have been set, for example after the JSON literal null was
        /// loaded.
        /// </summary>
        public string GetCurrentDisplaySettings()
        {
            if (DisplaySettings != null)
            {
                return JsonSerializer.Serialize(DisplaySettings);
            }

            return null;
        }
        
        /// <summary>
        /// On a dashboard the chart fills its container; elsewhere it has a fixed height.
        /// </summary>
        private string GetChartHeight()
        {
            return IsDisplayingOnDashboard ? "100%" : "550px";
        }

        /// <summary>
        /// Draws nothing until the block exists and the first load has set Ready.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ExistingBlock != null && Ready)
            {
                // The description and the pickers appear only in the normal block view, not on
                // dashboards or in export.
                if (!IsDisplayingOnDashboard && !IsExportMode)
                {
                    builder.OpenComponent<BlockDescription>(0);
                    builder.AddComponentParameter(1, "Description", ExistingBlock.Description);
                    builder.CloseComponent();
                    builder.OpenElement(3, "div");
                    builder.AddAttribute(4, "class", "tw-flex");
                    builder.OpenElement(5, "div");
                    builder.AddAttribute(6, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
                    builder.OpenElement(7, "select");
                    builder.AddAttribute(8, "value", DisplaySettings.ChartType);
                    builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnChartTypeChanged));
                    builder.AddAttribute(10, "class", "tw-h-10 tw-w-48 tw-text-primary tw-border-primary tw-border tw-rounded");
                    // Each option shares the same sequence numbers, which is how Blazor expects
                    // repeated content inside a loop.
                    foreach (var chart in SupportedCharts)
                    {
                        builder.OpenElement(11, "option");
                        builder.AddAttribute(12, "value", chart.Value);
                        builder.AddContent(13, chart.Key);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    // The sort direction picker applies only to the two chart types. The grid
                    // sorts itself.
                    if (DisplaySettings?.ChartType == CasesByCategoryOverTimeChartType.LineChart ||
                        DisplaySettings?.ChartType == CasesByCategoryOverTimeChartType.StackedBarChart)
                    {
                        builder.OpenElement(14, "select");
                        builder.AddAttribute(15, "value", DisplaySettings.IsAsc.ToString().ToLower());
                        builder.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnChartSortChanged));
                        builder.AddAttribute(17, "class", "tw-h-10 tw-w-48 tw-text-primary tw-border-primary tw-border tw-rounded");
                        builder.OpenElement(18, "option");
                        builder.AddAttribute(19, "value", "true");
                        builder.AddContent(20, "Ascending");
                        builder.CloseElement();
                        builder.OpenElement(22, "option");
                        builder.AddAttribute(23, "value", "false");
                        builder.AddContent(24, "Descending");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "tw-p-4 " + (IsDisplayingOnDashboard ? "tw-flex-1 tw-w-full tw-h-full" : " tw-w-full tw-h-96"));
                // A new Guid on each render, so the container's id changes every time.
                builder.AddAttribute(27, "id", $"block-display-{Guid.NewGuid()}");
                // Skipping the content while ResetChartUI is set lets the next render create a
                // fresh chart component.
                if (!ResetChartUI && Data != null)
                {
                    switch (DisplaySettings?.ChartType)
                    {
                        case CasesByCategoryOverTimeChartType.LineChart:
                        case CasesByCategoryOverTimeChartType.StackedBarChart:
                            if (Data != null && Data.Columns.Count > 0 && !string.IsNullOrEmpty(CategoryColumn) &&
                                ValueColumns != null && ValueColumns.Any())
                            {
                                builder.OpenComponent<MultiSeriesChart>(28);
                                builder.AddComponentParameter(29, "Data", Data);
                                builder.AddComponentParameter(30, "Height", GetChartHeight());
                                builder.AddComponentParameter(31, "SortColumnDescending", !DisplaySettings.IsAsc);
                                builder.AddComponentParameter(32, "CategoryColumnName", CategoryColumn);
                                builder.AddComponentParameter(33, "ValueColumnNames", ValueColumns);
                                builder.AddComponentParameter(34, "ChartType", ChartType);
                                builder.AddComponentParameter(35, "CategoryAxisRotation", (int?)-90);
                                builder.AddComponentParameter(36, "MinGridDistance", 5);
                                builder.AddComponentParameter(37, "ChartColors", Colors);
                                builder.AddComponentParameter(38, "ShowLegend", true);
                                builder.CloseComponent();
                            }
                            else if (!ValueColumns.Any())
                            {
                                builder.OpenComponent<GeneralErrorComponent>(39);
                                builder.AddComponentParameter(40, "IsWarning", true);
                                builder.AddComponentParameter(41, "AdditionalMessage", "No data to show, try adjusting Period or Max Time Period");
                                builder.CloseComponent();
                            }
                            else
                            {
                                builder.OpenComponent<GeneralErrorComponent>(42);
                                builder.AddComponentParameter(43, "AdditionalMessage", "Invalid Chart");
                                builder.CloseComponent();
                            }
                            break;
                        case CasesByCategoryOverTimeChartType.Grid:
                            builder.OpenComponent<SuperDataTableGrid>(44);
                            // The grid is given NewGridData, not the processed Data, so it shows
                            // every row and hides Year and SubYear.
                            builder.AddComponentParameter(45, "GridData", NewGridData);
                            builder.AddComponentParameter(46, "EnableSearch", true);
                            builder.AddComponentParameter(47, "EnableSort", true);
                            builder.AddComponentParameter(48, "EnableFooter", true);
                            builder.AddComponentParameter(49, "SelectionMode", GridSelectionMode.Cell);
                            builder.AddComponentParameter(50, "OnDataSelected",
                                EventCallback.Factory.Create<GridSelectionResult>(this, new Action<GridSelectionResult>(HandleOnLinkClicked)));
                            builder.CloseComponent();
                            break;
                    }
                }
                builder.CloseElement();
            }
        }

    }
}
