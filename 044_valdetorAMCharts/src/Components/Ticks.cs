namespace valdetor.AMCharts.Components
{
    /// <summary>
    /// Represents a ticks definition in a chart configuration.
    /// </summary>
    [Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Ticks
    {
        /// <summary>
        /// Gets or sets a value indicating whether the ticks are disabled.
        /// </summary>
        public bool Disabled { get; set; }
    }
}
