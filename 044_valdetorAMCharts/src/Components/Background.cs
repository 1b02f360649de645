/*
 * Holds the fill, stroke, padding, margin, corner-radius and size settings for a background shape.
 * It is serialized with camel-case names and is used by NavigationBar and Links.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Background
    {
        public string? Fill { get; set; }
        public string? Stroke { get; set; }
        public int? StrokeWidth { get; set; }
        public double? StrokeOpacity { get; set; }
        public int? PaddingTop { get; set; }
        public int? PaddingBottom { get; set; }
        public int? PaddingLeft { get; set; }
        public int? PaddingRight { get; set; }
        public int? MarginTop { get; set; }
        public int? MarginBottom { get; set; }
        public int? MarginLeft { get; set; }
        public int? MarginRight { get; set; }
        /// <summary>
        /// Each of the four corners has its own radius, so they can differ from one another.
        /// </summary>
        public int? CornerRadiusTopLeft { get; set; }
        public int? CornerRadiusTopRight { get; set; }
        public int? CornerRadiusBottomLeft { get; set; }
        public int? CornerRadiusBottomRight { get; set; }
        /// <summary>
        /// Width and Height are strings, unlike the integer padding and margin fields above.
        /// </summary>
        public string? Width { get; set; }
        public string? Type { get; set; }
        public string? Height { get; set; }

    }
}
