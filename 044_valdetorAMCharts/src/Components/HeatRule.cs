/*
 * Describes a rule that maps a data field's values to a property of a target.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class HeatRule
    {
        public string? DataField { get; set; }
        public bool Logarithmic { get; set; } = false;
        /// <summary>
        /// Max and Min are typed as object, while MaxValue and MinValue are nullable doubles.
        /// </summary>
        public object Max { get; set; }
        public object Min { get; set; }
        public double? MaxValue { get; set; }
        public double? MinValue { get; set; }
        public string? Property { get; set; }
        public string? Target { get; set; }
    }
}
