/*
 * Describes one chart axis for JSON serialization, where the camel-case naming turns names such as
 * SyncWithAxis into "syncWithAxis". It groups formatters, data field bindings, the renderer and a
 * list of ranges with numeric and boolean display settings.
 */
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Axis
    {
        public NumberFormatter? NumberFormatter { get; set; }
        public DateFormatter? DateFormatter { get; set; }
        public DurationFormatter? DurationFormatter { get; set; }
        public string? Type { get; set; }
        public DataFields? DataFields { get; set; }
        public Title? Title { get; set; }
        public string? Id { get; set; }

        /// <summary>
        /// Nullable bounds, so that a missing value can be told apart from a real zero.
        /// </summary>
        public double? Min { get; set; }
        public double? Max { get; set; }

        public Renderer? Renderer { get; set; }

        public double? StartLocation { get; set; }
        public double? EndLocation { get; set; }
        public int? FontSize { get; set; }
        /// <summary>
        /// These boolean flags default to false and are always given a value, unlike the nullable
        /// settings.
        /// </summary>
        public bool Logarithmic { get; set; } = false;
        public bool Disabled { get; set; } = false;
        public bool Hidden { get; set; } = false;
        /// <summary>
        /// Stays a plain string with no default, so it is null unless it is set.
        /// </summary>
        public string SyncWithAxis { get; set; }
        /// <summary>
        /// Each Range in this list gets its own Guid when it is constructed.
        /// </summary>
        public List<Range>? AxisRanges { get; set; }
        public bool SkipEmptyPeriods { get; set; } = false;
        public double? ExtraMin { get; set; }
        public double? ExtraMax { get; set; }
        public bool CursorTooltipEnabled { get; set; }

    }
}
