namespace valdetor.AMCharts.Components
{
    /// <summary>
    /// Represents a titles definition in a chart configuration.
    /// </summary>
    [Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Titles
    {
        /// <summary>
        /// Gets or sets the title values.
        /// </summary>
        public Value[] Values { get; set; }
    }
}
