/*
 * Describes the text, alignment, offsets and fill of a single label.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Label
    {
        public string? Text { get; set; }
        public bool HideOversized { get; set; }
        public bool Truncate { get; set; }
        public string? HorizontalCenter { get; set; }
        public string? VerticalCenter { get; set; }
        public int? FontSize { get; set; }
        /// <summary>
        /// Dx and Dy are nullable doubles for offsetting the label.
        /// </summary>
        public double? Dx { get; set; }
        public double? Dy { get; set; }
        public string? Fill { get; set; }

        /// <summary>
        /// Defaults to false, and Label's PropertyFields can supply the fill and stroke.
        /// </summary>
        public bool IsDynamic { get; set; } = false;
        public PropertyFields? PropertyFields { get; set; }
    }
}
