using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.BitmapIndex;
using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.SubgroupDiscovery;

/// <summary>
/// Level-wise beam search for subgroup discovery over the bitmap case index.
/// From the seed predicates (single-literal subgroups, ranked by WRAcc) the
/// search expands one predicate at a time, keeping the best <c>BeamWidth</c> subgroups
/// per depth level.
///
/// Bounded enumeration: a subgroup is only expanded while its optimistic WRAcc
/// upper bound can still beat the weakest incumbent of a full beam; below that bound the
/// whole branch is pruned — nothing it could produce would survive. Expansion is
/// column-distinct so every generated rule has unique literals.
/// </summary>
public sealed class BeamSearchSD
{
    private readonly BitmapCaseIndex _index;
    private readonly RuleEvaluator _evaluator;
    private readonly SubgroupDiscoverySettings _settings;

    public BeamSearchSD(BitmapCaseIndex index, SubgroupDiscoverySettings settings)
    {
        ArgumentNullException.ThrowIfNull(index);
        ArgumentNullException.ThrowIfNull(settings);
        _index = index;
        _evaluator = new RuleEvaluator(index);
        _settings = settings;
    }

    /// <summary>
    /// Runs the bounded search and tests. Returned rules carry Benjamini-Hochberg
    /// adjusted p-values; the list is gated by <c>MinLift</c> and <c>FdrAlpha</c>,
    /// ordered by descending WRAcc (effect size), reduced by the redundancy filter and
    /// capped at <c>MaxReturned</c>. An empty list means no subgroup cleared the bars —
    /// never a padded result.
    /// </summary>
    public List<DriverRule> Run(CancellationToken cancellationToken = default)
    {
        // The coverage floor is the larger of the absolute and fractional minimums. For example,
        // 20 cases against 1% of 5000 cases (ceil 50.0 = 50) gives 50. Both the seeds and every
        // expansion must reach it.
        var minCoverage = System.Math.Max(
            _settings.MinCoverageCases,
            (int)System.Math.Ceiling(_settings.MinCoverageFraction * _index.CaseCount));

        var allSubgroups = new List<Candidate>();
        var beam = InitialBeam(minCoverage, cancellationToken);
        allSubgroups.AddRange(beam);

        for (var depth = 2; depth <= _settings.MaxDepth; depth++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var next = ExtendBeam(beam, minCoverage, cancellationToken);
            // An empty level ends the search early. Candidates from the earlier levels are still
            // kept in allSubgroups and evaluated.
            if (next.Count == 0)
            {
                break;
            }

            allSubgroups.AddRange(next);
            beam = next;
        }

        // Every level's candidates are evaluated, not only the final beam, so shorter rules
        // compete with longer ones.
        var evaluated = allSubgroups
            .Select(c => _evaluator.EvaluateWithCoverage(c.Literals, c.Coverage))
            .ToList();

        // The lift gate runs before the correction, so the Benjamini-Hochberg family is only the
        // rules that reach MinLift.
        var confirmed = evaluated.Where(r => r.Lift >= _settings.MinLift).ToList();
        if (confirmed.Count == 0)
        {
            return new List<DriverRule>();
        }

        // The adjusted array lines up index-by-index with confirmed, and the loop below depends on
        // that alignment.
        var adjusted = BenjaminiHochberg.Adjust(confirmed.Select(r => r.PValueRaw).ToArray());
        var tested = new List<DriverRule>(confirmed.Count);
        for (var i = 0; i < confirmed.Count; i++)
        {
            tested.Add(confirmed[i] with { PValueAdjusted = adjusted[i] });
        }

        var survivors = tested
            .Where(r => r.PValueAdjusted <= _settings.FdrAlpha)
            .OrderByDescending(r => r.WRAcc)
            .ToList();

        var filter = new RedundancyFilter(_settings.RedundancyJaccard);
        var kept = filter.Filter(survivors, rule => _evaluator.EvaluateCoverage(rule.Literals));

        // The MaxReturned cap is applied after redundancy removal, so dropped duplicates do not
        // use up result slots.
        return kept.Take(_settings.MaxReturned).ToList();
    }

    private List<Candidate> InitialBeam(int minCoverage, CancellationToken cancellationToken)
    {
        var candidates = new List<Candidate>();
        foreach (var literal in _index.Literals)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var coverage = _index.GetBitSet(literal.LiteralId);
            var support = coverage.PopCount();
            if (support < minCoverage)
            {
                continue;
            }

            var outcomeSupport = coverage.PopCountAnd(_index.Outcome);
            var wracc = QualityMeasures.WRAcc(support, outcomeSupport, _index.OutcomeCount, _index.CaseCount);
            candidates.Add(new Candidate
            {
                Literals = new[] { literal },
                Coverage = coverage.Clone(),
                WRAcc = wracc
            });
        }

        // The seed beam is sorted by descending WRAcc.
        return candidates
            .OrderByDescending(c => c.WRAcc)
            .Take(_settings.BeamWidth)
            .ToList();
    }

    private List<Candidate> ExtendBeam(List<Candidate> parents, int minCoverage, CancellationToken cancellationToken)
    {
        var expanded = new List<Candidate>();
        var seen = new HashSet<string>(System.StringComparer.Ordinal);

        foreach (var parent in parents)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Bounded enumeration: when the parent's optimistic bound is at or below the
            // weakest incumbent and the beam is already full, its whole branch is pruned.
            var upperBound = QualityMeasures.OptimisticUpperBound(
                parent.Coverage.PopCount(), _index.OutcomeCount, _index.CaseCount);
            // A branch is pruned only once the level already holds BeamWidth candidates. Until
            // then every parent is expanded whatever its bound.
            if (expanded.Count >= _settings.BeamWidth && upperBound <= WeakestIncumbent(expanded))
            {
                continue;
            }

            // Only one literal per column is allowed in a rule.
            var usedColumns = parent.Literals.Select(l => l.ColumnName).ToHashSet(System.StringComparer.Ordinal);

            foreach (var literal in _index.Literals)
            {
                if (usedColumns.Contains(literal.ColumnName))
                {
                    continue;
                }

                var coverage = parent.Coverage.And(_index.GetBitSet(literal.LiteralId));
                var support = coverage.PopCount();
                if (support < minCoverage)
                {
                    continue;
                }

                var outcomeSupport = coverage.PopCountAnd(_index.Outcome);
                var wracc = QualityMeasures.WRAcc(support, outcomeSupport, _index.OutcomeCount, _index.CaseCount);

                var literalsCombined = parent.Literals.Append(literal)
                    .OrderBy(l => l.ColumnName, System.StringComparer.Ordinal)
                    .ToArray();
                // Literals are sorted by column and each column appears once, so the same literal
                // set reached from different parents gives one key. For example, {A}+B and {B}+A
                // both give "idA|idB", and the second is skipped.
                string key = string.Join("|", literalsCombined.Select(l => l.LiteralId));
                if (!seen.Add(key))
                {
                    continue;
                }

                expanded.Add(new Candidate
                {
                    Literals = literalsCombined,
                    Coverage = coverage,
                    WRAcc = wracc
                });
            }
        }

        return expanded
            .OrderByDescending(c => c.WRAcc)
            .Take(_settings.BeamWidth)
            .ToList();
    }

    private double WeakestIncumbent(List<Candidate> expanded)
    {
        return expanded
            .OrderByDescending(c => c.WRAcc)
            .ElementAt(_settings.BeamWidth - 1)
            .WRAcc;
    }

    private sealed class Candidate
    {
        public required IReadOnlyList<ColumnLiteral> Literals { get; init; }
        public required BitSet Coverage { get; init; }
        public required double WRAcc { get; init; }
    }
}
