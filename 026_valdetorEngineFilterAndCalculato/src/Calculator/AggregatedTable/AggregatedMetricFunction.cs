namespace valdetor.Engine.FilterAndCalculator.Calculator.AggregatedTable
{
	using System;

	/// <summary>
	/// Enum describing the aggregate function used when reducing a group
	/// of case rows to a single metric value.
	/// </summary>
	public enum AggregatedMetricFunction
	{
		/// <summary>
		/// Starts at 0, so a default value is CaseCount; P75 to P99 name percentiles.
		/// </summary>
		CaseCount = 0,
		EventCount = 1,
		Sum = 2,
		Average = 3,
		Median = 4,
		Min = 5,
		Max = 6,
		P75 = 7,
		P90 = 8,
		P95 = 9,
		P99 = 10,
		Stddev = 11,
		CV = 12
	}
}
