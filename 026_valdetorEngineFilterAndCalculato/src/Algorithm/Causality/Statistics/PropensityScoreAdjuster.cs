using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.BitmapIndex;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Statistics
{
	/// <summary>
	/// The effect of a treatment on the outcome after adjusting for covariates: the treated
	/// minus the untreated outcome rate, averaged over propensity strata, and whether it differs
	/// from zero at the 5% level.
	/// </summary>
	public sealed class PropensityAdjustmentResult
	{
		public double AdjustedEffect { get; init; }

		public bool IsSignificant { get; init; }
	}

	/// <summary>
	/// Propensity-score stratification: a logistic regression of the treatment on the binary
	/// covariates gives each case its propensity, the cases are cut into strata of equal size by
	/// that score, and the outcome rates of treated and untreated cases are compared within each
	/// stratum that holds both.
	/// </summary>
	public sealed class PropensityScoreAdjuster
	{
		private readonly int _numberOfStrata;
		private readonly int _iterations;

		/// <param name="numberOfStrata">How many strata the propensity scores are cut into.</param>
		/// <param name="iterations">Gradient steps of the logistic regression.</param>
		public PropensityScoreAdjuster(int numberOfStrata, int iterations)
		{
			ArgumentOutOfRangeException.ThrowIfNegativeOrZero(numberOfStrata);
			ArgumentOutOfRangeException.ThrowIfNegativeOrZero(iterations);
			_numberOfStrata = numberOfStrata;
			_iterations = iterations;
		}

		public PropensityAdjustmentResult Estimate(BitSet treatment, BitSet outcome, IReadOnlyList<BitSet> covariates)
		{
			ArgumentNullException.ThrowIfNull(treatment);
			ArgumentNullException.ThrowIfNull(outcome);
			ArgumentNullException.ThrowIfNull(covariates);

			var n = treatment.Length;
			var scores = FitPropensity(treatment, covariates, n);

			var order = Enumerable.Range(0, n).OrderBy(i => scores[i]).ToArray();
			double effect = 0, variance = 0;
			var usedCases = 0;
			var strata = new List<(int size, double difference, double variance)>();
			for (var s = 0; s < _numberOfStrata; s++)
			{
				var from = (int)((long)s * n / _numberOfStrata);
				var to = (int)((long)(s + 1) * n / _numberOfStrata);
				int treated = 0, treatedOutcomes = 0, untreated = 0, untreatedOutcomes = 0;
				for (var k = from; k < to; k++)
				{
					var i = order[k];
					if (treatment.Get(i))
					{
						treated++;
						if (outcome.Get(i)) treatedOutcomes++;
					}
					else
					{
						untreated++;
						if (outcome.Get(i)) untreatedOutcomes++;
					}
				}

				// A stratum without both groups has nothing to compare.
				if (treated == 0 || untreated == 0)
					continue;

				double rate1 = (double)treatedOutcomes / treated, rate0 = (double)untreatedOutcomes / untreated;
				strata.Add((to - from, rate1 - rate0, rate1 * (1 - rate1) / treated + rate0 * (1 - rate0) / untreated));
				usedCases += to - from;
			}

			if (usedCases == 0)
				return new PropensityAdjustmentResult { AdjustedEffect = 0, IsSignificant = false };

			foreach (var (size, difference, stratumVariance) in strata)
			{
				var weight = (double)size / usedCases;
				effect += weight * difference;
				variance += weight * weight * stratumVariance;
			}

			var standardError = Math.Sqrt(variance);
			var significant = standardError > 0
				? Math.Abs(effect) / standardError > NormalDistribution.TwoSidedCriticalValue(0.95)
				: effect != 0;
			return new PropensityAdjustmentResult { AdjustedEffect = effect, IsSignificant = significant };
		}

		// Logistic regression by gradient ascent on the mean log-likelihood, with a small ridge
		// penalty so that covariates that separate the groups perfectly keep finite weights.
		private double[] FitPropensity(BitSet treatment, IReadOnlyList<BitSet> covariates, int n)
		{
			const double learningRate = 0.5;
			const double ridge = 1e-3;
			var p = covariates.Count;
			var weights = new double[p];
			var treatedShare = n == 0 ? 0.5 : Math.Clamp((double)treatment.PopCount() / n, 1e-6, 1 - 1e-6);
			var intercept = Math.Log(treatedShare / (1 - treatedShare));
			var scores = new double[n];

			for (var iteration = 0; iteration <= _iterations; iteration++)
			{
				for (var i = 0; i < n; i++)
				{
					var linear = intercept;
					for (var j = 0; j < p; j++)
						if (covariates[j].Get(i)) linear += weights[j];
					scores[i] = 1 / (1 + Math.Exp(-linear));
				}

				if (iteration == _iterations || n == 0)
					break;

				var interceptGradient = 0.0;
				var gradients = new double[p];
				for (var i = 0; i < n; i++)
				{
					var residual = (treatment.Get(i) ? 1 : 0) - scores[i];
					interceptGradient += residual;
					for (var j = 0; j < p; j++)
						if (covariates[j].Get(i)) gradients[j] += residual;
				}

				intercept += learningRate * interceptGradient / n;
				for (var j = 0; j < p; j++)
					weights[j] += learningRate * (gradients[j] / n - ridge * weights[j]);
			}

			return scores;
		}
	}
}
