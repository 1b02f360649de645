/*
 * Holds the result of an analysis over per-category statistics, together with the thresholds used
 * to pick root causes, and renders it as chat text. Both selectors filter the stats on risk ratio,
 * fraction explained, minimum case count and category percent unless IgnoreFilters is set. One
 * selector ranks by cases with the outcome and the other by likelihood, and each keeps at most
 * MaximumRootCauses entries. GenerateChatText calls both selectors and writes two headed lists,
 * returning an empty string when OrderedStats is null.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace valdetor.Engine.FilterAndCalculator.Calculator.AI
{
    public class CalculatorDecisionTreeOutput : CalculatorOutputBase
    {
        public List<CalculatorDecisionTreeOutputItem> OutputList { get; set; }
        /// <summary>
        /// Both selectors enumerate this without a null check, so it must be set before they are
        /// called; only GenerateChatText guards against null.
        /// </summary>
        public IOrderedEnumerable<SingleStats> OrderedStats { get; set; }
        public double MinCaseCount { get; set; }
        public double LikelihoodIncreaseThreshold { get; set; }
        public double PercentExplainedThreshold { get; set; }
        public int MaximumRootCauses { get; set; }
        /// <summary>
        /// Exclusive upper bound: a stat passes only when its CategoryPercent is strictly below
        /// this, while the other three thresholds are inclusive lower bounds.
        /// </summary>
        public double CategoryPercentThreshold { get; set; }
        public bool IgnoreFilters { get; set; }
        public string OutcomeName { get; set; }
        public SuperCaseView BeforeCaseView { get; set; }
        public SuperCaseView AfterCaseView { get; set; }
        public bool WasSampled { get; set; }
        public int EffectiveCaseCount { get; set; }

        public IEnumerable<SingleStats> GetHighestNumberOfCasesStats()
        {
            if (IgnoreFilters)
            {
                // Take with a zero or negative MaximumRootCauses yields an empty result, and
                // ToArray fixes the selection at call time.
                return OrderedStats.OrderByDescending(s => s.CaseCountCategoryWithOutcome).Take(MaximumRootCauses).ToArray();
            }

            // For example, with LikelihoodIncreaseThreshold 1.5, a stat whose RiskRatio is exactly
            // 1.5 passes, but one whose CategoryPercent equals CategoryPercentThreshold is
            // dropped.
            return OrderedStats.Where(s => s.RiskRatio >= LikelihoodIncreaseThreshold &&
                                           s.FractionExplained >= PercentExplainedThreshold &&
                                           s.CaseCountCategory >= MinCaseCount &&
                                           s.CategoryPercent < CategoryPercentThreshold).OrderByDescending(s => s.CaseCountCategoryWithOutcome).Take(MaximumRootCauses).ToArray();
        }
        public IEnumerable<SingleStats> GetHighestLikelihoodStats()
        {
            if (IgnoreFilters)
            {
                return OrderedStats.OrderByDescending(s => s.Likelihood).Take(MaximumRootCauses).ToArray();
            }

            return OrderedStats.Where(s => s.RiskRatio >= LikelihoodIncreaseThreshold &&
                                           s.FractionExplained >= PercentExplainedThreshold &&
                                           s.CaseCountCategory >= MinCaseCount &&
                                           s.CategoryPercent < CategoryPercentThreshold).OrderByDescending(s => s.Likelihood).Take(MaximumRootCauses).ToArray();
        }

        public override string GenerateChatText()
        {
            var builder = new StringBuilder();
            if (OrderedStats != null)
            {
                builder.AppendLine($"Number of cases with {OutcomeName}");
                foreach (var stat in GetHighestNumberOfCasesStats())
                {
                    // Falls back to the raw column name only when the display name is null, not
                    // when it is empty.
                    var columnName = stat.ColumnDisplayName ?? stat.ColumnName;
                    builder.AppendLine($"[{columnName}] = {stat.ColumnValue} explain {stat.FractionExplained:P1} of cases with {OutcomeName}.");
                }

                builder.AppendLine($"Highest likelihood of {OutcomeName}");
                foreach (var stat in GetHighestLikelihoodStats())
                {
                    var columnName = stat.ColumnDisplayName ?? stat.ColumnName;
                    builder.AppendLine($"For [{columnName}] = {stat.ColumnValue} there is a {stat.Likelihood:P1} likelihood ({stat.CaseCountCategoryWithOutcome} of {stat.CaseCountCategory}) of {OutcomeName}.");

                }
            }

            return builder.ToString();
        }
    }
}
