namespace valdetor.AMCharts.Components
{
    /// <summary>
    /// Represents a title definition in a chart configuration.
    /// </summary>
    [Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Title
    {
        /// <summary>
        /// Gets or sets the title text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the title should be truncated if it exceeds the pulled out pie radius.
        /// </summary>
        public bool Truncate { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the title should be wrapped if it exceeds the pulled out pie radius.
        /// </summary>
        public bool Wrap { get; set; }

        /// <summary>
        /// Gets or sets the font color of the text.
        /// </summary>
        public string Fill { get; set; }
    }
}
