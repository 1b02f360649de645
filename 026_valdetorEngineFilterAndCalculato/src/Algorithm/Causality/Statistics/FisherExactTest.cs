using System;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Statistics
{
	/// <summary>
	/// Fisher's exact test on a 2x2 contingency table, for tables whose expected counts are too
	/// small for the chi-square test. Same layout as <see cref="ChiSquareTest"/>.
	/// </summary>
	public static class FisherExactTest
	{
		/// <summary>
		/// Two-sided p-value: the total probability, with the margins fixed, of every table that
		/// is no more likely than the observed one.
		/// </summary>
		public static double PValue(int a, int b, int c, int d)
		{
			ArgumentOutOfRangeException.ThrowIfNegative(a);
			ArgumentOutOfRangeException.ThrowIfNegative(b);
			ArgumentOutOfRangeException.ThrowIfNegative(c);
			ArgumentOutOfRangeException.ThrowIfNegative(d);

			var n = a + b + c + d;
			if (n == 0)
				return 1.0;

			var logFactorial = new double[n + 1];
			for (var i = 2; i <= n; i++)
				logFactorial[i] = logFactorial[i - 1] + Math.Log(i);

			int row1 = a + b, row2 = c + d, col1 = a + c, col2 = b + d;
			double LogProbability(int x) =>
				logFactorial[row1] + logFactorial[row2] + logFactorial[col1] + logFactorial[col2] - logFactorial[n]
				- logFactorial[x] - logFactorial[row1 - x] - logFactorial[col1 - x] - logFactorial[row2 - col1 + x];

			var observed = LogProbability(a);
			var minX = Math.Max(0, col1 - row2);
			var maxX = Math.Min(row1, col1);
			var pValue = 0.0;
			for (var x = minX; x <= maxX; x++)
			{
				var logP = LogProbability(x);
				// A relative tolerance keeps tables that tie with the observed one in the sum.
				if (logP <= observed + 1e-7)
					pValue += Math.Exp(logP);
			}

			return Math.Min(1.0, pValue);
		}
	}
}
