namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Binning;

using System;
using System.Globalization;

/// <summary>
/// One bin in an attribute's discretization. Half-open interval convention [Lower, Upper): value equal to Upper falls into the next bin. FormatRange renders the interval for display.
/// </summary>
public sealed record BinInterval
{
	/// <summary>
	/// Inclusive lower bound. Negative-infinity for the leftmost bin.
	/// </summary>
	public required double Lower { get; init; }

	/// <summary>
	/// Exclusive upper bound. Positive-infinity for the rightmost bin.
	/// </summary>
	public required double Upper { get; init; }

	/// <summary>
	/// True when this is the leftmost bin (Lower is open).
	/// </summary>
	public required bool IsFirst { get; init; }

	/// <summary>
	/// True when this is the rightmost bin (Upper is open). For single-bin columns, both IsFirst and IsLast are true.
	/// </summary>
	public required bool IsLast { get; init; }

	/// <summary>
	/// Renders this bin as a human-readable range string. Single-bin columns produce "any value". First bin produces "&lt; Upper". Last bin produces "&gt;= Lower". Middle bins produce "Lower-Upper". An optional unit suffix, preceded by a space, is appended to every format.
	/// </summary>
	/// <param name="unitSuffix">Optional unit text appended after the range, e.g. "days". Pass null or empty for no suffix.</param>
	/// <returns>Culture-invariant range string ready to interpolate into a hypothesis condition.</returns>
	public string FormatRange (string unitSuffix = null)
	{
		var suffix = string.IsNullOrEmpty (unitSuffix) ? string.Empty : " " + unitSuffix;

		// Checked first because a single bin has both flags set.
		if (IsFirst && IsLast)
			return "any value" + suffix;

		if (IsFirst)
			return "< " + Format (Upper) + suffix;

		if (IsLast)
			return ">= " + Format (Lower) + suffix;

		return Format (Lower) + "-" + Format (Upper) + suffix;
	}

	private static string Format (double value)
	{
		// Near-integers print without decimals, so 4.0000000001 becomes "4"; the 1e15 bound keeps
		// the long cast in range.
		if (Math.Abs (value - Math.Round (value)) < 1e-9 && Math.Abs (value) < 1e15)
			return ( (long) Math.Round (value) ).ToString (CultureInfo.InvariantCulture);

		// Other values keep six significant digits, so 1234567.8 becomes "1.23457E+06".
		return value.ToString ("G6", CultureInfo.InvariantCulture);
	}
}
