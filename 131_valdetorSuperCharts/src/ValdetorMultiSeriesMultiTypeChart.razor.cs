using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Components;
using valdetor.AMCharts;
using valdetor.AMCharts.Components;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.SuperCharts
{
    /// <summary>
    /// An XY chart over one category column with two value axes: the columns of
    /// AxisOneColumnNamesAndType are drawn against the left axis, those of
    /// AxisTwoColumnNamesAndType against the right one, each as the chart type given.
    /// </summary>
    public partial class ValdetorMultiSeriesMultiTypeChart : ComponentBase
    {
        private const string AXIS_ONE_ID = "axisOne";
        private const string AXIS_TWO_ID = "axisTwo";

        [Parameter]
        public DataTable Data { get; set; }

        [Parameter]
        public string Width { get; set; }

        [Parameter]
        public string Height { get; set; }

        [Parameter]
        public string CategoryColumnName { get; set; }

        [Parameter]
        public string CategoryAxisTitle { get; set; }

        [Parameter]
        public string SecondaryAxisTitle { get; set; }

        [Parameter]
        public int? CategoryAxisLabelMaxWidth { get; set; }

        [Parameter]
        public int? CategoryAxisRotation { get; set; }

        [Parameter]
        public bool ShowLegend { get; set; } = false;

        [Parameter]
        public Dictionary<string, ValdetorChartType> AxisOneColumnNamesAndType { get; set; }

        [Parameter]
        public Dictionary<string, ValdetorChartType> AxisTwoColumnNamesAndType { get; set; }

        [Parameter]
        public int? AxisOneMin { get; set; }

        [Parameter]
        public double? AxisTwoMin { get; set; }

        [Parameter]
        public double? AxisTwoMax { get; set; }

        [Parameter]
        public string AxisTwoNumberFormat { get; set; }

        /// <summary>
        /// Axis two follows the grid of axis one when set.
        /// </summary>
        [Parameter]
        public bool SyncAxes { get; set; }

        /// <summary>
        /// A value column X whose table also holds a column X + this suffix shows that column's
        /// text as its tooltip.
        /// </summary>
        [Parameter]
        public string TooltipColumnNameSuffix { get; set; }

        [Parameter]
        public valdetor.AMCharts.Components.Colors ChartColors { get; set; }

        [Parameter]
        public EventCallback<Dictionary<string, object>> OnDataSelected { get; set; }

        public AmXYChart AmXYChartRef { get; set; }

        private bool ErrorState { get; set; } = false;

        private string ErrorMessage { get; set; }

        private List<Series> Series { get; set; }

        private List<Axis> XAxes { get; set; }

        private List<Axis> YAxes { get; set; }

        public DataColumn CategoryColumn { get; private set; }

        public string CategoryAxisType { get; private set; }

        public valdetor.AMCharts.Components.Legend ChartLegend { get; set; }

        protected override void OnParametersSet()
        {
            try
            {
                ErrorState = false;
                if (Data == null || Data.Columns.Count < 2)
                {
                    ErrorMessage = "Invalid data.";
                    ErrorState = true;
                    return;
                }

                CategoryColumn = string.IsNullOrEmpty(CategoryColumnName) ? null : Data.Columns[CategoryColumnName];
                if (CategoryColumn == null)
                {
                    ErrorMessage = "Invalid category column name.";
                    ErrorState = true;
                    return;
                }

                CategoryAxisType = GetAxisType(CategoryColumn.DataType);
                XAxes = new List<Axis>()
                {
                    new Axis()
                    {
                        Type = CategoryAxisType,
                        Title = string.IsNullOrEmpty(CategoryAxisTitle) ? null : new Title() { Text = CategoryAxisTitle },
                        DataFields = CategoryAxisType == $"{AxisType.DateAxis}" ?
                            new DataFields() { DateX = CategoryColumn.ColumnName } :
                            new DataFields() { Category = CategoryColumn.ColumnName },
                        Renderer = new Renderer()
                        {
                            Labels = new Labels() { MaxWidth = CategoryAxisLabelMaxWidth, Rotation = CategoryAxisRotation, Truncate = CategoryAxisLabelMaxWidth.HasValue },
                            MinGridDistance = 30,
                            Grid = new Grid() { Location = 0, Disabled = true }
                        }
                    }
                };

                YAxes = new List<Axis>();
                Series = new List<Series>();
                if (AxisOneColumnNamesAndType != null && AxisOneColumnNamesAndType.Any())
                {
                    YAxes.Add(new Axis() { Id = AXIS_ONE_ID, Type = $"{AxisType.ValueAxis}", Min = AxisOneMin });
                    AddSeries(AxisOneColumnNamesAndType, AXIS_ONE_ID);
                }
                if (AxisTwoColumnNamesAndType != null && AxisTwoColumnNamesAndType.Any())
                {
                    var axisTwo = new Axis()
                    {
                        Id = AXIS_TWO_ID,
                        Type = $"{AxisType.ValueAxis}",
                        Min = AxisTwoMin,
                        Max = AxisTwoMax,
                        Title = string.IsNullOrEmpty(SecondaryAxisTitle) ? null : new Title() { Text = SecondaryAxisTitle },
                        NumberFormatter = string.IsNullOrEmpty(AxisTwoNumberFormat) ? null : new NumberFormatter() { NumberFormat = AxisTwoNumberFormat },
                        // Alone, axis two is the only value axis and stays on the left.
                        Renderer = new Renderer() { Opposite = YAxes.Any() }
                    };
                    if (SyncAxes && YAxes.Any())
                        axisTwo.SyncWithAxis = AXIS_ONE_ID;
                    YAxes.Add(axisTwo);
                    AddSeries(AxisTwoColumnNamesAndType, AXIS_TWO_ID);
                }
                if (ErrorState)
                    return;
                if (!Series.Any())
                {
                    ErrorMessage = "Invalid value columns name.";
                    ErrorState = true;
                    return;
                }

                if (ChartColors == null)
                {
                    ChartColors = new valdetor.AMCharts.Components.Colors() { List = ApplicationTheme.GetChartColors() };
                }
                else if (ChartColors.List == null || !ChartColors.List.Any())
                {
                    ChartColors.List = ApplicationTheme.GetChartColors();
                }

                ChartLegend = new valdetor.AMCharts.Components.Legend()
                {
                    Visible = ShowLegend,
                    Position = $"{SuperLegendPosition.Bottom}".ToLower(),
                    ContentAlign = $"{SuperLegendAlignment.Right}".ToLower(),
                    Markers = new Markers() { Width = 15, Height = 15 }
                };
            }
            catch (Exception ex)
            {
                ErrorMessage = "Unable to load chart.";
                ErrorState = true;
                Console.WriteLine(ex.Message);
            }
        }

        private void AddSeries(Dictionary<string, ValdetorChartType> columns, string axisId)
        {
            foreach (var item in columns)
            {
                var column = Data.Columns[item.Key];
                if (column == null || !IsValueType(column.DataType))
                {
                    ErrorMessage = $"Unsupported Value axis column {item.Key}.";
                    ErrorState = true;
                    return;
                }

                var series = new Series()
                {
                    Name = column.Caption,
                    YAxis = axisId,
                    TooltipText = GetTooltipText(column),
                    DataFields = CategoryAxisType == $"{AxisType.DateAxis}" ?
                        new DataFields() { ValueY = column.ColumnName, DateX = CategoryColumn.ColumnName } :
                        new DataFields() { ValueY = column.ColumnName, CategoryX = CategoryColumn.ColumnName }
                };

                switch (item.Value)
                {
                    case ValdetorChartType.Column:
                    case ValdetorChartType.StackedColumn:
                    case ValdetorChartType.VariableColumn:
                        series.Type = $"{SeriesType.ColumnSeries}";
                        series.Stacked = item.Value == ValdetorChartType.StackedColumn;
                        series.Columns = new Columns()
                        {
                            Template = new Template()
                            {
                                Type = $"{TemplateType.Column}",
                                TooltipText = series.TooltipText,
                                Column = new Column() { CornerRadiusTopLeft = 5, CornerRadiusTopRight = 5 }
                            }
                        };
                        break;
                    case ValdetorChartType.Line:
                    case ValdetorChartType.DefaultLine:
                        series.Type = $"{SeriesType.LineSeries}";
                        series.StrokeWidth = 2;
                        break;
                    case ValdetorChartType.line_dotted:
                        // A thin line marked by a point at each category.
                        series.Type = $"{SeriesType.LineSeries}";
                        series.StrokeWidth = 1;
                        series.Bullets = new Bullets() { Template = new Template() { Type = $"{TemplateType.Bullet}", Radius = 3, TooltipText = series.TooltipText } };
                        break;
                    case ValdetorChartType.AssistantLine:
                        // A reference level such as a capacity, drawn as steps.
                        series.Type = $"{SeriesType.StepLineSeries}";
                        series.StrokeWidth = 2;
                        series.StrokeOpacity = 0.6;
                        break;
                    default:
                        ErrorMessage = $"Column type {item.Value} not supported.";
                        ErrorState = true;
                        return;
                }
                Series.Add(series);
            }
        }

        private string GetTooltipText(DataColumn column)
        {
            if (!string.IsNullOrEmpty(TooltipColumnNameSuffix) && Data.Columns.Contains(column.ColumnName + TooltipColumnNameSuffix))
                return "{" + column.ColumnName + TooltipColumnNameSuffix + "}";
            return CategoryAxisType == $"{AxisType.DateAxis}" ? "{name}\n{dateX}\n{valueY}" : "{name}\n{categoryX}\n{valueY}";
        }

        private bool IsValueType(Type columnType)
        {
            return columnType == typeof(int) || columnType == typeof(decimal) || columnType == typeof(double)
                || columnType == typeof(float) || columnType == typeof(short) || columnType == typeof(long);
        }

        private string GetAxisType(Type columnType)
        {
            if (columnType == typeof(DateTime) || columnType == typeof(DateTimeOffset))
                return $"{AxisType.DateAxis}";
            if (columnType == typeof(TimeSpan))
                return $"{AxisType.DurationAxis}";
            return $"{AxisType.CategoryAxis}";
        }
    }
}
