namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Binning;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Equal-frequency binning with adjacent-duplicate-edge merging. Fast and predictable: bins are equally populated by row count, so winner-take-all bin selection
/// displays multiple useful bins even on skewed attributes (per-case counts, durations) that equal-width would collapse to one bin. Algorithm: sort, compute quantile edges, drop adjacent duplicates.
/// </summary>
public static class QuantileBinner
{
	/// <summary>
	/// Bins a numeric column using quantile edges. Null values are excluded. Adjacent duplicate edges are merged.
	/// </summary>
	/// <param name="columnName">Column name carried through to the result.</param>
	/// <param name="values">Column values (NaN treated as null).</param>
	/// <param name="binCount">Target bin count. Effective count may be lower if duplicates are merged.</param>
	/// <returns>BinnedColumn covering the value range with up to binCount-1 cut positions.</returns>
	public static BinnedColumn Bin (string columnName, IReadOnlyList<double> values, int binCount = 4)
	{
		ArgumentNullException.ThrowIfNull (columnName);
		ArgumentNullException.ThrowIfNull (values);

		// Counts outside 1..20 are clamped, and a count of 1 yields a single open bin.
		var clampedBinCount = Math.Clamp (binCount, 1, 20);
		var sorted = ( from v in values where ! double.IsNaN (v) orderby v select v ).ToArray ();

		if (sorted.Length == 0)
			return new BinnedColumn { ColumnName = columnName, Intervals = SingleOpenInterval () };

		var min = sorted[0];
		var max = sorted[^1];
		if (min == max || clampedBinCount == 1)
			return new BinnedColumn { ColumnName = columnName, Intervals = SingleOpenInterval () };

		var rawEdges = new List<double> ();
		for (var i = 1; i < clampedBinCount; i ++)
		{
			// Linear-interpolated quantile position. Example: 4 bins over 10 values, i = 1 gives
			// 2.25, so edge = s[2] + 0.25 * (s[3] - s[2]).
			var position = (double) i / clampedBinCount * ( sorted.Length - 1 );
			var lower = (int) Math.Floor (position);
			var upper = (int) Math.Ceiling (position);
			var edge = lower == upper ? sorted[lower] : sorted[lower] + ( sorted[upper] - sorted[lower] ) * ( position - lower );
			// Edges must strictly increase, so repeated values in skewed data drop edges and leave
			// fewer bins.
			if (rawEdges.Count == 0 || edge > rawEdges[^1])
				rawEdges.Add (edge);
		}

		return new BinnedColumn { ColumnName = columnName, Intervals = BuildIntervals (min, max, rawEdges) };
	}

	/// <summary>
	/// Each call builds a new one-element array from -inf to +inf with both flags set.
	/// </summary>
	internal static IReadOnlyList<BinInterval> SingleOpenInterval ()
	{
		return new[]
		{
			new BinInterval
			{
				Lower = double.NegativeInfinity,
				Upper = double.PositiveInfinity,
				IsFirst = true,
				IsLast = true
			}
		};
	}

	/// <summary>
	/// cuts must be ascending and distinct. Yields cuts.Count + 1 intervals, open below the first
	/// cut and above the last.
	/// </summary>
	internal static IReadOnlyList<BinInterval> BuildIntervals (double min, double max, IReadOnlyList<double> cuts)
	{
		ArgumentNullException.ThrowIfNull (cuts);

		if (cuts.Count == 0)
			return SingleOpenInterval ();

		var intervals = new List<BinInterval> (cuts.Count + 1);
		var prevLower = double.NegativeInfinity;
		for (var i = 0; i < cuts.Count; i ++)
		{
			intervals.Add (new BinInterval
			{
				Lower = prevLower,
				Upper = cuts[i],
				IsFirst = i == 0,
				IsLast = false
			});
			prevLower = cuts[i];
		}
		intervals.Add (new BinInterval
		{
			Lower = prevLower,
			Upper = double.PositiveInfinity,
			IsFirst = false,
			IsLast = true
		});
		return intervals;
	}
}
