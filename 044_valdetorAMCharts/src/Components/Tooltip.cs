namespace valdetor.AMCharts.Components
{
	/// <summary>
	/// Represents a tooltip definition in a chart configuration.
	/// </summary>
	[Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
	public class Tooltip
	{
		/// <summary>
		/// Gets or sets the tooltip text.
		/// </summary>
		public string TooltipText { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether the tooltip color should be automatically adjusted to improve text readability.
		/// </summary>
		public bool AutoTextColor { get; set; } = true;
		/// <summary>
		/// Gets or sets the base font size.
		/// </summary>
		public double? FontSize { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether the tooltip should take stroke color from object.
		/// </summary>
		public bool GetStrokeFromObject { get; set; } = true;
		/// <summary>
		/// Gets or sets a value indicating whether the tooltip should take fill color from object.
		/// </summary>
		public bool GetFillFromObject { get; set; } = true;
		/// <summary>
		/// Gets or sets the type of the tooltip (e.g., "Regular", "Surface", "Line", "Axis").
		/// </summary>
		public string Type { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether the tooltip will be forcibly created.
		/// </summary>
		public bool ForceCreate { get; set; }
		/// <summary>
		/// Gets or sets the appearance definition of the text.
		/// </summary>
		public Label Label { get; set; }
		/// <summary>
		/// Gets or sets the fill color.
		/// </summary>
		public string Fill { get; set; }
		/// <summary>
		/// Gets or sets the stroke color.
		/// </summary>
		public string Stroke { get; set; }
		/// <summary>
		/// Gets or sets the background definition.
		/// </summary>
		public Background Background { get; set; }
	}
}
