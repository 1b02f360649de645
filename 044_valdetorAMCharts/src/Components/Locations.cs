/*
 * Holds a nullable DateX location value for data items.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Locations
    {
        public double? DateX { get; set; }
    }
}
