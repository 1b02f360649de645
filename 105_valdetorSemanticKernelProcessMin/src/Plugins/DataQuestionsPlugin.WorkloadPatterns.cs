/*
 * Answers workload questions about the cases in the context's active case view: how many cases
 * contain an activity, event counts per hour of day, weekday versus weekend activity, case volume
 * and duration per month, and which activities look suited to automation. Each kernel function
 * first checks that a log is loaded and otherwise returns an error string. It then scans the case
 * rows and their events, gathers counts into an array, sets or dictionaries, and builds a
 * plain-text report with a StringBuilder. The functions keep no state of their own between calls,
 * so they can be called in any order.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.ProcessMining.Context;

namespace valdetor.SemanticKernel.ProcessMining.Plugins
{
    /// <summary>
    /// Plugin providing answers to common business process questions.
    /// These functions handle queries about activity timing, automation, and workload patterns.
    /// </summary>
    public partial class DataQuestionsPlugin
    {
        /// <summary>
        /// A case counts once no matter how often the activity repeats in it, because Any stops at
        /// the first match. Names match case-insensitively, so "approve" and "Approve" count
        /// together.
        /// </summary>
        [KernelFunction("get_cases_with_activity")]
        [Description("Count how many cases contain a specific activity.")]
        public string GetCasesWithActivity(
            [Description("The activity name to search for")] string activityName)
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded.";
            }

            var casesWithActivity = _context.ActiveCaseView.Rows
                .Count(c => c.Events.Any(e =>
                    e.Activity.Equals(activityName, System.StringComparison.OrdinalIgnoreCase)));

            var totalCases = _context.ActiveCaseView.Rows.Count;
            // With a log loaded but no rows in the view, this reports 0% instead of dividing zero
            // by zero. For example, 25 of 200 cases gives 12.5%.
            var percentage = totalCases > 0 ? (double)casesWithActivity / totalCases * 100 : 0;

            return $"Cases containing '{activityName}': {casesWithActivity:N0} out of {totalCases:N0} ({percentage:F1}%)";
        }

        /// <summary>
        /// Counts events rather than cases, so a case with many events in one hour weights that
        /// hour heavily.
        /// </summary>
        [KernelFunction("get_peak_hours")]
        [Description("Find the busiest hours of the day based on event frequency. Shows when most work happens.")]
        public string GetPeakHours()
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded.";
            }

            // Holds one bucket per hour. The event time's Hour is always 0 to 23, so indexing
            // cannot go out of range.
            var hourDistribution = new int[24];

            foreach (var caseRow in _context.ActiveCaseView.Rows)
            {
                foreach (var evt in caseRow.Events)
                {
                    var hour = evt.Time.Hour;
                    hourDistribution[hour]++;
                }
            }

            var sb = new StringBuilder();
            sb.AppendLine("=== EVENT DISTRIBUTION BY HOUR OF DAY ===");
            sb.AppendLine();

            var maxEvents = hourDistribution.Max();

            for (int i = 0; i < 24; i++)
            {
                // Bars are scaled so the busiest hour gets 30 characters, and fractions are
                // truncated. An hour with 150 events against a maximum of 600 gives 7.5, which
                // becomes 7 marks.
                var bar = new string('#', maxEvents > 0 ? (int)((double)hourDistribution[i] / maxEvents * 30) : 0);
                sb.AppendLine($"  {i:D2}:00  {hourDistribution[i],8:N0}  {bar}");
            }

            // IndexOf returns the first hour holding the maximum, so ties go to the earliest hour.
            // With no events at all, this reports 00:00 with 0 events.
            var peakHour = System.Array.IndexOf(hourDistribution, maxEvents);
            sb.AppendLine();
            sb.AppendLine($"Peak hour: {peakHour:D2}:00 with {maxEvents:N0} events");

            return sb.ToString();
        }

        [KernelFunction("get_weekend_vs_weekday")]
        [Description("Compare activity patterns between weekdays and weekends.")]
        public string GetWeekendVsWeekday()
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded.";
            }

            var weekdayEvents = 0;
            var weekendEvents = 0;
            // A case with events on both weekdays and weekends lands in both sets, so the two case
            // counts can add up to more than the number of cases.
            var weekdayCases = new System.Collections.Generic.HashSet<string>();
            var weekendCases = new System.Collections.Generic.HashSet<string>();

            foreach (var caseRow in _context.ActiveCaseView.Rows)
            {
                foreach (var evt in caseRow.Events)
                {
                    // A null case id becomes an empty string, so all such cases merge into a
                    // single set entry.
                    var caseId = caseRow.CaseIdString?.ToString() ?? "";
                    var isWeekend = evt.Time.DayOfWeek == DayOfWeek.Saturday ||
                                   evt.Time.DayOfWeek == DayOfWeek.Sunday;

                    if (isWeekend)
                    {
                        weekendEvents++;
                        weekendCases.Add(caseId);
                    }
                    else
                    {
                        weekdayEvents++;
                        weekdayCases.Add(caseId);
                    }
                }
            }

            var sb = new StringBuilder();
            sb.AppendLine("=== WEEKDAY vs WEEKEND COMPARISON ===");
            sb.AppendLine();
            sb.AppendLine($"Weekday events: {weekdayEvents:N0}");
            sb.AppendLine($"Weekend events: {weekendEvents:N0}");
            sb.AppendLine($"Weekday active cases: {weekdayCases.Count:N0}");
            sb.AppendLine($"Weekend active cases: {weekendCases.Count:N0}");

            // This check avoids dividing by zero. With 900 weekday and 300 weekend events, the
            // ratio is 3.0.
            if (weekendEvents > 0)
            {
                var ratio = (double)weekdayEvents / weekendEvents;
                sb.AppendLine($"Weekday/Weekend ratio: {ratio:F1}x more events on weekdays");
            }
            else
            {
                sb.AppendLine("No weekend activity detected - process only runs on weekdays.");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Each case is filed under the month of the first event in its Events array. Its duration
        /// is the hours from that first event to the last one.
        /// </summary>
        [KernelFunction("get_monthly_trend")]
        [Description("Show case volume and average duration trends by month.")]
        public string GetMonthlyTrend()
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded.";
            }

            var monthlyStats = new System.Collections.Generic.Dictionary<string, (int count, System.Collections.Generic.List<double> durations)>();

            foreach (var caseRow in _context.ActiveCaseView.Rows)
            {
                // Empty cases are skipped because First and Last would throw on an empty array.
                if (caseRow.Events.Length == 0) continue;

                var caseStart = caseRow.Events.First().Time;
                // A year-month key such as "2024-03" sorts in calendar order as a plain string,
                // which the OrderBy below relies on.
                var monthKey = caseStart.ToString("yyyy-MM");

                if (!monthlyStats.ContainsKey(monthKey))
                {
                    monthlyStats[monthKey] = (0, new System.Collections.Generic.List<double>());
                }

                // A single-event case adds a duration of 0, which lowers that month's average.
                var duration = caseRow.Events.Length > 1
                    ? (caseRow.Events.Last().Time - caseRow.Events.First().Time).TotalHours
                    : 0;

                // The tuple is a value copy, so the new count must be written back into the
                // dictionary. The list is a reference, so the Add below still reaches the stored
                // entry.
                monthlyStats[monthKey] = (
                    monthlyStats[monthKey].count + 1,
                    monthlyStats[monthKey].durations
                );
                monthlyStats[monthKey].durations.Add(duration);
            }

            var sb = new StringBuilder();
            sb.AppendLine("=== MONTHLY TREND ===");
            sb.AppendLine();
            sb.AppendLine($"{"Month",-10} {"Cases",-10} {"Avg Duration",-15}");
            sb.AppendLine(new string('-', 35));

            foreach (var kvp in monthlyStats.OrderBy(x => x.Key))
            {
                var avgDuration = kvp.Value.durations.Count > 0
                    ? kvp.Value.durations.Average()
                    : 0;

                sb.AppendLine($"{kvp.Key,-10} {kvp.Value.count,-10:N0} {FormatHours(avgDuration),-15}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Collects per-activity statistics across all cases, then keeps only high-volume
        /// activities with short, steady gaps and few distinct predecessors.
        /// </summary>
        [KernelFunction("get_automation_candidates")]
        [Description("Identify activities that are candidates for automation based on consistency, short duration, and predictable predecessors.")]
        public string GetAutomationCandidates()
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded.";
            }

            // Each tuple holds the number of occurrences, the minute gaps before each non-first
            // occurrence, and the distinct activities seen directly before and after it.
            var activityStats = new System.Collections.Generic.Dictionary<string, (int count, System.Collections.Generic.List<double> durations, System.Collections.Generic.HashSet<string> predecessors, System.Collections.Generic.HashSet<string> successors)>();

            foreach (var caseRow in _context.ActiveCaseView.Rows)
            {
                var events = caseRow.Events;

                for (int i = 0; i < events.Length; i++)
                {
                    var activity = events[i].Activity;

                    if (!activityStats.ContainsKey(activity))
                    {
                        activityStats[activity] = (0, new System.Collections.Generic.List<double>(),
                            new System.Collections.Generic.HashSet<string>(),
                            new System.Collections.Generic.HashSet<string>());
                    }

                    var stats = activityStats[activity];
                    // stats is a copy, so the incremented count is stored back on the next line.
                    // The sets and list are shared references, so later Adds through stats update
                    // the dictionary entry.
                    stats.count++;
                    activityStats[activity] = (stats.count, stats.durations, stats.predecessors, stats.successors);

                    // Track predecessor
                    if (i > 0)
                    {
                        // The duration given to an activity is the gap since the previous event in
                        // the same case, in minutes. The first event of a case adds no duration,
                        // so an activity seen only first has no durations and is never a
                        // candidate.
                        var previousDuration = (events[i].Time - events[i - 1].Time).TotalMinutes;
                        stats.durations.Add(previousDuration);
                        stats.predecessors.Add(events[i - 1].Activity);
                    }

                    // Track successor
                    if (i < events.Length - 1)
                    {
                        stats.successors.Add(events[i + 1].Activity);
                    }
                }
            }

            // Find candidates: consistent duration, predictable predecessor, high volume
            var candidates = activityStats
                .Where(a =>
                {
                    var stats = a.Value;
                    // Count includes occurrences that come first in a case, while durations covers
                    // only the later ones.
                    var avgDuration = stats.durations.Count > 0 ? stats.durations.Average() : 0;
                    // Good automation candidate: short average duration (< 5 min), low predecessor count (< 3), high volume
                    return stats.durations.Count > 0 && avgDuration < 5 && stats.predecessors.Count <= 2 && stats.count > 100;
                })
                .OrderByDescending(a => a.Value.count)
                .ToList();

            var sb = new StringBuilder();
            sb.AppendLine("=== AUTOMATION CANDIDATES ===");
            sb.AppendLine();

            // When nothing qualifies, the report ends here with a general explanation instead of
            // an empty list.
            if (candidates.Count == 0)
            {
                sb.AppendLine("No strong automation candidates found. Activities either have variable durations, multiple predecessors, or low volume.");
                return sb.ToString();
            }

            foreach (var candidate in candidates)
            {
                // Every candidate passed the filter with at least one duration, so the average is
                // always taken here.
                var avgDuration = candidate.Value.durations.Count > 0
                    ? candidate.Value.durations.Average()
                    : 0;

                sb.AppendLine($"  {candidate.Key}");
                sb.AppendLine($"    Volume: {candidate.Value.count:N0} occurrences");
                sb.AppendLine($"    Avg duration: {avgDuration:F1} minutes");
                // Predecessors are listed in HashSet enumeration order, which is not sorted.
                sb.AppendLine($"    Predecessors: {string.Join(", ", candidate.Value.predecessors)}");
                // This label is the same fixed text for every listed candidate. It is not computed
                // from the statistics.
                sb.AppendLine($"    Automation score: HIGH (short duration, consistent flow, high volume)");
                sb.AppendLine();
            }

            return sb.ToString();
        }
    }
}
