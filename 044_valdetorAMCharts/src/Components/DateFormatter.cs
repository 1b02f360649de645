/*
 * Carries the date format string, tagged with its type name.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class DateFormatter
    {
        public string Type { get; set; } = "DateFormatter";
        public string DateFormat { get; set; } //example "dd-MM-YYYY"
        /// <summary>
        /// Defaults to true, as it also does in NumberFormatter.
        /// </summary>
        public bool ForceCreate { get; set; } = true;
    }
}
