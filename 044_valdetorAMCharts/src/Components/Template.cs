namespace valdetor.AMCharts.Components
{
    /// <summary>
    /// Represents a template definition in a chart configuration.
    /// </summary>
    [Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Template
    {
        /// <summary>
        /// Gets or sets the unique identifier (case-sensitive) for the object.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the definition of appearance.
        /// </summary>
        public Column Column { get; set; }

        /// <summary>
        /// Gets or sets the type of the object (e.g., "Bullet", "Column", "Slice", etc.).
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the tooltip text.
        /// </summary>
        public string TooltipText { get; set; }

        /// <summary>
        /// Gets or sets the tooltip position.
        /// </summary>
        public string TooltipPosition { get; set; }

        /// <summary>
        /// Gets or sets the fill color.
        /// </summary>
        public string Fill { get; set; }

        /// <summary>
        /// Gets or sets the stroke color.
        /// </summary>
        public string Stroke { get; set; }

        /// <summary>
        /// Gets or sets the stroke opacity.
        /// </summary>
        public double? StrokeOpacity { get; set; }

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        public double? Radius { get; set; }

        /// <summary>
        /// Gets or sets the stroke width.
        /// </summary>
        public double? StrokeWidth { get; set; }

        /// <summary>
        /// Gets or sets the fill opacity.
        /// </summary>
        public double? FillOpacity { get; set; }
    }
}
