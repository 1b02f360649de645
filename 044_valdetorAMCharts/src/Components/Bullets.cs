/*
 * Groups the bullet values for a series with a template and a shared fill opacity.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Bullets
    {
        /// <summary>
        /// The list holds Value items rather than Bullet objects.
        /// </summary>
        public List<Value> Values { get; set; }
        public Template Template { get; set; }
        public double? FillOpacity { get; set; }
    }
}
