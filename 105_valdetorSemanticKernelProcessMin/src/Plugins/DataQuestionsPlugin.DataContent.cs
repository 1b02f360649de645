/*
 * Builds plain-text reports about the active case view for a Semantic Kernel plugin: value
 * distributions for a column, cases over a duration limit, counts per category, numeric trends by
 * period, and cases sorted into duration risk bands. Each kernel function first checks that a log
 * is loaded. It then walks _context.ActiveCaseView.Rows, using each case's events and their
 * timestamps, and formats its findings with a StringBuilder. The case breakdown is the only report
 * that hands its work to an engine calculator through RunCalculator. No state is kept between
 * calls.
 */
namespace valdetor.SemanticKernel.ProcessMining.Plugins;

using Microsoft.SemanticKernel;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.SemanticKernel.ProcessMining.Context;
using System.ComponentModel;
using System.Linq;
using System.Text;

/// <summary>
/// Answers customer questions about DATA CONTENT of the loaded process mining model.
/// Covers case attributes, event attributes, value distributions, and breakdowns.
/// </summary>
public partial class DataQuestionsPlugin
{
    /// <summary>
    /// Shows the distribution of values for any column (attribute).
    /// Useful for categorical columns like Region, Status, CustomerType, etc.
    /// </summary>
    [KernelFunction("get_attribute_distribution")]
    [Description("Show the distribution of values for a numeric or categorical column. For numeric columns shows statistics, for text columns shows value frequencies.")]
    public string GetAttributeDistribution(
        [Description("The column name to analyze")] string columnName)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded.";
        }

        var values = new List<string>();
        // A case-level value wins. Only when the case has no value for the column are its events
        // scanned, and the first event with a non-null value is used, so each case adds at most
        // one value.
        foreach (var caseRow in _context.ActiveCaseView.Rows)
        {
            // Try case column first
            var value = caseRow.GetValue(columnName);
            if (value == null)
            {
                // Try event columns — check all events for a match
                foreach (var eventRow in caseRow.Events)
                {
                    value = eventRow.GetValue(columnName);
                    if (value != null)
                    {
                        break;
                    }
                }
            }

            // Cases where neither the case nor any event has the column add nothing, so the total
            // counts only cases that actually carry a value.
            if (value != null)
            {
                values.Add(value?.ToString() ?? "");
            }
        }

        if (values.Count == 0)
        {
            return $"Column '{columnName}' not found or has no values.";
        }

        // Try to detect if numeric
        var numericValues = new List<double>();
        foreach (var v in values)
        {
            // Parsing uses the current culture, so the decimal separator it accepts follows the
            // machine settings.
            if (double.TryParse(v, out double num))
            {
                numericValues.Add(num);
            }
        }

        var sb = new StringBuilder();
        sb.AppendLine($"=== DISTRIBUTION: {columnName} ===");
        sb.AppendLine($"Total values: {values.Count:N0}");
        sb.AppendLine();

        // The column is treated as numeric only when more than half its values parse. For 10
        // values, 6 parsing gives statistics and 5 gives frequencies. The statistics then cover
        // only the parsed values.
        if (numericValues.Count > values.Count * 0.5) // Mostly numeric
        {
            // Numeric distribution
            numericValues.Sort();
            sb.AppendLine($"Min: {numericValues.Min():F2}");
            sb.AppendLine($"Max: {numericValues.Max():F2}");
            sb.AppendLine($"Average: {numericValues.Average():F2}");
            // Takes the element at Count/2 of the sorted list, so with 4 values it reports the
            // third one rather than averaging the middle two.
            sb.AppendLine($"Median: {numericValues[numericValues.Count / 2]:F2}");
            sb.AppendLine($"Std Dev: {StdDev(numericValues):F2}");
        }
        else
        {
            // Categorical distribution
            var groups = values.GroupBy(v => v).OrderByDescending(g => g.Count()).Take(20).ToList();
            foreach (var group in groups)
            {
                // Percentages are relative to all collected values, so 30 of 120 gives 25.0%.
                var pct = (double)group.Count() / values.Count * 100;
                sb.AppendLine($"  {group.Key}: {group.Count():N0} ({pct:F1}%)");
            }

            if (values.GroupBy(v => v).Count() > 20)
            {
                sb.AppendLine($"  ... and {values.GroupBy(v => v).Count() - 20} more values");
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Analyzes cases that exceed a duration threshold.
    /// </summary>
    [KernelFunction("get_sla_breach_analysis")]
    [Description("Analyze cases that exceed a given duration threshold (SLA). Shows how many breach, by how much, and which activities contribute to the delay.")]
    public string GetSlaBreachAnalysis(
        [Description("SLA threshold in hours")] double thresholdHours)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded.";
        }

        var breaches = new List<(string CaseId, double DurationHours, string SlowestStep)>();

        foreach (var caseRow in _context.ActiveCaseView.Rows)
        {
            var events = caseRow.Events;
            // Cases with fewer than two events have no measurable span and are never counted as
            // breaches, but they still count in totalCases below.
            if (events.Length < 2)
            {
                continue;
            }

            // Duration is the gap from the first to the last event in the array, so a 30-hour case
            // against a 24-hour threshold breaches by 6 hours.
            var duration = (events.Last().Time - events.First().Time).TotalHours;
            if (duration > thresholdHours)
            {
                // Find the longest step
                string slowestStep = "";
                double maxStepDuration = 0;
                // Checks each pair of adjacent events. Only a strictly longer gap replaces the
                // current one, so the earliest of tied gaps wins. If every gap is zero,
                // slowestStep stays empty and those cases group under an empty key.
                for (int i = 0; i < events.Length - 1; i++)
                {
                    var stepDuration = (events[i + 1].Time - events[i].Time).TotalHours;
                    if (stepDuration > maxStepDuration)
                    {
                        maxStepDuration = stepDuration;
                        slowestStep = events[i].Activity + " -> " + events[i + 1].Activity;
                    }
                }

                breaches.Add((caseRow.CaseIdString?.ToString() ?? "?", duration, slowestStep));
            }
        }

        var totalCases = _context.ActiveCaseView.Rows.Count;
        var breachPct = totalCases > 0 ? (double)breaches.Count / totalCases * 100 : 0;

        var sb = new StringBuilder();
        sb.AppendLine($"=== SLA BREACH ANALYSIS (threshold: {FormatHours(thresholdHours)}) ===");
        sb.AppendLine();
        sb.AppendLine($"Cases breaching SLA: {breaches.Count:N0} out of {totalCases:N0} ({breachPct:F1}%)");

        if (breaches.Count > 0)
        {
            // Overage is averaged over breaching cases only; breaches of 30 and 36 hours against
            // 24 give an average of 9 hours.
            var avgBreach = breaches.Average(b => b.DurationHours - thresholdHours);
            sb.AppendLine($"Average overage: {FormatHours(avgBreach)}");
            sb.AppendLine($"Worst case: {FormatHours(breaches.Max(b => b.DurationHours))}");
            sb.AppendLine();

            // Top contributing steps
            var stepContributions = breaches
                .GroupBy(b => b.SlowestStep)
                .OrderByDescending(g => g.Count())
                .Take(5)
                .ToList();

            sb.AppendLine("Main delay contributors:");
            foreach (var step in stepContributions)
            {
                sb.AppendLine($"  {step.Key}: longest step in {step.Count():N0} breached cases");
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Breaks down case counts by a categorical attribute.
    /// </summary>
    [KernelFunction("get_case_breakdown")]
    [Description("Break down cases by any categorical column. Shows how cases distribute across values of an attribute like customer type, region, status, etc.")]
    public string GetCaseBreakdown(
        [Description("The column name to group by")] string columnName,
        [Description("Maximum number of categories to show (default 20)")] int maxCategories = 20)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded.";
        }

        // The column name and category cap go to the engine calculator, which runs over the active
        // case view; RunCalculator receives that work as a delegate together with a title.
        return RunCalculator<CalculatorOutputBase>(() =>
        {
            var calculator = new CalculatorCaseFrequencyByCaseColumn(columnName, maxCategories);
            return calculator.Calculate(_context.ActiveCaseView);
        }, $"Case Breakdown by {columnName}", 50);
    }

    /// <summary>
    /// Computes a numeric metric broken down by time period.
    /// </summary>
    [KernelFunction("get_value_trend")]
    [Description("Show how a numeric value trends over time periods. Use for tracking metrics like case duration, cost, or volume over months/weeks/days.")]
    public string GetValueTrend(
        [Description("The numeric column to track (e.g., ~calc~CaseDuration)")] string valueColumn,
        [Description("Time period: Day, Week, Month, Quarter, Year")] string period = "Month",
        [Description("Aggregate function: Average, Sum, Count, Max, Min, Median")] string function = "Average")
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded.";
        }

        try
        {
            var caseView = _context.ActiveCaseView;

            // Group by time period
            var periodKeys = new Dictionary<string, Func<DateTime, string>>(StringComparer.OrdinalIgnoreCase)
            {
                ["Day"] = d => d.ToString("yyyy-MM-dd"),
                ["Week"] = d => $"{d:yyyy}-W{System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(d, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Monday):D2}",
                ["Month"] = d => d.ToString("yyyy-MM"),
                ["Quarter"] = d => $"{d.Year}-Q{((d.Month - 1) / 3) + 1}",
                ["Year"] = d => d.Year.ToString()
            };

            if (!periodKeys.TryGetValue(period, out var getPeriodKey))
            {
                return $"Invalid period '{period}'. Use: Day, Week, Month, Quarter, Year";
            }

            var trendData = new Dictionary<string, List<double>>();

            foreach (var caseRow in caseView.Rows)
            {
                var events = caseRow.Events;
                if (events.Length == 0)
                {
                    continue;
                }

                // A case is placed in a period by the timestamp of its first event only, however
                // long it runs.
                var periodKey = getPeriodKey(events.First().Time);
                // Get value from case column or derived calculation
                var value = caseRow.GetValue(valueColumn);
                if (value == null)
                {
                    continue;
                }

                double numValue;
                // TimeSpan values such as durations are converted to hours. Any other value must
                // parse as a double from its text, or the case is skipped.
                if (value is TimeSpan ts)
                {
                    numValue = ts.TotalHours;
                }
                else if (!double.TryParse(value.ToString(), out numValue))
                {
                    continue;
                }

                if (!trendData.ContainsKey(periodKey))
                {
                    trendData[periodKey] = new List<double>();
                }

                trendData[periodKey].Add(numValue);
            }

            if (trendData.Count == 0)
            {
                return $"No numeric data found in column '{valueColumn}'.";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"=== VALUE TREND: {valueColumn} by {period} ({function}) ===");
            sb.AppendLine();
            sb.AppendLine($"{"Period",-15} {"Value",-15} {"Count",-10}");
            sb.AppendLine(new string('-', 40));

            // Keys are zero-padded, so sorting the text keys puts the periods in time order.
            foreach (var kvp in trendData.OrderBy(x => x.Key))
            {
                double aggregatedValue;

                // The function name is lowercased before matching, and any name not listed,
                // "average" included, falls back to the mean. The header above still shows the
                // name exactly as passed.
                switch (function.ToLower())
                {
                    case "sum":
                        aggregatedValue = kvp.Value.Sum();
                        break;
                    case "count":
                        aggregatedValue = kvp.Value.Count;
                        break;
                    case "max":
                        aggregatedValue = kvp.Value.Max();
                        break;
                    case "min":
                        aggregatedValue = kvp.Value.Min();
                        break;
                    case "median":
                        // As in the distribution report, the element at Count/2 of the sorted
                        // values is taken, so an even count yields the upper middle value.
                        aggregatedValue = kvp.Value.OrderBy(v => v).ElementAt(kvp.Value.Count / 2);
                        break;
                    default:
                        aggregatedValue = kvp.Value.Average();
                        break;
                }

                sb.AppendLine($"{kvp.Key,-15} {aggregatedValue,-15:F2} {kvp.Value.Count,-10}");
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            return $"Error computing value trend: {ex.Message}";
        }
    }

    /// <summary>
    /// Finds cases at risk of breaching a duration threshold.
    /// </summary>
    [KernelFunction("get_cases_at_risk")]
    [Description("Show how many cases are at risk based on duration thresholds. Categorizes cases as Normal, Warning, or Critical.")]
    public string GetCasesAtRisk(
        [Description("Warning threshold in hours (cases above this are Warning)")] double warningHours = 24,
        [Description("Critical threshold in hours (cases above this are Critical)")] double criticalHours = 48)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded.";
        }

        int normalCount = 0, warningCount = 0, criticalCount = 0;
        var criticalCases = new List<(string Id, double Duration)>();

        foreach (var caseRow in _context.ActiveCaseView.Rows)
        {
            var events = caseRow.Events;
            // Cases with fewer than two events are counted as Normal, so every row in the view
            // lands in exactly one band.
            if (events.Length < 2)
            {
                normalCount++;
                continue;
            }

            var duration = (events.Last().Time - events.First().Time).TotalHours;

            // Critical is tested first, so a case at or over criticalHours never reaches the
            // Warning check. With the default limits, 30 hours is Warning and 48 hours is
            // Critical.
            if (duration >= criticalHours)
            {
                criticalCount++;
                criticalCases.Add((caseRow.CaseIdString ?? "?", duration));
            }
            else if (duration >= warningHours)
            {
                warningCount++;
            }
            else
            {
                normalCount++;
            }
        }

        var total = _context.ActiveCaseView.Rows.Count;

        var sb = new StringBuilder();
        sb.AppendLine($"=== CASES AT RISK ===");
        sb.AppendLine();
        // Each band's share is divided by the full row count, so the three percentages add up to
        // 100 apart from rounding.
        sb.AppendLine($"Normal (< {FormatHours(warningHours)}): {normalCount:N0} ({(double)normalCount / total * 100:F1}%)");
        sb.AppendLine($"Warning ({FormatHours(warningHours)} - {FormatHours(criticalHours)}): {warningCount:N0} ({(double)warningCount / total * 100:F1}%)");
        sb.AppendLine($"Critical (> {FormatHours(criticalHours)}): {criticalCount:N0} ({(double)criticalCount / total * 100:F1}%)");

        if (criticalCases.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine($"Top {Math.Min(5, criticalCases.Count)} critical cases:");
            // Lists at most five critical cases, longest first.
            foreach (var c in criticalCases.OrderByDescending(x => x.Duration).Take(5))
            {
                sb.AppendLine($"  Case {c.Id}: {FormatHours(c.Duration)}");
            }
        }

        return sb.ToString();
    }
}
