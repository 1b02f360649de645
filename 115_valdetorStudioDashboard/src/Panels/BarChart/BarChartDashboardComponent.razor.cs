/*
 * Renders a bar chart panel from a dashboard block's output table, using the first column as
 * categories and the second as values. After the first render and on each refresh, Update checks
 * the block output. LoadComponentParameters then builds Options, the number format, the axis
 * minimum and the time units. LoadData produces PanelData and converts TimeSpan values to
 * milliseconds. Load failures are caught and passed to HandleLoadError, which sets ErrorState and
 * ErrorMessage and logs the dashboard, panel and block ids.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using Microsoft.AspNetCore.Components.Web;
using valdetor.SuperCharts;
using valdetor.AMCharts.Components;
using System.Data;
using valdetor.Types;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Dashboard.Panels.BarChart
{
    public partial class BarChartDashboardComponent : DashboardPanelComponentBase
    {
        [Inject]
        public required ILogger<BarChartDashboardComponent> Logger
        {
            get;
            set;
        }

        /// <summary>
        /// Raw block output set by Update; only its first two columns drive the chart.
        /// </summary>
        public DataTable Data { get; set; }

        public BarChartOptions Options { get; set; }

        public bool ErrorState { get; set; } = false;

        public string ErrorMessage { get; private set; }

        public bool IsReady { get; private set; }

        /// <summary>
        /// Display format for values; it switches to four decimals when every value lies strictly
        /// between -1 and 1.
        /// </summary>
        private string ChartNumberFormat { get; set; }

        /// <summary>
        /// Zero when no parsed value is negative, otherwise null.
        /// </summary>
        private int? AxisMinValue { get; set; }

        /// <summary>
        /// Copy of Data handed to the chart, with TimeSpan values replaced by milliseconds; null
        /// when there are no rows.
        /// </summary>
        private DataTable PanelData { get; set; }

        /// <summary>
        /// Milliseconds whenever time conversion applies; ResultingTimeUnit is the unit to display
        /// in.
        /// </summary>
        private TimeUnit BaseTimeUnit { get; set; }

        private TimeUnit ResultingTimeUnit { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render triggers the initial load; later loads go through
            // RefreshPanel.
            if (firstRender)
            {
                try
                {
                    Update();
                    // Update catches its own exceptions and records them in ErrorState, so IsReady
                    // becomes true even when loading failed.
                    IsReady = true;
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception e)
                {
                    HandleLoadError("Unable to load panel.", e);
                }
            }
        }

        private void Update()
        {
            try
            {
                if (DashboardBlock?.Output?.OutputValue == null)
                {
                    ErrorState = true;
                    ErrorMessage = "Null data for panel.";
                    return;
                }

                // The cast throws if the output is not a DataTable; the catch below turns that
                // into a load error.
                if (((DataTable)DashboardBlock.Output.OutputValue).Columns.Count < 2)
                {
                    ErrorState = true;
                    ErrorMessage = "Insufficient data for panel.";
                    return;
                }

                Data = (DataTable)DashboardBlock.Output.OutputValue;

                // Order matters: LoadComponentParameters reads Data and sets Options before
                // SetMinMaxAxisRange uses them, and LoadData needs Data already set.
                LoadComponentParameters();

                LoadData();

                SetColors();
            }
            catch (Exception x)
            {
                HandleLoadError("Unable to load panel.", x);
            }
        }

        public void HandleLoadError(string errorMessage, Exception? ex = null)
        {
            ErrorMessage = errorMessage;
            ErrorState = true;

            var logMessage = $"Error loading BarChartDashboardComponent - {errorMessage}, DashboardId: {DashboardPanel?.DashboardId}, PanelId: {DashboardPanel?.Id}, BlockId: {DashboardBlock?.BlockId}";

            // Pass the exception when present so the logger records its details.
            if (ex != null)
            {
                Logger.LogError(ex, logMessage);
            }
            else
            {
                Logger.LogError(logMessage);
            }
        }

        public override async Task UpdatePanel()
        {
            await RefreshPanel();
        }

        public override async Task RefreshPanel()
        {
            RefreshingPanel = true;

            // Clear the previous error before reloading so a successful refresh removes the old
            // message.
            ErrorState = false;
            ErrorMessage = null;

            // Yield briefly, then render with RefreshingPanel set; the matching pair below renders
            // again after it is cleared.
            await Task.Delay(10);
            await InvokeAsync(StateHasChanged);

            SetColors();

            Update();

            RefreshingPanel = false;

            await Task.Delay(10);
            await InvokeAsync(StateHasChanged);
        }

        public override void LoadComponentParameters()
        {
            if (DashboardPanel != null)
            {
                Title = DashboardPanel.Title;
            }
            else
            {
                Title = string.Empty;
            }

            if (Data == null || Data.Columns.Count < 2)
            {
                ErrorMessage = "Data is null or has insufficient columns.";
                ErrorState = true;
                return;
            }

            // Columns are taken by position: the first is the category, the second the value.
            Options = new BarChartOptions()
            {
                CategoryColumnName = Data.Columns[0].ColumnName,
                ValueColumnName = Data.Columns[1].ColumnName,
            };

            SetMinMaxAxisRange();

            BaseTimeUnit = default;
            ResultingTimeUnit = default;

            // Any stored display settings turn on conversion from milliseconds to the selected
            // unit, whatever the column type.
            if (DashboardBlock != null && !string.IsNullOrEmpty(DashboardBlock.DisplaySettings))
            {
                var dashboardPanelDisplaySettings = JsonSerializer.Deserialize<BarChartPanelDisplaySettings>(DashboardBlock.DisplaySettings);
                if (dashboardPanelDisplaySettings != null)
                {
                    BaseTimeUnit = TimeUnit.Milliseconds;
                    ResultingTimeUnit = dashboardPanelDisplaySettings.SelectedTimeUnit;
                }
            }
            else
            {
                // Without settings, a two-column table whose value column is TimeSpan defaults to
                // showing milliseconds as days.
                if (Data.Columns.Count == 2 && Data.Columns[1].DataType == typeof(TimeSpan))
                {
                    BaseTimeUnit = TimeUnit.Milliseconds;
                    ResultingTimeUnit = TimeUnit.Days;
                }
            }
        }

        private void LoadData()
        {
            try
            {
                // Until the block has executed there is nothing to chart, so only a render is
                // requested.
                if (DashboardBlock?.HasExecuted != true)
                {
                    InvokeAsync(StateHasChanged);
                    return;
                }

                if (Data == null || Data.Rows.Count == 0 || Data.Columns.Count < 2)
                {
                    PanelData = null;
                    InvokeAsync(StateHasChanged);
                    return;
                }

                var dataTable = new System.Data.DataTable();

                // TimeSpan values are rebuilt into a double column of total milliseconds, e.g.
                // 01:30:00 becomes 5400000.
                if (Data.Columns[1].DataType == typeof(System.TimeSpan))
                {
                    var column1Name = Data.Columns[0].ColumnName;
                    if (!dataTable.Columns.Contains(column1Name))
                    {
                        dataTable.Columns.Add(column1Name, Data.Columns[0].DataType);
                    }

                    var column2Name = Data.Columns[1].ColumnName;

                    if (!dataTable.Columns.Contains(column2Name))
                    {
                        dataTable.Columns.Add(column2Name, typeof(double));
                    }
                    else
                    {
                        // duplicate column names not allowed in data table
                        var newColumnName = "Value";
                        // When both source columns share a name, the value column becomes Value,
                        // or the next free Value1, Value2 and so on; two columns named Value yield
                        // Value and Value1.
                        var counter = 1;
                        while (dataTable.Columns.Contains(newColumnName))
                        {
                            newColumnName = "Value" + counter;
                            counter++;
                        }
                        dataTable.Columns.Add(newColumnName, typeof(double));
                        column2Name = newColumnName;
                    }

                    if (dataTable.Columns.Count < 2)
                    {
                        HandleLoadError("Panel data table does not have the required columns");
                        return;
                    }

                    foreach (var dataRow in Data.Rows.OfType<DataRow>())
                    {
                        // Rows whose value does not parse as a TimeSpan are dropped from the chart
                        // data.
                        if (TimeSpan.TryParse(dataRow[1].ToString(), out var timespanResult))
                        {
                            var newRow = dataTable.NewRow();
                            newRow[column1Name] = dataRow[0];
                            newRow[column2Name] = timespanResult.TotalMilliseconds;
                            dataTable.Rows.Add(newRow);
                        }
                    }
                }
                else
                {
                    // Other value types are copied unchanged.
                    dataTable = Data.Copy();
                }

                PanelData = dataTable.Copy();
            }
            catch (Exception e)
            {
                HandleLoadError("Error in parsing data", e);
            }
        }

        private void SetMinMaxAxisRange()
        {
            try
            {
                // Start from the opposite extremes so the first parsed value replaces both.
                var minValue = double.MaxValue;
                var maxValue = double.MinValue;

                ChartNumberFormat = "#.##";

                if (Data != null)
                {
                    ArgumentNullException.ThrowIfNull(Options, nameof(Options));
                    ArgumentException.ThrowIfNullOrWhiteSpace(Options.ValueColumnName);

                    foreach (DataRow row in Data.Rows)
                    {
                        // Values that do not parse as double are skipped.
                        var isValid = double.TryParse(row[Options.ValueColumnName].ToString(), out double value);

                        if (isValid)
                        {
                            if (value < minValue)
                            {
                                minValue = value;
                            }

                            if (value > maxValue)
                            {
                                maxValue = value;
                            }
                        }
                    }
                }

                // Values 0.2 and 0.5 give the four-decimal format; if nothing parsed, min and max
                // keep their starting extremes, which also pass this test.
                if (minValue > -1 && maxValue < 1)
                {
                    ChartNumberFormat = "#.####";
                }

                // Values -3 and 10 give a null AxisMinValue, so the axis can go negative; values 2
                // and 10 pin it at 0.
                var minimum = minValue < 0 ? null : (double?)0;
                AxisMinValue = minimum != null ? (int)minimum : null;
            }
            catch (Exception e)
            {
                HandleLoadError("Error setting min/max axis range", e);
            }
        }
    }
}
