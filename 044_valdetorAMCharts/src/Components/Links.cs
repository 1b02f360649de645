/*
 * Holds the font, color and background settings for a link item.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Links
    {
        public string? Fill { get; set; }
        public string? Stroke { get; set; }
        public string? FontFamily { get; set; }
        public int? FontSize { get; set; }
        public string? FontWeight { get; set; }
        /// <summary>
        /// A nested Background that holds its own fill, stroke, padding and corner settings.
        /// </summary>
        public Background Background { get; set; }
    }
}
