/*
 * Describes how an axis is drawn, with grid spacing, labels, grid and orientation flags.
 */
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Renderer
    {
        public int? MinGridDistance { get; set; }
        public Labels? Labels { get; set; }
        public Grid? Grid { get; set; }
        /// <summary>
        /// Opposite and Inversed are plain bools that default to false.
        /// </summary>
        public bool Opposite { get; set; }
        public bool Inversed { get; set; }
    }
}
