/*
 * Holds a single flag that turns one cursor line on or off.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class CursorLine
    {
        public bool Disabled { get; set; } = false;
    }
}
