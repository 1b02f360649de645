using System;
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.SubgroupDiscovery;

/// <summary>
/// Drops <b>definitional</b> rules — those whose presence is coextensive with the outcome
/// and that therefore "predict" the outcome by construction rather than by an independent
/// relationship. Such a rule is not a pattern that will repeat in a new case; it IS the
/// outcome definition, and surfacing it as a "driver" is circular and misleading.
///
/// A rule counts as definitional when nearly all of its cases are outcome cases, it covers
/// nearly all of the outcome, and it covers almost none of the non-outcome cases.
/// </summary>
public sealed class DefinitionalRuleFilter
{
    public const double DefaultRateInRuleThreshold = 0.99;        // ≥99% of rule cases are the outcome
    public const double DefaultCoverageOfOutcomeThreshold = 0.99; // covers ≥99% of the outcome
    public const double DefaultNonOutcomeCoverageThreshold = 0.01; // yet ≤1% of non-outcomes

    private readonly double _rateInRuleThreshold;
    private readonly double _coverageOfOutcomeThreshold;
    private readonly double _nonOutcomeCoverageThreshold;

    public DefinitionalRuleFilter(
        double rateInRuleThreshold = DefaultRateInRuleThreshold,
        double coverageOfOutcomeThreshold = DefaultCoverageOfOutcomeThreshold,
        double nonOutcomeCoverageThreshold = DefaultNonOutcomeCoverageThreshold)
    {
        _rateInRuleThreshold = rateInRuleThreshold;
        _coverageOfOutcomeThreshold = coverageOfOutcomeThreshold;
        _nonOutcomeCoverageThreshold = nonOutcomeCoverageThreshold;
    }

    /// <param name="rule">The rule under inspection (counts are post-composition-decode).</param>
    /// <param name="totalCaseCount">Cases in the analysis breakdown.</param>
    /// <param name="totalOutcomeCount">Cases where the outcome fired.</param>
    public bool IsDefinitional(DriverRule rule, int totalCaseCount, int totalOutcomeCount)
    {
        ArgumentNullException.ThrowIfNull(rule);
        ArgumentOutOfRangeException.ThrowIfNegative(totalCaseCount);
        ArgumentOutOfRangeException.ThrowIfNegative(totalOutcomeCount);
        // These checks run inside IsDefinitional for each rule. An empty rule list therefore never
        // validates the totals and returns empty with zero suppressed.
        ArgumentOutOfRangeException.ThrowIfGreaterThan(totalOutcomeCount, totalCaseCount);

        // The two ratio checks on the rule come before any division by the non-outcome count.
        if (rule.RateInRule < _rateInRuleThreshold) return false;            // not outcome-dominated
        if (rule.CoverageOfOutcome < _coverageOfOutcomeThreshold) return false; // not covering the outcome
        int nonOutcomeCount = totalCaseCount - totalOutcomeCount;
        // When every case is an outcome case there are no non-outcomes to divide by. A rule
        // passing both ratio checks then counts as definitional.
        if (nonOutcomeCount == 0) return true;                               // rule IS the outcome
        // Example: a rule with 500 cases, 498 of them outcome, against 1000 non-outcome cases
        // gives 2/1000 = 0.002. That is within 0.01, so the rule counts as definitional.
        double nonOutcomeCoverage = (double)(rule.CaseCount - rule.OutcomeCount) / nonOutcomeCount;
        return nonOutcomeCoverage <= _nonOutcomeCoverageThreshold;           // excludes the outcome from the non-outcomes
    }

    /// <summary>
    /// Removes definitional rules and reports how many were withheld so the engine can
    /// explain the suppression (a visible gap, never a silent one).
    /// </summary>
    public List<DriverRule> Filter(
        IReadOnlyList<DriverRule> rules,
        int totalCaseCount,
        int totalOutcomeCount,
        out int suppressedCount)
    {
        ArgumentNullException.ThrowIfNull(rules);
        var kept = new List<DriverRule>(rules.Count);
        suppressedCount = 0;
        for (int i = 0; i < rules.Count; i++)
        {
            // The rule order in kept stays the same as in the input list.
            if (IsDefinitional(rules[i], totalCaseCount, totalOutcomeCount))
                suppressedCount++;
            else
                kept.Add(rules[i]);
        }
        return kept;
    }
}
