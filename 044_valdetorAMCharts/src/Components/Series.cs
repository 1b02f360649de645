/*
 * Describes one chart series, with its own data table, field bindings, visuals, labels, plugins
 * and heat rules. Each instance gets a fresh Id, and the properties are serialized with camel-case
 * names except for Data, which is written as "data" with the default naming. AmXYChart copies the
 * list of these objects into its Chart model before rendering.
 */
using valdetor.AMCharts.Components.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Series
    {
        /// <summary>
        /// Calls Guid.NewGuid on each construction, so every series has its own Id even when its
        /// settings are identical.
        /// </summary>
        public Series()
        {
            this.Id = Guid.NewGuid();
        }

        public Guid Id { get; private set; }
        /// <summary>
        /// Defaults to true, while the other plain bools here start false.
        /// </summary>
        public bool AutoDispose { get; set; } = true;
        public bool Stacked { get; set; }
        /// <summary>
        /// Fixes the JSON key as "data" regardless of the class-wide camel-case naming.
        /// </summary>
        [JsonProperty("data", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
        public DataTable? Data { get; set; }
        public Colors? Colors { get; set; }
        public string? Type { get; set; }
        public string? Name { get; set; }
        public Columns? Columns { get; set; }
        public Bullets? Bullets { get; set; }
        public DataFields? DataFields { get; set; }
        /// <summary>
        /// Plugins and HeatRules are non-nullable list types with no initializer, so both start as
        /// null.
        /// </summary>
        public List<Plugin> Plugins { get; set; }
        public string? TooltipText { get; set; }
        public string? Stroke { get; set; }
        public int? StrokeWidth { get; set; }
        public double? StrokeOpacity { get; set; }
        public bool SequencedInterpolation { get; set; }
        public bool AlignLabels { get; set; } = false;
        public Labels? Labels { get; set; }
        public DataItems? DataItems { get; set; }
        public Ticks? Ticks { get; set; }
        public string Width { get; set; }
        /// <summary>
        /// XAxis and YAxis are plain strings, so each one stays null unless it is set.
        /// </summary>
        public string? XAxis { get; set; }
        public string? YAxis { get; set; }
        public Slices? Slices { get; set; }
        public List<HeatRule> HeatRules { get; set; }
        /// <summary>
        /// A plain bool that is false unless it is set.
        /// </summary>
        public bool CalculatePercent { get; set; }
        public Tooltip Tooltip { get; set; }
        /// <summary>Opacity of the area under a line series; null leaves it unfilled.</summary>
        public double? FillOpacity { get; set; }
    }
}
