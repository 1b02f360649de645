/*
 * Sets the fill and corner radii of a column shape.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Column
    {
        /// <summary>
        /// Each corner radius is a nullable int and is set separately.
        /// </summary>
        public int? CornerRadiusTopLeft { get; set; }
        public int? CornerRadiusTopRight { get; set; }
        public int? CornerRadiusBottomLeft { get; set; }
        public int? CornerRadiusBottomRight { get; set; }

        public string Fill { get; set; }
    }
}
