/*
 * Answers questions about a loaded process-mining event log as kernel functions, each returning
 * human-readable text instead of throwing. Every method reads from one injected context and keeps
 * no state of its own, so each answer reflects whatever log and active case view the context holds
 * at call time. Except for get_current_state, every method checks IsLogLoaded first and returns a
 * message if no log is loaded. Most statistics walk the active case view's rows and their ordered
 * event arrays, while activity and attribute listings come from the full log.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.ProcessMining.Context;

namespace valdetor.SemanticKernel.ProcessMining.Plugins
{
    public partial class DataQuestionsPlugin
    {
        /// <summary>
        /// Shared source for the log, the active view and the counts; it is set once in the
        /// constructor and only read afterwards.
        /// </summary>
        private readonly IProcessMiningContext _context;

        public DataQuestionsPlugin(IProcessMiningContext context)
        {
            this._context = context;
        }

        [KernelFunction("is_log_loaded")]
        [Description("Check if data has been loaded and return a summary of the loaded dataset.")]
        public string IsLogLoaded()
        {
            if (!this._context.IsLogLoaded)
            {
                return "No, please load a CSV file first using load_csv().";
            }

            // Counts use the N0 format, so 12345 cases print as "12,345" under a culture that
            // groups with commas.
            var result = $"Yes, '{this._context.DatasetName}' is loaded";
            result += $" with {this._context.CaseCount:N0} cases";
            result += $" and {this._context.EventCount:N0} events.";

            return result;
        }

        [KernelFunction("get_current_state")]
        [Description("Get a summary of the current notebook state including loaded data and applied filters.")]
        public string GetCurrentState()
        {
            // Passes the context's summary through unchanged and skips the loaded check, so the
            // context decides what to report when no log is loaded.
            return this._context.GetStateSummary();
        }

        [KernelFunction("get_data_overview")]
        [Description("Get a comprehensive overview of the loaded dataset including timespan, case/event counts, duration statistics, and activity count.")]
        public string GetDataOverview()
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            try
            {
                // Case, event, duration and variant figures come from the active view, while the
                // unique-activity count below comes from the whole log's ActivityNames.
                var caseView = _context.ActiveCaseView;
                var log = _context.Log;
                var result = new System.Text.StringBuilder();

                result.AppendLine("=== DATA OVERVIEW ===");
                result.AppendLine();

                // Basic counts
                result.AppendLine($"Cases: {caseView.Rows.Count:N0}");
                // GetAllEvents is enumerated here and again for the timespan list below, so the
                // view is walked twice.
                result.AppendLine($"Events: {caseView.GetAllEvents().Count():N0}");
                result.AppendLine($"Unique Activities: {log.ActivityNames?.Length ?? 0}");
                result.AppendLine();

                // Timespan analysis
                var allEvents = caseView.GetAllEvents().ToList();
                if (allEvents.Any())
                {
                    // The timespan uses the earliest and latest event time across all cases, and
                    // F0 rounds the day count, so 10.6 days prints as "11 days".
                    var minTime = allEvents.Min(e => e.Time);
                    var maxTime = allEvents.Max(e => e.Time);
                    result.AppendLine($"Timespan: {minTime:yyyy-MM-dd} to {maxTime:yyyy-MM-dd}");
                    result.AppendLine($"Duration: {(maxTime - minTime).TotalDays:F0} days");
                    result.AppendLine();
                }

                // Case duration stats
                var durations = caseView.Rows
                    .Where(c => c.Events.Length > 1)
                    .Select(c => (c.Events[c.Events.Length - 1].Time - c.Events[0].Time).TotalHours)
                    .Where(d => d >= 0)
                    .ToList();

                // Durations hold the hours from each case's first to its last event, in array
                // order, for cases with at least two events; negative spans are dropped, and the
                // statistics block is skipped when none remain.
                if (durations.Count > 0)
                {
                    // Sorting is required because the median is read by index; with an even count
                    // it takes the upper middle value, so [1, 2, 5, 9] gives index 2, or 5, not
                    // 3.5.
                    durations.Sort();
                    var avgDuration = durations.Average();
                    var medianDuration = durations[durations.Count / 2];
                    var minDuration = durations.Min();
                    var maxDuration = durations.Max();

                    result.AppendLine("Case Duration Statistics:");
                    // The unit is chosen from the average alone, so all four figures switch
                    // together; an average of 30 hours prints as "1.3 days".
                    if (avgDuration > 24)
                    {
                        result.AppendLine($"  Average: {avgDuration / 24:F1} days");
                        result.AppendLine($"  Median: {medianDuration / 24:F1} days");
                        result.AppendLine($"  Minimum: {minDuration / 24:F1} days");
                        result.AppendLine($"  Maximum: {maxDuration / 24:F1} days");
                    }
                    else
                    {
                        result.AppendLine($"  Average: {avgDuration:F1} hours");
                        result.AppendLine($"  Median: {medianDuration:F1} hours");
                        result.AppendLine($"  Minimum: {minDuration:F1} hours");
                        result.AppendLine($"  Maximum: {maxDuration:F1} hours");
                    }
                }

                result.AppendLine();

                // Events per case
                var eventCounts = caseView.Rows.Select(c => c.Events.Length).ToList();
                result.AppendLine($"Events Per Case:");
                // If the view has no cases, Average and Min throw on the empty list, and the catch
                // below turns that into an error message.
                result.AppendLine($"  Average: {eventCounts.Average():F1}");
                result.AppendLine($"  Minimum: {eventCounts.Min()}");
                result.AppendLine($"  Maximum: {eventCounts.Max()}");

                // Unique variants
                var variants = caseView.Rows
                    .Select(c => string.Join("->", c.Events.Select(e => e.Activity)))
                    .ToList();
                // Two cases count as the same variant only if their activity sequences match in
                // the same order; a case with no events joins to an empty string and counts as one
                // variant.
                var uniqueVariants = variants.Distinct().Count();
                result.AppendLine();
                result.AppendLine($"Unique Process Variants: {uniqueVariants:N0}");

                return result.ToString();
            }
            catch (Exception ex)
            {
                // Only this method catches exceptions; the exception message is returned as text
                // so the function never throws to the kernel.
                return $"Error getting data overview: {ex.Message}";
            }
        }

        [KernelFunction("get_activities")]
        [Description("Get all unique activity names in the loaded event log.")]
        public string GetActivities()
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            // Names come from the full log, not from the active view, so filtering does not shrink
            // this list.
            var activityNames = _context.Log.ActivityNames;

            // A null array and an empty array give the same reply.
            if (activityNames == null || activityNames.Length == 0)
                return "No activities found in the log.";

            var result = new System.Text.StringBuilder();
            result.AppendLine($"Found {activityNames.Length} unique activities:");
            foreach (var activity in activityNames)
                result.AppendLine($"  - {activity}");

            return result.ToString();
        }

        [KernelFunction("get_attributes")]
        [Description("Get all column/attribute names available in the event log, including both event-level and case-level attributes.")]
        public string GetAttributes()
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            var log = _context.Log;
            var result = new System.Text.StringBuilder();

            result.AppendLine("Event-level attributes:");
            foreach (var column in log.EventTable.ColumnList)
            {
                // When a column has no display name, its column name is used, and only a differing
                // display name adds the bracketed variable name; for example, display "Order
                // Amount" with column "order_amount" prints "Order Amount [variable:
                // order_amount]".
                var displayName = column.DisplayName ?? column.ColumnName;
                if (displayName != column.ColumnName)
                    result.AppendLine($"  - {displayName} [variable: {column.ColumnName}] ({column.DataType})");
                else
                    result.AppendLine($"  - {displayName} ({column.DataType})");
            }

            result.AppendLine();
            result.AppendLine("Case-level attributes:");
            // Case-level columns use the same format as event-level columns.
            foreach (var column in log.CaseTable.ColumnList)
            {
                var displayName = column.DisplayName ?? column.ColumnName;
                if (displayName != column.ColumnName)
                    result.AppendLine($"  - {displayName} [variable: {column.ColumnName}] ({column.DataType})");
                else
                    result.AppendLine($"  - {displayName} ({column.DataType})");
            }

            return result.ToString();
        }

        [KernelFunction("get_case_count")]
        [Description("Get the number of cases (process instances) in the current view.")]
        public string GetCaseCount()
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            // Reads the context's CaseCount rather than counting ActiveCaseView.Rows as
            // get_data_overview does.
            return $"Case count: {_context.CaseCount:N0}";
        }

        [KernelFunction("get_event_count")]
        [Description("Get the total number of events in the current view.")]
        public string GetEventCount()
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            return $"Event count: {_context.EventCount:N0}";
        }

        [KernelFunction("get_activity_frequency")]
        [Description("Get the frequency count for each activity, showing how many times each activity occurs.")]
        public string GetActivityFrequency()
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            var caseView = _context.ActiveCaseView;
            // Counts every event in the view per activity; OrderByDescending is stable, so
            // activities with equal counts keep the order in which they first appear.
            var frequencies = caseView.GetAllEvents()
                .GroupBy(e => e.Activity)
                .Select(g => new { Activity = g.Key, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .ToList();

            var result = new System.Text.StringBuilder();
            result.AppendLine("Activity Frequency:");
            foreach (var item in frequencies)
            {
                result.AppendLine($"  {item.Activity}: {item.Count:N0}");
            }

            return result.ToString();
        }

        [KernelFunction("get_variant_count")]
        [Description("Get the number of unique process variants (distinct paths/sequences of activities).")]
        public string GetVariantCount()
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            var caseView = _context.ActiveCaseView;
            // Same variant key as get_top_variants, joined with " -> ", so the two functions agree
            // on what counts as one variant.
            var variants = caseView.Rows.Select(c =>
                string.Join(" -> ", c.Events.Select(e => e.Activity))).Distinct().Count();

            return $"Number of unique variants: {variants:N0}";
        }

        [KernelFunction("get_top_variants")]
        [Description("Get the most common process variants (paths through the process).")]
        public string GetTopVariants(
            [Description("Number of top variants to return (default 10)")] int count = 10)
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            var caseView = _context.ActiveCaseView;
            // Take with a count of zero or less returns no groups, and the header still prints the
            // requested count, so asking for 10 when only 3 variants exist lists three under "Top
            // 10".
            var variantGroups = caseView.Rows.GroupBy(c =>
                string.Join(" -> ", c.Events.Select(e => e.Activity)))
                .Select(g => new { Variant = g.Key, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .Take(count)
                .ToList();

            var result = new System.Text.StringBuilder();
            result.AppendLine($"Top {count} Process Variants:");
            for (int i = 0; i < variantGroups.Count; i++)
            {
                var v = variantGroups[i];
                result.AppendLine($"  {i + 1}. ({v.Count:N0} cases) {v.Variant}");
            }

            return result.ToString();
        }

        [KernelFunction("get_start_activities")]
        [Description("Get activities that start cases (first activity in each case).")]
        public string GetStartActivities()
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            var caseView = _context.ActiveCaseView;
            // Cases with no events are skipped for grouping but still counted in the percentage
            // denominator, so percentages can sum to less than 100.
            var startActivities = caseView.Rows
                .Where(c => c.Events.Length > 0)
                .GroupBy(c => c.Events[0].Activity)
                .Select(g => new { Activity = g.Key, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .ToList();

            var result = new System.Text.StringBuilder();
            result.AppendLine("Start Activities (first activity in each case):");
            foreach (var item in startActivities)
            {
                // Example: 8 of 10 cases starting with the same activity gives 80.0%.
                var percentage = ((double)item.Count / caseView.Rows.Count) * 100;
                result.AppendLine($"  {item.Activity}: {item.Count:N0} cases ({percentage:F1}%)");
            }

            return result.ToString();
        }

        [KernelFunction("get_end_activities")]
        [Description("Get activities that end cases (last activity in each case).")]
        public string GetEndActivities()
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            var caseView = _context.ActiveCaseView;
            // Same as the start-activity grouping but keyed on each case's last event in array
            // order.
            var endActivities = caseView.Rows
                .Where(c => c.Events.Length > 0)
                .GroupBy(c => c.Events[c.Events.Length - 1].Activity)
                .Select(g => new { Activity = g.Key, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .ToList();

            var result = new System.Text.StringBuilder();
            result.AppendLine("End Activities (last activity in each case):");
            foreach (var item in endActivities)
            {
                var percentage = ((double)item.Count / caseView.Rows.Count) * 100;
                result.AppendLine($"  {item.Activity}: {item.Count:N0} cases ({percentage:F1}%)");
            }

            return result.ToString();
        }

        [KernelFunction("get_case_duration_stats")]
        [Description("Get statistics about case durations (how long cases take from start to end).")]
        public string GetCaseDurationStats()
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            var caseView = _context.ActiveCaseView;
            // Same duration rule as the data overview: first to last event in array order, cases
            // with at least two events, negative spans removed.
            var durations = caseView.Rows
                .Where(c => c.Events.Length > 1)
                .Select(c => {
                    var firstEvent = c.Events[0];
                    var lastEvent = c.Events[c.Events.Length - 1];
                    return (lastEvent.Time - firstEvent.Time).TotalHours;
                })
                .Where(d => d >= 0)
                .ToList();

            if (durations.Count == 0)
                return "No duration data available (cases need at least 2 events).";

            durations.Sort();
            var avg = durations.Average();
            var min = durations.Min();
            var max = durations.Max();
            // The list was sorted above, so this index gives the upper middle value for an even
            // count.
            var median = durations[durations.Count / 2];

            var result = new System.Text.StringBuilder();
            result.AppendLine("Case Duration Statistics (in hours):");
            result.AppendLine($"  Average: {avg:F2} hours");
            result.AppendLine($"  Median: {median:F2} hours");
            result.AppendLine($"  Minimum: {min:F2} hours");
            result.AppendLine($"  Maximum: {max:F2} hours");

            // Day figures are added below the hour figures only when the average exceeds 24 hours;
            // an average of 48 hours adds "2.0 days".
            if (avg > 24)
            {
                result.AppendLine();
                result.AppendLine("  (In days):");
                result.AppendLine($"  Average: {avg / 24:F1} days");
                result.AppendLine($"  Median: {median / 24:F1} days");
                result.AppendLine($"  Minimum: {min / 24:F1} days");
                result.AppendLine($"  Maximum: {max / 24:F1} days");
            }

            return result.ToString();
        }

        [KernelFunction("get_bottleneck_pairs")]
        [Description("Find the most time-consuming activity transitions (bottlenecks) in the process.")]
        public string GetBottleneckPairs(
            [Description("Number of top bottleneck pairs to return (default 10)")] int topN = 10)
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            // Calculate duration between consecutive activities
            var pairDurations = new Dictionary<string, List<double>>();

            // Each case with n events yields n - 1 consecutive transitions, and single-event cases
            // yield none; events A at 0h, B at 2h and C at 5h give "A -> B" 2h and "B -> C" 3h.
            foreach (var c in _context.ActiveCaseView.Rows)
            {
                var events = c.Events;
                for (int i = 0; i < events.Length - 1; i++)
                {
                    var pair = $"{events[i].Activity} -> {events[i + 1].Activity}";
                    // Unlike the case-duration statistics, negative gaps are kept here and pull
                    // the mean down.
                    var duration = (events[i + 1].Time - events[i].Time).TotalHours;

                    // A list is created the first time a pair is seen, so every key holds at least
                    // one duration and Average below cannot see an empty list.
                    if (!pairDurations.ContainsKey(pair))
                        pairDurations[pair] = new List<double>();

                    pairDurations[pair].Add(duration);
                }
            }

            // Pairs are ranked by mean gap, not total time, and CaseCount counts transitions, so a
            // case that repeats "A -> B" twice adds two occurrences.
            var bottlenecks = pairDurations
                .Select(kvp => new
                {
                    Pair = kvp.Key,
                    MeanHours = kvp.Value.Average(),
                    CaseCount = kvp.Value.Count
                })
                .OrderByDescending(x => x.MeanHours)
                .Take(topN)
                .ToList();

            // Format results
            var result = new StringBuilder();
            // The header shows the requested topN even when fewer pairs exist.
            result.AppendLine($"=== TOP {topN} BOTTLENECK PAIRS ===");
            result.AppendLine();

            for (int i = 0; i < bottlenecks.Count; i++)
            {
                var bn = bottlenecks[i];
                result.AppendLine($"{i + 1}. {bn.Pair}");
                result.AppendLine($"   Mean Duration: {FormatHours(bn.MeanHours)}");
                result.AppendLine($"   Occurrences: {bn.CaseCount:N0}");
                result.AppendLine();
            }

            return result.ToString();
        }
    }
}
