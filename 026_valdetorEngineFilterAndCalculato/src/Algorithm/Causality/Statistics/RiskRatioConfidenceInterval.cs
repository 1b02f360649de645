using System;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Statistics
{
	/// <summary>
	/// Risk ratio of two groups (a events of n1 against c events of n2) with its confidence
	/// interval on the log scale (Katz). A group without events gets half an event added to both
	/// counts of both groups, so the ratio and interval stay finite.
	/// </summary>
	public static class RiskRatioConfidenceInterval
	{
		public static (double riskRatio, double lower, double upper) Compute(int a, int n1, int c, int n2, double confidenceLevel)
		{
			ArgumentOutOfRangeException.ThrowIfNegativeOrZero(n1);
			ArgumentOutOfRangeException.ThrowIfNegativeOrZero(n2);
			ArgumentOutOfRangeException.ThrowIfNegative(a);
			ArgumentOutOfRangeException.ThrowIfNegative(c);

			double events1 = a, total1 = n1, events2 = c, total2 = n2;
			if (a == 0 || c == 0)
			{
				events1 += 0.5;
				events2 += 0.5;
				total1 += 0.5;
				total2 += 0.5;
			}

			var riskRatio = (events1 / total1) / (events2 / total2);
			var standardError = Math.Sqrt(1 / events1 - 1 / total1 + 1 / events2 - 1 / total2);
			var z = NormalDistribution.TwoSidedCriticalValue(confidenceLevel);
			var logRatio = Math.Log(riskRatio);
			return (riskRatio, Math.Exp(logRatio - z * standardError), Math.Exp(logRatio + z * standardError));
		}
	}
}
