/*
 * Describes a circle shape with fill, stroke and tooltip settings, serialized with camel-case
 * names.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Circle
    {
        /// <summary>
        /// Nested PropertyFields that hold Fill and Stroke strings.
        /// </summary>
        public PropertyFields? PropertyFields { get; set; }
        public double? FillOpacity { get; set; }
        public string? Fill { get; set; }
        public string? Stroke { get; set; }
        public double? StrokeOpacity { get; set; }
        public double? StrokeWidth { get; set; }

        public Tooltip? Tooltip { get; set; }
    }
}
