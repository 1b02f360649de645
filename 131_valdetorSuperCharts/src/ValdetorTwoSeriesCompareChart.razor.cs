/*
 * Builds the configuration for an XY chart that compares one or more value columns of a DataTable
 * against one category column, drawing each as a column, line or area series. OnInitialized runs
 * the steps in a fixed order: reject tables with fewer than two columns, pad and sort date-keyed
 * data, resolve column names into DataColumns, build the category X axis and value Y axis, then
 * one series per value column, then colours and legend. Steps report problems by setting
 * ErrorMessage and ErrorState instead of throwing, and any exception is caught and turned into the
 * same error state. CategoryAxisType, set by the axis step, decides which data fields and tooltip
 * each series uses, so axes must be built before series.
 */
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
    public partial class ValdetorTwoSeriesCompareChart : ComponentBase
    {
        [Parameter]
        public DataTable Data { get; set; }

        [Parameter]
        public string Width { get; set; }

        [Parameter]
        public string Height { get; set; }

        [Parameter]
        public string CategoryColumnName { get; set; }

        [Parameter]
        public bool ShowLegend { get; set; } = false;

        /// <summary>
        /// Each entry names a value column of Data, the chart type to draw it with, and a colour
        /// used for stroke and fill; an empty colour leaves the series without one.
        /// </summary>
        [Parameter]
        public List<(string, ValdetorChartType, string)>? ValueColumnSettings { get; set; }

        [Parameter]
        public EventCallback<Dictionary<string, object>> OnDataSelected { get; set; }

        [Parameter]
        public bool TruncateCategoryAxisLabel { get; set; }

        /// <summary>
        /// Passed through as the category axis label MaxWidth; null leaves it unset.
        /// </summary>
        [Parameter]
        public int? CategoryAxisLabelMaxWidth { get; set; } = null;

        [Parameter]
        public bool WrapCategoryAxisLabel { get; set; } = false;

        /// <summary>
        /// When false the value axis minimum is fixed at zero; when true the minimum is left unset.
        /// </summary>
        [Parameter]
        public bool ShowNegativeValues { get; set; } = false;

        public AmXYChart? AmXYChartRef { get; set; }

        /// <summary>
        /// Set by any failing step, with ErrorMessage holding the text; OnInitialized checks it
        /// after column resolution and stops building.
        /// </summary>
        private bool ErrorState { get; set; } = false;

        private string ErrorMessage { get; set; }

        private List<Series> Series { get; set; }

        private List<Axis>? XAxes { get; set; }

        private List<Axis>? YAxes { get; set; }

        /// <summary>
        /// Resolved from CategoryColumnName by SetColumns; the DataColumnCollection indexer yields
        /// null for an unknown name, which later surfaces as an exception caught in OnInitialized.
        /// </summary>
        public DataColumn? CategoryColumn { get; private set; }

        public List<(DataColumn, ValdetorChartType, string)>? ValueColumns { get; private set; }

        /// <summary>
        /// Holds an AxisType name as text, compared against AxisType.DateAxis to choose date or
        /// category data fields and tooltips.
        /// </summary>
        public string CategoryAxisType { get; private set; }

        public string ValueAxisType { get; private set; }

        /// <summary>
        /// Flips to true only once the first render has completed.
        /// </summary>
        public bool IsReady { get; private set; } = false;

        public int ParametersChanged { get; set; } = 0;

        public bool ParametersChanging { get; set; } = false;

        public valdetor.AMCharts.Components.Colors? ChartColors { get; private set; } = null;

        public valdetor.AMCharts.Components.Legend? ChartLegend { get; set; } = null;

        protected override void OnInitialized()
        {
            try
            {
                // A comparison needs a category column and at least one value column, so a null
                // table or one with fewer than two columns is rejected before anything else runs.
                if (Data == null || Data.Columns.Count < 2)
                {
                    this.ErrorMessage = $"Invalid data.";
                    this.ErrorState = true;
                    return;
                }

                // Padding only happens when the first column holds DateTime values; it replaces
                // Data with a padded, sorted table.
                PadData();

                // Sorts again by the category column when the first column holds dates; the sort
                // expression is built from CategoryColumnName, so it must name a real column.
                if (Data.Columns[0] != null && Data.Columns[0].DataType == typeof(DateTime))
                {
                    this.Data.DefaultView.Sort = this.CategoryColumnName + " ASC";
                    this.Data = this.Data.DefaultView.ToTable();
                }

                SetColumns();

                // SetColumns reports a blank category name or empty value settings through
                // ErrorState; returning here keeps the axis code from reading a null
                // CategoryColumn.
                if (ErrorState == true)
                    return;

                // Must come before the series loop because it sets CategoryAxisType, which each
                // series reads.
                SetCategoryAxis();

                // The category axis fills XAxes and this call fills YAxes; passing false would
                // replace the category axis in XAxes with a value axis.
                SetValueAxis(true);

                this.Series = new List<Series>();
                if (this.ValueColumns == null)
                {
                    this.ErrorMessage = "ValueColumns is null.";
                    this.ErrorState = true;
                    return;
                }

                // Column settings become column series, Line and Area share the line builder, and
                // any other type, StackedColumn included, stops with an error.
                foreach (var columnSettings in this.ValueColumns)
                {
                    switch (columnSettings.Item2)
                    {
                        case ValdetorChartType.Column:
                            SetCoulmnSeries(columnSettings);
                            break;
                        case ValdetorChartType.Line:
                        case ValdetorChartType.Area:
                            SetLineSeries(columnSettings);
                            break;
                        default:
                            this.ErrorMessage = $"Column type {columnSettings.Item2} not supported.";
                            this.ErrorState = true;
                            return;
                    }

                }

                // Missing colours come from the application theme: a null Colors object is built
                // whole, otherwise only an empty list or a blank colour string is replaced and set
                // values are kept.
                if (this.ChartColors == null)
                {
                    this.ChartColors = new valdetor.AMCharts.Components.Colors()
                    {
                        List = ApplicationTheme.GetChartColors(),
                        HeaderTextColor = ApplicationTheme.GetHexColorFromName("headertext"),
                        BackgroundColor = ApplicationTheme.GetHexColorFromName("containerwrapper-alternate"),
                        TextColor = ApplicationTheme.GetHexColorFromName("bodytext")
                    };
                }
                else
                {
                    if (!this.ChartColors.List.Any())
                    {
                        this.ChartColors.List = ApplicationTheme.GetChartColors();
                    }
                    if (string.IsNullOrWhiteSpace(this.ChartColors.HeaderTextColor))
                    {
                        this.ChartColors.HeaderTextColor = ApplicationTheme.GetHexColorFromName("headertext");
                    }
                    if (string.IsNullOrWhiteSpace(this.ChartColors.TextColor))
                    {
                        this.ChartColors.TextColor = ApplicationTheme.GetHexColorFromName("bodytext");
                    }
                    if (string.IsNullOrWhiteSpace(this.ChartColors.BackgroundColor))
                    {
                        this.ChartColors.BackgroundColor = ApplicationTheme.GetHexColorFromName("containerwrapper-alternate");
                    }
                }

                // The legend sits at the bottom, aligned right, with 15 by 15 markers; the enum
                // names are lower-cased into strings such as "bottom" and "right".
                this.ChartLegend = new valdetor.AMCharts.Components.Legend()
                {
                    Visible = this.ShowLegend,
                    Position = $"{SuperLegendPosition.Bottom}".ToLower(),
                    ContentAlign = $"{SuperLegendAlignment.Right}".ToLower(),
                    Markers = new Markers()
                    {
                        Width = 15,
                        Height = 15,
                    }
                };
            }
            catch (Exception ex)
            {
                // Any exception, such as from a null ValueColumnSettings or an unknown column
                // name, ends in one generic message, with only the exception text written to the
                // console.
                this.ErrorMessage = $"Unable to load chart.";
                this.ErrorState = true;
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Adds one extra row before the first row and one after the last, each a copy of that
        /// row's values with the date moved one month out; if the first row falls in March and the
        /// last in June, the new rows carry February and July.
        /// </summary>
        private void PadData()
        {
            if (this.Data != null && this.Data.Rows.Count > 0 && this.Data.Columns[0].DataType == typeof(DateTime))
            {
                // Works on a copy so the added rows never land in the table the parent passed in.
                this.Data = this.Data.Copy();
                var preBlankRow = this.Data.NewRow();
                var postBlankRow = this.Data.NewRow();
                var firstRow = this.Data.Rows[0];
                var lastRow = this.Data.Rows[this.Data.Rows.Count - 1];
                // The new rows start with every value of the first or last row, so the value
                // columns repeat at the padded dates.
                preBlankRow.ItemArray = firstRow.ItemArray.Clone() as object[] ?? Array.Empty<object>();
                postBlankRow.ItemArray = lastRow.ItemArray.Clone() as object[] ?? Array.Empty<object>();
                preBlankRow.SetField<DateTime>(0, firstRow.Field<DateTime>(0).AddMonths(-1));
                postBlankRow.SetField<DateTime>(0, lastRow.Field<DateTime>(0).AddMonths(1));
                this.Data.Rows.Add(preBlankRow);
                this.Data.Rows.Add(postBlankRow);
                var dataView = this.Data.DefaultView;
                // The sort uses CategoryColumnName. An empty table, or one whose first column is
                // not a DateTime, skips padding entirely.
                dataView.Sort = this.CategoryColumnName + " ASC";
                // ToTable materialises the sorted view, so later code sees the padded rows in date
                // order.
                this.Data = dataView.ToTable();
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                this.IsReady = true;
            };
        }

        /// <summary>
        /// Turns the names in CategoryColumnName and ValueColumnSettings into DataColumns of Data,
        /// keeping each setting's chart type and colour; a blank category name or an empty settings
        /// list sets the error state.
        /// </summary>
        private void SetColumns()
        {
            if (!string.IsNullOrEmpty(CategoryColumnName))
            {
                this.CategoryColumn = Data.Columns[CategoryColumnName];
            }
            else
            {
                this.ErrorMessage = $"Invalid category column name.";
                this.ErrorState = true;
                return;
            }

            // Any throws on a null list, which the catch in OnInitialized turns into the generic
            // error.
            if (this.ValueColumnSettings.Any())
            {
                this.ValueColumns = new List<(DataColumn, ValdetorChartType, string)>();

                foreach (var item in this.ValueColumnSettings)
                {
                    // An unknown name gives a null column here, which fails later when a series
                    // reads its DataType.
                    var tuplet = (Data.Columns[item.Item1], item.Item2, item.Item3);
                    this.ValueColumns.Add(tuplet);
                }
            }
            else
            {
                this.ErrorMessage = $"Invalid value columns name.";
                this.ErrorState = true;
                return;
            }

        }

        /// <summary>
        /// Builds the category axis on X by default, or on Y when isHorizontal is true;
        /// OnInitialized only ever uses the default.
        /// </summary>
        private void SetCategoryAxis(bool isHorizontal = false)
        {
            if (!isHorizontal)
            {
                this.XAxes = new List<Axis>();
                // GetAxisType picks a date, duration or category axis from the column type; the
                // date case binds the column as a date field and the others bind it as a category.
                this.CategoryAxisType = GetAxisType(this.CategoryColumn.DataType);
                var axis = new Axis()
                {
                    Type = CategoryAxisType,
                    DataFields = CategoryAxisType == $"{AxisType.DateAxis}" ?
                        new DataFields() { DateY = this.CategoryColumn.ColumnName } :
                        new DataFields() { Category = this.CategoryColumn.ColumnName },
                    Renderer = new Renderer()
                    {
                        Labels = new Labels()
                        {
                            Truncate = TruncateCategoryAxisLabel,
                             Wrap = this.WrapCategoryAxisLabel,
                             MaxWidth = CategoryAxisLabelMaxWidth
                        },
                        MinGridDistance = 30,
                        Grid = new Grid()
                        {
                            Location = 0,
                            Disabled = true,
                        }
                    },
                    StartLocation = 1,
                    EndLocation = 0
                };
                this.XAxes.Add(axis);
            }
            else
            {
                // The horizontal layout fixes the axis minimum at zero, uses MinGridDistance 10
                // instead of 30 and binds dates to DateX.
                this.YAxes = new List<Axis>();
                this.CategoryAxisType = GetAxisType(this.CategoryColumn.DataType);
                var axis = new Axis()
                {
                    Min = 0,
                    Type = CategoryAxisType,
                    DataFields = CategoryAxisType == $"{AxisType.DateAxis}" ?
                        new DataFields() { DateX = this.CategoryColumn.ColumnName } :
                        new DataFields() { Category = this.CategoryColumn.ColumnName },
                    Renderer = new Renderer()
                    {                        
                        MinGridDistance = 10,
                        Grid = new Grid()
                        {
                            Location = 0,
                            Disabled = true,
                        }
                    }
                };
                this.YAxes.Add(axis);
            }
        }

        /// <summary>
        /// Replaces the whole axis list on the chosen side with a single value axis, so it must be
        /// called with the orientation opposite to SetCategoryAxis.
        /// </summary>
        private void SetValueAxis(bool isHorizontal = false)
        {
            this.ValueAxisType = $"{AxisType.ValueAxis}";
            if (!isHorizontal)
            {
                this.XAxes = new List<Axis>()
                {
                    (new Axis()
                    {
                        Type = ValueAxisType
                    })
                };
            }
            else
            {
                this.YAxes = new List<Axis>()
                {
                    (new Axis()
                    {
                        Type = ValueAxisType,
                        Min = this.ShowNegativeValues ? null : 0
                    })
                };
            }
        }

        /// <summary>
        /// Adds a line series of width 2 for a numeric column; Area is the same series with
        /// FillOpacity 0.3, while Line leaves fill unset. Values bind to ValueY and the category to
        /// DateX on a date axis or CategoryX otherwise, so a duration axis also uses CategoryX.
        /// </summary>
        private void SetLineSeries((DataColumn, ValdetorChartType, string) columnSettings)
        {
            // A non-numeric column sets the error state and adds no series, while the caller's
            // loop moves on to the next setting.
            if (!IsValueType(columnSettings.Item1.DataType))
            {
                this.ErrorMessage = $"Unsupported Value axis column type.";
                this.ErrorState = true;
                return;
            }
            var series = new Series()
            {
                Name = columnSettings.Item1.Caption,
                Type = $"{SeriesType.LineSeries}",
                Stroke = string.IsNullOrEmpty(columnSettings.Item3) ? null : columnSettings.Item3,
                StrokeWidth = 2,
                FillOpacity = columnSettings.Item2 == ValdetorChartType.Area ? 0.3 : null,
                DataFields = CategoryAxisType == $"{AxisType.DateAxis}" ?
                        new DataFields() { ValueY = columnSettings.Item1.ColumnName, DateX = this.CategoryColumn.ColumnName } :
                        new DataFields() { ValueY = columnSettings.Item1.ColumnName, CategoryX = this.CategoryColumn.ColumnName }
            };
            this.Series.Add(series);
        }

        /// <summary>
        /// Adds a column series with all four corners rounded by 5 and a tooltip listing series
        /// name, date or category, and value; the setting's colour both fills and outlines the
        /// columns.
        /// </summary>
        private void SetCoulmnSeries((DataColumn, ValdetorChartType, string) columnSettings)
        {
            if (!IsValueType(columnSettings.Item1.DataType))
            {
                this.ErrorMessage = $"Unsupported Value axis column type.";
                this.ErrorState = true;
                return;
            }
            var series = new Series()
            {
                Stacked = columnSettings.Item2 == ValdetorChartType.StackedColumn,
                Name = columnSettings.Item1.Caption,
                Type = $"{SeriesType.ColumnSeries}",
                Columns = new Columns()
                {
                    Template = new Template()
                    {
                        Column = new Column()
                        {
                            CornerRadiusTopLeft = 5,
                            CornerRadiusTopRight = 5,
                            CornerRadiusBottomLeft = 5,
                            CornerRadiusBottomRight = 5
                        },
                        Type = $"{TemplateType.Column}",
                        TooltipText = CategoryAxisType == $"{AxisType.DateAxis}" ? "{name}\n{dateX}\n{valueY}" : "{name}\n{categoryX}\n{valueY}",
                        Fill = string.IsNullOrEmpty(columnSettings.Item3) ? null : columnSettings.Item3,
                        Stroke = string.IsNullOrEmpty(columnSettings.Item3) ? null : columnSettings.Item3
                    }
                },
                DataFields = CategoryAxisType == $"{AxisType.DateAxis}" ?
                        new DataFields() { ValueY = columnSettings.Item1.ColumnName, DateX = this.CategoryColumn.ColumnName } :
                        new DataFields() { ValueY = columnSettings.Item1.ColumnName, CategoryX = this.CategoryColumn.ColumnName }
            };

            this.Series.Add(series);
        }

        /// <summary>
        /// Accepts only int, short, long, float, double and decimal; any other type, such as string
        /// or byte, and a null type return false.
        /// </summary>
        private bool IsValueType(Type columnType)
        {
            if (columnType != null)
            {
                if (columnType == typeof(Int32))
                    return true;
                if (columnType == typeof(decimal))
                    return true;
                if (columnType == typeof(double))
                    return true;
                if (columnType == typeof(float))
                    return true;
                if (columnType == typeof(short))
                    return true;
                if (columnType == typeof(long))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// DateTime and DateTimeOffset map to DateAxis and TimeSpan to DurationAxis; everything
        /// else, including numeric types and null, gives CategoryAxis, so an int category column is
        /// plotted as categories.
        /// </summary>
        private string GetAxisType(Type columnType)
        {
            if (columnType != null)
            {
                if (columnType == typeof(DateTime))
                    return $"{AxisType.DateAxis}";
                if (columnType == typeof(DateTimeOffset))
                    return $"{AxisType.DateAxis}";
                if (columnType == typeof(TimeSpan))
                    return $"{AxisType.DurationAxis}";
            }
            return $"{AxisType.CategoryAxis}";
        }
    }
}
