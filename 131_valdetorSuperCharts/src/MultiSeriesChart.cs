using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.AMCharts;
using valdetor.AMCharts.Components;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.SuperCharts
{
    /// <summary>
    /// Draws several value columns of a table against one category column on an AmXYChart, one
    /// series per value column, as columns, bars (stacked or not) or lines. The rows are ordered by
    /// the category column, descending when SortColumnDescending (on a copy of the table). A column
    /// named value column + TooltipColumnNameSuffix gives that series' tooltip text, and one named
    /// value column + BulletTextColumnNameSuffix its label bullets. Value columns the table lacks
    /// are left out; with none left, or no category column, the message is shown instead.
    /// </summary>
    public class MultiSeriesChart : ComponentBase
    {
        [Parameter] public DataTable Data { get; set; }
        [Parameter] public string CategoryColumnName { get; set; }
        [Parameter] public List<string> ValueColumnNames { get; set; }
        [Parameter] public ValdetorChartType ChartType { get; set; } = ValdetorChartType.Column;
        [Parameter] public string Height { get; set; } = "100%";
        [Parameter] public string Width { get; set; } = "100%";
        [Parameter] public bool SortColumnDescending { get; set; }
        [Parameter] public bool ShowLegend { get; set; }
        [Parameter] public Colors ChartColors { get; set; }
        [Parameter] public string ValueAxisNumberFormat { get; set; }
        [Parameter] public string TooltipColumnNameSuffix { get; set; }
        [Parameter] public string BulletTextColumnNameSuffix { get; set; }
        [Parameter] public int? MinGridDistance { get; set; }
        [Parameter] public int? CategoryAxisRotation { get; set; }
        [Parameter] public EventCallback<Dictionary<string, object>> OnDataSelected { get; set; }

        public DataTable ChartData { get; private set; }
        public List<Series> ChartSeries { get; private set; }
        public List<Axis> XAxes { get; private set; }
        public List<Axis> YAxes { get; private set; }
        public string ErrorMessage { get; private set; }
        private Legend ChartLegend { get; set; }

        private bool IsHorizontal => ChartType == ValdetorChartType.Bar || ChartType == ValdetorChartType.StackedBar;

        protected override void OnParametersSet()
        {
            ErrorMessage = null;
            var valueColumns = Data == null ? new List<string>() : (ValueColumnNames ?? new List<string>()).Where(Data.Columns.Contains).ToList();
            if (Data == null || string.IsNullOrEmpty(CategoryColumnName) || !Data.Columns.Contains(CategoryColumnName))
            {
                ErrorMessage = "Invalid category column name.";
                return;
            }
            if (!valueColumns.Any())
            {
                ErrorMessage = "Invalid value columns name.";
                return;
            }

            ChartData = new DataView(Data) { Sort = $"[{CategoryColumnName}] {(SortColumnDescending ? "DESC" : "ASC")}" }.ToTable();
            if (ChartColors == null)
            {
                ChartColors = SingleSeriesChart.ThemeChartColors();
            }
            ChartLegend = new Legend
            {
                Visible = ShowLegend,
                Position = $"{SuperLegendPosition.Bottom}".ToLower(),
                ContentAlign = $"{SuperLegendAlignment.Right}".ToLower(),
                Markers = new Markers { Width = 15, Height = 15 }
            };

            var isDate = Data.Columns[CategoryColumnName].DataType == typeof(DateTime);
            var categoryAxis = new Axis
            {
                Type = isDate ? $"{AxisType.DateAxis}" : $"{AxisType.CategoryAxis}",
                DataFields = isDate ? null : new DataFields { Category = CategoryColumnName },
                Renderer = new Renderer
                {
                    MinGridDistance = MinGridDistance,
                    Labels = new Labels { Rotation = CategoryAxisRotation, Truncate = true, MaxWidth = 120 },
                    Grid = new Grid { Location = 0, Disabled = true }
                }
            };
            var valueAxis = new Axis
            {
                Type = $"{AxisType.ValueAxis}",
                NumberFormatter = string.IsNullOrEmpty(ValueAxisNumberFormat) ? null : new NumberFormatter { NumberFormat = ValueAxisNumberFormat }
            };
            XAxes = new List<Axis> { IsHorizontal ? valueAxis : categoryAxis };
            YAxes = new List<Axis> { IsHorizontal ? categoryAxis : valueAxis };
            ChartSeries = valueColumns.Select(c => GetSeries(Data.Columns[c], isDate)).ToList();
        }

        private Series GetSeries(DataColumn column, bool isDate)
        {
            var categoryField = isDate ? (IsHorizontal ? "dateY" : "dateX") : (IsHorizontal ? "categoryY" : "categoryX");
            var valueField = IsHorizontal ? "valueX" : "valueY";
            var tooltipColumn = column.ColumnName + TooltipColumnNameSuffix;
            var tooltip = !string.IsNullOrEmpty(TooltipColumnNameSuffix) && Data.Columns.Contains(tooltipColumn)
                ? "{" + tooltipColumn + "}"
                : "{name}\n{" + categoryField + "}\n{" + valueField + "}";
            var isLine = ChartType == ValdetorChartType.Line || ChartType == ValdetorChartType.DefaultLine;
            var series = new Series
            {
                Name = string.IsNullOrEmpty(column.Caption) ? column.ColumnName : column.Caption,
                Type = isLine ? $"{SeriesType.LineSeries}" : $"{SeriesType.ColumnSeries}",
                Stacked = ChartType == ValdetorChartType.StackedColumn || ChartType == ValdetorChartType.StackedBar,
                StrokeWidth = isLine ? 2 : null,
                TooltipText = tooltip,
                DataFields = IsHorizontal
                    ? new DataFields { ValueX = column.ColumnName, CategoryY = isDate ? null : CategoryColumnName, DateY = isDate ? CategoryColumnName : null }
                    : new DataFields { ValueY = column.ColumnName, CategoryX = isDate ? null : CategoryColumnName, DateX = isDate ? CategoryColumnName : null }
            };
            if (!isLine)
            {
                series.Columns = new Columns
                {
                    Template = new Template { Type = $"{TemplateType.Column}", TooltipText = tooltip, Column = new Column() }
                };
            }
            var bulletColumn = column.ColumnName + BulletTextColumnNameSuffix;
            if (!string.IsNullOrEmpty(BulletTextColumnNameSuffix) && Data.Columns.Contains(bulletColumn))
            {
                series.Bullets = new Bullets
                {
                    Values = new List<Value>
                    {
                        new Value { Type = $"{BulletType.LabelBullet}", Visible = true, Label = new Label { Text = "{" + bulletColumn + "}" }, LocationX = IsHorizontal ? 0.5 : null, LocationY = IsHorizontal ? null : 0.5 }
                    }
                };
            }
            return series;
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
            builder.AddComponentParameter(4, "Data", ChartData);
            builder.AddComponentParameter(5, "Series", ChartSeries);
            builder.AddComponentParameter(6, "XAxes", XAxes);
            builder.AddComponentParameter(7, "YAxes", YAxes);
            builder.AddComponentParameter(8, "Height", Height);
            builder.AddComponentParameter(9, "Width", Width);
            builder.AddComponentParameter(10, "Legend", ChartLegend);
            builder.AddComponentParameter(11, "Colors", ChartColors);
            builder.AddComponentParameter(12, "FontSize", (int?)11);
            builder.AddComponentParameter(13, "OnDataSelected", EventCallback.Factory.Create<Dictionary<string, object>>(this, x => OnDataSelected.InvokeAsync(x)));
            builder.CloseComponent();
        }
    }
}
