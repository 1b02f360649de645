namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Binning;

using System.Collections.Generic;

/// <summary>
/// One numeric column's bin layout. Each row in the table maps to a bin index via the intervals. BinIndex is stable across the whole table — every row uses
/// the same layout, which is required for bitmap indexing and winner-take-all bin identification.
/// </summary>
public sealed record BinnedColumn
{
	/// <summary>
	/// Source column name (matches the Table column name).
	/// </summary>
	public required string ColumnName { get; init; }

	/// <summary>
	/// Ordered bin intervals, lowest first. First bin has IsFirst=true; last has IsLast=true. Intervals are half-open: [Lower, Upper).
	/// </summary>
	public required IReadOnlyList<BinInterval> Intervals { get; init; }

	/// <summary>
	/// Returns the bin index for a numeric value. Binary-searches the interval list.
	/// </summary>
	/// <param name="value">Numeric value to bin.</param>
	/// <returns>Zero-based bin index. Values below the first lower bound fall into the first bin.</returns>
	public int FindIntervalIndex (double value)
	{
		// Finds the last interval whose Lower is <= value. With lowers -inf, 4, 7, value 7 gives 2
		// and value 3 gives 0.
		var low = 0;
		var high = Intervals.Count - 1;
		while (low < high)
		{
			// Rounding mid up stops the loop from sticking at low = mid when high = low + 1.
			var mid = low + ( high - low + 1 ) / 2;
			if (Intervals[mid].Lower <= value)
				low = mid;
			else
				high = mid - 1;
		}
		return low;
	}
}
