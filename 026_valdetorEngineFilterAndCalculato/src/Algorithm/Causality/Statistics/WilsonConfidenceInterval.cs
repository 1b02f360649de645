using System;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Statistics
{
	/// <summary>
	/// Wilson score interval for a proportion (successes out of trials), which stays inside [0, 1]
	/// and behaves well for small counts and rates near 0 or 1.
	/// </summary>
	public static class WilsonConfidenceInterval
	{
		public static (double lower, double upper) Compute(int successes, int trials, double confidenceLevel)
		{
			ArgumentOutOfRangeException.ThrowIfNegative(successes);
			ArgumentOutOfRangeException.ThrowIfNegativeOrZero(trials);
			ArgumentOutOfRangeException.ThrowIfGreaterThan(successes, trials);

			var z = NormalDistribution.TwoSidedCriticalValue(confidenceLevel);
			double n = trials;
			var p = successes / n;
			var z2 = z * z;
			var denominator = 1 + z2 / n;
			var centre = (p + z2 / (2 * n)) / denominator;
			var halfWidth = z * Math.Sqrt(p * (1 - p) / n + z2 / (4 * n * n)) / denominator;
			return (Math.Max(0, centre - halfWidth), Math.Min(1, centre + halfWidth));
		}
	}
}
