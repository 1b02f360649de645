using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.BitmapIndex;
using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.SubgroupDiscovery;

/// <summary>
/// One rule after adjudication: the surviving subgroup, its final badge (a
/// four-way verdict derived from structural + adjusted signals), the raw structural
/// signal, and the propensity-adjustment diagnostics.
/// </summary>
public sealed record AdjudicatedRule
{
    public required DriverRule Rule { get; init; }
    public required CausalBadge Badge { get; init; }
    public required bool StructuralSignal { get; init; }
    public required PropensityAdjustmentResult AdjustmentResult { get; init; }
}

/// <summary>
/// Layers subgroup discovery's own adjusted causal signal on top of /analyze.
/// For each subgroup from <see cref="BeamSearchSD"/>:
/// the structural signal comes from <see cref="BayesianStructuralSignal"/> (Layer 1),
/// the adjusted effect from propensity scores over the residual case covariates (the
/// subgroup's own literal columns are withheld — they define the treatment). Badge verdict:
///   Causal          structural AND adjusted persists
///   LikelyCausal    structural only
///   Associated      adjusted only
///   Correlational   neither
/// </summary>
public sealed class CausalAdjudicator
{
    private readonly BitmapCaseIndex _index;
    private readonly RuleEvaluator _evaluator;
    private readonly BayesianStructuralSignal _structural;
    private readonly PropensityScoreAdjuster _propensity;

    public CausalAdjudicator(
        BitmapCaseIndex index,
        BayesianStructuralSignal structural,
        PropensityScoreAdjuster? propensity = null)
    {
        ArgumentNullException.ThrowIfNull(index);
        ArgumentNullException.ThrowIfNull(structural);
        _index = index;
        _evaluator = new RuleEvaluator(index);
        _structural = structural;
        // The default adjuster is created only when none is supplied.
        _propensity = propensity ?? new PropensityScoreAdjuster(5, 64);
    }

    public List<AdjudicatedRule> Adjudicate(IReadOnlyList<DriverRule> rules)
    {
        ArgumentNullException.ThrowIfNull(rules);

        // Residual covariate space: every case literal; those the subgroup conditions on
        // (its own predicates) are skipped per rule below.
        var residualIds = new List<int>();
        // The residual id list is built once for all rules. The columns a rule treats are removed
        // per rule inside the loop.
        foreach (var columnName in _index.ColumnNames)
        {
            foreach (var literal in _index.GetLiteralsForColumn(columnName))
            {
                residualIds.Add(literal.LiteralId);
            }
        }
        var residualIdArray = residualIds.ToArray();

        var adjudicated = new List<AdjudicatedRule>(rules.Count);
        for (int i = 0; i < rules.Count; i++)
        {
            DriverRule rule = rules[i];

            bool structuralSignal = _structural.IsStructurallyCausal(rule);

            var treatedColumns = rule.Literals.Select(l => l.ColumnName).ToHashSet(System.StringComparer.Ordinal);
            var covariateSets = new List<BitSet>(residualIdArray.Length);
            for (int j = 0; j < residualIdArray.Length; j++)
            {
                // This lookup relies on a LiteralId being its position in _index.Literals.
                var literal = _index.Literals[residualIdArray[j]];
                // Every literal of a treated column is withheld, including values the rule does
                // not use, because those columns define the treatment.
                if (treatedColumns.Contains(literal.ColumnName))
                {
                    continue;
                }
                covariateSets.Add(_index.GetBitSet(residualIdArray[j]));
            }

            // The rule's coverage is rebuilt from its literals and serves as the treatment
            // indicator for the propensity estimate.
            BitSet coverage = _evaluator.EvaluateCoverage(rule.Literals);
            PropensityAdjustmentResult adjusted = _propensity.Estimate(coverage, _index.Outcome, covariateSets);

            // An adjusted signal needs both significance and a positive effect. A significant
            // negative effect counts as no adjusted signal.
            bool adjustedSignal = adjusted.IsSignificant
                && adjusted.AdjustedEffect > 0.0;

            adjudicated.Add(new AdjudicatedRule
            {
                Rule = rule,
                Badge = AssignBadge(structuralSignal, adjustedSignal),
                StructuralSignal = structuralSignal,
                AdjustmentResult = adjusted
            });
        }

        return adjudicated;
    }

    /// <summary>
    /// Mixed-signal arbitration: when Layers 1 and 2 contradict —
    /// e.g. a structurally plausible subgroup that the adjustment treats as spurious —
    /// the verdict is "LikelyCausal" or "Associated", surfaced as such, never guessed at
    /// or hidden. When BOTH signals are absent (no logical path AND no measurable adjusted
    /// effect) the verdict is the honest "Correlational": a descriptive badge — never a
    /// vacuous "no support" verdict dressed as actionability.
    /// </summary>
    private static CausalBadge AssignBadge(bool structural, bool adjusted)
    {
        // The structural signal is checked first, so a rule with only that signal gets
        // LikelyCausal rather than Associated.
        if (structural && adjusted) return CausalBadge.Causal;
        if (structural) return CausalBadge.LikelyCausal;
        if (adjusted) return CausalBadge.Associated;
        return CausalBadge.Correlational;
    }
}
