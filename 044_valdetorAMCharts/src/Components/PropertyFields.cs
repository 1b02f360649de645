/*
 * Holds the fill and stroke strings for shapes that take their colors from properties.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class PropertyFields
    {
        public string? Fill { get; set; }
        public string? Stroke { get; set; }
    }
}
