using System;
using System.Collections.Generic;
using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.BitmapIndex;
using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Statistics;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.SubgroupDiscovery
{
    /// <summary>
    /// Computes every metric stored on a <see cref="DriverRule"/> by
    /// combining the bitmap index with the statistics helpers: counts,
    /// BaselineRate, WRAcc, CoverageOfOutcome, the Wilson interval
    /// (CI_Lower / CI_Upper), the lift interval (Lift_CI_Lower /
    /// Lift_CI_Upper) and PValueRaw. PValueAdjusted is set to 1.0 until
    /// the rule set is adjusted.
    /// </summary>
    public sealed class RuleEvaluator
    {
        private readonly BitmapCaseIndex _index;

        public RuleEvaluator(BitmapCaseIndex index)
        {
            ArgumentNullException.ThrowIfNull(index);
            _index = index;
        }

        /// <summary>
        /// Compute the case-coverage bitmap for a rule, given a pre-built
        /// BitmapCaseIndex. The vectorised `AND` across all of the rule's
        /// literal bit-sets takes O(|rule_depth| * |cases| / 64).
        /// </summary>
        public BitSet EvaluateCoverage(IReadOnlyList<ColumnLiteral> literals)
        {
            ArgumentNullException.ThrowIfNull(literals);
            // Only reachable through direct calls to EvaluateCoverage, because Evaluate rejects an
            // empty list.
            if (literals.Count == 0)
            {
                // Empty rule = trivially true on every case. Return full
                // coverage so downstream callers can treat it uniformly.
                return this.CreateFullBitSet();
            }

            // The AND chain starts from a clone, so it never begins on the index's own stored
            // bitmap.
            var accumulator = this._index.GetBitSet(literals[0].LiteralId).Clone();
            for (var i = 1; i < literals.Count; i++)
            {
                accumulator = accumulator.And(this._index.GetBitSet(literals[i].LiteralId));
            }
            return accumulator;
        }

        /// <summary>
        /// Full rule evaluation. Returns a populated <see cref="DriverRule"/>
        /// carrying every statistic the beam-search controller uses to rank
        /// candidates.
        /// </summary>
        public DriverRule Evaluate(IReadOnlyList<ColumnLiteral> literals)
        {
            ArgumentNullException.ThrowIfNull(literals);
            // A DriverRule needs at least one literal, so an empty rule is refused here even
            // though EvaluateCoverage accepts it.
            ArgumentOutOfRangeException.ThrowIfZero(literals.Count);

            var inRule = this.EvaluateCoverage(literals);
            var caseCount = inRule.PopCount();
            var outcomeCount = inRule.PopCountAnd(this._index.Outcome);
            return this.BuildDriverRule(literals, caseCount, outcomeCount);
        }

        /// <summary>
        /// Variant of <see cref="Evaluate"/> that accepts a pre-computed
        /// coverage bitmap, so callers that already hold a rule's coverage
        /// skip re-ANDing the literal bitmaps.
        /// </summary>
        public DriverRule EvaluateWithCoverage(IReadOnlyList<ColumnLiteral> literals, BitSet coverage)
        {
            ArgumentNullException.ThrowIfNull(literals);
            ArgumentNullException.ThrowIfNull(coverage);

            // Bits are paired with the index's outcome bitmap by position, so the coverage must
            // use the same case numbering as this index.
            var caseCount = coverage.PopCount();
            var outcomeCount = coverage.PopCountAnd(this._index.Outcome);
            return this.BuildDriverRule(literals, caseCount, outcomeCount);
        }

        private DriverRule BuildDriverRule(IReadOnlyList<ColumnLiteral> literals, int caseCount, int outcomeCount)
        {

            var totalCases = this._index.CaseCount;
            var totalOutcomes = this._index.OutcomeCount;
            var baselineRate = this._index.BaselineRate;

            var wracc = QualityMeasures.WRAcc(caseCount, outcomeCount, totalOutcomes, totalCases);
            // Share of all outcome-positive cases that the rule captures. It is 0 when no case has
            // the outcome.
            var coverageOfOutcome = totalOutcomes == 0 ? 0d : (double)outcomeCount / totalOutcomes;

            var ciLower = 0.0;
            var ciUpper = 1.0;
            // With no matched cases the rate is unknown, so the interval stays at the full [0, 1].
            if (caseCount > 0)
            {
                (ciLower, ciUpper) = WilsonConfidenceInterval.Compute(outcomeCount, caseCount, 0.95);
            }

            // 2x2 table: rows are in rule / not in rule, columns are outcome / no outcome.
            // Example: 100 cases, 20 outcomes, and a rule covering 10 with 6 give a=6, b=4, c=14,
            // d=76.
            var a = outcomeCount;
            var b = caseCount - outcomeCount;
            var c = totalOutcomes - outcomeCount;
            var d = totalCases - totalOutcomes - (caseCount - outcomeCount);

            var liftCiLower = 0.0;
            var liftCiUpper = double.PositiveInfinity;
            // The interval compares the in-rule group (a of caseCount) with the cases outside the
            // rule (c of the rest). If either group is empty, the default [0, +infinity) is kept.
            if (a >= 0 && b >= 0 && c >= 0 && d >= 0 && caseCount > 0 && totalCases - caseCount > 0)
            {
                (_, liftCiLower, liftCiUpper) = RiskRatioConfidenceInterval.Compute(a, caseCount, c, totalCases - caseCount, 0.95);
            }

            double pValueRaw;
            // A negative cell means the counts don't fit the index totals, which is possible with
            // coverage passed to EvaluateWithCoverage. No test is run and p is 1.
            if (a < 0 || b < 0 || c < 0 || d < 0)
            {
                pValueRaw = 1d;
            }
            else if (ChiSquareTest.IsExpectedCountLargeEnough(a, b, c, d))
            {
                pValueRaw = ChiSquareTest.PValue(a, b, c, d);
            }
            else
            {
                // Tables with any expected count below 10 land here, including tables with a zero
                // margin.
                pValueRaw = FisherExactTest.PValue(a, b, c, d);
            }

            // PValueAdjusted stays 1.0 until the Benjamini-Hochberg adjustment over the rule set
            // writes the real value.
            return new DriverRule
            {
                Literals = literals,
                CaseCount = caseCount,
                OutcomeCount = outcomeCount,
                BaselineRate = baselineRate,
                WRAcc = wracc,
                CoverageOfOutcome = coverageOfOutcome,
                CI_Lower = ciLower,
                CI_Upper = ciUpper,
                Lift_CI_Lower = liftCiLower,
                Lift_CI_Upper = liftCiUpper,
                PValueRaw = pValueRaw,
                PValueAdjusted = 1.0,
            };
        }

        private BitSet CreateFullBitSet()
        {
            var result = new BitSet(this._index.CaseCount);
            // Every case bit is set, so an empty rule covers all CaseCount cases.
            for (var i = 0; i < this._index.CaseCount; i++)
                result.Set(i);
            return result;
        }
    }
}
