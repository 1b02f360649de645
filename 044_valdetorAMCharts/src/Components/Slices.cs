namespace valdetor.AMCharts.Components
{
	/// <summary>
	/// Represents a slices definition in a chart configuration.
	/// </summary>
	[Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
	public class Slices
	{
		/// <summary>
		/// Gets or sets the appearance template for declaring common properties for objects.
		/// </summary>
		public Template Template { get; set; }
	}
}
