using System;
using System.Collections.Generic;
using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection;
using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.SubgroupDiscovery;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.AI.CausalAnalysis
{
    /// <summary>
    /// Output object for the Causal Analysis calculator.
    /// </summary>
    public class CalculatorCausalAnalysisOutput : CalculatorOutputBase
    {
        /// <summary>
        /// All adjudicated rules, ranked by avoidable cases (descending).
        /// </summary>
        public IReadOnlyList<AdjudicatedRule> AdjudicatedRules { get; set; } = Array.Empty<AdjudicatedRule>();

        /// <summary>
        /// Plain-English narratives, one per adjudicated rule, in the same
        /// order as AdjudicatedRules.
        /// </summary>
        public IReadOnlyList<string> Narratives { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Echo of the OutcomeName input, for downstream rendering.
        /// </summary>
        public string OutcomeName { get; set; }

        /// <summary>
        /// Total cases in the binned/bitmap index (matches the input view
        /// size, or the sampled subset when sampling was triggered).
        /// </summary>
        public int TotalCaseCount { get; set; }

        /// <summary>
        /// Cases flagged as outcome -- total in the bitmap index.
        /// </summary>
        public int OutcomeCaseCount { get; set; }

        /// <summary>
        /// Original input case count (before any subsampling).
        /// </summary>
        public int OriginalCaseCount { get; set; }

        /// <summary>
        /// Original outcome case count (before any subsampling).
        /// </summary>
        public int OriginalOutcomeCaseCount { get; set; }

        /// <summary>
        /// Baseline outcome rate in the bitmap index.
        /// </summary>
        public double BaselineRate { get; set; }

        /// <summary>
        /// True if the algorithm ran but no rule was returned.
        /// </summary>
        public bool IsEmptyAfterFdr { get; set; }

        /// <summary>
        /// The baseline case view.
        /// </summary>
        public SuperCaseView BeforeCaseView { get; set; }

        /// <summary>
        /// The AfterCaseView (outcome subset).
        /// </summary>
        public SuperCaseView AfterCaseView { get; set; }

        /// <summary>
        /// Whether sampling was applied.
        /// </summary>
        public bool WasSampled { get; set; }

        /// <summary>
        /// The sample size used for analysis (equals OriginalCaseCount when no sampling).
        /// </summary>
        public int SampleSize { get; set; }

        /// <summary>
        /// Count of rules suppressed because they were definitional on the
        /// outcome filter. Diagnostic field.
        /// </summary>
        public int SuppressedDefinitionalRuleCount { get; set; }

        /// <summary>
        /// Column names that were actually used in the subgroup discovery search,
        /// after auto-pruning by InputColumnSelector. Diagnostic field for the
        /// UI and debugging.
        /// </summary>
        public IReadOnlyList<string> IncludedColumns { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Column names that were pruned before the search, with structured
        /// reasons for each. Diagnostic field for the UI and debugging.
        /// </summary>
        public IReadOnlyList<ColumnExclusion> ExcludedColumns { get; set; } = Array.Empty<ColumnExclusion>();
    }
}
