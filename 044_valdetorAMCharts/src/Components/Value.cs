using valdetor.AMCharts.Components.Interfaces;

namespace valdetor.AMCharts.Components
{
    /// <summary>
    /// Represents a value definition in a chart configuration.
    /// </summary>
    [Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Value : IBulletTemplateValueFields
    {
        /// <summary>
        /// Gets or sets the unique identifier (case-sensitive) for the object.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the type of the object (e.g., "Text", "Html", "Circle" or "Image").
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the tooltip text.
        /// </summary>
        public string TooltipText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the value will not be displayed.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets the appearance definition of the text.
        /// </summary>
        public Label Label { get; set; }

        /// <summary>
        /// Gets or sets the horizontal position (between 0 and 1).
        /// </summary>
        public double? LocationX { get; set; }

        /// <summary>
        /// Gets or sets the vertical position (between 0 and 1).
        /// </summary>
        public double? LocationY { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the HTML text.
        /// </summary>
        public string Html { get; set; }

        /// <summary>
        /// Gets or sets the horizontal alignment.
        /// </summary>
        public string HorizontalCenter { get; set; }

        /// <summary>
        /// Gets or sets the vertical alignment.
        /// </summary>
        public string VerticalCenter { get; set; }

        /// <summary>
        /// Gets or sets the appearance definition of the circle.
        /// </summary>
        public Circle Circle { get; set; }

        /// <summary>
        /// Gets or sets the object property fields.
        /// </summary>
        public PropertyFields PropertyFields { get; set; }
    }
}
