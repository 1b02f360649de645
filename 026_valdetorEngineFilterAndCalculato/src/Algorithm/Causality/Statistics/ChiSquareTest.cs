using System;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Statistics
{
    /// <summary>
    /// Chi-square test of independence on a 2x2 contingency table. Callers
    /// should prefer <see cref="FisherExactTest.PValue"/> when any expected
    /// cell count falls below the threshold; rule evaluation uses
    /// <see cref="IsExpectedCountLargeEnough"/> to pick the appropriate test
    /// automatically.
    /// </summary>
    public static class ChiSquareTest
    {
        /// <summary>
        /// Two-sided chi-square test of independence, 1 degree of freedom
        /// (chi2 = sum over cells of (obs - exp)^2 / exp).
        /// Table layout: a = in-rule &amp; outcome, b = in-rule &amp; no outcome,
        /// c = not-in &amp; outcome, d = not-in &amp; no outcome.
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

            var rowInRule = a + b;
            var rowNotInRule = c + d;
            var colOutcome = a + c;
            var colNoOutcome = b + d;

            // A zero margin makes an expected count 0 and the divisions below undefined. Such a
            // table shows no association, so p is 1.
            if (rowInRule == 0 || rowNotInRule == 0 || colOutcome == 0 || colNoOutcome == 0)
                return 1.0;

            // Casting the first factor makes the product a double, so large counts don't overflow
            // int.
            var expA = (double)rowInRule * colOutcome / n;
            var expB = (double)rowInRule * colNoOutcome / n;
            var expC = (double)rowNotInRule * colOutcome / n;
            var expD = (double)rowNotInRule * colNoOutcome / n;

            // Example: a=30, b=20, c=20, d=30 make every expected count 25, so chi2 = 4 * 25/25 =
            // 4, z = 2 and p is about 0.0455.
            var chi2 =
                Squared(a - expA) / expA +
                Squared(b - expB) / expB +
                Squared(c - expC) / expC +
                Squared(d - expD) / expD;

            return SurvivalChiSquare1Df(chi2);
        }

        /// <summary>
        /// True when all four expected cell counts meet the supplied
        /// threshold (default 10). Caller-side switch: use
        /// <see cref="FisherExactTest.PValue"/> when this returns false -
        /// Fisher is exact and valid at any expected counts, but slower.
        /// </summary>
        public static bool IsExpectedCountLargeEnough(int a, int b, int c, int d, int threshold = 10)
        {
            var n = a + b + c + d;
            // An empty table returns false, which sends the caller to Fisher.
            if (n == 0)
                return false;
            var rowInRule = a + b;
            var rowNotInRule = c + d;
            var colOutcome = a + c;
            var colNoOutcome = b + d;
            var minExpected = Math.Min(Math.Min((double)rowInRule * colOutcome / n,
                                                (double)rowInRule * colNoOutcome / n),
                                       Math.Min((double)rowNotInRule * colOutcome / n,
                                                (double)rowNotInRule * colNoOutcome / n));
            // A zero margin gives a minimum of 0, so those tables also go to Fisher.
            return minExpected >= threshold;
        }

        private static double Squared(double value) => value * value;

        /// <summary>
        /// Chi-square survival function for the 1-df case: the probability
        /// that a chi-square(1)-distributed value exceeds <paramref name="chiSquare"/>.
        /// Uses the standard identity sf(chi2) = 2 * (1 - Phi(sqrt(chi2))),
        /// where Phi is the standard normal CDF.
        /// </summary>
        private static double SurvivalChiSquare1Df(double chiSquare)
        {
            // chi2 <= 0 means the observed counts equal the expected ones, so p is exactly 1.
            if (chiSquare <= 0.0)
                return 1.0;
            var z = Math.Sqrt(chiSquare);
            // This computes 1 - (1 - tail), so a tail smaller than double precision near 1 yields
            // p = 0 for very large statistics.
            return 2.0 * (1.0 - StandardNormalCdf(z));
        }

        /// <summary>
        /// Standard normal CDF via the polynomial approximation from
        /// Abramowitz &amp; Stegun 26.2.17, sufficient for p-value reporting
        /// at the typical decision thresholds (0.01, 0.05, 0.1).
        /// </summary>
        private static double StandardNormalCdf(double x)
        {
            var sign = x >= 0 ? 1.0 : -1.0;
            var absX = Math.Abs(x);

            // Abramowitz & Stegun 26.2.17 constants.
            const double p = 0.2316419;
            const double b1 = 0.319381530;
            const double b2 = -0.356563782;
            const double b3 = 1.781477937;
            const double b4 = -1.821255978;
            const double b5 = 1.330274429;

            var t = 1.0 / (1.0 + p * absX);
            var poly = ((((b5 * t + b4) * t + b3) * t + b2) * t + b1) * t;
            // 0.3989422804014327 is 1/sqrt(2*pi), the normal density factor. tail approximates 1 -
            // Phi(|x|).
            var tail = 0.3989422804014327 * Math.Exp(-absX * absX / 2.0) * poly;
            // Negative x uses symmetry: Phi(x) = 1 - Phi(-x), which equals tail.
            return sign > 0 ? 1.0 - tail : tail;
        }
    }
}
