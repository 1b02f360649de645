/*
 * Answers two kernel-function questions over the rows of the active case view held in the shared
 * context, and returns formatted text rather than structured data. CompareCategories groups rows
 * by one column and ranks the groups by duration, row count or the average of a numeric column,
 * using FormatHours to print durations. GetConformanceFitness treats the most frequent activity
 * sequence as the reference path and scores every row against it. Both functions first require a
 * loaded log and turn caught exceptions into error strings, so failures come back as text rather
 * than thrown exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.ProcessMining.Context;

namespace valdetor.SemanticKernel.ProcessMining.Plugins;

/// <summary>
/// Plugin for answering broad data questions across all columns
/// </summary>
public partial class DataQuestionsPlugin
{
    [KernelFunction("compare_categories")]
    [Description("Compare a metric across categories. For example: which vendor has the highest rework rate, which region has the longest duration, which department handles the most cases.")]
    public string CompareCategories(
        [Description("The column to group by (e.g., Vendor, Region, Department)")] string categoryColumn,
        [Description("The metric to compare: 'duration' (avg case duration), 'count' (case count), or a numeric column name")] string metric = "duration")
    {
        // Guard before touching ActiveCaseView; without a loaded log the function returns at once.
        if (!_context.IsLogLoaded)
            return "Error: No data loaded.";

        try
        {
            // Each category collects one value per contributing row, and averages and counts are
            // taken from these lists after the scan.
            var results = new Dictionary<string, List<double>>();

            foreach (var c in _context.ActiveCaseView.Rows)
            {
                // A null value becomes the "(blank)" group, so rows lacking the category are still
                // counted rather than dropped.
                var category = c.GetValue(categoryColumn)?.ToString() ?? "(blank)";
                double value = 0;

                if (metric.Equals("duration", StringComparison.OrdinalIgnoreCase))
                {
                    // Hours between the last and first event, so events at 09:00 and 15:30 give
                    // 6.5. A row with one or no events contributes 0, which still pulls its group
                    // average down.
                    var duration = c.Events.Length > 1
                        ? (c.Events.Last().Time - c.Events.First().Time).TotalHours
                        : 0;
                    value = duration;
                }
                else if (metric.Equals("count", StringComparison.OrdinalIgnoreCase))
                {
                    // Each row contributes 1, so a group's Sum equals its Count.
                    value = 1;
                }
                else
                {
                    var val = c.GetValue(metric);
                    // Rows whose value is missing or fails double.TryParse are skipped entirely,
                    // so groups average only parseable numbers and a category can disappear from
                    // the output.
                    if (val == null || !double.TryParse(val.ToString(), out value))
                        continue;
                }

                if (!results.ContainsKey(category))
                    results[category] = new List<double>();
                results[category].Add(value);
            }

            // Reached only when no row got past the skip above, for example an empty view or a
            // numeric metric that never parses.
            if (results.Count == 0)
                return $"Column '{categoryColumn}' not found or has no values.";

            var sb = new System.Text.StringBuilder();
            var metricLabel = metric.Equals("count", StringComparison.OrdinalIgnoreCase) ? "Count" :
                             metric.Equals("duration", StringComparison.OrdinalIgnoreCase) ? "Avg Duration" :
                             $"Avg {metric}";
            sb.AppendLine($"=== {metricLabel} BY {categoryColumn.ToUpper()} ===");
            sb.AppendLine();

            // Only the top 20 groups are shown, highest first. For count, ranking by Sum is the
            // same as ranking by row count; the other metrics rank by group average.
            var sorted = metric.Equals("count", StringComparison.OrdinalIgnoreCase)
                ? results.OrderByDescending(x => x.Value.Sum()).Take(20)
                : results.OrderByDescending(x => x.Value.Average()).Take(20);

            foreach (var item in sorted)
            {
                if (metric.Equals("count", StringComparison.OrdinalIgnoreCase))
                {
                    sb.AppendLine($"  {item.Key}: {item.Value.Count:N0} cases");
                }
                else if (metric.Equals("duration", StringComparison.OrdinalIgnoreCase))
                {
                    var avg = item.Value.Average();
                    sb.AppendLine($"  {item.Key}: {FormatHours(avg)} avg ({item.Value.Count:N0} cases)");
                }
                else
                {
                    // Numeric columns print the raw average to two decimals, with no unit
                    // conversion.
                    sb.AppendLine($"  {item.Key}: {item.Value.Average():F2} avg ({item.Value.Count:N0} cases)");
                }
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            return $"Error computing outcome by category: {ex.Message}";
        }
    }

    [KernelFunction("get_conformance_fitness")]
    [Description("Check how well the actual process follows the expected process model. Returns a fitness score and lists the most common deviations.")]
    public string GetConformanceFitness()
    {
        if (!_context.IsLogLoaded)
            return "Error: No data loaded.";

        try
        {
            // A variant is a row's activity sequence joined with " -> ". Groups are ordered by
            // frequency, so the first is the most common path, and ties go to the variant seen
            // first because the ordering is stable.
            var variants = _context.ActiveCaseView.Rows
                .GroupBy(c => string.Join(" -> ", c.Events.Select(e => e.Activity)))
                .OrderByDescending(g => g.Count())
                .ToList();

            if (variants.Count == 0)
                return "No variants found.";

            var mainPath = variants.First();
            var mainActivities = mainPath.Key.Split(" -> ");
            var totalCases = _context.ActiveCaseView.Rows.Count;
            // Only rows whose sequence matches the main path exactly count as conforming; this is
            // the numerator of the fitness score.
            var conformingCases = mainPath.Count();

            // Check each case against the main path
            var deviations = new Dictionary<string, int>();

            foreach (var c in _context.ActiveCaseView.Rows)
            {
                var caseActivities = c.Events.Select(e => e.Activity).ToList();
                var caseKey = string.Join(" -> ", caseActivities);

                // Deviations come from set differences, so a case that only reorders or repeats
                // main-path activities fails this check but adds no deviation entry.
                if (caseKey != mainPath.Key)
                {
                    // Find what's different
                    var unexpected = caseActivities.Except(mainActivities);
                    var missing = mainActivities.Except(caseActivities);

                    foreach (var act in unexpected.Distinct())
                    {
                        var key = $"Unexpected: {act}";
                        // Each distinct activity is counted once per case, so the values are
                        // numbers of cases, not occurrences.
                        deviations[key] = deviations.GetValueOrDefault(key) + 1;
                    }
                    foreach (var act in missing.Distinct())
                    {
                        var key = $"Missing: {act}";
                        deviations[key] = deviations.GetValueOrDefault(key) + 1;
                    }
                }
            }

            // totalCases is non-zero here because at least one variant exists. For example, 60 of
            // 80 rows on the main path give 75.0.
            var fitness = (double)conformingCases / totalCases * 100;

            var sb = new System.Text.StringBuilder();
            sb.AppendLine("=== CONFORMANCE ANALYSIS ===");
            sb.AppendLine();
            sb.AppendLine($"Fitness Score: {fitness:F1}%");
            sb.AppendLine($"Conforming cases: {conformingCases:N0} / {totalCases:N0}");
            sb.AppendLine($"Total unique variants: {variants.Count}");
            sb.AppendLine();

            if (deviations.Count > 0)
            {
                sb.AppendLine("Top deviations from the main process:");
                // Lists the ten deviations that affect the most cases.
                foreach (var dev in deviations.OrderByDescending(x => x.Value).Take(10))
                {
                    sb.AppendLine($"  {dev.Key}: {dev.Value:N0} cases");
                }
            }
            else
            {
                sb.AppendLine("All cases follow the main process path.");
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            return $"Error computing conformance: {ex.Message}";
        }
    }

    private static double StdDev(List<double> values)
    {
        // Sample standard deviation with an n−1 divisor; fewer than two values return 0 to avoid
        // dividing by zero. For example, {2, 4} has average 3 and squared differences summing to
        // 2, so the result is √2 ≈ 1.414.
        if (values.Count < 2) return 0;
        var avg = values.Average();
        var sumSqDiff = values.Sum(v => (v - avg) * (v - avg));
        return Math.Sqrt(sumSqDiff / (values.Count - 1));
    }

    private static string FormatHours(double hours)
    {
        // Picks the unit by magnitude: 0.5 gives "30 min", 5 gives "5.0 hours", 36 gives "1.5
        // days" and 336 gives "2.0 weeks".
        if (hours < 1)
            return $"{hours * 60:F0} min";
        if (hours < 24)
            return $"{hours:F1} hours";
        if (hours < 168)
            return $"{hours / 24:F1} days";
        return $"{hours / 24 / 7:F1} weeks";
    }
}
