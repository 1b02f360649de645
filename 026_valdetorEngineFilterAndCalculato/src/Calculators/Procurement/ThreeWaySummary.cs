namespace valdetor.Engine.FilterAndCalculator.Calculators.Procurement
{
    /// <summary>
    /// Holds running totals for three-way procurement matching; every numeric total starts at zero,
    /// so a summary with no cases reads as zero rather than unset.
    /// </summary>
    public class ThreeWaySummary
    {
        /// <summary>
        /// The number of cases in the three way summary
        /// </summary>
        public int Count { get; set; } = 0;

        /// <summary>
        /// The index of the Three Way State that should not be used in the count of values to summarize
        /// </summary>
        public ThreeWayCompareEnum WrongIndex { get; set; }

        /// <summary>
        /// The ThreeWay string that should not be used in the count of values to summarize
        /// </summary>

        public string WrongText { get; set; }

        /// <summary>
        /// Absolute sum of differences, kept alongside the per-stage absolute sums below; like them
        /// it starts at zero.
        /// </summary>
        public double AbsDifferenceSummary { get; set; } = 0;
        /// <summary>
        /// The absoluate sum of create amounts
        /// </summary>
        public double AbsSummaryCreate { get; set; } = 0;

        /// <summary>
        /// the absolute sum of Abs Receive Amounts
        /// </summary>
        public double AbsSummaryReceive { get; set; } = 0;

        /// <summary>
        /// The absolute sum of Abs Invoice amounts
        /// </summary>
        public double AbsSummaryInvoice { get; set; } = 0;
    }
}
