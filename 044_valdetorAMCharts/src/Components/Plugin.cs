/*
 * Describes a chart or series plugin by its type, method, threshold, group name, click behavior
 * and legend syncing.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Plugin
    {
        public string? Type { get; set; }
        public string? Method { get; set; }
        public int? Threshold { get; set; }
        public string? GroupName { get; set; }
        public string? ClickBehavior { get; set; }
        /// <summary>
        /// A plain bool that is false unless it is set.
        /// </summary>
        public bool SyncLegend { get; set; }
    }
}
