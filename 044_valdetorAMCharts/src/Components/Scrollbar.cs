/*
 * A scrollbar descriptor that carries only its type name.
 */
using Newtonsoft.Json;
using System;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Scrollbar
    {
        /// <summary>
        /// Defaults to "Scrollbar", so AmXYChart's bare new Scrollbar() carries this value.
        /// </summary>
        public string Type { get; set; } = "Scrollbar";
    }
}
