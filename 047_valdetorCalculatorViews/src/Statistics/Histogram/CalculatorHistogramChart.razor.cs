/*
 * Renders a histogram panel: the chart with its x-axis caption, and below it a row of statistics
 * tiles. The tiles come from the Data table, which is read once in OnInitialized. The first column
 * of each row gives the tile's name and the second gives its value, formatted with the Number2
 * display format for the browser's locale. BuildRenderTree passes the chart settings from Options
 * and HistogramData straight to the histogram component, and forwards its selection events to
 * OnDataSelected.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Studio.DashboardComponents.ValdetorHistogram;
using System.Data;
using valdetor.Types.Formatters;
using valdetor.Types;
using valdetor.Super.Components;
using System.Globalization;

namespace valdetor.CalculatorViews.Statistics.Histogram
{
    public class CalculatorHistogramChart : ComponentBase
    {
        [Parameter]
        public DataTable HistogramData { get; set; }
        [Parameter]
        public ValdetorHistogramComponentOptions Options { get; set; }
        [Parameter]
        public DataTable Data { get; set; }
        [Parameter]
        public EventCallback<Dictionary<string, object>> OnDataSelected { get; set; }
        private List<StatsObject> Stats { get; set; }

        [Parameter]
        public valdetor.AMCharts.Components.Colors ChartColors { get; set; }

        [Inject]
        public required SharedComponentData ComponentData { get; set; }

        protected override void OnInitialized()
        {
            // Stats is filled only here, so a later change to the Data parameter does not rebuild
            // the tiles.
            Stats = new List<StatsObject>();
            var formatterOptions = new DisplayFormatterOption
            {
                Culture = new CultureInfo(ComponentData.BrowserLocal),
            };
            // One formatter is created per initialization and reused for every row.
            IDisplayFormatter formatter = DisplayFormatterFactory.CreateFormatter(DisplayFormat.Number2, formatterOptions);
            if (Data != null)
            {
                foreach (DataRow row in Data.Rows)
                {
                    // Rows with fewer than two cells still produce a tile, because FirstOrDefault
                    // and ElementAtOrDefault return null instead of throwing.
                    var key = row.ItemArray.FirstOrDefault();
                    var value = row.ItemArray.ElementAtOrDefault(1);
                    var stats = new StatsObject();
                    if (key != null)
                    {
                        // Only the exact label "Standard Deviation" is shortened, to "STDEV",
                        // which keeps that tile's label short. Every other key keeps its text, and
                        // a null key becomes an empty name.
                        key = $"{key}".Equals("Standard Deviation") ? "STDEV" : key;
                    }
                    stats.Name = $"{key}";
                    if (value != null)
                    {
                        // The cast throws InvalidCastException if the created formatter does not
                        // implement the object-typed interface. A null value skips formatting, so
                        // the tile shows an empty value.
                        stats.Value = ((IDisplayFormatter<object>)formatter).Format(value);
                    }

                    Stats.Add(stats);
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-space-y-4 tw-w-full");
            builder.AddMarkupContent(2, "<div class=\"tw-flex tw-space-x-2 tw-mr-4 tw-justify-end\"></div>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex-1");
            builder.OpenComponent<valdetor.SuperCharts.ValdetorHistogram>(5);
            builder.AddComponentParameter(6, "Data", HistogramData);
            // Options is dereferenced without a null check, so the parent must supply it before
            // the first render.
            builder.AddComponentParameter(7, "Height", Options.Height);
            builder.AddComponentParameter(8, "ValueColumnName", Options.YName);
            builder.AddComponentParameter(9, "ChartColors", ChartColors);
            // Wrapping the parent's callback with this component as receiver passes the chart's
            // selected data point through to OnDataSelected.
            builder.AddComponentParameter(10, "OnDataSelected", EventCallback.Factory.Create<Dictionary<string, object>>(this, OnDataSelected));
            builder.CloseComponent();
            builder.OpenElement(11, "p");
            builder.AddAttribute(12, "class", "tw-text-center tw-font-Poppins tw-font-semibold tw-text-lg tw-text-secondary");
            builder.AddContent(13, Options.XAxisTitle);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-flex tw-flex-col tw-ml-16 tw-mr-4 tw-space-y-1");
            builder.AddMarkupContent(16, "<p class=\"tw-font-Poppins tw-text-tiny tw-text-secondary tw-uppercase tw-ml-2\">Statistics</p>");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-flex tw-bg-containerwrapper tw-bg-opacity-20 tw-rounded-lg");
            if (Stats != null)
            {
                // Every tile reuses sequence numbers 19 to 26, which lets Blazor's diff match
                // repeated loop output by position.
                foreach (var stat in Stats)
                {
                    builder.OpenElement(19, "div");
                    builder.AddAttribute(20, "class", "tw-flex tw-flex-col tw-p-3 tw-flex-1");
                    builder.OpenElement(21, "p");
                    builder.AddAttribute(22, "class", "tw-font-Poppins tw-font-light tw-text-xs tw-text-secondary");
                    builder.AddContent(23, stat.Name);
                    builder.CloseElement();
                    builder.OpenElement(24, "p");
                    builder.AddAttribute(25, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary");
                    builder.AddContent(26, stat.Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    /// <summary>
    /// Being a record, two StatsObject instances compare equal when their name and value fields
    /// match.
    /// </summary>
    public record StatsObject
    {
        private string name;
        private string value;
        public string Name { get => name; set => name = value; }
        public string Value { get => value; set => this.value = value; }
    }
}
