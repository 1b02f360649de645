/*
 * Shows a rate-over-time calculator block's first output table as a two-axis line chart, with an
 * option to drill into the cases behind a period. On initialization, and again on each
 * ExecutedEvent of the block, SetData reads the calculator and its output table, builds a
 * formatted copy in ChartData, then sets up the axis dictionaries and the percentage axis maximum.
 * ResetChart then drops the chart from one render and restores it on the next, so it is rebuilt
 * with the new data. Clicking a category turns its label back into a date, asks the calculator for
 * that period's cases, and publishes a dialog event. Dispose removes the handler that
 * OnInitialized registered.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.SuperCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using valdetor.AMCharts.Components;
using valdetor.BlockViews;
using valdetor.Shared.Helpers;
using valdetor.Shared.Events;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Blocks;

namespace valdetor.CalculatorViews.Advanced.RateOverTime
{
    public class CalculatorRateOverTimeDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        /// <summary>
        /// Appended to column 4's name to form the tooltip column, and passed to the chart as
        /// TooltipColumnNameSuffix so the chart can pair the two columns.
        /// </summary>
        private const string CHART_TOOLTIP_COLUMNNAME_SUFFIX = "Tooltip";

        public CalculatorRateOverTime Calculator { get; set; }

        public CalculatorOutputBase Output { get; set; }

        public DataTable Data { get; set; }

        public DataTable ChartData { get; set; }

        public ValdetorMultiSeriesMultiTypeChart MultiChart { get; set; }

        /// <summary>
        /// Left-axis series, keyed by column name; set only in MultiChartSetup, to columns 2 and 3
        /// drawn as lines.
        /// </summary>
        public Dictionary<string, ValdetorChartType> ValueColumnDictionary { get; private set; }

        /// <summary>
        /// Right-axis series: column 4, a fraction drawn as a dotted line.
        /// </summary>
        public Dictionary<string, ValdetorChartType> PercentageColumnDictionary { get; private set; }

        public string CategoryColumnName { get; set; }

        /// <summary>
        /// Cases for the clicked period; reset on every click, so a failed lookup sends a null case
        /// view to the dialog.
        /// </summary>
        private SuperCaseView FilteredData { get; set; }

        private FilterAttribute FilterAttribute { get; set; }

        /// <summary>
        /// When true, the render shows a message instead of the chart.
        /// </summary>
        private bool IsLargeResultSet { get; set; }

        /// <summary>
        /// While true, BuildRenderTree stops before the chart, so the chart leaves the tree and is
        /// created anew on the next render.
        /// </summary>
        public bool ResetChartUI { get; private set; }

        /// <summary>
        /// Upper bound of the percentage axis as a fraction between 0.1 and 1.0.
        /// </summary>
        private double AxisTwoMax { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                if (this.ExistingBlock != null)
                {
                    // Paired with the removal in Dispose; without it the block would keep calling
                    // this component after disposal.
                    this.ExistingBlock.ExecutedEvent += HandleOnExecutedEvent;

                    SetData();
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        public void Dispose()
        {
            if (this.ExistingBlock != null)
            {
                this.ExistingBlock.ExecutedEvent -= HandleOnExecutedEvent;
            }
        }

        private void HandleOnExecutedEvent(BaseBlock block)
        {
            try
            {
                SetData();
                // Runs after SetData so the rebuilt chart receives the new ChartData.
                ResetChart();
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        private async void ResetChart()
        {
            ResetChartUI = true;

            // Yielding first lets the event handler return before either render is queued.
            await Task.Delay(1);

            // The event may be raised off the renderer's dispatcher, so rendering goes through
            // InvokeAsync.
            await InvokeAsync(() => StateHasChanged());

            ResetChartUI = false;

            await InvokeAsync(() => StateHasChanged());
        }

        private void SetData()
        {
            try
            {
                // If the block is not a CalculatorBlock, this throws a NullReferenceException,
                // which the catch below reports.
                Calculator = (this.ExistingBlock as CalculatorBlock).Calculator;

                Output = (this.ExistingBlock as CalculatorBlock)?.OutputData;
                Data = Output.GetFirstTable();

                // temporary change to hand off large data, the chart data previously doesn't work with large result sets.
                IsLargeResultSet = Data.Rows.Count > 52;

                // ToChartFormat reads Calculator, and MultiChartSetup reads ChartData, so this
                // order is required.
                ChartData = ToChartFormat(Data);
                MultiChartSetup();
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Expects column 0 to be the category, columns 2 and 3 to be counts and column 4 to be a
        /// fraction; column 1 is not plotted, and fewer than five columns throws.
        /// </summary>
        private void MultiChartSetup()
        {
            if (ChartData != null && ChartData.Columns.Count > 0)
            {
                CategoryColumnName = ChartData.Columns[0].ColumnName;

                ValueColumnDictionary = new Dictionary<string, ValdetorChartType>
                {
                    { ChartData.Columns[2].ColumnName, ValdetorChartType.line },
                    { ChartData.Columns[3].ColumnName, ValdetorChartType.line },
                };

                PercentageColumnDictionary = new Dictionary<string, ValdetorChartType>
                {
                    { ChartData.Columns[4].ColumnName, ValdetorChartType.line_dotted }
                };

                // Starting at int.MinValue lets the first parsed row set the value; if no row
                // parses, the fallback below applies.
                this.AxisTwoMax = int.MinValue;

                foreach (DataRow row in ChartData.Rows)
                {
                    if (double.TryParse(row[4]?.ToString(), out var rowValue))
                    {
                        // Rounds up to the next tenth, e.g. 0.34 gives 3.4, truncated to 3, plus
                        // 1, so 0.4; a value of 0 gives 0.1.
                        double normalizedMaxValue = ((int)(rowValue / .1) + 1) / 10.0;

                        // Caps the axis at 100%; later rows cannot lower it, since any value below
                        // the cap is at most 1.0.
                        if (normalizedMaxValue > 1.0)
                        {
                            AxisTwoMax = 1.0;
                        }
                        else if (normalizedMaxValue > AxisTwoMax)
                        {
                            AxisTwoMax = normalizedMaxValue;
                        }
                    }
                }

                // Reached when no row parsed, leaving int.MinValue.
                if (AxisTwoMax <= 0.0)
                {
                    this.AxisTwoMax = 1.0;
                }
            }
        }

        /// <summary>
        /// Works on a copy so Data stays unchanged; on any failure it returns the original table,
        /// which has no tooltip column.
        /// </summary>
        private DataTable ToChartFormat(DataTable data)
        {
            try
            {
                DataTable chartData = data.Copy();

                // For example, a column named X gets a tooltip column named XTooltip.
                var valueTooltipColumnName = chartData.Columns[4].ColumnName + CHART_TOOLTIP_COLUMNNAME_SUFFIX;
                chartData.Columns.Add(valueTooltipColumnName, typeof(string));

                chartData.Columns[2].Caption = "Total Count";
                chartData.Columns[3].Caption = "Filtered Count";
                chartData.Columns[4].Caption = "Filtered Percent";

                foreach (DataRow row in chartData.Rows)
                {
                    // Weekly labels become the tenant-formatted PeriodDate; OnDataSelected matches
                    // these labels back to their dates.
                    if (Calculator.OverTimePeriod == DatePeriodEnum.PeriodWeek)
                    {
                        row.SetField<string>("PeriodName", FormatDate(row.Field<DateTime>("PeriodDate")));
                    }

                    // Tooltip is the category, a newline, and the fraction as a percent to two
                    // places, e.g. 0.1234 gives 12.34%; a column 4 value that is not a boxed
                    // double throws, and the original table is returned.
                    row[valueTooltipColumnName] = $"{row[0]}\n{Math.Round(((double)row[4]) * 100.0, 2)}%";
                }

                return chartData;
            }
            catch (Exception error)
            {
                RaiseException(error);

                return data;
            }
        }

        /// <summary>
        /// Receives the clicked category's row values keyed by column name.
        /// </summary>
        private void OnDataSelected(Dictionary<string, object> categoryData)
        {
            try
            {
                this.FilteredData = null;

                // Without a PeriodName key, the dialog is still published, with a null case view.
                if (categoryData.ContainsKey("PeriodName"))
                {
                    if (categoryData["PeriodName"] != null)
                    {
                        var categoryValue = categoryData["PeriodName"] as string;
                        var outputValue = DateTime.MinValue;
                        bool isSuccess = false;

                        if (Calculator.OverTimePeriod == DatePeriodEnum.PeriodWeek)
                        {
                            // A label shown as a formatted date is matched to its row's start date.
                            foreach (DataRow row in ChartData.Rows)
                            {
                                if (row.Field<string>("PeriodName") == categoryValue)
                                {
                                    outputValue = row.Field<DateTime>("PeriodDate");
                                    isSuccess = true;
                                    break;
                                }
                            }

                            // Otherwise a weekly label must have the form year-week. A part that is not a
                            // number throws from Convert.ToInt32, and the outer catch reports it.
                            string[] splittedFormat = categoryValue.Split('-');

                            if (!isSuccess && splittedFormat != null && splittedFormat.Length == 2)
                            {
                                int year = Convert.ToInt32(splittedFormat[0]);
                                int week = Convert.ToInt32(splittedFormat[1]);

                                try
                                {
                                    // A failure here is swallowed and leaves isSuccess false, so
                                    // the error below is raised.
                                    outputValue = TimeExtension.GetWeekStartDate(year, week);
                                    isSuccess = true;
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            // Other periods parse the label under the current culture.
                            isSuccess = DateTime.TryParse(categoryValue, out outputValue);
                        }

                        if(isSuccess)
                        {
                            this.FilteredData = Calculator.GetCasesSelectedByPeriod(outputValue,
                                this.ExistingBlock.ParentBlock.OutputCaseView, true);
                        }
                        else
                        {
                            // Execution still falls through, so the dialog is published with a
                            // null case view.
                            RaiseError($"PeriodName is not parsable");
                        }
                    }
                    else
                    {
                        RaiseError($"PeriodName is null");
                    }
                }

                // Titled with the chart table's name, on every path that does not throw.
                this.SessionBus.Publish(new ShowDataDialogEvent()
                {
                    CaseView = this.FilteredData,
                    InvestigationId = this.InvestigationId,
                    Title = ChartData.TableName,
                });
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// On a dashboard the chart fills its panel; elsewhere it has a fixed height.
        /// </summary>
        private string GetChartHeight()
        {
            if (IsDisplayingOnDashboard)
                return "100%";

            return "550px";
        }

        /// <summary>
        /// This panel offers no alternative display types or settings, so these return empty
        /// values.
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
            return string.Empty;
        }

        private string FormatDate(DateTime dateTime)
        {
            // Uses the tenant's culture when TenantId is set and not empty, and en-US otherwise;
            // "d" is the culture's short date pattern.
            var culture = System.Globalization.CultureInfo.GetCultureInfo(TenantId.HasValue && TenantId != System.Guid.Empty ? GetFormatHelper.GetTenantDateTimeFormatCode(TenantId.Value) : "en-US");
            return dateTime.ToString("d", culture);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (this.ExistingBlock == null)
                return;

            // The block description is shown only outside a dashboard.
            if (!IsDisplayingOnDashboard)
            {
                builder.OpenComponent<BlockDescription>(0);
                builder.AddComponentParameter(1, "Description", this.ExistingBlock.Description);
                builder.CloseComponent();
            }

            // The description still renders above the message.
            if (IsLargeResultSet)
            {
                builder.AddMarkupContent(2, "<div class=\"tw-w-full tw-flex tw-justify-center tw-h-96 tw-items-center\"><p>valdetor - Please select another time period.</p></div>");
                return;
            }

            // During a reset pass nothing below the description is rendered, which removes the
            // chart instance.
            if (ResetChartUI)
                return;

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex-1 tw-p-4");
            // A new Guid on each render gives the container a different id every time.
            builder.AddAttribute(5, "id", $"block-display-{Guid.NewGuid()}");

            builder.OpenComponent<ValdetorMultiSeriesMultiTypeChart>(6);
            builder.AddComponentParameter(7, "Data", ChartData);
            builder.AddComponentParameter(8, "CategoryAxisLabelMaxWidth", (int?)3);
            builder.AddComponentParameter(9, "CategoryColumnName", CategoryColumnName);
            builder.AddComponentParameter(10, "CategoryAxisRotation", (int?)-90);
            builder.AddComponentParameter(11, "ShowLegend", true);
            builder.AddComponentParameter(12, "Height", GetChartHeight());
            builder.AddComponentParameter(13, "Width", "100%");
            builder.AddComponentParameter(14, "AxisOneColumnNamesAndType", ValueColumnDictionary);
            builder.AddComponentParameter(15, "AxisTwoColumnNamesAndType", PercentageColumnDictionary);
            builder.AddComponentParameter(16, "AxisOneMin", (int?)0);
            builder.AddComponentParameter(17, "AxisTwoMin", (double?)0.0);
            // Computed in MultiChartSetup from column 4.
            builder.AddComponentParameter(18, "AxisTwoMax", (double?)AxisTwoMax);
            // Routes chart clicks to OnDataSelected.
            builder.AddComponentParameter(19, "OnDataSelected", EventCallback.Factory.Create<Dictionary<string, object>>(this, OnDataSelected));
            builder.AddComponentParameter(20, "SyncAxes", true);
            builder.AddComponentParameter(21, "ChartColors", this.Colors);
            builder.AddComponentParameter(22, "AxisTwoNumberFormat", "#.%");
            builder.AddComponentParameter(23, "TooltipColumnNameSuffix", CHART_TOOLTIP_COLUMNNAME_SUFFIX);
            // Keeps the rendered chart instance in MultiChart.
            builder.AddComponentReferenceCapture(24, chart => MultiChart = (ValdetorMultiSeriesMultiTypeChart)chart);
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
