/*
 * Wraps a generic AmChart component as an XY chart, turning its Blazor parameters into one Chart
 * model that is handed down when rendering. OnInitialized assembles that model once: it copies the
 * series and axis lists, builds the title, and attaches scrollbars, a cursor, formatters and
 * padding only when the matching parameters ask for them. BuildRenderTree passes the model and the
 * remaining display flags to AmChart and captures the child instance in AmChartRef. UpdateRawData
 * can reach the child only through that reference, so it does nothing until the first render has
 * run. Selection events from the child come back through HandleDataSelected to OnDataSelected.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using System.Collections.Generic;
using valdetor.AMCharts.Components.Interfaces;

namespace valdetor.AMCharts.Components
{
    public class AmXYChart : ComponentBase
    {
        /// <summary>
        /// Stored in the Chart model's Data field rather than passed to AmChart as a separate
        /// parameter.
        /// </summary>
        [Parameter] public DataTable Data { get; set; }
        [Parameter] public string Height { get; set; }
        [Parameter] public string Width { get; set; }
        [Parameter] public List<Series> Series { get; set; }
        [Parameter] public List<Axis> XAxes { get; set; }
        [Parameter] public List<Axis> YAxes { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public Legend Legend { get; set; }
        [Parameter] public bool ShowTitle { get; set; }
        [Parameter] public bool EnableExport { get; set; }
        [Parameter] public bool EnableAnnotation { get; set; }
        [Parameter] public Colors Colors { get; set; }
        [Parameter] public string NumberFormat { get; set; }
        [Parameter] public string DateFormat { get; set; }
        [Parameter] public EventCallback<Dictionary<string, object>> OnDataSelected { get; set; }
        [Parameter] public string DurationFormat { get; set; }
        [Parameter] public TimeUnit BaseUnit { get; set; }
        /// <summary>
        /// Built in OnInitialized and not rebuilt elsewhere in this class, so parameter values that
        /// change after initialization are not copied into it.
        /// </summary>
        public Chart XYChart { get; private set; }
        /// <summary>
        /// Set by the reference capture in BuildRenderTree; it stays null until the child component
        /// has rendered.
        /// </summary>
        public AmChart AmChartRef { get; set; }
        [Parameter] public int? FontSize { get; set; }
        [Parameter] public bool EnableXScrollBar { get; set; } = false;
        [Parameter] public bool EnableYScrollBar { get; set; } = false;
        [Parameter] public bool EnableCursor { get; set; } = false;
        [Parameter] public ChartPadding PaddingSettings { get; set; }

        /// <summary>
        /// Null Series, XAxes or YAxes become empty lists, and non-null ones are copied into new
        /// lists, so adding to the chart's lists later does not change the caller's lists.
        /// </summary>
        protected override void OnInitialized()
        {
            // Initialize the XY chart
            XYChart = new Chart
            {
                Titles = new Titles
                {
                    Values = new Value[]
                    {
                        new Value
                        {
                            // The same title string goes into both Text and Html, and ShowTitle
                            // decides whether it is visible.
                            Text = this.Title,
                            Html = this.Title,
                            Visible = ShowTitle,
                            Type = "Label"
                        }
                    }
                },
                Data = Data,
                Series = this.Series != null ? new List<Series>(Series) : new List<Series>(),
                XAxes = XAxes != null ? new List<Axis>(XAxes) : new List<Axis>(),
                YAxes = YAxes != null ? new List<Axis>(YAxes) : new List<Axis>(),
                Legend = this.Legend,
                Type = $"{ChartType.XYChart}",
                Colors = this.Colors,
                FontSize = this.FontSize
            };

            // Each optional part below is attached only when its flag or setting is given;
            // otherwise the Chart property stays null.
            if (EnableXScrollBar)
            {
                this.XYChart.ScrollbarX = new Scrollbar();
            }

            if (EnableYScrollBar)
            {
                this.XYChart.ScrollbarY = new Scrollbar();
            }

            if (EnableCursor)
            {
                this.XYChart.Cursor = new Cursor();
            }

            // An empty string counts as unset, the same as null, so no formatter is created for
            // it.
            if (!string.IsNullOrEmpty(NumberFormat))
            {
                this.XYChart.NumberFormatter = new NumberFormatter { NumberFormat = NumberFormat };
            }

            if (!string.IsNullOrEmpty(DateFormat))
            {
                this.XYChart.DateFormatter = new DateFormatter() { DateFormat = DateFormat };
            }

            // BaseUnit is only used here, so it has no effect unless DurationFormat is also set.
            if (!string.IsNullOrEmpty(DurationFormat))
            {
                // The unit's name is lowercased, so a value whose name is "Hour" would be sent as
                // "hour".
                this.XYChart.DurationFormatter = new DurationFormatter
                {
                    BaseUnit = BaseUnit.ToString().ToLower() ?? "",
                    DurationFormat = DurationFormat
                };
            }

            // Each padding side is copied as given, and a null side stays null on the chart.
            if (PaddingSettings != null)
            {
                this.XYChart.PaddingBottom = PaddingSettings.PaddingBottom;
                this.XYChart.PaddingTop = PaddingSettings.PaddingTop;
                this.XYChart.PaddingLeft = PaddingSettings.PaddingLeft;
                this.XYChart.PaddingRight = PaddingSettings.PaddingRight;
            }
        }

        /// <summary>
        /// Forwards new data to the rendered AmChart without rebuilding this component's Chart
        /// model.
        /// </summary>
        public async Task UpdateRawData(object data)
        {
            // Returns quietly when it is called before the first render has captured the child.
            if (AmChartRef == null)
                return;

            await AmChartRef.UpdateRawData(data);
        }

        /// <summary>
        /// Gives the child component a callback that is bound to this component, and then relays
        /// its selection data to the consumer.
        /// </summary>
        private async Task HandleDataSelected(Dictionary<string, object> data)
        {
            await OnDataSelected.InvokeAsync(data);
        }

        /// <summary>
        /// The sequence numbers 0 to 8 are fixed constants, so Blazor's diffing matches each
        /// parameter to the same slot on every render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AmChart>(0);
            builder.AddComponentParameter(1, "Chart", XYChart);
            builder.AddComponentParameter(2, "Height", Height);
            builder.AddComponentParameter(3, "Width", Width);
            // The chart type is passed twice: once as a string inside the model, and once here as
            // its own parameter.
            builder.AddComponentParameter(4, "ChartType", ChartType.XYChart);
            builder.AddComponentParameter(5, "EnableAnnotation", EnableAnnotation);
            builder.AddComponentParameter(6, "EnableExport", EnableExport);
            builder.AddComponentParameter(7, "OnDataSelected", EventCallback.Factory.Create<Dictionary<string, object>>(this, HandleDataSelected));
            // Casts the captured instance to AmChart so that UpdateRawData can call it.
            builder.AddComponentReferenceCapture(8, value => AmChartRef = (AmChart)value);
            builder.CloseComponent();
        }
    }
}
