/*
 * The root model for a chart, which components such as AmXYChart fill in and hand to AmChart. It
 * gathers titles, series, axes, legend, formatters, scrollbars, cursor and padding. Every instance
 * gets a fresh Id, and the properties are written with camel-case names except for Data.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Chart
    {
        /// <summary>
        /// Runs Guid.NewGuid on each construction, so two charts built from the same settings still
        /// have different Ids.
        /// </summary>
        public Chart()
        {
            this.Id = Guid.NewGuid();
        }
        /// <summary>
        /// The setter is private, so the Id can be set only by the constructor or by reflection.
        /// </summary>
        public Guid Id { get; private set; }
        public Titles? Titles { get; set; }

        public List<Series>? Series { get; set; }

        public List<Axis>? XAxes { get; set; }

        public List<Axis>? YAxes { get; set; }

        public Legend? Legend { get; set; }

        public Exporting? Exporting { get; set; }

        public string? Type { get; set; }

        /// <summary>
        /// A non-nullable int, so it is 0 unless it is set.
        /// </summary>
        public int MaxLevels { get; set; }

        public string? Radius { get; set; }

        public string? InnerRadius { get; set; }
        /// <summary>
        /// The explicit name "data" with the default naming strategy fixes the JSON key regardless
        /// of the class-wide camel-case rule.
        /// </summary>
        [JsonProperty("data", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
        public object? Data { get; set; }

        public DataFields? DataFields { get; set; }
        public List<Plugin>? Plugins { get; set; }

        public Colors? Colors { get; set; }

        public NavigationBar NavigationBar { get; set; }
        public int? FontSize { get; set; }
         public string HomeText { get; set; }

        public NumberFormatter? NumberFormatter { get; set; }
        public DateFormatter? DateFormatter { get; set; }
        public DurationFormatter? DurationFormatter { get; set; }

        public Scrollbar? ScrollbarX { get; set; }
        public Scrollbar? ScrollbarY { get; set; }
        public Cursor? Cursor { get; set; }

        /// <summary>
        /// AmXYChart copies these from ChartPadding when padding settings are supplied.
        /// </summary>
        public double? PaddingTop { get; set; }
        public double? PaddingBottom { get; set; }
        public double? PaddingLeft { get; set; }
        public double? PaddingRight { get; set; }

    }
}
