/*
 * Describes the placement, size limits, scrolling and wrapping of a chart legend, along with its
 * marker and label settings.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Legend
    {
        public string? Type { get; set; }
        public string? Position { get; set; }
        /// <summary>
        /// A plain bool, so a new Legend starts with Visible set to false until it is changed.
        /// </summary>
        public bool Visible { get; set; }
        public string? ContentAlign { get; set; }
        public int? MaxWidth { get; set; }
        public bool Truncate { get; set; } = false;
        public bool Wrap { get; set; } = false;
        public bool Scrollable { get; set; } = false;
        /// <summary>
        /// MaxHeight works alongside Scrollable; both stay unset or false unless they are given.
        /// </summary>
        public int? MaxHeight { get; set; }
        public Markers? Markers { get; set; }
        public Labels? Labels { get; set; }
    }
}
