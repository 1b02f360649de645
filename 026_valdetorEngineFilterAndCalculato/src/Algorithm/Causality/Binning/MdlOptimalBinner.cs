namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Binning;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Fayyad-Irani MDLPM recursive entropy-minimization binning. Picks cut positions where the class distribution (outcome = true vs false) changes
/// and keeps splitting until further splits would no longer lower entropy or hit the MDL criterion. No magic bin count — the algorithm decides,
/// bounded by min-size constraints. Use when supervised discretization is preferred over unsupervised quantiles.
/// </summary>
public static class MdlOptimalBinner
{
	/// <summary>
	/// Bins a numeric column against a boolean outcome. Null values are excluded. Falls back to quartile binning when no cuts are warranted.
	/// </summary>
	/// <param name="columnName">Column name carried through to the result.</param>
	/// <param name="values">Column values (NaN treated as null).</param>
	/// <param name="outcomes">Per-row boolean outcome, same length as values.</param>
	/// <returns>BinnedColumn with MDL-derived intervals.</returns>
	public static BinnedColumn Bin (string columnName, IReadOnlyList<double> values, IReadOnlyList<bool> outcomes)
	{
		ArgumentNullException.ThrowIfNull (columnName);
		ArgumentNullException.ThrowIfNull (values);
		ArgumentNullException.ThrowIfNull (outcomes);
		if (values.Count != outcomes.Count)
			throw new ArgumentException ( $"values ({values.Count}) and outcomes ({outcomes.Count}) must have the same length.", nameof (outcomes));

		// No rows gives one open bin, so every later value maps to index 0.
		if (values.Count == 0)
			return new BinnedColumn { ColumnName = columnName, Intervals = QuantileBinner.SingleOpenInterval () };

		var pairs = new List<(double Value, bool Outcome)> (values.Count);
		for (var i = 0; i < values.Count; i ++)
		{
			var v = values[i];
			if (double.IsNaN (v))
				continue;
			pairs.Add ((v, outcomes[i]));
		}
		if (pairs.Count == 0)
			return new BinnedColumn { ColumnName = columnName, Intervals = QuantileBinner.SingleOpenInterval () };
		// FindCuts scans adjacent pairs, so the pairs must be in ascending value order.
		pairs.Sort ((a, b) => a.Value.CompareTo (b.Value));

		var min = pairs[0].Value;
		var max = pairs[^1].Value;
		// A single distinct value leaves no place to cut.
		if (min == max)
			return new BinnedColumn { ColumnName = columnName, Intervals = QuantileBinner.SingleOpenInterval () };

		var accumulatedCuts = new List<double> ();
		FindCuts (pairs, 0, pairs.Count, accumulatedCuts);
		// Recursion records a parent cut before its children's, so the list is not yet in the
		// ascending order BuildIntervals needs.
		accumulatedCuts.Sort ();

		// With no accepted cut, the raw values are split into quartile bins instead;
		// QuantileBinner drops NaN itself.
		if (accumulatedCuts.Count == 0)
			return QuantileBinner.Bin (columnName, values, 4);

		return new BinnedColumn { ColumnName = columnName, Intervals = QuantileBinner.BuildIntervals (min, max, accumulatedCuts) };
	}

	private static void FindCuts (List<(double Value, bool Outcome)> sorted, int start, int end, List<double> accumulatedCuts)
	{
		var n = end - start;
		// Segments of under four rows, or holding only one outcome, are never split.
		if (n < 4)
			return;
		var totalPositives = CountPositives (sorted, start, end);
		var totalNegatives = n - totalPositives;
		if (totalPositives == 0 || totalNegatives == 0)
			return;

		var parentEntropy = BinaryEntropy (totalPositives, totalNegatives);

		// Find the single cut that minimizes weighted child entropy (greedy bipartition).
		var bestCutIdx = -1;
		var bestGain = 0.0;
		var bestLeftEntropy = 0.0;
		var bestRightEntropy = 0.0;
		var bestLeftPositives = 0;
		var bestLeftNegatives = 0;
		var bestRightPositives = 0;
		var bestRightNegatives = 0;
		var leftPositives = 0;
		var leftNegatives = 0;
		// Stops before the last row so every cut leaves at least one row on the right.
		for (var i = start; i < end - 1; i ++)
		{
			if (sorted[i].Outcome)
				leftPositives ++;
			else
				leftNegatives ++;

			// Only cut between distinct values.
			if (sorted[i].Value == sorted[i + 1].Value)
				continue;

			var leftCount = leftPositives + leftNegatives;
			var rightPositives = totalPositives - leftPositives;
			var rightNegatives = totalNegatives - leftNegatives;
			var rightCount = rightPositives + rightNegatives;
			var leftEntropy = BinaryEntropy (leftPositives, leftNegatives);
			var rightEntropy = BinaryEntropy (rightPositives, rightNegatives);
			var weighted = (leftCount * leftEntropy + rightCount * rightEntropy) / n;
			var gain = parentEntropy - weighted;
			// The strict comparison keeps the earliest of equal-gain cuts and ignores zero gain.
			if (gain > bestGain)
			{
				bestGain = gain;
				bestCutIdx = i;
				bestLeftEntropy = leftEntropy;
				bestRightEntropy = rightEntropy;
				bestLeftPositives = leftPositives;
				bestLeftNegatives = leftNegatives;
				bestRightPositives = rightPositives;
				bestRightNegatives = rightNegatives;
			}
		}
		if (bestCutIdx < 0)
			return;

		// MDL acceptance: information gain must exceed the cost of encoding the cut.
		var unsplitClasses = CountDistinctClasses (totalPositives, totalNegatives);
		var leftClasses = CountDistinctClasses (bestLeftPositives, bestLeftNegatives);
		var rightClasses = CountDistinctClasses (bestRightPositives, bestRightNegatives);
		// When both classes are present in the parent and both children, the first term is
		// log2(3^2 - 2) = log2(7), about 2.81.
		var deltaNum = Math.Log (Math.Pow (3, unsplitClasses) - 2) / Math.Log (2)
			- (unsplitClasses * parentEntropy - leftClasses * bestLeftEntropy - rightClasses * bestRightEntropy);
		var threshold = (Math.Log (n - 1) / Math.Log (2) + deltaNum) / n;

		// Example: n = 9 gives log2(8) = 3, so the gain must exceed (3 + deltaNum) / 9.
		if (bestGain <= threshold)
			return;

		// Midpoint between neighbouring distinct values, so 3 and 5 give 4; a value equal to the
		// cut falls in the upper bin.
		var cutValue = (sorted[bestCutIdx].Value + sorted[bestCutIdx + 1].Value) / 2.0;
		accumulatedCuts.Add (cutValue);

		// The left half holds rows start..bestCutIdx, and each half is judged on its own counts.
		FindCuts (sorted, start, bestCutIdx + 1, accumulatedCuts);
		FindCuts (sorted, bestCutIdx + 1, end, accumulatedCuts);
	}

	private static int CountPositives (List<(double Value, bool Outcome)> sorted, int start, int end)
	{
		var c = 0;
		for (var i = start; i < end; i ++)
			if (sorted[i].Outcome)
				c ++;
		return c;
	}

	private static double BinaryEntropy (int positives, int negatives)
	{
		var total = positives + negatives;
		if (total == 0 || positives == 0 || negatives == 0)
			return 0.0;
		var p = (double) positives / total;
		var q = (double) negatives / total;
		return -p * Math.Log2 (p) - q * Math.Log2 (q);
	}

	private static int CountDistinctClasses (int positives, int negatives)
	{
		var classes = 0;
		if (positives > 0) classes ++;
		if (negatives > 0) classes ++;
		return classes;
	}
}
