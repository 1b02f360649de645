/*
 * Describes label settings shared by axis renderers, legends and series, including rotation,
 * alignment, padding, wrapping and truncation. The attribute comes from Newtonsoft, so its
 * camel-case naming applies to these properties.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Labels
    {
        public int? Rotation { get; set; }
        public string? VerticalCenter { get; set; }
        public string? HorizontalCenter { get; set; }
        public int? PaddingTop { get; set; }
        public int? PaddingBottom { get; set; }
        public string? Text { get; set; }
        /// <summary>
        /// Wrap and Disabled default to false, and Truncate is a plain bool that also starts false.
        /// </summary>
        public bool Wrap { get; set; } = false;
        public bool Truncate { get; set; }
        /// <summary>
        /// MaxWidth is a nullable int and stays null unless it is set.
        /// </summary>
        public int? MaxWidth { get; set; }
        public string? Fill { get; set; }
        public bool Disabled { get; set; } = false;
        public int? FontSize { get; set; }
    }
}
