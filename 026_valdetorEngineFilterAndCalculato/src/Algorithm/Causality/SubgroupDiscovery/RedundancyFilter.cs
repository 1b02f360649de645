using System;
using System.Collections.Generic;
using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.BitmapIndex;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.SubgroupDiscovery
{
    /// <summary>
    /// Removes near-duplicate <see cref="DriverRule"/>s from a ranked list.
    /// Two rules are considered redundant when their case-id coverage sets
    /// have Jaccard similarity at or above a threshold (default 0.9).
    /// Processing preserves the ranking order: the first rule of a cluster is
    /// kept, later rules in the same cluster are dropped, so the top of the
    /// list surfaces the highest-ranked representative of each distinct
    /// subgroup.
    /// </summary>
    public sealed class RedundancyFilter
    {
        private readonly double _jaccardThreshold;

        /// <summary>
        /// <paramref name="jaccardThreshold"/> in (0, 1]. Rules whose
        /// coverage shares at least this fraction (by Jaccard) with any
        /// higher-ranked rule are dropped. Default 0.9 is strict enough to
        /// remove near-identical refinements, loose enough to keep genuinely
        /// different subgroups.
        /// </summary>
        public RedundancyFilter(double jaccardThreshold = 0.9)
        {
            // 0 is excluded because every pair, even disjoint coverages, would score at or above
            // it and be dropped. At 1, only rules with identical non-empty coverage are dropped.
            if (jaccardThreshold <= 0d || jaccardThreshold > 1d)
                throw new ArgumentOutOfRangeException(
                    nameof(jaccardThreshold), jaccardThreshold,
                    "Threshold must be in (0, 1].");
            _jaccardThreshold = jaccardThreshold;
        }

        /// <summary>
        /// Filter the ranked rule list, dropping any rule whose coverage
        /// bitmap shares at least <see cref="_jaccardThreshold"/> Jaccard
        /// similarity with any previously-accepted rule. The caller supplies
        /// <paramref name="coverageLookup"/> to recover each rule's case
        /// coverage bitmap. Expensive (O(n^2) bitmap combos).
        /// </summary>
        public List<DriverRule> Filter(IReadOnlyList<DriverRule> rankedRules,
                                        Func<DriverRule, BitSet> coverageLookup)
        {
            ArgumentNullException.ThrowIfNull(rankedRules);
            ArgumentNullException.ThrowIfNull(coverageLookup);

            var kept = new List<DriverRule>();
            var keptCoverages = new List<BitSet>();

            foreach (var rule in rankedRules)
            {
                // Called once per rule. The bitmap is kept for later comparisons only if the rule
                // survives.
                var ruleCoverage = coverageLookup(rule);
                var isRedundant = false;
                for (var i = 0; i < keptCoverages.Count; i++)
                {
                    // Only kept rules are compared, so a rule close to a dropped rule but to no
                    // kept rule survives. Input order decides which member of a cluster is kept.
                    if (ComputeJaccard(ruleCoverage, keptCoverages[i]) >= this._jaccardThreshold)
                    {
                        isRedundant = true;
                        break;
                    }
                }
                if (!isRedundant)
                {
                    kept.Add(rule);
                    keptCoverages.Add(ruleCoverage);
                }
            }

            return kept;
        }

        private static double ComputeJaccard(BitSet a, BitSet b)
        {
            var intersection = a.PopCountAnd(b);
            // The early return also covers two empty coverages: they score 0 and are never treated
            // as duplicates of each other.
            if (intersection == 0)
                return 0d;
            // |A u B| = |A| + |B| - |A n B|. Example: 10 and 8 cases sharing 6 give a union of 12
            // and a Jaccard of 0.5.
            var unionPop = a.PopCount() + b.PopCount() - intersection;
            return unionPop == 0 ? 0d : (double)intersection / unionPop;
        }
    }
}
