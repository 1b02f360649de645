/*
 * Carries a duration format along with a base unit string.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class DurationFormatter
    {
        public string Type { get; set; } = "DurationFormatter";
        /// <summary>
        /// AmXYChart fills this with the lowercased name of its BaseUnit parameter.
        /// </summary>
        public string BaseUnit { get; set; }
        public string DurationFormat { get; set; }
    }
}
