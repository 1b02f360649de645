/*
 * Carries a number format string, tagged with its type name.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class NumberFormatter
    {
        public string Type { get; set; } = "NumberFormatter";
        public string NumberFormat { get; set; } //"#.000"
        /// <summary>
        /// Defaults to true, as it also does in DateFormatter.
        /// </summary>
        public bool ForceCreate { get; set; } = true;

    }
}
