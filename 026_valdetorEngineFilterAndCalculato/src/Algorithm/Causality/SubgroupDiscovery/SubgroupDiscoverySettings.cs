namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.SubgroupDiscovery
{
    /// <summary>
    /// Tuning knobs for the SubgroupDiscoveryController. All defaults are
    /// the reference values of the algorithm so a
    /// caller who just wants the reference behaviour can construct this
    /// class without overriding anything.
    /// </summary>
    public sealed record SubgroupDiscoverySettings
    {
        /// <summary>
        /// Width of the beam the search controller retains at each depth
        /// level of the search tree. Higher = larger search space, better
        /// recall on deep rules, slower.
        /// </summary>
        public int BeamWidth { get; init; } = 50;

        /// <summary>
        /// Maximum rule depth (literal count per conjunction). Deeper
        /// rules are more specific but have exponentially shrinking
        /// coverage.
        /// </summary>
        public int MaxDepth { get; init; } = 3;

        /// <summary>
        /// Lower bound on rule coverage case count. Prevents tiny noise
        /// rules from surviving the search.
        /// </summary>
        public int MinCoverageCases { get; init; } = 30;

        /// <summary>
        /// Alternative lower bound expressed as fraction of the group-
        /// level case count. A rule must meet <i>either</i> this fraction
        /// OR <see cref="MinCoverageCases"/> to survive as a viable
        /// candidate. Default 1 percent.
        /// </summary>
        public double MinCoverageFraction { get; init; } = 0.01;

        /// <summary>
        /// Minimum lift a rule needs to be kept as a candidate.
        /// </summary>
        public double MinLift { get; init; } = 1.2;

        /// <summary>
        /// False Discovery Rate alpha for the Benjamini-Hochberg
        /// adjustment. 0.05 is the conventional target; 0.10 is the looser
        /// setting useful for exploratory analysis.
        /// </summary>
        public double FdrAlpha { get; init; } = 0.05;

        /// <summary>
        /// Jaccard similarity threshold for the redundancy-filter step:
        /// of two rules whose coverage bitmaps overlap by at least this
        /// fraction, only the higher-ranked one is retained.
        /// </summary>
        public double RedundancyJaccard { get; init; } = 0.9;

        /// <summary>
        /// Maximum number of rules returned to the caller after the
        /// full filter cascade.
        /// </summary>
        public int MaxReturned { get; init; } = 20;
    }
}
