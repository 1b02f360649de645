/*
 * Shows a calculator block's value-over-time output as a sortable grid, a bar chart or a line
 * chart, and stores the chosen view in the block's display settings as JSON. On first render the
 * table is loaded off the UI thread, then Ready is set, and only after that does the render tree
 * draw anything. Each later execution of the block reloads the table through the ExecutedEvent
 * subscription, which is made in OnInitialized and removed in Dispose. Settings come from the
 * dashboard selector's JSON on a dashboard, otherwise from the block, with grid defaults when
 * empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.DotNet.Extensions;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Project;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Studio.Bpmn;
using valdetor.SuperCharts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.Advanced.ValueOverTime
{
    public class CalculatorValueOverTimeDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        private CalculatorValueOverTime Calculator { get; set; }

        private ValueOverTimeFormatter GridFormatter { get; set; }

        private CalculatorValueOverTimeDisplaySettings DisplaySettings { get; set; }

        public bool Ready { get; private set; }

        public DataTable Data { get; private set; }

        /// <summary>
        /// Table as loaded by SetData; a chart-type change copies it back into Data.
        /// </summary>
        public DataTable OriginalData { get; private set; }

        /// <summary>
        /// Every table column except Year and SubYear, filled by SetValidColumns.
        /// </summary>
        private List<string> ValidColumns { get; set; }

        public List<string> ValidLinkColumns { get; private set; }

        /// <summary>
        /// Kind of chart passed to the multi-series chart; SetChartType sets it only for bar or
        /// line, so while the grid is shown it keeps its last value.
        /// </summary>
        private ValdetorChartType ChartType { get; set; }

        public Dictionary<string, ValueOverTimeChartType> SupportedCharts { get; private set; }

        /// <summary>
        /// Name of the table's first column, used as the chart's category axis.
        /// </summary>
        public string CategoryColumn { get; private set; }

        public List<string> ValueColumns { get; private set; }

        /// <summary>
        /// While true, the render tree leaves out the grid or chart, so switching it on around a
        /// render makes the view be rebuilt.
        /// </summary>
        public bool ResetChartUI { get; private set; }

        private bool FilteredDataDialogVisible { get; set; }

        protected override void OnInitialized() {
            try {
                GridFormatter = new ValueOverTimeFormatter();
                DisplaySettings = new CalculatorValueOverTimeDisplaySettings();
                SetSupportedChartType();
                if (ExistingBlock != null) {
                    // Without this subscription the view would keep showing the table from its
                    // first load after the block runs again.
                    ExistingBlock.ExecutedEvent += HandleOnBlockExecuted;
                }
            }
            catch (Exception ex) {
                RaiseException(ex);
            }
        }

        public void Dispose() {
            if (ExistingBlock != null) {
                ExistingBlock.ExecutedEvent -= HandleOnBlockExecuted;
            }
        }

        /// <summary>
        /// Runs after each block execution to reload the table and keep the user's chosen chart
        /// type.
        /// </summary>
        private void HandleOnBlockExecuted(BaseBlock block) {
            try {
                // The block's settings are cleared next, so off the dashboard SetData falls back
                // to defaults (grid, first column ascending); the chart type is saved here and put
                // back, so only the sort is reset.
                var currentChartType = DisplaySettings.ChartType;
                ResetDisplaySettings(block);
                SetData();
                DisplaySettings.ChartType = currentChartType;
                SetChartType();
                // The block's settings were just emptied, so this writes the rebuilt JSON to the
                // block and publishes it if Ready is true.
                UpdateBlockDisplaySettings();
            }
            catch (Exception ex) {
                RaiseException(ex);
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender) {
            try {
                if (firstRender) {
                    // Loading runs on a pool thread, and its errors are raised inside the lambda,
                    // so Ready is still set afterwards.
                    await Task.Run(() => {
                        try {
                            if (ExistingBlock != null) {
                                SetData();
                                SetChartType();
                            }
                        }
                        catch (Exception ex) {
                            RaiseException(ex);
                        }
                    });

                    Ready = true;
                    // The short delay yields once before the re-render that first shows the
                    // content.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex) {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Order matters: SetValueColumnNames needs ValidColumns and CategoryColumn, so both are
        /// set first. Display settings are read last, so the defaults can sort on the loaded
        /// table's first column.
        /// </summary>
        private void SetData() {
            try {
                var block = ExistingBlock as CalculatorBlock;
                Calculator = block.Calculator;
                var outputData = block?.OutputData as OutputValueOverTime;
                Data = outputData.GetFirstTable();
                OriginalData = outputData.GetFirstTable();
                SetValidColumns();
                SetCategoryColumnName();
                SetValueColumnNames();
                if (IsDisplayingOnDashboard) {
                    SetDisplaySettings(FullCalculatorSelector.JsonText);
                } else {
                    SetDisplaySettings(ExistingBlock?.DisplaySettings);
                }
            }
            catch (Exception ex) {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Worked example: for columns PeriodDate, Year, SubYear and Sales, ValidColumns is
        /// PeriodDate and Sales, and ValidLinkColumns is just Sales.
        /// </summary>
        private void SetValidColumns() {
            ValidColumns = new List<string>();
            ValidLinkColumns = new List<string>();
            if (Data != null && Data.Columns.Count > 0) {
                foreach (DataColumn column in Data.Columns) {
                    if (column.ColumnName.Equals("Year") == false && column.ColumnName.Equals("SubYear") == false) {
                        ValidColumns.Add(column.ColumnName);
                        if (column.ColumnName.Equals("PeriodDate") == false) {
                            ValidLinkColumns.Add(column.ColumnName);
                        }
                    }
                }
            }
        }

        private void SetSupportedChartType() {
            SupportedCharts = new Dictionary<string, ValueOverTimeChartType>();
            SupportedCharts.Add("Grid", ValueOverTimeChartType.Grid);
            SupportedCharts.Add("Line Chart", ValueOverTimeChartType.LineChart);
            SupportedCharts.Add("Bar Chart", ValueOverTimeChartType.BarChart);
        }

        /// <summary>
        /// When Data is null or has no columns, CategoryColumn keeps its previous value.
        /// </summary>
        private void SetCategoryColumnName() {
            if (Data != null && Data.Columns.Count > 0) {
                CategoryColumn = Data.Columns[0].ColumnName;
            }
        }

        /// <summary>
        /// Keeps the valid columns other than the category. In the PeriodDate, Year, SubYear, Sales
        /// example the category is PeriodDate, so the only value column is Sales. With no table the
        /// list is left as it was.
        /// </summary>
        private void SetValueColumnNames() {
            if (Data != null && Data.Columns.Count > 0) {
                ValueColumns = new List<string>();
                foreach (DataColumn column in Data.Columns) {
                    if (column.ColumnName.Equals(CategoryColumn) == false && ValidColumns.Contains(column.ColumnName)) {
                        ValueColumns.Add(column.ColumnName);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the view's chart type to the chart component's type. Grid matches no case and
        /// leaves ChartType unchanged.
        /// </summary>
        private void SetChartType() {
            try {
                if (DisplaySettings != null) {
                    switch (DisplaySettings.ChartType) {
                        case ValueOverTimeChartType.BarChart: {
                            ChartType = ValdetorChartType.Bar;
                            break;
                        }
                    
                        case ValueOverTimeChartType.LineChart: {
                            ChartType = ValdetorChartType.Line;
                            break;
                        }
                    }
                } else {
                    RaiseError("Error determining chart type. Cannot load dispaly setting.");
                }
            }
            catch (Exception ex) {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Null or empty JSON gives grid defaults; otherwise the JSON replaces DisplaySettings, and
        /// a parse failure is raised and the old settings are kept.
        /// </summary>
        private void SetDisplaySettings(string jsonSettings) {
            try {
                if (string.IsNullOrEmpty(jsonSettings)) {
                    SetDefaultDisplaySettings();
                } else {
                    DisplaySettings =
                                    JsonSerializer.Deserialize<CalculatorValueOverTimeDisplaySettings>(jsonSettings);
                }
            }
            catch (Exception ex) {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Needs both a table with columns and settings, or it does nothing.
        /// </summary>
        private void SetDefaultSort() {
            if (Data != null && Data.Columns.Count > 0 && DisplaySettings != null) {
                DisplaySettings.SortedColumn = Data.Columns[0].ColumnName;
                DisplaySettings.IsAsc = true;
            }
        }

        private void SetDefaultDisplaySettings() {
            DisplaySettings = new CalculatorValueOverTimeDisplaySettings();
            DisplaySettings.ChartType = ValueOverTimeChartType.Grid;
            SetDefaultSort();
        }

        private void HandleOnLinkClicked((DataColumn column, DataRow row) args) {
        }

        /// <summary>
        /// Only the text "true" or "false" (any case) changes the sort; other values are ignored.
        /// </summary>
        private async Task HandleOnChartSortChanged(ChangeEventArgs args) {
            try {
                var outcome = bool.TryParse(args?.Value?.ToString(), out var isAsc);
                if (outcome) {
                    DisplaySettings.IsAsc = isAsc;
                    UpdateBlockDisplaySettings();
                    // The chart is dropped from one render and comes back when the handler
                    // finishes, so it is drawn again in the new order.
                    ResetChartUI = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    ResetChartUI = false;
                }
            }
            catch (Exception ex) {
                RaiseException(ex);
            }
        }

        private async Task HandleOnChartTypeChanged(ChangeEventArgs args) {
            try {
                // Option values render as the enum member name, such as BarChart, which
                // Enum.TryParse turns back into the member.
                var outcome = Enum.TryParse(typeof(ValueOverTimeChartType), args.Value?.ToString(), out var chartType);
                if (outcome) {
                    // Switching chart type restores the loaded table and resets the sort to the
                    // first column ascending.
                    Data = OriginalData;
                    DisplaySettings.ChartType = (ValueOverTimeChartType)chartType;
                    SetDefaultSort();
                    SetChartType();
                    UpdateBlockDisplaySettings();
                    ResetChartUI = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                    ResetChartUI = false;
                }
            }
            catch (Exception ex) {
                RaiseException(ex);
            }
        }

        private void UpdateBlockDisplaySettings() {
            try {
                if (DisplaySettings != null) {
                    var settings = JsonSerializer.Serialize(DisplaySettings);
                    // The block is written only when its settings are empty or differ, so settings
                    // that have not changed are never written or published again.
                    if (string.IsNullOrEmpty(ExistingBlock.DisplaySettings) || (ExistingBlock.DisplaySettings != null && ExistingBlock.DisplaySettings.Equals(settings) == false)) {
                        ExistingBlock.DisplaySettings = settings;
                        // Before the first load finishes, settings are written to the block
                        // without being published.
                        if (Ready) {
                            PublishDisplaySettings();
                        }
                    }
                }
            }
            catch (Exception ex) {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// An empty string makes the next SetData use default settings when the view is not on a
        /// dashboard.
        /// </summary>
        private void ResetDisplaySettings(BaseBlock block) {
            try {
                if (block != null) {
                    block.DisplaySettings = string.Empty;
                }
            }
            catch (Exception ex) {
                RaiseException(ex);
            }
        }

        // ICalculatorDashboardPanel
        public List<string> GetDashboardPanelDisplayTypes() {
            // Names match the enum members, as the string interpolation gives the member name.
            return new List<string> { $"{ValueOverTimeChartType.Grid}", $"{ValueOverTimeChartType.BarChart}", $"{ValueOverTimeChartType.LineChart}" };
        }

        public string GetCurrentDisplayType() {
            // Gives an empty string when no settings exist.
            return $"{DisplaySettings?.ChartType}";
        }

        public string GetCurrentDisplaySettings() {
            if (DisplaySettings != null) {
                return JsonSerializer.Serialize(DisplaySettings);
            }
            return null;
        }

        /// <summary>
        /// On a dashboard the view fills its panel; elsewhere it has a fixed height.
        /// </summary>
        public string GetGridHeight() {
            if (IsDisplayingOnDashboard == false) {
                return "tw-h-96";
            } else {
                return "tw-h-full tw-flex-1";
            }
        }

        // Razor layout
        protected override void BuildRenderTree(RenderTreeBuilder __builder) {
            // Nothing is drawn until OnAfterRenderAsync has loaded the data and set Ready.
            if (ExistingBlock != null && Ready == true)
            {
                if (IsDisplayingOnDashboard == false) {
                    __builder.OpenComponent<valdetor.BlockViews.BlockDescription>(0);
                    __builder.AddComponentParameter(1, "Description", ExistingBlock.Description);
                    __builder.CloseComponent();
                }

                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "tw-flex tw-flex-col tw-space-y-4 tw-h-full tw-w-full tw-p-4");
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
                // The chart-type selector is left out on dashboards and in export mode, so the
                // view cannot be changed there.
                if (IsDisplayingOnDashboard == false && IsExportMode == false) {
                    __builder.OpenElement(6, "select");
                    __builder.AddAttribute(7, "value", DisplaySettings.ChartType);
                    __builder.AddAttribute(8, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, this.HandleOnChartTypeChanged));
                    __builder.AddAttribute(9, "class", "tw-h-10 tw-w-48 tw-text-primary tw-border-primary tw-border tw-rounded");
                    foreach (var chart in SupportedCharts) {
                        __builder.OpenElement(10, "option");
                        __builder.AddAttribute(11, "value", chart.Value);
                        __builder.AddContent(12, chart.Key);
                        __builder.CloseElement();
                    }

                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(13, "\r\n        ");
                __builder.OpenElement(14, "div");
                __builder.AddAttribute(15, "class", GetGridHeight());
                // A new Guid is made each render, so this element's id changes every time it is
                // drawn.
                __builder.AddAttribute(16, "id", $"block-display-{Guid.NewGuid()}");
                // The content is left out while ResetChartUI is set, which forces the grid or
                // chart to be created again.
                if (ResetChartUI == false && Data != null) {
                    switch (DisplaySettings?.ChartType) {
                        case ValueOverTimeChartType.Grid: {
                            __builder.OpenComponent<valdetor.Super.Components.Grid.SuperDataTable.SuperDataTableGrid>(30);
                            __builder.AddComponentParameter(31, "GridData", Data);
                            __builder.AddComponentParameter(32, "EnableSearch", true);
                            __builder.AddComponentParameter(33, "EnableSort", true);
                            __builder.AddComponentParameter(34, "EnableFooter", true);
                            __builder.CloseComponent();
                            break;
                        }
                    
                        case ValueOverTimeChartType.BarChart:
                        case ValueOverTimeChartType.LineChart: {
                            // A chart needs a category column and at least one value column;
                            // otherwise an error panel reading "Invalid Chart" is shown.
                            if (Data != null && Data.Columns.Count > 0 && string.IsNullOrEmpty(CategoryColumn) == false && ValueColumns != null && ValueColumns.Any()) {
                                __builder.OpenComponent<valdetor.SuperCharts.MultiSeriesChart>(17);
                                __builder.AddComponentParameter(18, "Data", Data);
                                __builder.AddComponentParameter(19, "Height", "100%");
                                // The chart takes a descending flag, so the stored ascending
                                // setting is negated.
                                __builder.AddComponentParameter(20, "SortColumnDescending", !DisplaySettings.IsAsc);
                                __builder.AddComponentParameter(21, "CategoryColumnName", CategoryColumn);
                                __builder.AddComponentParameter(22, "ValueColumnNames", ValueColumns);
                                __builder.AddComponentParameter(23, "ChartType", ChartType);
                                __builder.AddComponentParameter(24, "CategoryAxisRotation", -90);
                                __builder.AddComponentParameter(25, "MinGridDistance", 5);
                                __builder.AddComponentParameter(26, "ChartColors", Colors);
                                __builder.AddComponentParameter(27, "ShowLegend", true);
                                __builder.CloseComponent();
                            } else {
                                __builder.OpenComponent<valdetor.Studio.Blazor.SimpleComponents.Error.GeneralErrorComponent>(28);
                                __builder.AddComponentParameter(29, "AdditionalMessage", "Invalid Chart");
                                __builder.CloseComponent();
                            }
                            break;
                        }
                    }
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
    }
}
