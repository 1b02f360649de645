/*
 * Pairs a column shape with a template for a series' columns.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Columns
    {
        public Column Column { get; set; }
        public Template Template { get; set; }
    }
}
