/*
 * Renders a histogram as an AmCharts XY column chart from a binned DataTable whose rows carry
 * double FromValue and ToValue columns. OnInitialized copies the input table and adds a string
 * label column built from each bin's FromValue. It then builds the category axis, value axis, one
 * column series, the legend and the colour set, which BuildRenderTree passes to AmXYChart. After
 * the first render, SetParametersAsync compares incoming parameters with current property values
 * by reflection, and OnParametersSetAsync reruns the whole build when any differ. Failures are
 * recorded in ErrorMessage and ErrorState instead of being thrown.
 */
using valdetor.AMCharts;
using valdetor.AMCharts.Components;
using valdetor.SuperCharts.Extensions;
using valdetor.Studio.ApplicationThemeManager;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Serilog;
using System.Data;
using System.Data.Common;
using System.Reflection;

namespace valdetor.SuperCharts
{
    public class ValdetorHistogram : ComponentBase
    {
        [Parameter]
        public DataTable Data { get; set; }
        /// <summary>
        /// Working copy of Data plus the generated label column; the chart is bound to this table,
        /// not to Data.
        /// </summary>
        public DataTable CalculatedData { get; set; }

        [Parameter]
        public string Width { get; set; }

        [Parameter]
        public string Height { get; set; }

        /// <summary>
        /// Not a parameter: SetColumns overwrites it on every build with the name of the generated
        /// label column.
        /// </summary>
        public string CategoryColumnName { get; set; }

        [Parameter]
        public string ValueColumnName { get; set; }

        [Parameter]
        public bool ShowLegend { get; set; }

        [Parameter]
        public EventCallback<Dictionary<string, object>> OnDataSelected { get; set; }

        [Parameter]
        public bool TruncateCategoryAxisLabel { get; set; }

        [Parameter]
        public bool WrapCategoryAxisLabel { get; set; }

        [Parameter]
        public int? CategoryAxisLabelMaxWidth { get; set; }

        [Parameter]
        public ChartPadding PaddingSettings { get; set; }

        private bool ErrorState { get; set; }
        private string ErrorMessage { get; set; }

        private List<Series> Series { get; set; }
        private List<Axis> XAxes { get; set; }
        private List<Axis> YAxes { get; set; }

        public DataColumn CategoryColumn { get; private set; }
        public DataColumn ValueColumn { get; private set; }

        public string CategoryAxisType { get; private set; }
        public string ValueAxisType { get; private set; }

        /// <summary>
        /// Set after the first render. Until then SetParametersAsync skips change detection and
        /// OnParametersSetAsync skips the rebuild, so the initial values are handled by
        /// OnInitialized alone.
        /// </summary>
        public bool IsReady { get; private set; } = false;

        /// <summary>
        /// Number of incoming parameters whose value differed from the current property in the
        /// latest SetParametersAsync call; OnParametersSetAsync resets it to zero.
        /// </summary>
        public int ParametersChanged { get; set; } = 0;

        public bool ParametersChanging { get; set; } = false;

        public Legend ChartLegend { get; set; }

        [Parameter]
        public Colors? ChartColors { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                // The error is recorded without returning, so the steps below still run.
                if (Data == null || Data.Columns.Count < 1)
                {
                    ErrorMessage = "Invalid data.";
                    ErrorState = true;
                }

                // Order matters: SetColumns assigns CategoryColumn and ValueColumn, which the axis
                // and series builders read.
                SetColumns();

                SetCategoryAxis();

                SetValueAxis();

                SetCoulmnSeries();

                ChartLegend = new Legend
                {
                    Visible = ShowLegend,
                    Position = $"{SuperLegendPosition.Bottom}".ToLower(),
                    ContentAlign = $"{SuperLegendAlignment.Right}".ToLower()
                };

                // On a rebuild ChartColors is already non-null from the earlier pass, so only
                // blank fields of the existing set are refilled from the theme.
                if (ChartColors == null)
                {
                    ChartColors = new Colors
                    {
                        List = ApplicationTheme.GetChartColors(),
                        HeaderTextColor = ApplicationTheme.GetHexColorFromName("headertext"),
                        BackgroundColor = ApplicationTheme.GetHexColorFromName("containerwrapper-alternate"),
                        TextColor = ApplicationTheme.GetHexColorFromName("bodytext")
                    };
                }
                else
                {
                    if (!ChartColors.List.Any())
                    {
                        ChartColors.List = ApplicationTheme.GetChartColors();
                    }
                    if (string.IsNullOrWhiteSpace(ChartColors.HeaderTextColor))
                    {
                        ChartColors.HeaderTextColor = ApplicationTheme.GetHexColorFromName("headertext");
                    }
                    if (string.IsNullOrWhiteSpace(ChartColors.TextColor))
                    {
                        ChartColors.TextColor = ApplicationTheme.GetHexColorFromName("bodytext");
                    }
                    if (string.IsNullOrWhiteSpace(ChartColors.BackgroundColor))
                    {
                        ChartColors.BackgroundColor = ApplicationTheme.GetHexColorFromName("containerwrapper-alternate");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = "Unable to load chart.";
                ErrorState = true;
                Console.WriteLine(ex.Message);
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                IsReady = true;
            }
        }

        public override Task SetParametersAsync(ParameterView parameters)
        {
            try
            {
                // Each incoming parameter is matched to a public property of the same name on the
                // runtime type and compared with IsEqualTo before base.SetParametersAsync assigns
                // the new values. Names with no matching property are ignored.
                if (IsReady)
                {
                    ParametersChanged = 0;
                    foreach (var parameter in parameters.ToDictionary())
                    {
                        PropertyInfo propertyInfo = GetType().GetProperty(parameter.Key);

                        if (propertyInfo != null)
                        {
                            var currentValue = propertyInfo.GetValue(this, null);

                            if (!parameter.Value.IsEqualTo(currentValue))
                            {
                                ParametersChanged++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = "Unable to load chart.";
                ErrorState = true;
                Log.Error(ex, "Failed to set parameters in {Component}", nameof(ValdetorHistogram));
                // Even when the comparison fails, the parameters are still passed to the base
                // implementation.
                return base.SetParametersAsync(parameters);
            }

            return base.SetParametersAsync(parameters);
        }

        protected override async Task OnParametersSetAsync()
        {
            // A rebuild reruns OnInitialized against the newly assigned values and then requests a
            // re-render.
            if (IsReady && ParametersChanged > 0)
            {
                ParametersChanging = true;
                OnInitialized();
                // ParametersChanging stays true across this await and until StateHasChanged has
                // been called.
                await Task.Delay(1);
                StateHasChanged();
                ParametersChanging = false;
            }
            ParametersChanged = 0;
        }

        private void SetColumns()
        {
            if (Data == null)
            {
                ErrorMessage = "Data is null.";
                ErrorState = true;
                return;
            }

            // Name of the extra string column that holds the display label for each bin and serves
            // as the category field.
            var xAxisCalculatedViewColumnName = "**CalculatedXAxisView**";

            CalculatedData = new DataTable();
            // DataTable.Copy duplicates schema and rows, so adding the label column does not alter
            // the caller's Data.
            CalculatedData = Data.Copy();
            CalculatedData.Columns.Add(xAxisCalculatedViewColumnName, typeof(string));

            CategoryColumnName = xAxisCalculatedViewColumnName;

            CategoryColumn = CalculatedData.Columns[CategoryColumnName];

            if (!string.IsNullOrEmpty(ValueColumnName))
            {
                ValueColumn = CalculatedData.Columns[ValueColumnName];
            }
            else
            {
                ErrorMessage = "Invalid value column name.";
                ErrorState = true;
                return;
            }

            // N0 is used unless GetPrecision finds a bin width below 1 in the second row.
            string defaultPrecision = "N0";
            var precision = GetPrecision(defaultPrecision, CalculatedData);

            // Example with N0 precision: rows (From 0, To 0), (0, 10), (10, 20), (20, 20) become
            // "< 0", "0", "10", ">= 20". A first or last row whose FromValue equals ToValue is
            // treated as an open-ended bin.
            for (int i = 0; i < CalculatedData.Rows.Count; i++)
            {
                var row = CalculatedData.Rows[i];
                // Field<double> requires FromValue and ToValue to be double columns. Other types
                // or DBNull throw, and OnInitialized catches the exception.
                if (row.Field<double>("FromValue") == row.Field<double>("ToValue") && i == 0)
                {
                    double value = row.Field<double>("FromValue");
                    row.SetField(xAxisCalculatedViewColumnName, "< " + value.ToString(precision));
                }
                else if (row.Field<double>("FromValue") == row.Field<double>("ToValue") && i == CalculatedData.Rows.Count - 1)
                {
                    double value = row.Field<double>("FromValue");
                    row.SetField(xAxisCalculatedViewColumnName, ">= " + value.ToString(precision));
                }
                else
                {
                    double value = row.Field<double>("FromValue");
                    row.SetField(xAxisCalculatedViewColumnName, $"{value.ToString(precision)}");
                }
            }
        }

        /// <summary>
        /// Accepts a table only if it has at least two rows, both FromValue and ToValue columns,
        /// and non-null values for both in the second row, which GetPrecision reads.
        /// </summary>
        public static bool IsValidTable(DataTable datatable)
        {
            if (datatable == null)
            {
                return false;
            }

            if (datatable.Rows == null)
            {
                return false;
            }

            if (datatable.Rows.Count < 2)
            {
                return false;
            }

            DataRow dataRow = datatable.Rows[1];

            if (dataRow == null)
            {
                return false;
            }

            if (!datatable.Columns.Contains("ToValue"))
            {
                return false;
            }

            if (!datatable.Columns.Contains("FromValue"))
            {
                return false;
            }

            if (dataRow["ToValue"] == DBNull.Value)
            {
                return false;
            }

            if (dataRow["FromValue"] == DBNull.Value)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Derives the format from the bin width of the second row, because the first row can be an
        /// open-ended bin whose FromValue equals ToValue. Example: From 0.5, To 0.55 gives a width
        /// of 0.05, which is below 0.1, so "N2" is returned.
        /// </summary>
        public static string GetPrecision(string defaultPrecision, DataTable datatable)
        {
            if (!IsValidTable(datatable))
            {
                return defaultPrecision;
            }

            DataRow dataRow = datatable.Rows[1];

            if (dataRow == null)
            {
                return defaultPrecision;
            }

            double toValue = (double)dataRow["ToValue"]; 
            double fromValue = (double)dataRow["FromValue"];

            // The bin width. A zero or negative width falls back to the default.
            double left = toValue - fromValue;

            if (left <= 0)
            {
                return defaultPrecision;
            }

            // Thresholds are checked from smallest to largest, so the first match wins. A width of
            // 0.005 yields "N3", and a width of 2 yields the default.
            if (left < 0.01)
            {
                return "N3";
            }

            if (left < 0.1)
            {
                return "N2";
            }

            if (left < 1.0)
            {
                return "N1";
            }

            return defaultPrecision;
        }

        private void SetCategoryAxis()
        {
            XAxes = new List<Axis>();
            Axis xAxis = new Axis
            {
                Renderer = new Renderer
                {
                    Labels = new Labels
                    {
                        Truncate = TruncateCategoryAxisLabel,
                        Wrap = WrapCategoryAxisLabel,
                        MaxWidth = CategoryAxisLabelMaxWidth
                    },
                    MinGridDistance = 30,
                    Grid = new Grid
                    {
                        Location = 0,
                        Disabled = true
                    }
                }
            };
            // After SetColumns has run, the category column is the generated string label column,
            // which GetAxisType maps to a category axis. DataFields therefore binds Category.
            CategoryAxisType = GetAxisType(CategoryColumn.DataType);
            xAxis.Type = CategoryAxisType;

            xAxis.DataFields = CategoryAxisType == $"{AxisType.DateAxis}" ? new DataFields { DateY = CategoryColumn.ColumnName } : new DataFields { Category = CategoryColumn.ColumnName };

            XAxes.Add(xAxis);
        }

        private void SetValueAxis()
        {
            ValueAxisType = (string)$"{AxisType.ValueAxis}";
            YAxes = new List<Axis>
            {
                new Axis
                {
                    Type = ValueAxisType
                }
            };
        }

        private void SetCoulmnSeries()
        {
            Series = new List<Series>();
            // Only int, decimal, double, float, short and long value columns are charted. Any
            // other type sets the error and leaves Series empty.
            if (!IsValueType(ValueColumn.DataType))
            {
                ErrorMessage = "Unsupported Value axis column type.";
                ErrorState = true;
                return;
            }

            // The column caption becomes the legend name. The tooltip shows the bin label and the
            // column height through the chart's placeholder syntax, and the top corners are
            // rounded with a radius of 5.
            Series series = new Series
            {
                Name = ValueColumn.Caption,
                Type = (string)$"{SeriesType.ColumnSeries}",
                Columns = new Columns { 
                    Template = new Template { 
                        Column = new Column { 
                            CornerRadiusTopLeft = 5, 
                            CornerRadiusTopRight = 5
                        },
                        Type = (string)$"{TemplateType.Column}",
                        TooltipText = CategoryAxisType == $"{AxisType.DateAxis}" ? "{Label}\n{valueY}" : "{Label}\n{valueY}"
                    }
                },
                DataFields = CategoryAxisType == $"{AxisType.DateAxis}" 
                    ? new DataFields { ValueY = ValueColumn.ColumnName, DateX = CategoryColumn.ColumnName } 
                    : new DataFields { ValueY = ValueColumn.ColumnName, CategoryX = CategoryColumn.ColumnName }
            };
            Series.Add(series);
        }

        private bool IsValueType(Type columnType)
        {
            // Exact type matches only, so types such as byte, uint or a nullable wrapper are
            // rejected.
            return columnType == typeof(int) || columnType == typeof(decimal) || columnType == typeof(double) || columnType == typeof(float) || columnType == typeof(short) || columnType == typeof(long);
        }

        private string GetAxisType(Type columnType)
        {
            // Only DateTime and DateTimeOffset produce a date axis; strings and every other type
            // produce a category axis.
            return columnType == typeof(string) ? $"{AxisType.CategoryAxis}" : 
                (columnType == typeof(DateTime) || columnType == typeof(DateTimeOffset) ? $"{AxisType.DateAxis}" : $"{AxisType.CategoryAxis}");
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals, as Blazor's render-tree diffing expects.
            builder.OpenComponent<AmXYChart>(0);
            builder.AddAttribute(1, "Series", Series);
            builder.AddAttribute(2, "Height", Height);
            builder.AddAttribute(3, "Width", Width);
            builder.AddAttribute(4, "XAxes", XAxes);
            builder.AddAttribute(5, "YAxes", YAxes);
            builder.AddAttribute(6, "Data", CalculatedData);
            builder.AddAttribute(7, "Legend", ChartLegend);
            builder.AddAttribute(8, "Colors", ChartColors);
            builder.AddAttribute(9, "FontSize", (int?)11);
            builder.AddAttribute(10, "PaddingSettings", PaddingSettings);
            // Wraps the parent's OnDataSelected in a new callback whose receiver is this
            // component. The selected-data dictionary from the chart is forwarded unchanged.
            builder.AddAttribute(11, "OnDataSelected", EventCallback.Factory.Create<Dictionary<string, object>>(this, selected => OnDataSelected.InvokeAsync(selected)));
            builder.CloseComponent();
        }
    }
}
