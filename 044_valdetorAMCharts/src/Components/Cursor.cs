/*
 * Describes a chart cursor, with its two lines and a behavior string.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Cursor
    {
        public CursorLine LineX { get; set; }

        public CursorLine LineY { get; set; }
        /// <summary>
        /// Defaults to "zoomXY", so AmXYChart's bare new Cursor() carries this value.
        /// </summary>
        public string Behavior { get; set; } = "zoomXY";
    }
}
