using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.AMCharts;
using valdetor.AMCharts.Components;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.SuperCharts.Extensions;

namespace valdetor.SuperCharts
{
    /// <summary>
    /// Draws one value column of a table against its category column: as columns, bars or a line
    /// on an AmXYChart, or as slices on an AmPieChart. The rows are sorted by value or category
    /// when SortBy asks for it (on a copy, the caller's table is kept). A table without the two
    /// named columns, or a value column that is not numeric (or a duration), is not drawn: the
    /// message is shown and passed to OnLoadError.
    /// </summary>
    public class SingleSeriesChart : ComponentBase
    {
        [Parameter] public DataTable Data { get; set; }
        [Parameter] public string CategoryColumnName { get; set; }
        [Parameter] public string ValueColumnName { get; set; }
        [Parameter] public ValdetorChartType ChartType { get; set; } = ValdetorChartType.Column;
        [Parameter] public string Height { get; set; } = "100%";
        [Parameter] public string Width { get; set; } = "100%";
        [Parameter] public string ChartNumberFormat { get; set; }
        [Parameter] public SortBy SortBy { get; set; } = SortBy.NoSort;
        [Parameter] public SortOrder SortOrder { get; set; }
        [Parameter] public int? XAxisLabelRotation { get; set; }
        [Parameter] public int? MinGridDistance { get; set; }
        [Parameter] public int? AxisMinValue { get; set; }
        [Parameter] public bool ShowLegend { get; set; }
        [Parameter] public SuperLegendPosition? SuperLegendPosition { get; set; }
        [Parameter] public SuperLegendAlignment? SuperLegendAlignment { get; set; }
        [Parameter] public Colors ChartColors { get; set; }
        [Parameter] public bool EnableRegressionLine { get; set; }
        [Parameter] public string RegressionLineType { get; set; }
        [Parameter] public TimeUnit BaseTimeUnit { get; set; }
        [Parameter] public TimeUnit ResultingTimeUnit { get; set; }
        [Parameter] public bool DisablePieChartLabel { get; set; }
        [Parameter] public bool CondensePieChart { get; set; }
        [Parameter] public int? PieChartRadius { get; set; }
        [Parameter] public string ValueAxisTitle { get; set; }
        [Parameter] public string CategoryAxisTitle { get; set; }
        [Parameter] public bool ValueAxisInversedDirection { get; set; }
        [Parameter] public SuperBulletSettings BulletSettings { get; set; }
        /// <summary>
        /// A column named value column + this suffix holds the text of each value's label bullet.
        /// </summary>
        [Parameter] public string BulletTextColumnNameSuffix { get; set; }
        [Parameter] public EventCallback<string> OnLoadError { get; set; }
        [Parameter] public EventCallback<Dictionary<string, object>> OnDataSelected { get; set; }

        public DataTable ChartData { get; private set; }
        public List<Series> ChartSeries { get; private set; }
        public List<Axis> XAxes { get; private set; }
        public List<Axis> YAxes { get; private set; }
        public string ErrorMessage { get; private set; }
        private Legend ChartLegend { get; set; }
        private string DurationFormat { get; set; }
        private AMCharts.TimeUnit ChartBaseUnit { get; set; }

        private bool IsPie => ChartType == ValdetorChartType.Pie || ChartType == ValdetorChartType.Donut;
        private bool IsHorizontal => ChartType == ValdetorChartType.Bar || ChartType == ValdetorChartType.StackedBar;

        protected override async Task OnParametersSetAsync()
        {
            ErrorMessage = null;
            if (Data == null || string.IsNullOrEmpty(CategoryColumnName) || !Data.Columns.Contains(CategoryColumnName)
                || string.IsNullOrEmpty(ValueColumnName) || !Data.Columns.Contains(ValueColumnName))
            {
                ErrorMessage = "Invalid data.";
            }
            else if (!IsValueType(Data.Columns[ValueColumnName].DataType))
            {
                ErrorMessage = "Unsupported Value axis column type.";
            }

            if (ErrorMessage != null)
            {
                await OnLoadError.InvokeAsync(ErrorMessage);
                return;
            }

            ChartData = Sorted(Data);
            SetDurationFormat();
            SetColors();
            ChartLegend = new Legend
            {
                Visible = ShowLegend,
                Position = $"{SuperLegendPosition ?? SuperCharts.SuperLegendPosition.Bottom}".ToLower(),
                ContentAlign = $"{SuperLegendAlignment ?? SuperCharts.SuperLegendAlignment.Right}".ToLower(),
                Markers = new Markers { Width = 15, Height = 15 }
            };
            if (IsPie)
                SetPieSeries();
            else
                SetXYSeries();
        }

        private DataTable Sorted(DataTable data)
        {
            if (SortBy == SortBy.NoSort)
                return data;

            var view = new DataView(data)
            {
                Sort = $"[{(SortBy == SortBy.Value ? ValueColumnName : CategoryColumnName)}] {(SortOrder == SortOrder.Descending ? "DESC" : "ASC")}"
            };
            return view.ToTable();
        }

        private void SetDurationFormat()
        {
            DurationFormat = null;
            if (BaseTimeUnit != TimeUnit.None && ResultingTimeUnit != TimeUnit.None)
            {
                ChartBaseUnit = BaseTimeUnit.ToAMChartTimeUnit();
                DurationFormat = ResultingTimeUnit.AsDurationFormat();
            }
        }

        private void SetColors()
        {
            if (ChartColors == null)
            {
                ChartColors = ThemeChartColors();
            }
            else if (ChartColors.List == null || !ChartColors.List.Any())
            {
                ChartColors.List = ApplicationTheme.GetChartColors();
            }
        }

        /// <summary>
        /// The theme's chart colours, the default of this chart and of MultiSeriesChart.
        /// </summary>
        internal static Colors ThemeChartColors() => new Colors
        {
            List = ApplicationTheme.GetChartColors(),
            HeaderTextColor = ApplicationTheme.GetHexColorFromName("headertext"),
            BackgroundColor = ApplicationTheme.GetHexColorFromName("containerwrapper-alternate"),
            TextColor = ApplicationTheme.GetHexColorFromName("bodytext")
        };

        private void SetPieSeries()
        {
            ChartSeries = new List<Series>
            {
                new Series
                {
                    Name = Data.Columns[ValueColumnName].Caption,
                    Type = $"{SeriesType.PieSeries}",
                    DataFields = new DataFields { Value = ValueColumnName, Category = CategoryColumnName },
                    Labels = new Labels { Disabled = DisablePieChartLabel || CondensePieChart, Truncate = CondensePieChart, MaxWidth = CondensePieChart ? 100 : null },
                    Ticks = new Ticks { Disabled = DisablePieChartLabel || CondensePieChart }
                }
            };
        }

        private void SetXYSeries()
        {
            var categoryColumn = Data.Columns[CategoryColumnName];
            var categoryAxisType = categoryColumn.DataType == typeof(DateTime) || categoryColumn.DataType == typeof(DateTimeOffset)
                ? $"{AxisType.DateAxis}" : $"{AxisType.CategoryAxis}";
            var isDate = categoryAxisType == $"{AxisType.DateAxis}";
            var valueColumnType = Data.Columns[ValueColumnName].DataType;

            var categoryAxis = new Axis
            {
                Type = categoryAxisType,
                DataFields = isDate ? null : new DataFields { Category = CategoryColumnName },
                Title = string.IsNullOrEmpty(CategoryAxisTitle) ? null : new Title { Text = CategoryAxisTitle },
                Renderer = new Renderer
                {
                    MinGridDistance = MinGridDistance,
                    Labels = new Labels { Rotation = XAxisLabelRotation, Truncate = true, MaxWidth = 120 },
                    Grid = new Grid { Location = 0, Disabled = true }
                }
            };
            var valueAxis = new Axis
            {
                Type = valueColumnType == typeof(TimeSpan) ? $"{AxisType.DurationAxis}" : $"{AxisType.ValueAxis}",
                Min = AxisMinValue,
                Title = string.IsNullOrEmpty(ValueAxisTitle) ? null : new Title { Text = ValueAxisTitle },
                NumberFormatter = string.IsNullOrEmpty(ChartNumberFormat) ? null : new NumberFormatter { NumberFormat = ChartNumberFormat },
                Renderer = new Renderer { Inversed = ValueAxisInversedDirection }
            };
            XAxes = new List<Axis> { IsHorizontal ? valueAxis : categoryAxis };
            YAxes = new List<Axis> { IsHorizontal ? categoryAxis : valueAxis };

            var dataFields = IsHorizontal
                ? new DataFields { ValueX = ValueColumnName, CategoryY = isDate ? null : CategoryColumnName, DateY = isDate ? CategoryColumnName : null }
                : new DataFields { ValueY = ValueColumnName, CategoryX = isDate ? null : CategoryColumnName, DateX = isDate ? CategoryColumnName : null };
            var isLine = ChartType == ValdetorChartType.Line || ChartType == ValdetorChartType.DefaultLine;
            var series = new Series
            {
                Name = Data.Columns[ValueColumnName].Caption,
                Type = isLine ? $"{SeriesType.LineSeries}" : $"{SeriesType.ColumnSeries}",
                Stacked = ChartType == ValdetorChartType.StackedColumn || ChartType == ValdetorChartType.StackedBar,
                StrokeWidth = isLine ? 2 : null,
                DataFields = dataFields,
                TooltipText = IsHorizontal ? "{categoryY}: {valueX}" : (isDate ? "{dateX}: {valueY}" : "{categoryX}: {valueY}")
            };
            if (!isLine)
            {
                series.Columns = new Columns
                {
                    Template = new Template
                    {
                        Type = $"{TemplateType.Column}",
                        TooltipText = series.TooltipText,
                        Column = new Column { CornerRadiusTopLeft = 5, CornerRadiusTopRight = 5, CornerRadiusBottomLeft = 5, CornerRadiusBottomRight = 5 }
                    }
                };
            }
            if (BulletSettings?.Enabled == true && !string.IsNullOrEmpty(BulletTextColumnNameSuffix)
                && Data.Columns.Contains(ValueColumnName + BulletTextColumnNameSuffix))
            {
                series.Bullets = new Bullets
                {
                    Values = new List<Value>
                    {
                        new Value
                        {
                            Type = $"{BulletType.LabelBullet}",
                            Visible = true,
                            Label = new Label
                            {
                                Text = "{" + ValueColumnName + BulletTextColumnNameSuffix + "}",
                                FontSize = BulletSettings.FontSize,
                                Dx = BulletSettings.DX,
                                Dy = BulletSettings.DY
                            },
                            LocationX = BulletSettings.LocationX,
                            LocationY = BulletSettings.LocationY
                        }
                    }
                };
            }
            if (EnableRegressionLine)
            {
                series.Plugins = new List<Plugin>
                {
                    new Plugin
                    {
                        Type = $"{PluginType.Regression}",
                        Method = (RegressionLineType ?? $"{PluginMethods.Linear}").ToLower()
                    }
                };
            }
            ChartSeries = new List<Series> { series };
        }

        /// <summary>
        /// Numbers, and durations (drawn on a duration axis).
        /// </summary>
        private static bool IsValueType(Type columnType)
        {
            return columnType == typeof(int) || columnType == typeof(long) || columnType == typeof(short)
                || columnType == typeof(double) || columnType == typeof(float) || columnType == typeof(decimal)
                || columnType == typeof(TimeSpan);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ErrorMessage != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-h-full tw-w-full tw-flex tw-items-center tw-justify-center");
                builder.AddContent(2, ErrorMessage);
                builder.CloseElement();
                return;
            }

            if (IsPie)
            {
                builder.OpenComponent<AmPieChart>(3);
                builder.AddComponentParameter(4, "Radius", PieChartRadius);
                builder.AddComponentParameter(5, "InnerRadius", ChartType == ValdetorChartType.Donut ? (int?)50 : null);
                builder.AddComponentParameter(6, "HideLabels", DisablePieChartLabel);
            }
            else
            {
                builder.OpenComponent<AmXYChart>(7);
                builder.AddComponentParameter(8, "XAxes", XAxes);
                builder.AddComponentParameter(9, "YAxes", YAxes);
                builder.AddComponentParameter(10, "BaseUnit", ChartBaseUnit);
            }
            builder.AddComponentParameter(11, "Data", ChartData);
            builder.AddComponentParameter(12, "Series", ChartSeries);
            builder.AddComponentParameter(13, "Height", Height);
            builder.AddComponentParameter(14, "Width", Width);
            builder.AddComponentParameter(15, "Legend", ChartLegend);
            builder.AddComponentParameter(16, "Colors", ChartColors);
            builder.AddComponentParameter(17, "NumberFormat", ChartNumberFormat);
            builder.AddComponentParameter(18, "DurationFormat", DurationFormat);
            builder.AddComponentParameter(19, "FontSize", (int?)11);
            builder.AddComponentParameter(20, "OnDataSelected", EventCallback.Factory.Create<Dictionary<string, object>>(this, x => OnDataSelected.InvokeAsync(x)));
            builder.CloseComponent();
        }
    }
}
