using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.BitmapIndex;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.SubgroupDiscovery
{
    /// <summary>
    /// A scored conjunction of per-case boolean literals. The unit the
    /// causality analysis produces when it discovers that <i>when this set of
    /// conditions is true, the selected outcome occurs</i>.
    /// </summary>
    public sealed record DriverRule
    {
        /// <summary>The conjunction of literals forming this rule. At least one literal.</summary>
        public required IReadOnlyList<ColumnLiteral> Literals { get; init; }

        /// <summary>Human-readable rule body joined by AND, e.g. "Activity=Review AND Resource=Alice".</summary>
        public string Description => string.Join(" AND ", this.Literals.Select(l => l.DisplayText));

        /// <summary>Number of cases the rule matched.</summary>
        public required int CaseCount { get; init; }

        /// <summary>Number of matched cases where the outcome is true.</summary>
        public required int OutcomeCount { get; init; }

        /// <summary>P(outcome | rule matches). Observed rate within the rule.</summary>
        public double RateInRule => this.CaseCount == 0 ? 0.0 : (double)this.OutcomeCount / this.CaseCount;

        /// <summary>P(outcome) across the whole dataset - the baseline the rule's lift is computed against.</summary>
        public required double BaselineRate { get; init; }

        /// <summary>
        /// Lift versus baseline. Values > 1 mean the rule captures outcome at
        /// a higher rate than random; values near 1 mean coincidence.
        /// Guards against a zero baseline by returning 0 rather than the
        /// infinity the naive formula produces.
        /// </summary>
        public double Lift => this.BaselineRate == 0d ? 0d : this.RateInRule / this.BaselineRate;

        /// <summary>
        /// Weighted relative accuracy: coverage * (rate_in_rule - baseline).
        /// Monotone in the tradeoff between how often the rule fires and how
        /// much it improves over the null. This is the primary quality
        /// objective of the beam search.
        /// </summary>
        public required double WRAcc { get; init; }

        /// <summary>
        /// Fraction of the group's outcome-positive cases that this rule
        /// captures. Expressed in [0, 1]. Reported as "coverage" in the UI.
        /// </summary>
        public required double CoverageOfOutcome { get; init; }

        /// <summary>Wilson 95% CI lower bound on <see cref="RateInRule"/>.</summary>
        public required double CI_Lower { get; init; }

        /// <summary>Wilson 95% CI upper bound on <see cref="RateInRule"/>.</summary>
        public required double CI_Upper { get; init; }

        /// <summary>
        /// Delta-method 95% CI lower bound on <see cref="Lift"/>. Populated
        /// alongside <see cref="RateInRule"/>'s Wilson interval during rule
        /// evaluation; see <see cref="RuleEvaluator"/>.
        /// </summary>
        public required double Lift_CI_Lower { get; init; }

        /// <summary>Delta-method 95% CI upper bound on <see cref="Lift"/>.</summary>
        public required double Lift_CI_Upper { get; init; }

        /// <summary>
        /// Raw p-value from Fisher's exact test, or the chi-square test when
        /// expected counts are &gt;= 10. Selection between the two tests
        /// happens in <see cref="RuleEvaluator"/> before this property is
        /// populated.
        /// </summary>
        public required double PValueRaw { get; init; }

        /// <summary>
        /// Benjamini-Hochberg step-up FDR-adjusted p-value. The rule-set
        /// controller performs the BH procedure over a population of rules
        /// and writes the adjusted value here; rules fresh from
        /// <see cref="RuleEvaluator"/> carry 1.0.
        /// </summary>
        public double PValueAdjusted { get; init; }

        /// <summary>Literal count; the rule is a conjunction of this many literals.</summary>
        public int Depth => this.Literals.Count;

        /// <summary>
        /// (rule_rate - baseline) * caseCount. Positive values mean
        /// intervening with the rule's variables would remove this many
        /// outcome-positive cases on average (Duivesteijn-Knobbe style
        /// actionable impact). Negative values indicate the rule is
        /// anti-correlated with the outcome.
        /// </summary>
        public double AvoidableCases => (this.RateInRule - this.BaselineRate) * this.CaseCount;

        /// <summary>
        /// True if any literal in the rule references the supplied column
        /// name. Case-sensitive match against the literal's ColumnName.
        /// </summary>
        public bool UsesColumn(string columnName)
        {
            // A null name throws rather than matching nothing.
            ArgumentNullException.ThrowIfNull(columnName);
            for (var i = 0; i < this.Literals.Count; i++)
            {
                // Ordinal comparison is case- and culture-sensitive, so "Resource" does not match
                // "resource". The scan returns at the first matching literal, so a rule with
                // several literals on the same column still answers true once.
                if (string.Equals(this.Literals[i].ColumnName, columnName, StringComparison.Ordinal))
                    return true;
            }
            // Reached when no literal names the column, including when the literal list is empty.
            return false;
        }
    }
}
