/*
 * Builds a pie chart configuration from simple parameters and renders it through an AmChart
 * component. OnInitialized assembles the Chart once, covering title, radii, data, series, legend,
 * formatters, colors and padding, and then adjusts every series. BuildRenderTree passes that Chart
 * to AmChart together with the sizes, the PieChart type and the export flag. Selections raised by
 * AmChart are relayed to this component's OnDataSelected. Because the Chart is built only in
 * OnInitialized, parameters changed afterwards do not reach the chart.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.AMCharts.Components
{
    public class AmPieChart : ComponentBase
    {
        [Parameter]
        public DataTable Data { get; set; }

        /// <summary>
        /// Height of the container in px, % or em.
        /// </summary>
       [Parameter]
       public string Height { get; set; }

       /// <summary>
       /// Width of the container in px, % or em.
       /// </summary>
       [Parameter]
       public string Width { get; set; }

       /// <summary>
       /// The outer radius of the Pie in percent.
       /// Radius defines the outer shape, use it to create basic Pie and donut charts.
       /// </summary>
       [Parameter]
       public int? Radius { get; set; }

       /// <summary>
       /// The inner radius of the Pie in percent.
       ///  Inner radius defines the inner circle, use it to create donut charts.
       /// </summary>
       [Parameter]
       public int? InnerRadius { get; set; }
       /// <summary>
       /// A list of series for a Pie.
       /// </summary>
       [Parameter]
       public List<Series> Series { get; set; }

       /// <summary>
       /// Title of the chart
       /// </summary>
       [Parameter]
       public string Title { get; set; }

       [Parameter] public Legend Legend { get; set; }
       /// <summary>
       /// By setting EnableExport param to true, you enable
       /// export functionality in your amchart component.
       /// </summary>
       [Parameter]
       public bool EnableExport { get; set; }
       [Parameter] public bool EnableAnnotation { get; set; }

       /// <summary>
       /// By setting ShowTitle true.
       /// </summary>
       [Parameter]
       public bool ShowTitle { get; set; }

       /// <summary>
       /// Font size for the whole chart.
       /// </summary>
       [Parameter]
       public int? FontSize { get; set; }

       [Parameter]
       public EventCallback<Dictionary<string, object>> OnDataSelected { get; set; }

       [Parameter] public bool HideLabels { get; set; }
       
       [Parameter] public string NumberFormat { get; set; }
       [Parameter] public string DateFormat { get; set; }
       [Parameter] public string DurationFormat { get; set; }

       [Parameter] public TimeUnit BaseUnit { get; set; }
       /// <summary>
       /// Configuration built in OnInitialized and handed to AmChart as its Chart parameter.
       /// </summary>
       public Chart PieChart { get; private set; }

       [Parameter] public Colors Colors { get; set; }
       [Parameter] public ChartPadding PaddingSettings { get; set; }
       protected override void OnInitialized()
        {
            // A Radius of 70 becomes "70%", and a null Radius gives "80"; InnerRadius follows the
            // same rule with "60". An empty NumberFormat or DateFormat falls back to "#.##" or
            // "MMM d, yyyy". The Series list is copied, but the Series objects in it still belong
            // to the caller, so the edits below change them as well.
            var chart = new Chart()
            {
                Titles = new valdetor.AMCharts.Components.Titles()
                {
                    Values = new[]{new Value()
                        {
                            Text = this.Title,
                            Html = this.Title,
                            Visible = ShowTitle,
                            Type = "Label"
                        }} 
                },
                Radius = Radius.HasValue ? $"{Radius}%" : "80",
                InnerRadius = InnerRadius.HasValue ? $"{InnerRadius}%" : "60",
                Data =  this.Data,
                Series = this.Series != null ? new List<Series>(this.Series) : new List<Series>(),
                Legend = this.Legend,
                Type = $"{ChartType.PieChart}",
                FontSize = FontSize,
                Colors = this.Colors,
                NumberFormatter = new NumberFormatter()
                {
                    NumberFormat = string.IsNullOrEmpty(NumberFormat)? "#.##": NumberFormat
                },
                DateFormatter = new DateFormatter()
                {
                    DateFormat = string.IsNullOrEmpty(DateFormat) ? "MMM d, yyyy" : DateFormat
                }
            };

            foreach (var series in chart.Series)
            {
                // Each series gets percent calculation turned on, and its Colors is replaced by
                // this component's Colors, which may be null.
                series.CalculatePercent = true;
                series.Labels ??= new();
                series.Colors ??= new();

                series.Colors = this.Colors;
                // Slice labels take the header text color; when Colors is null this sets Fill to
                // null.
                series.Labels.Fill = chart.Colors?.HeaderTextColor;
            }

            // A duration formatter is added only when DurationFormat is given, and its base unit
            // is the TimeUnit name in lower case.
            if (!string.IsNullOrEmpty(DurationFormat))
            {
                chart.DurationFormatter = new DurationFormatter()
                {
                    BaseUnit = BaseUnit.ToString().ToLower() ?? string.Empty,
                    DurationFormat = DurationFormat,
                };
            }

            // Labels and ticks are disabled on every series, and they are created first where
            // missing.
            if (HideLabels && chart.Series != null && chart.Series.Count > 0)
            {
                foreach (var series in chart.Series)
                {
                    if (series.Labels != null)
                        series.Labels.Disabled = true;
                    else series.Labels = new Labels()
                    {
                        Disabled = true
                    };

                    if (series.Ticks != null)
                        series.Ticks.Disabled = true;
                    else
                        series.Ticks = new Ticks()
                        {
                            Disabled = true
                        };
                }
            }

            // The four padding values are copied only when PaddingSettings is supplied.
            if (PaddingSettings != null)
            {
                chart.PaddingBottom = PaddingSettings.PaddingBottom;
                chart.PaddingTop = PaddingSettings.PaddingTop;
                chart.PaddingLeft = PaddingSettings.PaddingLeft;
                chart.PaddingRight = PaddingSettings.PaddingRight;
            }

            PieChart = chart;
        }
        /// <summary>
        /// Relays selections from the inner AmChart to this component's own callback.
        /// </summary>
        private async Task HandleDataSelected(Dictionary<string, object> data)
        {
            await OnDataSelected.InvokeAsync(data);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AmChart>(0);
            // AmChart uses ChartType to choose the script function that builds the chart, and
            // EnableExport to add the export menu.
            builder.AddComponentParameter(1, "Chart", PieChart);
            builder.AddComponentParameter(2, "Height", Height);
            builder.AddComponentParameter(3, "Width", Width);
            builder.AddComponentParameter(4, "ChartType", ChartType.PieChart);
            builder.AddComponentParameter(5, "EnableAnnotation", EnableAnnotation);
            builder.AddComponentParameter(6, "EnableExport", EnableExport);
            builder.AddComponentParameter(7, "OnDataSelected",
                EventCallback.Factory.Create<Dictionary<string, object>>(this, HandleDataSelected));
            builder.CloseComponent();
        }
    }
}
