/*
 * Holds the horizontal and vertical alignment strings for the export menu.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Menu 
    {
        public string? Align { get; set; }
        public string? VerticalAlign { get; set; }
    }
}
