using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Studio.Dashboard;
using valdetor.Studio.Dashboard.Panels.ColumnChart;
using valdetor.Studio.Dashboard.Panels.Grid;
using valdetor.Studio.Dashboard.Panels.PieChart;
using valdetor.SuperCharts;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using valdetor.Super.Components.Grid.SuperDataTable;

namespace valdetor.MiscellaneousViews.Dashboard
{
    /// <summary>
    /// Preview panel component that shows a live preview of how the dashboard panel will look.
    /// Renders the data table or chart in real-time as column selections change.
    /// Supports time unit parameter for TimeSpan data (minutes, hours, days).
    /// </summary>
    public class DashboardPanelPreviewComponent : ComponentBase
    {
        /// <summary>
        /// The current output value from the block with all selected columns.
        /// </summary>
        [Parameter]
        public SelectorOutput OutputValue { get; set; }

        /// <summary>
        /// The panel type that determines how to render the preview.
        /// </summary>
        [Parameter]
        public DashboardPanelBase PanelType { get; set; }

        /// <summary>
        /// The current selector configuration for column selection.
        /// </summary>
        [Parameter]
        public SelectorMultiColumns Selector { get; set; }

        /// <summary>
        /// Display settings as JSON string.
        /// </summary>
        [Parameter]
        public string DisplaySettings { get; set; }

        /// <summary>
        /// The title that could be displayed on the dashboard.
        /// </summary>
        [Parameter]
        public string Title { get; set; }

        /// <summary>
        /// Indicates whether the data contains TimeSpan values that can be converted.
        /// </summary>
        [Parameter]
        public bool HasTimeSpanData { get; set; }

        /// <summary>
        /// The time unit to use for displaying TimeSpan data.
        /// </summary>
        [Parameter]
        public TimeUnit SelectedTimeUnit { get; set; } = TimeUnit.Days;

        /// <summary>
        /// Callback to trigger refresh from parent.
        /// </summary>
        [Parameter]
        public EventCallback OnRefreshRequested { get; set; }

        /// <summary>
        /// Unique ID for the preview container.
        /// </summary>
        public string PreviewContainerId { get; private set; } = $"preview-{Guid.NewGuid()}";

        /// <summary>
        /// The preview data table.
        /// </summary>
        public DataTable PreviewData { get; private set; }

        /// <summary>
        /// The chart data table (may be modified for time conversion).
        /// </summary>
        public DataTable ChartData { get; private set; }

        /// <summary>
        /// The preview block settings dictionary.
        /// </summary>
        public Dictionary<string, object> PreviewBlockSettings { get; private set; }

        /// <summary>
        /// Indicates whether there is valid preview data.
        /// </summary>
        public bool HasValidData { get; private set; }

        /// <summary>
        /// Chart key for forcing re-render when data changes.
        /// </summary>
        public int ChartKey { get; private set; }

        /// <inheritdoc />
        protected override void OnParametersSet()
        {
            // The preview is rebuilt on every parameter set. This also covers changes to
            // SelectedTimeUnit, which only affect ChartData.
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            // Both flags are cleared before any early return. Missing input then shows the
            // placeholder, and no chart table from an earlier run is kept.
            HasValidData = false;
            ChartData = null;

            if (OutputValue?.OutputValue == null || PanelType == null)
            {
                return;
            }

            // Get the preview data from the block output
            PreviewData = OutputValue.OutputValue as DataTable;

            // A table with no rows counts as invalid just like a null table, so the placeholder is
            // shown instead of an empty grid or chart.
            HasValidData = PreviewData?.Rows.Count > 0;

            if (!HasValidData)
            {
                return;
            }

            // Create preview settings dictionary
            PreviewBlockSettings = new Dictionary<string, object>();

            // Copy current settings from selector
            if (Selector != null)
            {
                // These keys mirror the selector's column, sort, row limit and format settings.
                // Null strings are stored as empty strings so later readers of the dictionary
                // never meet null for those keys.
                PreviewBlockSettings["ColumnNames"] = Selector.ColumnNames;
                PreviewBlockSettings["SortColumnName"] = Selector.SortColumnName ?? string.Empty;
                PreviewBlockSettings["SortAscending"] = Selector.SortAscending;
                PreviewBlockSettings["MaxRows"] = Selector.MaxRows;
                PreviewBlockSettings["PanelDataReversed"] = Selector.PanelDataReversed;
                PreviewBlockSettings["FormatText"] = Selector.FormatText ?? string.Empty;
                // DisplayedColumns holds the same list as ColumnNames.
                PreviewBlockSettings["DisplayedColumns"] = Selector.ColumnNames;
            }

            // Prepare chart data with time conversion if needed
            if (PanelType is DashboardPanelHorizontalBarChart || PanelType is DashboardPanelBarChart)
            {
                ChartData = ConvertTimeSpanData(PreviewData, SelectedTimeUnit);
            }
            else
            {
                ChartData = PreviewData;
            }

            // Force chart to re-render with new data
            ChartKey++;
        }

        /// <summary>
        /// Converts TimeSpan values in the data to the selected time unit (returns as double).
        /// </summary>
        private DataTable ConvertTimeSpanData(DataTable source, TimeUnit selectedUnit)
        {
            // With fewer than two columns there is no value column to convert. The table is
            // returned unchanged, and AddChart then renders nothing for it.
            if (source == null || source.Columns.Count < 2)
            {
                return source;
            }

            // Check the data type of the value column (column index 1)
            var valueColumn = source.Columns[1];
            var isTimeSpanColumn = valueColumn.DataType == typeof(TimeSpan);
            var isNumericColumn = valueColumn.DataType == typeof(double) ||
                                  valueColumn.DataType == typeof(decimal) ||
                                  valueColumn.DataType == typeof(float) ||
                                  valueColumn.DataType == typeof(int) ||
                                  valueColumn.DataType == typeof(long);

            // If not TimeSpan data, no conversion needed
            if (!HasTimeSpanData)
            {
                return source;
            }

            // If numeric column and selected unit is Days, no conversion needed
            if (selectedUnit == TimeUnit.Days && isNumericColumn && !isTimeSpanColumn)
            {
                // Numeric columns are already in days, so when days are selected the source table
                // is returned as is. A TimeSpan column still goes through conversion even for
                // days, because the chart needs a double value column.
                return source;
            }

            // A new two-column table is built and the source is never modified. Columns beyond
            // index 1 are dropped, since the chart only reads the category and value columns.
            var convertedTable = new DataTable();

            // Copy the first column (label)
            convertedTable.Columns.Add(source.Columns[0].ColumnName, source.Columns[0].DataType);

            // Convert the second column (value) to double
            convertedTable.Columns.Add(source.Columns[1].ColumnName, typeof(double));

            // Convert the data
            foreach (DataRow sourceRow in source.Rows)
            {
                var newRow = convertedTable.NewRow();
                newRow[0] = sourceRow[0];

                var value = sourceRow[1];
                if (value is TimeSpan ts)
                {
                    // TimeSpan - convert to selected unit
                    newRow[1] = ConvertTimeSpanToUnit(ts, selectedUnit);
                }
                else if (value is double daysValue)
                {
                    // Days value (e.g., 5.5 = 5 days 12 hours) - convert to selected unit
                    newRow[1] = ConvertDaysToUnit(daysValue, selectedUnit);
                }
                else if (value is decimal decimalValue)
                {
                    newRow[1] = ConvertDaysToUnit((double)decimalValue, selectedUnit);
                }
                else if (value is float floatValue)
                {
                    newRow[1] = ConvertDaysToUnit(floatValue, selectedUnit);
                }
                else if (value is int intValue)
                {
                    newRow[1] = ConvertDaysToUnit(intValue, selectedUnit);
                }
                else if (value is long longValue)
                {
                    newRow[1] = ConvertDaysToUnit(longValue, selectedUnit);
                }
                else
                {
                    // Try to parse as TimeSpan first
                    if (TimeSpan.TryParse(value?.ToString(), out var parsedTs))
                    {
                        newRow[1] = ConvertTimeSpanToUnit(parsedTs, selectedUnit);
                    }
                    else if (double.TryParse(value?.ToString(), out var parsedDouble))
                    {
                        newRow[1] = ConvertDaysToUnit(parsedDouble, selectedUnit);
                    }
                    else
                    {
                        newRow[1] = 0.0;
                    }
                }

                convertedTable.Rows.Add(newRow);
            }

            return convertedTable;
        }

        /// <summary>
        /// Converts a value in days to the specified time unit.
        /// </summary>
        private static double ConvertDaysToUnit(double days, TimeUnit unit)
        {
            // Numeric values are taken to be days. Months count as 30 days and years as 365, so
            // 1.5 days gives 36 hours, 2160 minutes or 0.05 months.
            return unit switch
            {
                TimeUnit.Milliseconds => days * 24 * 60 * 60 * 1000,
                TimeUnit.Seconds => days * 24 * 60 * 60,
                TimeUnit.Minutes => days * 24 * 60,
                TimeUnit.Hours => days * 24,
                TimeUnit.Days => days,
                TimeUnit.Weeks => days / 7,
                TimeUnit.Months => days / 30,
                TimeUnit.Years => days / 365,
                _ => days
            };
        }

        /// <summary>
        /// Converts a TimeSpan to the specified time unit (returns as double).
        /// </summary>
        private static double ConvertTimeSpanToUnit(TimeSpan ts, TimeUnit unit)
        {
            // TimeSpan values use the Total* properties, so fractions are kept. For example,
            // 1.12:00:00 gives 1.5 days or 36 hours. Weeks, months and years follow the same 7, 30
            // and 365 day rule as ConvertDaysToUnit, so both paths give the same numbers for equal
            // durations.
            return unit switch
            {
                TimeUnit.Milliseconds => ts.TotalMilliseconds,
                TimeUnit.Seconds => ts.TotalSeconds,
                TimeUnit.Minutes => ts.TotalMinutes,
                TimeUnit.Hours => ts.TotalHours,
                TimeUnit.Days => ts.TotalDays,
                TimeUnit.Weeks => ts.TotalDays / 7,
                TimeUnit.Months => ts.TotalDays / 30,
                TimeUnit.Years => ts.TotalDays / 365,
                _ => ts.TotalDays
            };
        }

        /// <summary>
        /// Refreshes the preview with the latest data.
        /// </summary>
        public async Task RefreshPreview()
        {
            UpdatePreview();
            // InvokeAsync puts the render on the component's dispatcher, so this public method can
            // be called from the parent or from a thread outside the renderer.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Handles the refresh button click.
        /// </summary>
        private async Task HandleRefreshClick()
        {
            // The parent gets to reload the block output first. The rebuild afterwards then works
            // from whatever parameters are current once that callback has finished.
            if (OnRefreshRequested.HasDelegate)
            {
                await OnRefreshRequested.InvokeAsync();
            }

            UpdatePreview();
            await InvokeAsync(StateHasChanged);
        }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", PreviewContainerId);
            builder.AddAttribute(2, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-bg-background tw-rounded-lg tw-border tw-border-containerwrapper tw-overflow-hidden");

            // Header with title and refresh button
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-px-4 tw-py-2 tw-border-b tw-border-containerwrapper tw-flex-shrink-0 tw-flex tw-items-center tw-justify-between");
            builder.AddMarkupContent(5, "<div class=\"tw-font-Poppins tw-text-sm tw-font-semibold tw-text-headertext\">Preview</div>\r\n        ");
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRefreshClick));
            builder.AddAttribute(9, "class", "tw-p-1 tw-rounded tw-text-secondary hover:tw-text-primary hover:tw-bg-containerwrapper tw-transition-colors");
            builder.AddAttribute(10, "title", "Refresh Preview");
            builder.AddMarkupContent(11, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-5 tw-h-5\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M16.023 9.348h4.992v-.001M2.985 19.644v-4.992m0 0h4.992m-4.993 0 3.181 3.183a8.25 8.25 0 0 0 13.803-3.7M4.031 9.865a8.25 8.25 0 0 1 13.803-3.7l3.181 3.182m0-4.991v4.99\"></path></svg>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n\r\n    ");

            // Body
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-flex-1 tw-overflow-hidden tw-p-4");

            // The placeholder covers null output, a null panel type and tables with zero rows.
            if (!HasValidData)
            {
                builder.AddMarkupContent(15, "<div class=\"tw-h-full tw-flex tw-items-center tw-justify-center tw-text-secondary tw-text-sm\"><div class=\"tw-text-center\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-12 tw-h-12 tw-mx-auto tw-mb-2 tw-opacity-50\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M3.75 3v11.25A2.25 2.25 0 0 0 6 16.5h2.25M3.75 3h-1.5m1.5 0h16.5m0 0h1.5m-1.5 0v11.25A2.25 2.25 0 0 1 18 16.5h-2.25m-7.5 0h7.5m-7.5 0-1 3m8.5-3 1 3m0 0 .5 1.5m-.5-1.5h-9.5m0 0-.5 1.5m.75-9 3-3 2.148 2.148A12.061 12.061 0 0 1 16.5 7.605\"></path></svg>\r\n                    <div>Select at least 2 columns to see preview</div></div></div>");
            }
            else if (PanelType != null && PreviewData != null)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "tw-h-full tw-w-full tw-overflow-hidden tw-flex tw-flex-col");

                if (!string.IsNullOrEmpty(Title))
                {
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "tw-font-Poppins tw-text-base tw-font-medium tw-truncate tw-pb-2 tw-flex-shrink-0 tw-text-headertext");
                    builder.AddContent(20, Title);
                    builder.CloseElement();
                }

                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "tw-flex-1 tw-h-0 tw-overflow-hidden");

                // Pattern matching on the runtime panel type chooses the renderer. Unknown panel
                // types fall back to the grid, so the preview always shows something once the data
                // is valid.
                switch (PanelType)
                {
                    case DashboardPanelGrid:
                        builder.OpenComponent<SuperDataTableGrid>(23);
                        builder.AddComponentParameter(24, "GridData", PreviewData);
                        builder.CloseComponent();
                        break;
                    case DashboardPanelBarChart:
                        // The bar and column charts get ChartData, which may hold converted
                        // values. The pie chart gets the unconverted table, because UpdatePreview
                        // only converts for the two bar types.
                        AddChart(builder, 25, ValdetorChartType.Column);
                        break;
                    case DashboardPanelHorizontalBarChart:
                        AddChart(builder, 33, ValdetorChartType.Bar);
                        break;
                    case DashboardPanelPieChart:
                        AddChart(builder, 41, ValdetorChartType.Pie);
                        break;
                    default:
                        builder.OpenComponent<SuperDataTableGrid>(49);
                        builder.AddComponentParameter(50, "GridData", PreviewData);
                        builder.CloseComponent();
                        break;
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders a single series chart for the chart data, if it has a category and a value column.
        /// </summary>
        private void AddChart(RenderTreeBuilder builder, int sequence, ValdetorChartType chartType)
        {
            // This guard is separate from HasValidData. A table with rows but only one column
            // passes that check, and here it leaves the chart area empty.
            if (ChartData == null || ChartData.Columns.Count < 2)
            {
                return;
            }

            // AddChart writes sequence numbers from sequence to sequence + 7. That is why the call
            // sites start at 25, 33 and 41, eight apart. A new parameter here must move those
            // starting numbers and the default grid's 49 so the ranges never overlap.
            builder.OpenComponent<SingleSeriesChart>(sequence);
            builder.AddComponentParameter(sequence + 1, "Data", ChartData);
            builder.AddComponentParameter(sequence + 2, "CategoryColumnName", ChartData.Columns[0].ColumnName);
            builder.AddComponentParameter(sequence + 3, "ValueColumnName", ChartData.Columns[1].ColumnName);
            builder.AddComponentParameter(sequence + 4, "ChartType", chartType);
            builder.AddComponentParameter(sequence + 5, "ShowLegend", true);
            builder.AddComponentParameter(sequence + 6, "SuperLegendPosition", (SuperLegendPosition?)SuperLegendPosition.Bottom);
            builder.AddComponentParameter(sequence + 7, "SuperLegendAlignment", (SuperLegendAlignment?)SuperLegendAlignment.Center);
            // The key changes on every UpdatePreview. Blazor then discards the old chart instance
            // and builds a new one, instead of passing new parameters to an instance that may keep
            // state from the old data.
            builder.SetKey(ChartKey);
            builder.CloseComponent();
        }
    }
}
