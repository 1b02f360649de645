/*
 * Wraps the per-item Locations settings that a series carries.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class DataItems
    {
        public Locations Locations { get; set; }
    }
}
