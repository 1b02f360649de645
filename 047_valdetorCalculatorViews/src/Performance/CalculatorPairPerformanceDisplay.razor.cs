/*
 * Shows a calculator block's pair performance output as a heatmap, a matrix grid or a flat grid,
 * and opens the cases behind a clicked cell in a dialog. On first render it subscribes to the
 * block's executed event and reads saved display settings, from the dashboard selector's JSON or
 * from the block. It then builds the grid and matrix tables in SetData and sets the column
 * formatters last, because they depend on both. The display type, format and statistic change
 * handlers each rebuild the settings object, store it on the block as JSON and rerender; only the
 * statistic change rebuilds the tables. Heatmap and grid clicks funnel into one tuple handler,
 * which picks the case view column by display type and publishes a dialog event on the session
 * bus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using valdetor.AMCharts.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Discovery;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.Studio.Types;
using valdetor.SuperCharts;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types.Formatters;
using valdetor.Engine.SuperMath;

namespace valdetor.CalculatorViews.Performance
{
    public partial class CalculatorPairPerformanceDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        /// <summary>
        /// Taken from the block in SetData; its CasePercentThreshold is passed to the matrix table
        /// builder.
        /// </summary>
        public CalculatorPairPerformance Calculator { get; set; }

        /// <summary>
        /// Null when the block's output is not a PairPerformanceOutput, in which case SetData sets
        /// NoData and stops.
        /// </summary>
        public PairPerformanceOutput Output { get; set; }

        /// <summary>
        /// First table of the output; its TableName becomes the title of the case dialog.
        /// </summary>
        public DataTable Data { get; private set; }

        /// <summary>
        /// Holds each StatisticsCalculationType except Error and None; the grid view gets one
        /// "{type} Duration" formatter per entry.
        /// </summary>
        public List<StatisticsCalculationType> ValidHeatMapValueColumns { get; private set; }

        /// <summary>
        /// A copy of Data without the "Activity Pair" column and with its columns reordered; its
        /// first two columns are the link columns.
        /// </summary>
        public DataTable GridData { get; set; }

        public List<string> LinkColumn { get; private set; }

        public List<string> DisplayedColumns { get; private set; }

        /// <summary>
        /// Case view behind the most recently clicked cell, sent with the dialog event.
        /// </summary>
        public SuperCaseView FilteredData { get; private set; }

        public bool IsLoading { get; private set; }

        /// <summary>
        /// Becomes true only after the first-render load; until then UpdateBlockDisplaySettings
        /// stores settings but does not publish them.
        /// </summary>
        public bool Ready { get; private set; }

        private List<SuperDataTableLinkColumnStyle> ValidLinkColumns { get; set; }

        private GridSortResult SortOption { get; set; }

        public DisplayFormat SelectedTimeSpanFormat { get; private set; }

        private List<SuperDataTableColumnFormatter> Formatters { get; set; }

        /// <summary>
        /// The switch statements handle "heatmap", "matrixgrid" and "grid"; any other value gets no
        /// formatters and no click handling.
        /// </summary>
        public string CurrentDisplay { get; set; }

        public StatisticsCalculationType CalculationType { get; private set; }

        public string MinColor { get; set; }

        public string MaxColor { get; set; }

        /// <summary>
        /// Set true and then false around each change, with a render after each step.
        /// </summary>
        public bool Reset { get; private set; }

        public CalculatorPairPerformanceDisplaySettings DisplaySettings { get; private set; }

        /// <summary>
        /// Built from the block's OutputCaseView for the chosen statistic; the matrix click handler
        /// reads companion "&lt;column&gt;_CaseView" columns from its rows.
        /// </summary>
        public DataTable MatrixData { get; private set; }

        public List<string> XListColumnNames { get; private set; }

        public List<string> YListColumnNames { get; private set; }

        public List<string> HiddenMatrixColumns { get; private set; }

        /// <summary>
        /// Set by SetData or GenerateMatrixGrid when there is no output, no case view or no rows.
        /// </summary>
        public bool NoData { get; private set; }

        /// <summary>
        /// Override the OnInitialized
        /// </summary>
        protected override void OnInitialized()
        {
            // Stays true until the first-render load in OnAfterRenderAsync completes.
            IsLoading = true;
            DisplayedColumns = new List<string>();
            Formatters = new List<SuperDataTableColumnFormatter>();
            MinColor = "#fffa76";
            MaxColor = "#fe141a";
            // Filled later by SetValidHeatMapValueColumns, once the first render has a block.
            ValidHeatMapValueColumns = new List<StatisticsCalculationType>();
        }

        /// <summary>
        /// Sets up valid Heatmap column types for calculation
        /// </summary>
        private void SetValidHeatMapValueColumns()
        {
            if (ValidHeatMapValueColumns == null)
            {
                ValidHeatMapValueColumns = new List<StatisticsCalculationType>();
            }

            // Walks every declared enum value and adds each one to the existing list without
            // clearing it; this method is called once, on first render.
            foreach (StatisticsCalculationType type in Enum.GetValues(typeof(StatisticsCalculationType)))
            {
                if (type != StatisticsCalculationType.Error && type != StatisticsCalculationType.None)
                {
                    ValidHeatMapValueColumns.Add(type);
                }
            }
        }

        /// <summary>
        /// Override the OnAfterRender
        /// </summary>
        /// <param name="firstRender"></param>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs only on the first render and only when a block is attached; later renders do
            // nothing here.
            if (firstRender && ExistingBlock != null)
            {
                // The one-millisecond delay yields so the Reset render queued by StateHasChanged
                // can run before the loading work starts.
                Reset = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // Subscription, settings parsing and table building run in Task.Run; exceptions
                // are caught inside, so the flags below are still set after a failure.
                await Task.Run(() =>
                {
                    try
                    {
                        // From now on each block execution reruns SetData; Dispose removes this
                        // handler.
                        ExistingBlock.ExecutedEvent += OnBlockExecuted;

                        SetValidHeatMapValueColumns();

                        // On a dashboard the settings come from the selector's JSON, otherwise
                        // from the block's saved settings.
                        if (IsDisplayingOnDashboard)
                        {
                            SetDisplaySettings(FullCalculatorSelector.JsonText);
                        }
                        else
                        {
                            SetDisplaySettings(ExistingBlock?.DisplaySettings);
                        }

                        SetData();
                        // Formatters depend on CurrentDisplay and, for the matrix grid, on the
                        // MatrixData that SetData builds, so this call comes after both.
                        SetFormatters();
                    }
                    catch (Exception exp)
                    {
                        RaiseException(exp);
                    }
                });

                // Reached even when the load above threw, because the exception was reported
                // inside the task.
                IsLoading = false;
                Ready = true;

                Reset = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Only the tables are rebuilt here; this handler calls neither SetFormatters nor
        /// StateHasChanged.
        /// </summary>
        private void OnBlockExecuted(BaseBlock block)
        {
            SetData();
        }

        /// <summary>
        /// Unsubscribing stops the block from calling into this component after it is removed.
        /// </summary>
        public void Dispose()
        {
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }

        /// <summary>
        /// Set the diplay setttings
        /// </summary>
        /// <param name="jsonSettings"></param>
        private void SetDisplaySettings(string jsonSettings)
        {
            // Null or empty JSON skips deserialization and falls through to the heatmap, Sum and
            // TimeAuto defaults.
            if (!string.IsNullOrEmpty(jsonSettings))
            {
                // The JSON literal null deserializes to null and also reaches the defaults;
                // malformed JSON throws, and the caller's catch reports it.
                DisplaySettings = JsonSerializer.Deserialize<CalculatorPairPerformanceDisplaySettings>(jsonSettings);
                if (DisplaySettings != null)
                {
                    CurrentDisplay = DisplaySettings.DisplayType;
                    // Saved settings that lack a statistic or a format fall back to Sum and
                    // TimeAuto.
                    CalculationType = DisplaySettings.CalculationType ?? StatisticsCalculationType.Sum;
                    SelectedTimeSpanFormat = DisplaySettings.Format ?? DisplayFormat.TimeAuto;
                    return;
                }
            }

            // The default object carries only the display type; the statistic and format live in
            // the fields until a change handler builds a full settings object.
            DisplaySettings = new CalculatorPairPerformanceDisplaySettings()
            {
                DisplayType = "heatmap"
            };

            CurrentDisplay = DisplaySettings.DisplayType;
            CalculationType = StatisticsCalculationType.Sum;
            SelectedTimeSpanFormat = DisplayFormat.TimeAuto;
        }

        /// <summary>
        /// Set data
        /// </summary>
        private void SetData()
        {
            try
            {
                // Cleared on every call, so a later successful run removes an earlier no-data
                // state.
                NoData = false;

                // Calculator is read first because GenerateMatrixGrid below uses its
                // CasePercentThreshold.
                Calculator = (this.ExistingBlock as CalculatorBlock).Calculator;

                Output = (this.ExistingBlock as CalculatorBlock)?.OutputData as PairPerformanceOutput;

                if (Output == null)
                {
                    NoData = true;
                    return;
                }

                // The matrix is rebuilt before the Data checks, so it refreshes even when the
                // first table is missing or empty; GenerateMatrixGrid can also set NoData while
                // Data has rows.
                Data = Output.GetFirstTable();
                // Passing CalculationType here is why the statistic change handler reruns SetData.
                GenerateMatrixGrid(this.ExistingBlock.OutputCaseView, CalculationType);

                if (Data == null)
                {
                    NoData = true;
                    return;
                }

                // A table with zero rows counts as no data, and the grid, links and sort are left
                // as they were.
                if (Data.Rows.Count < 1)
                {
                    NoData = true;
                    return;
                }

                try
                {
                    GridData = FormatToGridData(Data, "Activity Pair");
                    // Names missing from the table are skipped, and unlisted columns keep their
                    // relative order after the listed ones.
                    var preferredOrder = new List<string> { "Activity1", "Activity2", "Count",  "CaseCount", "CasePercent",  "Mean Duration", "Median Duration", "Max Duration", "Sum Duration", "Stdev Duration" , "CaseView"};
                    GridData = SetColumnsOrder(GridData, preferredOrder);
                }
                catch (Exception exp)
                {
                    // Both tables are cleared so the views do not keep showing the previous result
                    // after a failure.
                    GridData = null;
                    Data = null;
                    RaiseException(exp);
                    return;
                }

                // After reordering these are Activity1 and Activity2 when both columns exist.
                LinkColumn = new List<string>() { GridData.Columns[0].ColumnName, GridData.Columns[1].ColumnName };
                // Depends on GridData having a "Count" column, so it must follow the formatting
                // above.
                SortOption = SetSortOption();
                // Uses CurrentDisplay at the moment of the call; only the grid view gets link
                // styles.
                SetLinkStyle();
            }
            catch (Exception exp)
            {
                RaiseException(exp);
            }
        }

        /// <summary>
        /// Generates a Matrix Table with consistent Activity Column at the end
        /// </summary>
        /// <param name="outputCaseView"></param>
        /// <param name="statisticsCalculationType"></param>
        private void GenerateMatrixGrid(SuperCaseView outputCaseView, StatisticsCalculationType statisticsCalculationType)
        {
            // A null or empty case view sets NoData and returns before the assignments, so
            // MatrixData and both axis lists keep their previous values.
            if (outputCaseView == null)
            {
                NoData = true;
                return;
            }
            if (outputCaseView.Rows.Count < 1)
            {
                NoData = true;
                return;
            }
            // The matrix is recomputed for the given statistic, and the calculator's case percent
            // threshold is passed to it.
            MatrixData = CalculatorPairPerformance.CreateMatrixTable(outputCaseView, statisticsCalculationType, Calculator.CasePercentThreshold);

            // The lists are recreated even when MatrixData is null, which leaves both axes empty.
            XListColumnNames = new List<string>();
            YListColumnNames = new List<string>();
            // The Y axis takes each non-empty Activity value in row order, while the X axis takes
            // the visible value columns in column order.
            if (MatrixData != null)
            {
                // Add all column names except hidden columns, any columns ending in "_count" and the "Activity"  column
                foreach (DataColumn col in MatrixData.Columns)
                {
                    // A column is skipped when its ExtendedProperties contain the "Hidden" key,
                    // whatever the key's value.
                    if (!col.ExtendedProperties.ContainsKey("Hidden") && !col.ColumnName.EndsWith("_count", StringComparison.OrdinalIgnoreCase) && col.ColumnName != "Activity")
                    {
                        XListColumnNames.Add(col.ColumnName);
                    }
                }

                // Prepare Y Axis mathcing Activity
                YListColumnNames = MatrixData.AsEnumerable()
                    .Select(x => x.Field<string>("Activity") ?? "")
                    .Where(n => n.Length > 0)
                    .ToList();
            }
        }

        /// <summary>
        /// Handles the OnChange event for the DisplayTypeCombo
        /// </summary>
        /// <param name="args"></param>
        public async Task HandleChangeDisplayType(ChangeEventArgs args)
        {
            // The same Reset, delay and render sequence wraps each display change.
            Reset = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // args.Value is formatted into a string, so a null value becomes an empty display
            // type, which no switch case matches.
            CurrentDisplay = $"{args.Value}";
            // The settings carry all three choices so the stored JSON restores the whole view.
            DisplaySettings = new CalculatorPairPerformanceDisplaySettings()
            {
                DisplayType = CurrentDisplay,
                CalculationType = CalculationType,
                Format= SelectedTimeSpanFormat
            };
            // Only the settings and formatters change; the tables do not depend on the display
            // type and are not rebuilt.
            UpdateBlockDisplaySettings();
            SetFormatters();

            Reset = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Handles the OnChange event for the FormatCombo
        /// </summary>
        /// <param name="args"></param>
        public async Task HandleChangeFormat(ChangeEventArgs args)
        {
            Reset = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // Enum.Parse throws for a name that is not a DisplayFormat member; there is no catch
            // in this handler.
            SelectedTimeSpanFormat = Enum.Parse<DisplayFormat>($"{args.Value}");
            DisplaySettings = new CalculatorPairPerformanceDisplaySettings()
            {
                DisplayType = CurrentDisplay,
                CalculationType = CalculationType,
                Format = SelectedTimeSpanFormat
            };
            UpdateBlockDisplaySettings();
            SetFormatters();

            Reset = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Handles the on the change event for the Value Column(Statistics Calculation Type)
        /// </summary>
        /// <param name="args"></param>
        public async Task HandleChangeValueColumn(ChangeEventArgs args)
        {
            // Null arguments and values that TryParse rejects return without changing anything.
            if (args == null || args.Value == null) return;
            // TryParse also accepts numeric strings; for example "Sum" parses to
            // StatisticsCalculationType.Sum.
            if (Enum.TryParse<StatisticsCalculationType>(args.Value.ToString(), out var result))
            {
                CalculationType = result;
                DisplaySettings = new CalculatorPairPerformanceDisplaySettings()
                {
                    DisplayType = CurrentDisplay,
                    CalculationType = CalculationType,
                    Format = SelectedTimeSpanFormat
                };
                // The tables are rebuilt before the settings are stored, because the matrix values
                // depend on the new statistic.
                SetData();
                UpdateBlockDisplaySettings();

                // Here the Reset toggle comes after the data work rather than before it.
                Reset = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                Reset = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Updates the formatters for the data
        /// </summary>
        private void SetFormatters()
        {
            // A fresh list each time, so formatters from a previous display type do not carry
            // over.
            Formatters = new List<SuperDataTableColumnFormatter>();
            switch (CurrentDisplay)
            {
                // The heatmap view gets no column formatters.
                case "heatmap":
                    break;
                case "matrixgrid":
                    // The matrix has one column per activity, so each Activity row name becomes
                    // the name of a formatted column; for example, an activity "Review" formats
                    // column "Review".
                    if (MatrixData != null)
                    {
                        foreach (var activityName in MatrixData.AsEnumerable()
                            .Select(x => x.Field<string>("Activity")).ToList())
                        {
                            Formatters.Add(
                                new SuperDataTableColumnFormatter()
                                {
                                    ColumnName = activityName,
                                    Format = SelectedTimeSpanFormat
                                }
                            );
                        }
                    }
                    break;

                case "grid":
                    // Column names are built from the enum names; for example, Sum gives "Sum
                    // Duration", matching a name in SetData's preferred order.
                    foreach (var type in ValidHeatMapValueColumns)
                    {
                        Formatters.Add(
                            new SuperDataTableColumnFormatter()
                            {
                                ColumnName = $"{type} Duration",
                                Format = SelectedTimeSpanFormat
                            }
                        );
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Formats the calculator output data to grid data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private DataTable FormatToGridData(DataTable data, string removeColumnName = null)
        {
            if (data != null)
            {
                // Copy duplicates the schema and rows, so removing a column here leaves Data
                // untouched.
                DataTable table = data.Copy();
                if (table.Columns.Count > 0)
                {
                    if (removeColumnName != null)
                    {
                        if (table.Columns.Contains(removeColumnName))
                        {
                            var col = table.Columns[removeColumnName];
                            // CanRemove is false for a column that takes part in a constraint,
                            // relation or expression; such a column stays in the table.
                            if (table.Columns.CanRemove(col)) table.Columns.Remove(col);
                        }
                    }
                }

                return table;
            }
            // A null input gives an empty table rather than null.
            return new DataTable();
        }

        /// <summary>
        /// Sets the column order on the DataTable.
        /// </summary>
        /// <param name="columns"></param>
        /// <returns></returns>
        public DataTable SetColumnsOrder(DataTable table, List<string> columnNames)
        {
            // Changes the given table in place and returns it; for example, [A, Count, Activity1]
            // with order [Activity1, Activity2, Count] becomes [Activity1, A, Count], skips
            // Activity2, then ends as [Activity1, Count, A].
            int columnIndex = 0;
            // Iterate over each column in the preferred order
            foreach (var columnName in columnNames)
            {
                if (table.Columns.Contains(columnName))
                {
                    table.Columns[columnName].SetOrdinal(columnIndex);
                    columnIndex++;
                }
            }
            return table;
        }

        /// <summary>
        /// Sets the Sort Option
        /// </summary>
        /// <returns></returns>
        private GridSortResult SetSortOption()
        {
            var result = new GridSortResult();
            // Columns["Count"] yields null when the table has no "Count" column.
            result.Column = GridData.Columns["Count"];
            result.SortOrder = GridSortOrder.Descending;
            return result;
        }

        /// <summary>
        /// Event callback for when a column link is clicked for grid and heatmap
        /// </summary>
        /// <param name="args"></param>
        private void HandleOnLinkClicked((DataColumn, DataRow) args)
        {
            try
            {
                // The display type decides which row column holds the clicked cell's cases.
                switch (CurrentDisplay)
                {
                    case "grid":
                        if (args.Item2 != null && args.Item1 != null)
                        {
                            // In the grid, every row carries its cases in one "CaseView" column,
                            // whichever link was clicked.
                            FilteredData = args.Item2.Field<SuperCaseView>("CaseView");
                        }
                        break;
                    case "matrixgrid":
                        // Clicks on the Activity column leave FilteredData unchanged.
                        if (args.Item2 != null && args.Item1 != null && !string.Equals("activity", args.Item1.ColumnName, StringComparison.OrdinalIgnoreCase))
                        {
                            string columnName = args.Item1.ColumnName;
                            // A count column maps to its case view column; for example,
                            // "Review_count" becomes "Review", and "Review_CaseView" is read.
                            if (columnName.EndsWith("_Count", StringComparison.OrdinalIgnoreCase))
                            {
                                columnName = columnName.Replace("_Count", string.Empty, StringComparison.OrdinalIgnoreCase);
                            }
                            FilteredData = args.Item2.Field<SuperCaseView>($"{columnName}_CaseView");
                        }
                        break;
                    case "heatmap":
                        if (args.Item2 != null && args.Item1 != null)
                        {
                            // Heatmap cells map straight to "<column>_CaseView" on the clicked
                            // row.
                            FilteredData = args.Item2.Field<SuperCaseView>($"{args.Item1.ColumnName}_CaseView");
                        }
                        break;
                    default:
                        break;
                }

                // The dialog is titled with the output table's name and tagged with the current
                // investigation.
                SessionBus.Publish(new ShowDataDialogEvent() { CaseView = FilteredData, InvestigationId = this.InvestigationId, Title = Data.TableName });
            }
            catch (Exception exp)
            {
                RaiseException(exp);
            }
        }

        /// <summary>
        /// Sets the Link Style
        /// </summary>
        private void SetLinkStyle()
        {
            // Recreated on each call; displays other than grid end up with an empty list.
            ValidLinkColumns = new List<SuperDataTableLinkColumnStyle>();
            if (CurrentDisplay == "grid" && GridData != null && GridData.Columns.Count > 0)
            {
                // Styles the same first two columns that LinkColumn names.
                ValidLinkColumns.Add( new SuperDataTableLinkColumnStyle()
                    {
                        ColumnName = GridData.Columns[0].ColumnName,
                        StlyeCSS = "tw-underline tw-cursor-pointer"
                    }
                );
                ValidLinkColumns.Add(new SuperDataTableLinkColumnStyle()
                    {
                        ColumnName = GridData.Columns[1].ColumnName,
                        StlyeCSS = "tw-underline tw-cursor-pointer"
                    }
                );
            }
        }

        /// <summary>
        /// Handles the event when a heat map item is clicked
        /// </summary>
        /// <param name="result"></param>
        private void HandleHeatItemClicked(ValdetorHeatMapItem result)
        {
            (DataColumn Column, DataRow DataRow) args = new (result.DataColumn, result.DataRow);
            // Turns the heatmap item into a column and row pair so both views share one click
            // handler.
            HandleOnLinkClicked(args);
        }

        /// <summary>
        /// Handles the event when a grid result is selected
        /// </summary>
        /// <param name="result"></param>
        private void HandleOnLinkClicked(GridSelectionResult result)
        {
            (DataColumn Column, DataRow DataRow) args = new (result.Column, result.Row);
            // Turns the grid selection into the same column and row pair.
            HandleOnLinkClicked(args);
        }

        /// <summary>
        /// Handle the exceptions raised by the heat map and the grids
        /// </summary>
        /// <param name="ex"></param>
        private void HandleOnException(Exception ex)
        {
            // Heatmap and grid exceptions go through the same RaiseException path as this
            // component's own.
            RaiseException(ex);
        }

        /// <summary>
        /// Updates the settings to the Existing Block so they are persisted
        /// </summary>
        private void UpdateBlockDisplaySettings()
        {
            try
            {
                if (DisplaySettings != null)
                {
                    // Stored as JSON on the block so SetDisplaySettings can read it back on the
                    // next load.
                    string settings = JsonSerializer.Serialize(DisplaySettings);
                    this.ExistingBlock.DisplaySettings = settings;
                    // Before the first-render load finishes, settings are stored on the block but
                    // not published.
                    if (Ready) this.PublishDisplaySettings();
                }
            }
            catch (Exception exp)
            {
                RaiseException(exp);
            }
        }

        /// <summary>
        /// Handle the HeatMap Height
        /// </summary>
        /// <returns></returns>
        private string GetHeatMapHeight()
        {
            // On a dashboard the height is only capped; standalone it is fixed at 650 pixels.
            return IsDisplayingOnDashboard ? "max-height: 650px;" : "height: 650px;";
        }

        #region ICalculatorDashboardViews

        /// <summary>
        /// Returns the display types
        /// </summary>
        /// <returns></returns>
        public List<string> GetDashboardPanelDisplayTypes()
        {
            // A dashboard panel offers only the heatmap display.
            var types = new List<string>();
            types.Add("heatmap");
            return types;
        }

        /// <summary>
        /// Gets the current display type setting
        /// </summary>
        /// <returns></returns>
        public string GetCurrentDisplayType()
        {
            // Returns an empty string when there are no settings or the settings have no display
            // type.
            return DisplaySettings != null ? DisplaySettings.DisplayType ?? "" : string.Empty;
        }

        /// <summary>
        /// Gets the current display settings as a json string
        /// </summary>
        /// <returns></returns>
        public string GetCurrentDisplaySettings()
        {
            // Serializes the same settings object that UpdateBlockDisplaySettings stores on the
            // block.
            return DisplaySettings != null ? JsonSerializer.Serialize(DisplaySettings) : string.Empty;
        }

        /// <summary>
        /// Gets the String for the GridHeight
        /// </summary>
        /// <returns></returns>
        public string GetGridHeight()
        {
            // Returns a CSS class: full height on a dashboard, a fixed height standalone.
            return this.IsDisplayingOnDashboard ? "tw-h-full" : "tw-h-96";
        }
        #endregion
    }
}
