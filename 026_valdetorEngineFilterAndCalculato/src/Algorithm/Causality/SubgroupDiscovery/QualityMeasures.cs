namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.SubgroupDiscovery
{
    /// <summary>
    /// Pure functions computing the quality metrics the subgroup-discovery
    /// search scores candidate rules against. Kept as static methods so they
    /// are trivially unit-testable with hand-computed oracles.
    /// </summary>
    public static class QualityMeasures
    {
        /// <summary>
        /// Weighted relative accuracy = coverage * (rate_in_rule - baseline),
        /// where coverage = inRuleCases / totalCases. Returns 0 when either
        /// denominator is zero. This is the primary beam-search objective.
        /// Higher is better; unlike lift
        /// this is bounded and stable when rule coverage is low.
        ///
        /// WRAcc in [-1, 1]: positive when the rule concentrates outcome-
        /// positive cases, negative when it concentrates outcome-negative
        /// cases, 0 when the rule is useless. Standard framing from
        /// Lavrac et al. (1999) <i>Subgroup Discovery with CN2-SD</i>.
        /// </summary>
        public static double WRAcc(int inRuleCases, int inRuleOutcomes, int totalOutcomes, int totalCases)
        {
            // Both guards run before the divisions below, so a rule covering no cases scores 0
            // rather than NaN.
            if (totalCases == 0 || inRuleCases == 0)
                return 0d;

            var coverage = (double)inRuleCases / totalCases;
            var rateInRule = (double)inRuleOutcomes / inRuleCases;
            var baseline = (double)totalOutcomes / totalCases;
            // Example: 100 cases, 20 with the outcome (baseline 0.2), and a rule covering 10 with
            // 6 outcomes give coverage 0.1 and rate 0.6, so WRAcc = 0.1 * 0.4 = 0.04.
            return coverage * (rateInRule - baseline);
        }

        /// <summary>
        /// Lift = rate_in_rule / baseline_rate. Returns 0 when the baseline
        /// is 0 (degenerate outcome: no case has the outcome) or when either
        /// case count is 0.
        /// </summary>
        public static double Lift(int inRuleCases, int inRuleOutcomes, int totalOutcomes, int totalCases)
        {
            // totalOutcomes == 0 means a zero baseline, so this returns 0 instead of dividing by
            // it. With the WRAcc example, lift = 0.6 / 0.2 = 3.
            if (totalCases == 0 || inRuleCases == 0 || totalOutcomes == 0)
                return 0d;

            var rateInRule = (double)inRuleOutcomes / inRuleCases;
            var baselineRate = (double)totalOutcomes / totalCases;
            return baselineRate == 0d ? 0d : rateInRule / baselineRate;
        }

        /// <summary>
        /// Simple upper bound on any rule whose entire coverage fits in the
        /// supplied in-rule case count and which is derived by adding literals
        /// to a parent. Used as the beam-search incumbent-bound for WRAcc:
        /// once the best-known WRAcc so far exceeds this bound, any
        /// extension of the current node cannot outperform the incumbent.
        /// Bound = coverage * (1 - baseline), i.e. the rule captures every
        /// outcome-positive case it covers and zero outcome-negative cases.
        /// </summary>
        public static double OptimisticUpperBound(int inRuleCases, int totalOutcomes, int totalCases)
        {
            if (totalCases == 0 || inRuleCases == 0)
                return 0d;

            var coverage = (double)inRuleCases / totalCases;
            var baseline = (double)totalOutcomes / totalCases;
            // Any refinement covers at most inRuleCases cases and its rate is at most 1, so its
            // WRAcc cannot exceed this value. Example: 10 of 100 cases with baseline 0.2 gives 0.1
            // * 0.8 = 0.08.
            return coverage * (1.0 - baseline);
        }
    }
}
