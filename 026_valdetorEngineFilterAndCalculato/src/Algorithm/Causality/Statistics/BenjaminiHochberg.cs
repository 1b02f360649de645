using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Statistics
{
    /// <summary>
    /// Benjamini-Hochberg step-up False Discovery Rate correction. Takes a
    /// population of raw p-values (one per candidate rule in the search
    /// output) and returns the adjusted p-values in input order.
    /// Rules whose BH-adjusted p is &lt;= FdrAlpha survive, rules above get
    /// dropped.
    /// </summary>
    public static class BenjaminiHochberg
    {
        /// <summary>
        /// Step-up adjustment:
        ///   q_i = min over j &gt;= i (of ordered p-values) of
        ///         p_(j) * n / j,
        /// then capped at 1.0. By construction no adjusted value falls
        /// below its corresponding raw p.
        ///
        /// Input: <paramref name="rawPValues"/>, must be in [0, 1].
        /// Output: adjusted p-values in the same order / layout.
        /// </summary>
        public static double[] Adjust(IReadOnlyList<double> rawPValues)
        {
            ArgumentNullException.ThrowIfNull(rawPValues);

            var n = rawPValues.Count;
            if (n == 0)
                return Array.Empty<double>();

            for (var i = 0; i < n; i++)
            {
                var p = rawPValues[i];
                // NaN fails both range comparisons, so it needs its own check.
                if (p < 0.0 || p > 1.0 || double.IsNaN(p))
                    throw new ArgumentOutOfRangeException(nameof(rawPValues),
                        $"Raw p-value at index {i} is {p}; must be in [0, 1].");
            }

            // Order indices by raw p ascending.
            var order = Enumerable.Range(0, n).OrderBy(i => rawPValues[i]).ToArray();

            var adjusted = new double[n];
            // Starting at 1.0 keeps every adjusted value at or below 1.
            var runningMin = 1.0;

            // Working from the largest p-value (rank n, i.e. index n-1 in
            // sorted order) down to the smallest (rank 1). The step-up
            // formula pulls the running-min down each time we step smaller;
            // the result for rank R is min over ranks j >= R of p_(j)*n/j.
            for (var sortedIdx = n - 1; sortedIdx >= 0; sortedIdx--)
            {
                // Example: raw [0.01, 0.04, 0.03], n = 3. Rank 3 gives 0.04. Rank 2 gives 0.03*3/2
                // = 0.045, so the minimum stays 0.04. Rank 1 gives 0.01*3 = 0.03. Result: [0.03,
                // 0.04, 0.04].
                var origIdx = order[sortedIdx];
                var rank = sortedIdx + 1; // 1-based
                var candidate = rawPValues[origIdx] * n / rank;
                if (candidate > 1.0) candidate = 1.0;
                // The running minimum keeps adjusted values non-decreasing with rank, so tied raw
                // p-values end with the same adjusted value.
                if (candidate < runningMin) runningMin = candidate;
                // Written back at the original index so the output order matches the input.
                adjusted[origIdx] = runningMin;
            }

            return adjusted;
        }
    }
}
