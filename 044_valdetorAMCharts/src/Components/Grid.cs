/*
 * Describes grid line settings for an axis renderer or an axis range.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Grid
    {
        public double? Location { get; set; }
        /// <summary>
        /// Disabled is a nullable bool, while Above is a plain bool that defaults to false.
        /// </summary>
        public bool? Disabled { get; set; }
        public string? Stroke { get; set; }
        public int? StrokeWidth { get; set; }
        public double? StrokeOpacity { get; set; }
        public bool Above { get; set; } = false;
    }
}
