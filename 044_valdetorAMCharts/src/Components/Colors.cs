/*
 * Holds a list of color strings along with header text, text and background colors.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Colors
    {
        /// <summary>
        /// Starts as an empty list, so code can add to it without first checking for null.
        /// </summary>
        public List<string> List { get; set; } = new List<string>();
        public string? HeaderTextColor { get; set; }
        public string? TextColor { get; set; }
        public string? BackgroundColor { get; set; }
    }
}
