using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.AMCharts;
using valdetor.AMCharts.Components;
using valdetor.SuperCharts.Extensions;

namespace valdetor.SuperCharts
{
    /// <summary>
    /// Draws each row of a table as one bubble on an AmXYChart: placed by the X and Y columns on value
    /// axes (duration axes for TimeSpan columns, in seconds), sized by the bubble value column between
    /// BubbleMinSize and BubbleMaxSize, and, with EnableColorRange, coloured from MinColor to MaxColor
    /// over the heat range column. The chart gets a copy holding only those columns and the title.
    /// A missing or non-numeric column is not drawn: the message is shown and passed to OnLoadError.
    /// </summary>
    public class ValdetorBubbleChart : ComponentBase
    {
        /// <summary>The data column of the copy that holds each bubble's colour.</summary>
        public const string ColorColumnName = "BubbleColor";

        [Parameter] public DataTable ChartData { get; set; }
        [Parameter] public string Width { get; set; } = "100%";
        [Parameter] public string Height { get; set; } = "100%";
        [Parameter] public DurationFormat XAxisDurationFormat { get; set; }
        [Parameter] public DurationFormat YAxisDurationFormat { get; set; }
        [Parameter] public int? MinGridDistance { get; set; }
        [Parameter] public int? XAxisLabelRotation { get; set; }
        [Parameter] public string XColumnName { get; set; }
        [Parameter] public string YColumnName { get; set; }
        [Parameter] public string HeatRangeColumnName { get; set; }
        [Parameter] public string BubbleValueColumnName { get; set; }
        [Parameter] public string TitleColumnName { get; set; }
        [Parameter] public EventCallback<Dictionary<string, object>> OnDataSelected { get; set; }
        [Parameter] public string MinColor { get; set; }
        [Parameter] public string MaxColor { get; set; }
        [Parameter] public bool EnableCursor { get; set; }
        [Parameter] public Colors ChartColors { get; set; }
        [Parameter] public bool EnableColorRange { get; set; }
        [Parameter] public string XAxisTitle { get; set; }
        [Parameter] public string YAxisTitle { get; set; }
        [Parameter] public EventCallback<string> OnLoadError { get; set; }
        [Parameter] public int BubbleMaxSize { get; set; } = 40;
        [Parameter] public bool DisableYAxis { get; set; }
        [Parameter] public int BubbleMinSize { get; set; } = 4;

        public DataTable BubbleData { get; private set; }
        public List<Series> ChartSeries { get; private set; }
        public List<Axis> XAxes { get; private set; }
        public List<Axis> YAxes { get; private set; }
        public string ErrorMessage { get; private set; }
        private Colors Colors { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            ErrorMessage = null;
            var valueColumns = new List<string> { XColumnName, YColumnName, BubbleValueColumnName };
            if (EnableColorRange)
                valueColumns.Add(HeatRangeColumnName);
            var named = valueColumns.Append(TitleColumnName).ToList();
            bool Missing(string name) => string.IsNullOrEmpty(name) || !ChartData.Columns.Contains(name);
            if (ChartData == null)
                ErrorMessage = "Invalid data.";
            else if (named.Any(Missing))
                ErrorMessage = $"Column '{named.First(Missing)}' not found.";
            else if (valueColumns.FirstOrDefault(c => !IsNumeric(ChartData.Columns[c].DataType)) is { } notNumeric)
                ErrorMessage = $"Column '{notNumeric}' is not numeric.";
            if (ErrorMessage != null)
            {
                await OnLoadError.InvokeAsync(ErrorMessage);
                return;
            }

            BubbleData = GetBubbleData();
            Colors = ChartColors ?? SingleSeriesChart.ThemeChartColors();
            XAxes = new List<Axis> { GetAxis(XColumnName, XAxisDurationFormat, XAxisTitle, XAxisLabelRotation) };
            YAxes = new List<Axis> { GetAxis(YColumnName, YAxisDurationFormat, YAxisTitle, null) };
            YAxes[0].Disabled = DisableYAxis;

            var tooltip = "{" + TitleColumnName + "}\n"
                + Placeholder("valueX", XColumnName, XAxisDurationFormat) + ", "
                + Placeholder("valueY", YColumnName, YAxisDurationFormat) + ": "
                + Placeholder("value", BubbleValueColumnName, DurationFormat.None);
            ChartSeries = new List<Series>
            {
                new Series
                {
                    Name = ChartData.Columns[BubbleValueColumnName].Caption,
                    Type = $"{SeriesType.LineSeries}",
                    StrokeOpacity = 0,
                    DataFields = new DataFields { ValueX = XColumnName, ValueY = YColumnName, Value = BubbleValueColumnName },
                    Bullets = new Bullets
                    {
                        Values = new List<Value>
                        {
                            new Value
                            {
                                Type = $"{BulletType.CircleBullet}",
                                Visible = true,
                                TooltipText = tooltip,
                                Circle = new Circle
                                {
                                    FillOpacity = 0.7,
                                    PropertyFields = EnableColorRange ? new PropertyFields { Fill = ColorColumnName, Stroke = ColorColumnName } : null
                                }
                            }
                        }
                    },
                    // The bubble's radius follows its value, from the smallest to the largest.
                    HeatRules = new List<HeatRule>
                    {
                        new HeatRule { Target = "bullets.0.circle", Property = "radius", Min = BubbleMinSize, Max = BubbleMaxSize }
                    }
                }
            };
        }

        /// <summary>
        /// One row per source row with the title, the numbers (TimeSpans as seconds) and the colour.
        /// Rows whose heat value is empty get no colour and take the series colour.
        /// </summary>
        private DataTable GetBubbleData()
        {
            var table = new DataTable(ChartData.TableName);
            table.Columns.Add(TitleColumnName, typeof(string));
            foreach (var name in new[] { XColumnName, YColumnName, BubbleValueColumnName }.Distinct())
                table.Columns.Add(name, typeof(double));
            if (EnableColorRange)
                table.Columns.Add(ColorColumnName, typeof(string));

            var heats = ChartData.Rows.OfType<DataRow>().Select(r => EnableColorRange ? ToNumber(ChartData.Columns[HeatRangeColumnName].DataType, r[HeatRangeColumnName]) : null).ToList();
            var min = heats.Where(h => h != null).DefaultIfEmpty(0).Min().GetValueOrDefault();
            var max = heats.Where(h => h != null).DefaultIfEmpty(0).Max().GetValueOrDefault();
            for (var i = 0; i < ChartData.Rows.Count; i++)
            {
                var source = ChartData.Rows[i];
                var row = table.NewRow();
                row[TitleColumnName] = source[TitleColumnName] is DBNull ? DBNull.Value : $"{source[TitleColumnName]}";
                foreach (DataColumn column in table.Columns)
                {
                    if (column.DataType == typeof(double))
                        row[column] = (object)(double?)ToNumber(ChartData.Columns[column.ColumnName].DataType, source[column.ColumnName]) ?? DBNull.Value;
                }
                if (heats[i] != null)
                    row[ColorColumnName] = ColorInterpolator.GetColor(heats[i].Value, min, max, MinColor, MaxColor);
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// A cell as a number: TimeSpans in seconds, numbers as they are; null for an empty cell.
        /// </summary>
        private static decimal? ToNumber(Type type, object value)
        {
            if (value is DBNull)
                return null;
            return type == typeof(TimeSpan) ? (decimal)((TimeSpan)value).TotalSeconds : Convert.ToDecimal(value);
        }

        private static bool IsNumeric(Type type)
        {
            return type == typeof(TimeSpan) || type == typeof(int) || type == typeof(long) || type == typeof(short)
                || type == typeof(double) || type == typeof(float) || type == typeof(decimal);
        }

        private Axis GetAxis(string columnName, DurationFormat durationFormat, string title, int? labelRotation)
        {
            var isDuration = ChartData.Columns[columnName].DataType == typeof(TimeSpan);
            return new Axis
            {
                Type = isDuration ? $"{AxisType.DurationAxis}" : $"{AxisType.ValueAxis}",
                DurationFormatter = isDuration && durationFormat != DurationFormat.None
                    ? new DurationFormatter { BaseUnit = "second", DurationFormat = durationFormat.AsDurationFormat() }
                    : null,
                Title = string.IsNullOrEmpty(title) ? null : new Title { Text = title },
                Renderer = new Renderer { MinGridDistance = MinGridDistance, Labels = new Labels { Rotation = labelRotation } }
            };
        }

        /// <summary>
        /// The tooltip placeholder of a field, written as a duration for a TimeSpan column.
        /// </summary>
        private string Placeholder(string field, string columnName, DurationFormat durationFormat)
        {
            if (ChartData.Columns[columnName].DataType != typeof(TimeSpan))
                return "{" + field + "}";
            return durationFormat == DurationFormat.None
                ? "{" + field + ".formatDuration()}"
                : "{" + field + ".formatDuration(\"" + durationFormat.AsDurationFormat() + "\")}";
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
            builder.OpenComponent<AmXYChart>(3);
            builder.AddComponentParameter(4, "Data", BubbleData);
            builder.AddComponentParameter(5, "Series", ChartSeries);
            builder.AddComponentParameter(6, "XAxes", XAxes);
            builder.AddComponentParameter(7, "YAxes", YAxes);
            builder.AddComponentParameter(8, "Height", Height);
            builder.AddComponentParameter(9, "Width", Width);
            builder.AddComponentParameter(10, "Colors", Colors);
            builder.AddComponentParameter(11, "Legend", new Legend { Visible = false });
            builder.AddComponentParameter(12, "EnableCursor", EnableCursor);
            builder.AddComponentParameter(13, "FontSize", (int?)11);
            builder.AddComponentParameter(14, "OnDataSelected", EventCallback.Factory.Create<Dictionary<string, object>>(this, x => OnDataSelected.InvokeAsync(x)));
            builder.CloseComponent();
        }
    }
}
