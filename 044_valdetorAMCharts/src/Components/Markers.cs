/*
 * Holds the nullable width and height of legend markers.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Markers
    {
        public int? Width { get; set; }
        public int? Height { get; set; }
    }
}
