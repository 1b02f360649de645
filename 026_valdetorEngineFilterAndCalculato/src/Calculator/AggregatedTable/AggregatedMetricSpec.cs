namespace valdetor.Engine.FilterAndCalculator.Calculator.AggregatedTable
{
	/// <summary>
	/// ViewModel describing a single aggregation metric
	/// </summary>
	public class AggregatedMetricSpec
	{
		/// <summary>
		/// Display name for the metric (used as column header in output table)
		/// </summary>
		public string Name { get; set; } = "Value";

		/// <summary>
		/// Aggregation function to apply
		/// </summary>
		public AggregatedMetricFunction Function { get; set; }

		/// <summary>
		/// Source column name. Null or empty for AggregatedMetricFunction.Count.
		/// </summary>
		public string ColumnName { get; set; }
	}
}
