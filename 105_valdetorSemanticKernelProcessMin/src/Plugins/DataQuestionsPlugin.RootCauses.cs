/*
 * Exposes two kernel functions that answer "what explains this outcome" questions about the event
 * log held in the shared _context, returning plain report text instead of throwing. The first
 * scores the values of a few case attributes against an outcome computed in-line from event
 * counts, durations or repeated activities. The second defines the outcome as an exact
 * column-value match and hands the search to CalculatorCausalAnalysis, then prints its top
 * adjudicated rules. Both must see a loaded log first, and both turn validation failures and
 * exceptions into strings that begin with "Error".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Microsoft.SemanticKernel;
using valdetor.Engine.FilterAndCalculator.Calculator.AI.CausalAnalysis;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model.Super;
using valdetor.SemanticKernel.ProcessMining.Context;

namespace valdetor.SemanticKernel.ProcessMining.Plugins
{
    public partial class DataQuestionsPlugin
    {
        /// <summary>
        /// Builds a heuristic ranking by grouping cases on each candidate attribute value and
        /// measuring how often the chosen outcome occurs in each group. Only groups where that
        /// share exceeds 50 percent are reported, best ten first.
        /// </summary>
        [KernelFunction("analyze_root_causes")]
        [Description("Perform root cause analysis to identify factors that explain an outcome like long duration or rework.")]
        public string AnalyzeRootCauses(
            [Description("The outcome to analyze: 'long_duration', 'has_rework', or 'short_cases'")] string outcomeType = "long_duration")
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            try
            {
                var log = _context.Log;
                var caseView = _context.ActiveCaseView;
                // A missing case table makes this null, which is reported below as "no case
                // columns".
                var caseColumns = log.CaseTable?.ColumnList;

                if (caseColumns == null)
                    return "Error: No case columns found in the log.";

                // Drops the id column and any column whose name contains "Time" or "Duration" (a
                // case-sensitive match), so timing columns do not explain a timing outcome. Only
                // the first five survivors are scored later.
                var attributeNames = caseColumns
                    .Where(c => c.ColumnName != null && c.ColumnName != "CaseId" &&
                               !c.ColumnName.Contains("Time") && !c.ColumnName.Contains("Duration"))
                    .Select(c => c.ColumnName)
                    .ToArray();

                if (attributeNames.Length == 0)
                    return "Error: No suitable attributes found for root cause analysis.";

                // Calculate outcome threshold based on type
                string outcomeDescription = "";
                // The long-duration median, set once here and used again to score the groups.
                double medianDuration = 0;
                // Lower-casing makes the outcome name case-insensitive. A null outcomeType throws
                // here and is turned into an error string by the outer catch.
                switch (outcomeType.ToLower())
                {
                    case "long_duration":
                        // Duration is measured from the first to the last event by position in the
                        // array, not from the minimum to the maximum time.
                        var durations = caseView.Rows.Where(c => c.Events.Length > 1).Select(c =>
                        {
                            // Single-event cases are left out of the median.
                            var first = c.Events[0].Time;
                            var last = c.Events[c.Events.Length - 1].Time;
                            return (last - first).TotalHours;
                        }).OrderBy(d => d).ToList();

                        if (durations.Count == 0)
                            return "Error: Cannot calculate durations - cases need at least 2 events.";

                        // For an even count this takes the upper middle value. For example, [1, 2,
                        // 5, 9] hours gives index 2, so the threshold is 5.
                        medianDuration = durations[durations.Count / 2];
                        outcomeDescription = $"Cases with duration > {FormatHours(medianDuration)} (above median)";
                        break;

                    case "has_rework":
                        // Rework needs no threshold, because it is decided per case when the
                        // groups are scored.
                        outcomeDescription = "Cases containing repeated activities (rework)";
                        break;

                    case "short_cases":
                        // If the view has no cases, the index below is out of range and the outer
                        // catch reports the exception.
                        var eventCounts = caseView.Rows.Select(c => c.Events.Length).OrderBy(n => n).ToList();
                        int medianEvents = eventCounts[eventCounts.Count / 2];
                        outcomeDescription = $"Cases with fewer than {medianEvents} events (below median)";
                        break;

                    default:
                        return $"Error: Unknown outcome type '{outcomeType}'. Use 'long_duration', 'has_rework', or 'short_cases'.";
                }

                // Simple rule-based root cause discovery using heuristics
                var sb = new StringBuilder();
                sb.AppendLine($"=== ROOT CAUSE ANALYSIS ===");
                sb.AppendLine($"Outcome: {outcomeDescription}");
                sb.AppendLine();
                sb.AppendLine("Potential Root Causes (ranked by impact):");
                sb.AppendLine();

                // Analyze attribute distributions for each outcome group
                var findings = new List<(string attr, string value, double outcomeRate, int count)>();

                // Only five attributes are scored, in column order, to bound the work.
                foreach (var colName in attributeNames.Take(5))
                {
                    // Any exception while scoring one column is swallowed by the empty catch. That
                    // column then adds no findings, and the remaining columns still run.
                    try
                    {
                        // Null values are grouped under "(empty)". Groups with fewer than 3 cases
                        // are dropped so tiny groups cannot reach 100 percent by chance.
                        var groups = caseView.Rows
                            .GroupBy(c => c.GetValue(colName)?.ToString() ?? "(empty)")
                            .Where(g => g.Count() >= 3)
                            .ToList();

                        // At most five values per attribute are scored. GroupBy yields groups in
                        // order of first appearance, so later-seen values may be skipped.
                        foreach (var group in groups.Take(5))
                        {
                            // Re-selects the group's members with the same key rule, so the count
                            // matches the group and is at least 3.
                            var casesInGroup = caseView.Rows.Where(c =>
                                (c.GetValue(colName)?.ToString() ?? "(empty)") == group.Key).ToList();

                            double outcomeRate = 0.0;

                            // The same lower-cased switch as above. Unknown types have already
                            // returned, so no default is needed.
                            switch (outcomeType.ToLower())
                            {
                                case "long_duration":
                                    // The median leaves out single-event cases, which therefore
                                    // can never count as long in the group rate. This is the share
                                    // of the group strictly above the median, as a percentage. For
                                    // example, 4 of 5 cases gives 80.
                                    outcomeRate = (double)casesInGroup.Count(c =>
                                        c.Events.Length > 1 &&
                                        (c.Events[c.Events.Length - 1].Time - c.Events[0].Time).TotalHours > medianDuration)
                                        / casesInGroup.Count * 100;
                                    break;

                                case "has_rework":
                                    // A case counts as rework when any activity occurs more than
                                    // once in it.
                                    outcomeRate = (double)casesInGroup.Count(c =>
                                        c.Events.GroupBy(e => e.Activity).Any(g => g.Count() > 1))
                                        / casesInGroup.Count * 100;
                                    break;

                                case "short_cases":
                                    // Recomputes the same upper median of event counts used in the
                                    // outcome description. For example, counts [2, 3, 3, 5] give a
                                    // median of 3, and only cases with 2 events count as short.
                                    var medEvts = caseView.Rows.Select(c => c.Events.Length).OrderBy(n => n).ToList();
                                    if (medEvts.Count > 0)
                                    {
                                        int medE = medEvts[medEvts.Count / 2];
                                        outcomeRate = (double)casesInGroup.Count(c => c.Events.Length < medE)
                                            / casesInGroup.Count * 100;
                                    }
                                    break;
                            }

                            // The share must be strictly above half. Exactly 50 percent is not
                            // kept.
                            if (outcomeRate > 50) // Significant contribution
                            {
                                findings.Add((colName ?? "", group.Key, outcomeRate, casesInGroup.Count));
                            }
                        }
                    }
                    catch { }
                }

                // Sorts by rate, highest first. The stable sort keeps discovery order among equal
                // rates, and the list is capped at ten.
                var topFindings = findings.OrderByDescending(x => x.outcomeRate).Take(10).ToList();

                if (topFindings.Count == 0)
                {
                    sb.AppendLine("No significant root causes found. The outcome may be distributed evenly across attribute values.");
                }
                else
                {
                    int rank = 1;
                    foreach (var f in topFindings)
                    {
                        sb.AppendLine($"{rank}. {f.attr} = '{f.value}'");
                        // The rate is already a percentage, so F1 prints 80 as 80.0.
                        sb.AppendLine($"   Outcome Rate: {f.outcomeRate:F1}% ({f.count} cases)");
                        sb.AppendLine();
                        rank++;
                    }
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-column loop, such as the empty short_cases
                // median.
                return $"Error performing root cause analysis: {ex.Message}";
            }
        }

        /// <summary>
        /// Validates the inputs, then runs a causal-analysis calculator whose outcome is
        /// "outcomeColumn equals outcomeValue". It lists up to five adjudicated rules with their
        /// badge, rates, lift and confidence interval, each followed by its narrative when one
        /// exists.
        /// </summary>
        [KernelFunction("analyze_causal_drivers")]
        [Description("Find multi-attribute drivers of a user-defined outcome and distinguish correlation from causation. Preferred over analyze_root_causes when the outcome is defined by a specific column value and you want interaction effects plus causal badges.")]
        public string AnalyzeCausalDrivers(
            [Description("Name of the case attribute column that defines the outcome.")] string outcomeColumn,
            [Description("Value of the outcome column that marks a case as outcome-positive (exact match).")] string outcomeValue,
            [Description("Optional plain-English name for the outcome, used in narratives.")] string outcomeName = "")
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded.";
            }

            if (string.IsNullOrWhiteSpace(outcomeColumn))
            {
                return "Error: outcomeColumn is required.";
            }

            if (string.IsNullOrWhiteSpace(outcomeValue))
            {
                return "Error: outcomeValue is required.";
            }

            try
            {
                var caseView = _context.ActiveCaseView;

                // The column is checked on the whole log, but the calculation below runs on the
                // active case view.
                if (!_context.Log.HasColumn(outcomeColumn))
                {
                    return $"Error: Column '{outcomeColumn}' not found in the log.";
                }

                // With no outcomeName, the label is built from the inputs. For example, column
                // Status and value Late give "Status = Late". The numeric settings are passed
                // as-is, and their effect is decided inside the calculator.
                var calculator = new CalculatorCausalAnalysis
                {
                    NumberOfFilters = 0,
                    AutoInput = true,
                    OutcomeName = string.IsNullOrEmpty(outcomeName) ? $"{outcomeColumn} = {outcomeValue}" : outcomeName,
                    MaxDepth = 2,
                    BeamWidth = 30,
                    MinLift = 1.2,
                    MinCoverageCases = 30
                };

                // The outcome is an exact equality filter on the chosen column, so outcomeValue
                // must match the stored text.
                calculator.FilterList.Add(new FilterAttribute
                {
                    ColumnName = outcomeColumn,
                    CompareMethod = CompareMethodEnum.Equal,
                    CompareValue = outcomeValue
                });

                var output = calculator.Calculate(caseView);

                // A null Result counts as failure, the same as a result that is not OK.
                if (output.Result?.IsOk != true)
                {
                    return $"Error: {output.Result?.GetFullMessage() ?? "calculator failed."}";
                }

                if (output.AdjudicatedRules.Count == 0)
                {
                    // Separates "candidates were found but none passed the significance filtering"
                    // from "nothing was found at all".
                    return output.IsEmptyAfterFdr
                        ? "No drivers met the significance thresholds."
                        : "No drivers were discovered.";
                }

                var sb = new StringBuilder();
                sb.AppendLine("=== CAUSAL DRIVER ANALYSIS ===");
                sb.AppendLine($"Outcome: {calculator.OutcomeName}");
                // The P1 format multiplies by 100, so a baseline of 0.125 prints as 12.5 percent.
                sb.AppendLine($"Baseline rate: {output.BaselineRate:P1} ({output.OutcomeCaseCount} of {output.TotalCaseCount} cases)");

                if (output.WasSampled)
                {
                    sb.AppendLine($"(analysis ran on a random sample of {output.SampleSize:N0} cases)");
                }

                sb.AppendLine();

                // Only the first five rules are printed, in the order the calculator returned
                // them.
                var shown = Math.Min(5, output.AdjudicatedRules.Count);
                for (int i = 0; i < shown; i++)
                {
                    var adjudicated = output.AdjudicatedRules[i];
                    sb.AppendLine($"[{adjudicated.Badge}] {adjudicated.Rule.Description}");
                    // An unbounded upper confidence limit is printed as "inf" instead of the
                    // infinity symbol.
                    sb.AppendLine($"  rate {adjudicated.Rule.RateInRule:P1} vs baseline {adjudicated.Rule.BaselineRate:P1} " +
                                  $"(lift {adjudicated.Rule.Lift:F2}x, 95% CI {adjudicated.Rule.Lift_CI_Lower:F2}x-{(double.IsInfinity(adjudicated.Rule.Lift_CI_Upper) ? "inf" : adjudicated.Rule.Lift_CI_Upper.ToString("F2"))}x)");

                    // Narratives are paired with rules by index. The guard covers calculator
                    // output that has fewer narratives than rules.
                    if (i < output.Narratives.Count)
                    {
                        sb.AppendLine($"  {output.Narratives[i]}");
                    }

                    sb.AppendLine();
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Any exception from the calculator or the formatting becomes a message string, so
                // the kernel call itself does not fail.
                return $"Error performing causal driver analysis: {ex.Message}";
            }
        }
    }
}
