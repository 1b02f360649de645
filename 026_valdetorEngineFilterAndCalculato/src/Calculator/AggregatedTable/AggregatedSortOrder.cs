/*
 * Sort direction for aggregated results; an unset value means Descending.
 */
namespace valdetor.Engine.FilterAndCalculator.Calculator.AggregatedTable
{
	using System;

	/// <summary>
	/// Enum AggregatedSortOrder
	/// </summary>
	public enum AggregatedSortOrder
	{
		Descending = 0,
		Ascending = 1
	}
}
