/*
 * Holds the menu placement for a chart's export options.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Exporting
    {
        public Menu? Menu { get; set; }
    }
}
