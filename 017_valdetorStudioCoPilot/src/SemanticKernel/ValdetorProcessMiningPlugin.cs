/*
 * Exposes Semantic Kernel functions that answer questions about a loaded process event log as
 * formatted text, and lets the caller narrow the data with filters that stack on each other.
 * Initialize must run first; until it has, every kernel function returns "Error: No data loaded."
 * The shared state is _activeCaseView. Statistics and analyses read from it, and each filter
 * function replaces it with a narrower view derived from the current one, so a later filter works
 * on the result of the earlier ones. ResetView points it back at the log's own case view, and
 * _activeFilters records one description per applied filter for list_active_filters. Activity
 * names and column lists come from the whole log, so filters do not change them, and many
 * functions turn exceptions into error strings.
 */
using Microsoft.SemanticKernel;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.FilterAndCalculator.Filter.Date;
using valdetor.Engine.FilterAndCalculator.Filter.Duration;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace valdetor.Studio.CoPilot.SemanticKernel
{
    /// <summary>
    /// Semantic Kernel plugin that provides read-only process mining analytics.
    /// All data is pre-loaded when the plugin is initialized.
    /// </summary>
    public class ValdetorProcessMiningPlugin
    {
        /// <summary>
        /// The loaded log, null until Initialize runs. Every kernel function checks it before it
        /// reads any other state.
        /// </summary>
        private SuperLog _log;
        /// <summary>
        /// The current, possibly filtered, case view that all per-case statistics read. Each filter
        /// assigns a new view computed from this one, so filters narrow one another in the order
        /// they are applied. ResetView points it back at _log.CaseView.
        /// </summary>
        private SuperCaseView _activeCaseView;
        /// <summary>
        /// Case count of the unfiltered view, captured once in Initialize. The event count on the
        /// next line is captured the same way.
        /// </summary>
        private int _originalCaseCount;
        private int _originalEventCount;
        /// <summary>
        /// One readable description per applied filter, in the order they were applied. Each is
        /// appended only after the filtering step returns, so a filter that throws adds no entry.
        /// Initialize and ResetView clear the list.
        /// </summary>
        private readonly List<string> _activeFilters = new List<string>();
        /// <summary>
        /// Starts empty so that DatasetName is non-null before Initialize runs. Initialize then
        /// stores whatever name it is given, including null.
        /// </summary>
        private string _datasetName = string.Empty;

        /// <summary>
        /// Indicates whether the log has data loaded.
        /// </summary>
        public bool IsLogLoaded => _log != null;

        /// <summary>
        /// Gets the name of the loaded dataset.
        /// </summary>
        public string DatasetName => _datasetName;

        /// <summary>
        /// Initializes the plugin with a SuperLog object.
        /// </summary>
        /// <param name="log">The SuperLog to analyze.</param>
        /// <param name="datasetName">The name of the dataset.</param>
        public void Initialize(SuperLog log, string datasetName)
        {
            // The null check throws ArgumentNullException before any field is assigned, so a
            // failed call leaves the earlier log, view and filter list untouched.
            _log = log ?? throw new ArgumentNullException(nameof(log));
            // The active view starts as the log's own case view, the same object that ResetView
            // later returns to.
            _activeCaseView = log.CaseView;
            _datasetName = datasetName;
            _originalCaseCount = log.CaseView.Rows.Count;
            // Enumerates every event of the unfiltered view once to count them.
            _originalEventCount = log.CaseView.GetAllEvents().Count();
            // Clearing matters when a new log is loaded into the same instance; otherwise
            // descriptions of filters applied to the previous log would still be listed.
            _activeFilters.Clear();
        }

        #region Basic Statistics Functions

        /// <summary>
        /// Gets all unique activities in the log.
        /// </summary>
        [KernelFunction("get_activities")]
        [Description("Get all unique activity names in the loaded event log")]
        public string GetActivities()
        {
            if (_log == null)
                return "Error: No data loaded.";

            // Names come from the log itself, not from _activeCaseView, so this list ignores
            // filters. A null or empty array gives the "No activities" message instead of a
            // zero-count header.
            if (_log.ActivityNames == null || _log.ActivityNames.Length == 0)
                return "No activities found in the log.";

            var sb = new StringBuilder();
            sb.AppendLine($"Found {_log.ActivityNames.Length} unique activities:");
            foreach (var activity in _log.ActivityNames)
            {
                sb.AppendLine($"  - {activity}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets attributes/columns available in the log.
        /// </summary>
        [KernelFunction("get_attributes")]
        [Description("Get all column/attribute names available in the event log, including both event-level and case-level attributes")]
        public string GetAttributes()
        {
            if (_log == null)
                return "Error: No data loaded.";

            var sb = new StringBuilder();

            // Both column lists come from the log's event and case tables, so filters never change
            // them. Each line shows the name and the DataType as it prints.
            sb.AppendLine("Event-level attributes:");
            foreach (var col in _log.EventTable.ColumnList)
            {
                sb.AppendLine($"  - {col.ColumnName} ({col.DataType})");
            }

            sb.AppendLine();
            sb.AppendLine("Case-level attributes:");
            foreach (var col in _log.CaseTable.ColumnList)
            {
                sb.AppendLine($"  - {col.ColumnName} ({col.DataType})");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the number of cases in the log.
        /// </summary>
        [KernelFunction("get_case_count")]
        [Description("Get the number of cases (process instances) in the event log")]
        public string GetCaseCount()
        {
            if (_log == null)
                return "Error: No data loaded.";

            // Reads the active view, so the count reflects applied filters. N0 adds group
            // separators in the current culture, e.g. 12345 prints as "12,345" under en-US.
            return $"Case count: {_activeCaseView.Rows.Count:N0}";
        }

        /// <summary>
        /// Gets the number of events in the log.
        /// </summary>
        [KernelFunction("get_event_count")]
        [Description("Get the total number of events in the event log")]
        public string GetEventCount()
        {
            if (_log == null)
                return "Error: No data loaded.";

            // Count() walks every event of the filtered view on each call.
            return $"Event count: {_activeCaseView.GetAllEvents().Count():N0}";
        }

        /// <summary>
        /// Gets activity frequency distribution.
        /// </summary>
        [KernelFunction("get_activity_frequency")]
        [Description("Get the frequency count for each activity, showing how many times each activity occurs in the log")]
        public string GetActivityFrequency()
        {
            if (_log == null)
                return "Error: No data loaded.";

            // Groups the active view's events by activity. OrderByDescending is stable, so
            // activities with equal counts keep the order in which they first appear. Unlike
            // get_activities, activities missing from the filtered view are not listed.
            var stats = _activeCaseView.GetAllEvents()
                .GroupBy(e => e.Activity)
                .Select(g => new { Activity = g.Key, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .ToList();

            var sb = new StringBuilder();
            sb.AppendLine("Activity Frequency:");
            foreach (var stat in stats)
            {
                sb.AppendLine($"  {stat.Activity}: {stat.Count:N0}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets variant count.
        /// </summary>
        [KernelFunction("get_variant_count")]
        [Description("Get the number of unique process variants (distinct paths/sequences of activities)")]
        public string GetVariantCount()
        {
            if (_log == null)
                return "Error: No data loaded.";

            // A variant is a case's activity sequence joined with " -> ", e.g. A, B, C gives "A ->
            // B -> C". Cases with identical sequences produce equal strings, so Distinct counts
            // variants. A case with no events forms an empty sequence that counts as one variant.
            var variants = _activeCaseView.Rows
                .Select(c => string.Join(" -> ", c.Events.Select(e => e.Activity)))
                .Distinct()
                .Count();

            return $"Number of unique variants: {variants:N0}";
        }

        /// <summary>
        /// Gets top process variants.
        /// </summary>
        [KernelFunction("get_top_variants")]
        [Description("Get the most common process variants (paths through the process)")]
        public string GetTopVariants([Description("Number of top variants to return (default 10)")] int count = 10)
        {
            if (_log == null)
                return "Error: No data loaded.";

            // Uses the same variant key as get_variant_count. Grouping, ordering by case count and
            // then Take(count) keeps the most frequent variants. A count of zero or less returns
            // no rows, because Take yields nothing for non-positive counts.
            var variants = _activeCaseView.Rows
                .Select(c => string.Join(" -> ", c.Events.Select(e => e.Activity)))
                .GroupBy(v => v)
                .Select(g => new { Variant = g.Key, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .Take(count)
                .ToList();

            var sb = new StringBuilder();
            // The header repeats the requested count even when fewer variants exist, e.g. count 10
            // with only 4 variants prints "Top 10" above four lines.
            sb.AppendLine($"Top {count} Process Variants:");
            for (int i = 0; i < variants.Count; i++)
            {
                sb.AppendLine($"  {i + 1}. ({variants[i].Count:N0} cases) {variants[i].Variant}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets start activities.
        /// </summary>
        [KernelFunction("get_start_activities")]
        [Description("Get activities that start cases (first activity in each case)")]
        public string GetStartActivities()
        {
            if (_log == null)
                return "Error: No data loaded.";

            // Cases without events are skipped so that Events[0] cannot go out of range.
            var starters = _activeCaseView.Rows
                .Where(c => c.Events.Length > 0)
                .Select(c => c.Events[0].Activity)
                .GroupBy(a => a)
                .Select(g => new { Activity = g.Key, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .ToList();

            var sb = new StringBuilder();
            sb.AppendLine("Start Activities (first activity in each case):");
            foreach (var s in starters)
            {
                // The denominator is every case in the view, including the empty cases skipped
                // above. With 100 cases, 2 of them empty and 49 starting with A, A shows 49.0% and
                // the rows add up to 98%.
                var percent = (double)s.Count / _activeCaseView.Rows.Count * 100;
                sb.AppendLine($"  {s.Activity}: {s.Count:N0} cases ({percent:F1}%)");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets end activities.
        /// </summary>
        [KernelFunction("get_end_activities")]
        [Description("Get activities that end cases (last activity in each case)")]
        public string GetEndActivities()
        {
            if (_log == null)
                return "Error: No data loaded.";

            // Mirrors the start-activity query: it takes the last element of each non-empty case
            // and uses the same all-cases denominator below.
            var enders = _activeCaseView.Rows
                .Where(c => c.Events.Length > 0)
                .Select(c => c.Events[c.Events.Length - 1].Activity)
                .GroupBy(a => a)
                .Select(g => new { Activity = g.Key, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .ToList();

            var sb = new StringBuilder();
            sb.AppendLine("End Activities (last activity in each case):");
            foreach (var e in enders)
            {
                var percent = (double)e.Count / _activeCaseView.Rows.Count * 100;
                sb.AppendLine($"  {e.Activity}: {e.Count:N0} cases ({percent:F1}%)");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets duration statistics for cases.
        /// </summary>
        [KernelFunction("get_case_duration_stats")]
        [Description("Get statistics about case durations (how long cases take from start to end)")]
        public string GetCaseDurationStats()
        {
            if (_log == null)
                return "Error: No data loaded.";

            // Duration is the last event's time minus the first event's time, in hours, taken from
            // array order rather than from the earliest and latest timestamps. For example, a
            // first event at 08:00 and a last event at 14:00 the next day give 30 hours. Cases
            // with fewer than two events and negative spans are dropped.
            var durations = _activeCaseView.Rows
                .Where(c => c.Events.Length > 1)
                .Select(c =>
                {
                    var first = c.Events[0];
                    var last = c.Events[c.Events.Length - 1];
                    return (last.Time - first.Time).TotalHours;
                })
                .Where(d => d >= 0)
                .ToList();

            if (durations.Count == 0)
                return "No duration data available (cases need at least 2 events).";

            // Sorting is needed only for the median index; Average, Min and Max do not depend on
            // order.
            durations.Sort();

            var avg = durations.Average();
            var min = durations.Min();
            var max = durations.Max();
            // Takes the element at Count/2, which for an even count is the upper of the two middle
            // values: [2, 4, 6, 8] gives index 2, so 6.
            var median = durations[durations.Count / 2];

            var sb = new StringBuilder();
            sb.AppendLine($"Case Duration Statistics (in hours):");
            sb.AppendLine($"  Average: {avg:F2} hours");
            sb.AppendLine($"  Median: {median:F2} hours");
            sb.AppendLine($"  Minimum: {min:F2} hours");
            sb.AppendLine($"  Maximum: {max:F2} hours");

            // Day lines are added alongside the hour lines only when the average exceeds 24 hours,
            // e.g. an average of 30 hours also prints 1.3 days.
            if (avg > 24)
            {
                sb.AppendLine();
                sb.AppendLine("  (In days):");
                sb.AppendLine($"  Average: {avg / 24:F1} days");
                sb.AppendLine($"  Median: {median / 24:F1} days");
                sb.AppendLine($"  Minimum: {min / 24:F1} days");
                sb.AppendLine($"  Maximum: {max / 24:F1} days");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets events per case statistics.
        /// </summary>
        [KernelFunction("get_events_per_case_stats")]
        [Description("Get statistics about the number of events per case")]
        public string GetEventsPerCaseStats()
        {
            if (_log == null)
                return "Error: No data loaded.";

            // Cases with zero events are included, so the minimum can be 0.
            var counts = _activeCaseView.Rows
                .Select(c => c.Events.Length)
                .ToList();

            // Without this guard, Average on an empty List<int> would throw
            // InvalidOperationException.
            if (counts.Count == 0)
                return "No cases found.";

            counts.Sort();

            var avg = counts.Average();
            var min = counts.Min();
            var max = counts.Max();
            // Uses the same upper-middle median rule as the duration statistics.
            var median = counts[counts.Count / 2];

            var sb = new StringBuilder();
            sb.AppendLine($"Events Per Case Statistics:");
            sb.AppendLine($"  Average: {avg:F1} events");
            sb.AppendLine($"  Median: {median} events");
            sb.AppendLine($"  Minimum: {min} events");
            sb.AppendLine($"  Maximum: {max} events");

            return sb.ToString();
        }

        #endregion

        #region View and Filter Management

        /// <summary>
        /// Resets the view to original state.
        /// </summary>
        [KernelFunction("reset_view")]
        [Description("Reset the event log view to the original loaded state, removing all filters.")]
        public string ResetView()
        {
            if (_log == null)
                return "Error: No data loaded.";

            // Pointing back at _log.CaseView drops the whole chain of filtered views at once;
            // filters cannot be removed one at a time.
            _activeCaseView = _log.CaseView;
            _activeFilters.Clear();

            var currentCases = _activeCaseView.Rows.Count;
            // Recounts from the restored view so the reply shows the unfiltered totals.
            var currentEvents = _activeCaseView.GetAllEvents().Count();

            return $"View reset to original state. Cases: {currentCases:N0}, Events: {currentEvents:N0}";
        }

        #endregion

        #region Quick Analysis Functions

        /// <summary>
        /// Returns a comprehensive overview of the dataset in one call.
        /// </summary>
        [KernelFunction("get_data_overview")]
        [Description("Get a comprehensive overview of the loaded dataset including timespan, case/event counts, duration statistics, and activity count in one call.")]
        public string GetDataOverview()
        {
            if (_log == null)
                return "Error: No data loaded.";

            // The whole body is wrapped, so any exception returns only its Message as text, and
            // the partly built report is discarded.
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine("=== DATA OVERVIEW ===");
                sb.AppendLine();

                // Basic counts
                var caseCount = _activeCaseView.Rows.Count;
                var eventCount = _activeCaseView.GetAllEvents().Count();
                // The activity count comes from the whole log, so under filters it can exceed the
                // number of activities actually present in the view. A null array counts as 0.
                var activityCount = _log.ActivityNames?.Length ?? 0;

                sb.AppendLine($"Dataset: {_datasetName}");
                sb.AppendLine($"Cases: {caseCount:N0}");
                sb.AppendLine($"Events: {eventCount:N0}");
                sb.AppendLine($"Unique Activities: {activityCount}");
                sb.AppendLine();

                // Time range
                var allEvents = _activeCaseView.GetAllEvents().ToList();
                // The guard keeps Min and Max from throwing on an empty view; the timespan lines
                // are then left out. The range covers the earliest and latest events across all
                // cases.
                if (allEvents.Any())
                {
                    var minTime = allEvents.Min(e => e.Time);
                    var maxTime = allEvents.Max(e => e.Time);
                    sb.AppendLine($"Timespan: {minTime:yyyy-MM-dd} to {maxTime:yyyy-MM-dd}");
                    // F0 rounds the total days, e.g. 45.6 days prints as "46".
                    sb.AppendLine($"Duration: {(maxTime - minTime).TotalDays:F0} days");
                    sb.AppendLine();
                }

                // Duration statistics
                var durations = _activeCaseView.Rows
                    .Where(c => c.Events.Length > 1)
                    .Select(c => (c.Events[c.Events.Length - 1].Time - c.Events[0].Time).TotalHours)
                    .Where(d => d >= 0)
                    .ToList();

                // Durations follow the same rules as get_case_duration_stats. Here only one unit
                // is printed: days when the average exceeds 24 hours, otherwise hours, each with
                // one decimal.
                if (durations.Count > 0)
                {
                    durations.Sort();
                    var avgDuration = durations.Average();
                    var medianDuration = durations[durations.Count / 2];
                    var minDuration = durations.Min();
                    var maxDuration = durations.Max();

                    sb.AppendLine("Case Duration Statistics:");
                    // Convert to appropriate units
                    if (avgDuration > 24)
                    {
                        sb.AppendLine($"  Average: {avgDuration / 24:F1} days");
                        sb.AppendLine($"  Median: {medianDuration / 24:F1} days");
                        sb.AppendLine($"  Minimum: {minDuration / 24:F1} days");
                        sb.AppendLine($"  Maximum: {maxDuration / 24:F1} days");
                    }
                    else
                    {
                        sb.AppendLine($"  Average: {avgDuration:F1} hours");
                        sb.AppendLine($"  Median: {medianDuration:F1} hours");
                        sb.AppendLine($"  Minimum: {minDuration:F1} hours");
                        sb.AppendLine($"  Maximum: {maxDuration:F1} hours");
                    }
                }
                sb.AppendLine();

                // Events per case
                var eventsPerCase = _activeCaseView.Rows.Select(c => c.Events.Length).DefaultIfEmpty().ToList();
                // DefaultIfEmpty above makes an empty view yield a single 0, so Average, Min and
                // Max print 0 instead of throwing.
                sb.AppendLine("Events Per Case:");
                sb.AppendLine($"  Average: {eventsPerCase.Average():F1}");
                sb.AppendLine($"  Minimum: {eventsPerCase.Min()}");
                sb.AppendLine($"  Maximum: {eventsPerCase.Max()}");
                sb.AppendLine();

                // Variants (limited calculation for large datasets)
                var distinctVariants = _activeCaseView.Rows
                    .Select(c => string.Join("->", c.Events.Select(e => e.Activity)))
                    .Distinct()
                    .Count();
                // Counts distinct activity sequences over every case in the view in one full pass.
                sb.AppendLine($"Unique Process Variants: {distinctVariants:N0}");

                return sb.ToString();
            }
            catch (Exception e)
            {
                // Only the exception message reaches the caller; no partial report is returned.
                return $"Error getting data overview: {e.Message}";
            }
        }

        /// <summary>
        /// Identifies the bottleneck transitions (slowest activity pairs) in the process.
        /// </summary>
        [KernelFunction("get_bottleneck_pairs")]
        [Description("Find the most time-consuming activity transitions (bottlenecks) in the process. Shows which activity pairs take the longest time.")]
        public string GetBottleneckPairs([Description("Number of top bottleneck pairs to return (default 10)")] int topN = 10)
        {
            if (_log == null)
                return "Error: No data loaded.";

            // Compute transitions manually
            var pairTimes = new Dictionary<string, List<double>>();

            // For each case, every pair of adjacent events forms a transition keyed "From -> To",
            // and the gap between the two events, in hours, is collected under that key. A case
            // that repeats a transition adds one entry for each time it occurs.
            foreach (var caseRow in _activeCaseView.Rows)
            {
                var events = caseRow.Events;
                for (int i = 0; i < events.Length - 1; i++)
                {
                    var fromActivity = events[i].Activity;
                    var toActivity = events[i + 1].Activity;
                    var pairKey = $"{fromActivity} -> {toActivity}";
                    // The gap follows array order and is stored as computed, so zero and negative
                    // gaps also enter the mean.
                    var duration = (events[i + 1].Time - events[i].Time).TotalHours;

                    if (!pairTimes.ContainsKey(pairKey))
                        pairTimes[pairKey] = new List<double>();
                    pairTimes[pairKey].Add(duration);
                }
            }

            // Averages the gaps per key, e.g. A -> B seen with gaps of 2h and 4h gives 3h. Sorting
            // by mean alone lets a rare slow transition outrank a frequent one. CaseCount is the
            // number of occurrences, not the number of distinct cases.
            var pairs = pairTimes
                .Select(kvp => new
                {
                    Pair = kvp.Key,
                    MeanHours = kvp.Value.Average(),
                    CaseCount = kvp.Value.Count
                })
                .OrderByDescending(x => x.MeanHours)
                .Take(topN)
                .ToList();

            var sb = new StringBuilder();
            sb.AppendLine($"=== TOP {topN} BOTTLENECK PAIRS ===");
            sb.AppendLine();

            for (int i = 0; i < pairs.Count; i++)
            {
                var p = pairs[i];
                sb.AppendLine($"{i + 1}. {p.Pair}");
                // FormatHours picks minutes, hours, days or weeks from the size of the mean.
                sb.AppendLine($"   Mean Duration: {FormatHours(p.MeanHours)}");
                sb.AppendLine($"   Occurrences: {p.CaseCount:N0}");
                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Identifies repeated/rework activities (loops) in the process.
        /// </summary>
        [KernelFunction("get_rework_activities")]
        [Description("Identify activities that are repeated within cases (rework/loops). Shows which activities have repetitions and how many cases are affected.")]
        public string GetReworkActivities()
        {
            if (_log == null)
                return "Error: No data loaded.";

            try
            {
                var sb = new StringBuilder();
                sb.AppendLine("=== REWORK ANALYSIS ===");
                sb.AppendLine();

                var activityStats = new Dictionary<string, (int CasesWithRework, int TotalRepetitions)>();
                int totalCasesWithRework = 0;
                int totalRepetitionCount = 0;

                foreach (var caseRow in _activeCaseView.Rows)
                {
                    var events = caseRow.Events;
                    // In each case, every activity that occurs more than once contributes count
                    // minus one repetitions: the sequence A, B, A, A gives A two repetitions and B
                    // none.
                    var activityCounts = events.GroupBy(e => e.Activity)
                        .Where(g => g.Count() > 1)
                        .ToDictionary(g => g.Key, g => g.Count() - 1);

                    // A case counts once toward totalCasesWithRework however many of its
                    // activities repeat, while the repetitions of all of its activities are added
                    // up.
                    if (activityCounts.Count > 0)
                    {
                        totalCasesWithRework++;
                        totalRepetitionCount += activityCounts.Values.Sum();
                    }

                    foreach (var act in activityCounts)
                    {
                        if (!activityStats.ContainsKey(act.Key))
                            activityStats[act.Key] = (0, 0);

                        // Tuples are value types, so the entry is read, rebuilt with both fields
                        // incremented, and written back.
                        var current = activityStats[act.Key];
                        activityStats[act.Key] = (current.CasesWithRework + 1, current.TotalRepetitions + act.Value);
                    }
                }

                var totalCases = _activeCaseView.Rows.Count;
                // Both ratios guard against a zero denominator. For example, 40 of 200 cases gives
                // 20.0%, and 90 repetitions over those 40 cases gives 2.25.
                var pctWithRework = totalCases > 0 ? (double)totalCasesWithRework / totalCases * 100 : 0;
                var avgRepsPerCase = totalCasesWithRework > 0 ? (double)totalRepetitionCount / totalCasesWithRework : 0;

                sb.AppendLine($"Cases with Repetitions: {totalCasesWithRework:N0} ({pctWithRework:F1}% of all cases)");
                sb.AppendLine($"Total Repetitions: {totalRepetitionCount:N0}");
                sb.AppendLine($"Average Repetitions per Case (with rework): {avgRepsPerCase:F2}");
                sb.AppendLine();
                sb.AppendLine("Activities with Most Repetitions:");

                // The ten activities shown are ranked by cases affected, not by total repetitions.
                var topReworkActivities = activityStats.OrderByDescending(x => x.Value.CasesWithRework).Take(10).ToList();
                foreach (var act in topReworkActivities)
                {
                    // This line runs only when activityStats has entries, which requires at least
                    // one case, so totalCases is never zero here.
                    var pctAffected = (double)act.Value.CasesWithRework / totalCases * 100;
                    sb.AppendLine($"  {act.Key}: {act.Value.CasesWithRework:N0} cases ({pctAffected:F1}%), {act.Value.TotalRepetitions:N0} total repetitions");
                }

                return sb.ToString();
            }
            catch (Exception e)
            {
                return $"Error analyzing rework: {e.Message}";
            }
        }

        #endregion

        #region Attribute Exploration Functions

        /// <summary>
        /// Gets distinct values for any attribute with their frequencies.
        /// </summary>
        [KernelFunction("get_attribute_values")]
        [Description("Get the distinct values for any attribute with their frequencies. Use get_attributes first to see available column names.")]
        public string GetAttributeValues(
            [Description("The name of the attribute/column to analyze")] string attributeName,
            [Description("Maximum number of values to return (default 20)")] int maxValues = 20)
        {
            if (_log == null)
                return "Error: No data loaded.";

            try
            {
                // Check if attribute exists
                var caseColumns = _log.CaseTable?.ColumnList;
                // The null-conditional operators let a missing table count as no match. The
                // comparison ignores case, so "status" matches a column named "Status".
                var eventColumns = _log.EventTable?.ColumnList;

                var isCaseAttribute = caseColumns?.Any(c =>
                    string.Equals(c.ColumnName, attributeName, StringComparison.OrdinalIgnoreCase)) == true;
                var isEventAttribute = eventColumns?.Any(c =>
                    string.Equals(c.ColumnName, attributeName, StringComparison.OrdinalIgnoreCase)) == true;

                if (!isCaseAttribute && !isEventAttribute)
                    return $"Error: Attribute '{attributeName}' not found. Call get_attributes() to see available attributes.";

                var sb = new StringBuilder();
                sb.AppendLine($"=== VALUES FOR '{attributeName.ToUpper()}' ===");
                sb.AppendLine();

                // When a name exists in both tables, the case-level branch wins.
                if (isCaseAttribute)
                {
                    // Case-level attribute
                    var valueCounts = _activeCaseView.Rows
                        .Select(c => {
                            // GetValue receives the name exactly as the caller typed it. Null
                            // values are grouped under "(empty)".
                            var val = c.GetValue(attributeName);
                            return val?.ToString() ?? "(empty)";
                        })
                        .GroupBy(v => v)
                        .Select(g => new { Value = g.Key, Count = g.Count() })
                        .OrderByDescending(x => x.Count)
                        .Take(maxValues)
                        .ToList();

                    var totalCases = _activeCaseView.Rows.Count;
                    foreach (var v in valueCounts)
                    {
                        // Percentages are of all cases in the active view, so values cut off by
                        // maxValues simply go unlisted. For example, 30 of 120 cases gives 25.0%.
                        var pct = (double)v.Count / totalCases * 100;
                        sb.AppendLine($"  {v.Value}: {v.Count:N0} cases ({pct:F1}%)");
                    }
                }
                else
                {
                    // Event-level attribute
                    var valueCounts = _activeCaseView.GetAllEvents()
                        .Select(e => {
                            // Counts occurrences across every event of the view, so one case can
                            // contribute the same value many times.
                            var val = e.GetValue(attributeName);
                            return val?.ToString() ?? "(empty)";
                        })
                        .GroupBy(v => v)
                        .Select(g => new { Value = g.Key, Count = g.Count() })
                        .OrderByDescending(x => x.Count)
                        .Take(maxValues)
                        .ToList();

                    // Enumerates the events a second time to get the denominator for the
                    // percentages.
                    var totalEvents = _activeCaseView.GetAllEvents().Count();
                    foreach (var v in valueCounts)
                    {
                        var pct = (double)v.Count / totalEvents * 100;
                        sb.AppendLine($"  {v.Value}: {v.Count:N0} events ({pct:F1}%)");
                    }
                }

                return sb.ToString();
            }
            catch (Exception e)
            {
                return $"Error getting attribute values: {e.Message}";
            }
        }

        #endregion

        #region Resource and Time Analysis Functions

        /// <summary>
        /// Analyzes resource (person/team) performance and workload.
        /// </summary>
        [KernelFunction("get_resource_performance")]
        [Description("Show resource (person/team/system) workload and performance. If no resource column is specified, attempts to auto-detect it.")]
        public string GetResourcePerformance(
            [Description("Name of the column containing resource identifiers (optional - will try to auto-detect)")] string resourceColumn = "")
        {
            if (_log == null)
                return "Error: No data loaded.";

            try
            {
                // Auto-detect resource column if not specified
                if (string.IsNullOrEmpty(resourceColumn))
                {
                    // Candidates are tried in this array order, and the first one matching an
                    // event-table column (ignoring case) is used. Case-table columns are not
                    // searched.
                    var commonResourceColumns = new[] { "Resource", "User", "Agent", "Operator", "Handler", "resource", "user", "agent" };
                    var eventColumns = _log.EventTable.ColumnList.Select(c => c.ColumnName).ToList();

                    resourceColumn = commonResourceColumns.FirstOrDefault(n => eventColumns.Contains(n, StringComparer.OrdinalIgnoreCase))
                        ?? "";

                    if (string.IsNullOrEmpty(resourceColumn))
                        return "Error: Could not auto-detect resource column. Please specify the column name containing resource identifiers.";
                }

                var resourceStats = new Dictionary<string, (int caseCount, List<double> durations)>();

                foreach (var caseRow in _activeCaseView.Rows)
                {
                    var events = caseRow.Events;
                    // Distinct makes a resource count each case once, however many of that case's
                    // events it handled. Missing values are grouped as "(unknown)".
                    var resources = events.Select(e => {
                        var val = e.GetValue(resourceColumn);
                        return val?.ToString() ?? "(unknown)";
                    }).Distinct().ToList();

                    // Empty and single-event cases keep a duration of 0, which still enters each
                    // involved resource's average.
                    var caseDuration = 0.0;
                    if (events.Length > 1)
                        caseDuration = (events[events.Length - 1].Time - events[0].Time).TotalHours;

                    foreach (var resource in resources)
                    {
                        if (!resourceStats.ContainsKey(resource))
                            resourceStats[resource] = (0, new List<double>());

                        // The tuple is a value type, so the incremented caseCount must be written
                        // back as a new tuple. The list is a shared reference, so the Add through
                        // the indexer updates the stored list.
                        var current = resourceStats[resource];
                        resourceStats[resource] = (current.caseCount + 1, current.durations);
                        resourceStats[resource].durations.Add(caseDuration);
                    }
                }

                var sb = new StringBuilder();
                sb.AppendLine($"=== RESOURCE PERFORMANCE (by '{resourceColumn}') ===");
                sb.AppendLine();

                // A resource's average is the mean duration of whole cases it touched, not of its
                // own steps. Only the top 20 by case count are kept.
                var topResources = resourceStats
                    .Select(kvp => new
                    {
                        Resource = kvp.Key,
                        CaseCount = kvp.Value.caseCount,
                        AvgDuration = kvp.Value.durations.Average()
                    })
                    .OrderByDescending(x => x.CaseCount)
                    .Take(20)
                    .ToList();

                // Fixed-width columns: Resource is left-aligned in 30 characters, and Cases and
                // Avg Duration are right-aligned in 10 and 15.
                sb.AppendLine($"{"Resource",-30} {"Cases",10} {"Avg Duration",15}");
                sb.AppendLine(new string('-', 60));

                foreach (var r in topResources)
                {
                    sb.AppendLine($"{r.Resource,-30} {r.CaseCount,10:N0} {FormatHours(r.AvgDuration),15}");
                }

                return sb.ToString();
            }
            catch (Exception e)
            {
                return $"Error analyzing resource performance: {e.Message}";
            }
        }

        /// <summary>
        /// Gets time between specific activities.
        /// </summary>
        [KernelFunction("get_time_between_activities")]
        [Description("Calculate the duration between two specific activities. Useful for understanding specific transition times.")]
        public string GetTimeBetweenActivities(
            [Description("The starting activity name")] string fromActivity,
            [Description("The ending activity name")] string toActivity)
        {
            if (_log == null)
                return "Error: No data loaded.";

            try
            {
                // Validate activities exist
                if (_log.ActivityNames == null || !_log.ActivityNames.Contains(fromActivity))
                    return $"Error: Activity '{fromActivity}' not found in the log. Call get_activities() to see available activities.";

                // Array.Contains compares names exactly and with case, unlike the attribute
                // lookups. Names are checked against the whole log, so an activity absent from the
                // filtered view passes here and simply matches no cases.
                if (!_log.ActivityNames.Contains(toActivity))
                    return $"Error: Activity '{toActivity}' not found in the log. Call get_activities() to see available activities.";

                var sb = new StringBuilder();
                sb.AppendLine($"=== TIME: '{fromActivity}' -> '{toActivity}' ===");
                sb.AppendLine();

                var durations = new List<double>();

                foreach (var caseRow in _activeCaseView.Rows)
                {
                    // Only the first occurrence of each activity in a case is used; later repeats
                    // are ignored.
                    var fromEvent = caseRow.Events.FirstOrDefault(e => e.Activity == fromActivity);
                    var toEvent = caseRow.Events.FirstOrDefault(e => e.Activity == toActivity);

                    // A case counts only when the target's time is strictly later. Passing the
                    // same name twice picks the same event and never counts, and neither does a
                    // case whose first 'to' comes before its first 'from'.
                    if (fromEvent != null && toEvent != null && toEvent.Time > fromEvent.Time)
                    {
                        var duration = (toEvent.Time - fromEvent.Time).TotalHours;
                        durations.Add(duration);
                    }
                }

                if (durations.Count == 0)
                {
                    sb.AppendLine("No cases found with this activity sequence.");
                    return sb.ToString();
                }

                // The sort serves only the median index on the next lines.
                durations.Sort();

                sb.AppendLine($"Cases with this sequence: {durations.Count:N0}");
                sb.AppendLine($"Mean: {FormatHours(durations.Average())}");
                sb.AppendLine($"Median: {FormatHours(durations[durations.Count / 2])}");
                sb.AppendLine($"Minimum: {FormatHours(durations.Min())}");
                sb.AppendLine($"Maximum: {FormatHours(durations.Max())}");

                return sb.ToString();
            }
            catch (Exception e)
            {
                return $"Error calculating time between activities: {e.Message}";
            }
        }

        #endregion

        #region Filter Application Functions

        /// <summary>
        /// Filters cases by an attribute value.
        /// </summary>
        [KernelFunction("filter_by_attribute")]
        [Description("Filter cases by any attribute value. Use get_attributes() to see available columns and get_attribute_values() to see possible values.")]
        public string FilterByAttribute(
            [Description("The attribute/column name to filter on")] string attributeName,
            [Description("Comparison method: 'Equal', 'NotEqual', 'Contains', 'BeginsWith', 'GreaterThan', 'LessThan'")] string compareMethod,
            [Description("The value to compare against")] string value)
        {
            if (_log == null)
                return "Error: No data loaded.";

            try
            {
                // Validate the attribute exists
                var isCaseAttribute = _log.CaseTable?.ColumnList?.Any(c =>
                    string.Equals(c.ColumnName, attributeName, StringComparison.OrdinalIgnoreCase)) == true;
                // The existence check ignores case, but the filter receives attributeName as
                // typed. Enum.TryParse below also ignores case, so "equal" selects Equal.
                var isEventAttribute = _log.EventTable?.ColumnList?.Any(c =>
                    string.Equals(c.ColumnName, attributeName, StringComparison.OrdinalIgnoreCase)) == true;

                if (!isCaseAttribute && !isEventAttribute)
                    return $"Error: Attribute '{attributeName}' not found. Call get_attributes() to see available attributes.";

                // Parse compare method
                if (!Enum.TryParse<CompareMethodEnum>(compareMethod, true, out var method))
                    return $"Error: Invalid compare method '{compareMethod}'. Use: Equal, NotEqual, Contains, BeginsWith, GreaterThan, LessThan";

                // Create and apply filter
                var filter = new FilterAttribute
                {
                    ColumnName = attributeName,
                    CompareMethod = method,
                    CompareValue = value
                };

                // The filter runs on the current view, so it narrows earlier results. The
                // reference is replaced only if Filter returns, so an exception leaves both the
                // view and the filter list unchanged.
                var beforeCount = _activeCaseView.Rows.Count;
                _activeCaseView = filter.Filter(_activeCaseView);
                var afterCount = _activeCaseView.Rows.Count;

                // Track the filter
                var filterDesc = $"{attributeName} {compareMethod} '{value}'";
                // The description records compareMethod and value exactly as supplied.
                _activeFilters.Add(filterDesc);

                // The custom format "+#;-#;0" adds a sign: going from 1200 to 900 cases prints
                // "-300", an increase prints "+N", and no change prints "0".
                return $"Filter applied: {filterDesc}\n" +
                       $"Cases: {beforeCount:N0} -> {afterCount:N0} ({afterCount - beforeCount:+#;-#;0})";
            }
            catch (Exception e)
            {
                return $"Error applying filter: {e.Message}";
            }
        }

        /// <summary>
        /// Filters cases by date range.
        /// </summary>
        [KernelFunction("filter_by_date_range")]
        [Description("Filter cases to a specific time period. Cases can be filtered by when they started, completed, or were active.")]
        public string FilterByDateRange(
            [Description("Start date in format YYYY-MM-DD")] string startDate,
            [Description("End date in format YYYY-MM-DD")] string endDate,
            [Description("Filter type: 'started' (cases that started in range), 'completed' (cases that completed in range), 'contained' (cases fully within range), 'intersecting' (cases that overlap with range)")] string filterType = "started")
        {
            if (_log == null)
                return "Error: No data loaded.";

            try
            {
                // Parse dates
                if (!DateTime.TryParse(startDate, out var start))
                    return $"Error: Invalid start date format '{startDate}'. Use YYYY-MM-DD format.";

                // DateTime.TryParse uses the current culture and accepts more than YYYY-MM-DD. A
                // date without a time means midnight at the start of that day. Whether start comes
                // before end is not checked.
                if (!DateTime.TryParse(endDate, out var end))
                    return $"Error: Invalid end date format '{endDate}'. Use YYYY-MM-DD format.";

                // Parse filter type
                ETimeFilterType? timeFilter = filterType.ToLower() switch
                {
                    "started" => ETimeFilterType.Started,
                    "completed" => ETimeFilterType.Completed,
                    "contained" => ETimeFilterType.Contained,
                    "intersecting" => ETimeFilterType.Intersecting,
                    "active" => ETimeFilterType.Intersecting,  // alias for intersecting
                    _ => null
                };

                // The switch lower-cases the input and maps "active" to Intersecting as well. A
                // null filterType throws in ToLower, and the catch below turns that into an error
                // string.
                if (timeFilter == null)
                    return $"Error: Invalid filter type '{filterType}'. Use: started, completed, contained, or intersecting";

                // Create and apply filter
                var filter = new FilterDate
                {
                    StartDateSelection = new DateSelection { Time = start },
                    EndDateSelection = new DateSelection { Time = end },
                    FilterType = timeFilter.Value
                };

                // Like the other filters, this applies to the current view and replaces it only
                // when Filter returns.
                var beforeCount = _activeCaseView.Rows.Count;
                _activeCaseView = filter.Filter(_activeCaseView);
                var afterCount = _activeCaseView.Rows.Count;

                // The description keeps the caller's raw date and type strings, not the parsed
                // values.
                var filterDesc = $"Date {filterType}: {startDate} to {endDate}";
                _activeFilters.Add(filterDesc);

                return $"Filter applied: {filterDesc}\n" +
                       $"Cases: {beforeCount:N0} -> {afterCount:N0} ({afterCount - beforeCount:+#;-#;0})";
            }
            catch (Exception e)
            {
                return $"Error applying date filter: {e.Message}";
            }
        }

        /// <summary>
        /// Filters cases by duration.
        /// </summary>
        [KernelFunction("filter_by_duration")]
        [Description("Filter cases by their total duration. Useful for finding long-running or short cases.")]
        public string FilterByDuration(
            [Description("Minimum duration in hours (default 0)")] double minHours = 0,
            [Description("Maximum duration in hours (use -1 for no maximum)")] double maxHours = -1)
        {
            if (_log == null)
                return "Error: No data loaded.";

            try
            {
                // TimeSpan.FromHours throws for values outside TimeSpan's range, and the catch
                // reports that. Any negative maxHours means no upper bound: min 48 and max -1 give
                // a range from 48h to TimeSpan.MaxValue.
                var minDuration = TimeSpan.FromHours(minHours);
                var maxDuration = maxHours < 0 ? TimeSpan.MaxValue : TimeSpan.FromHours(maxHours);

                // How the two bounds compare against each case's duration is decided by
                // FilterCaseDuration itself.
                var filter = new FilterCaseDuration(minDuration, maxDuration);

                var beforeCount = _activeCaseView.Rows.Count;
                _activeCaseView = filter.Filter(_activeCaseView);
                var afterCount = _activeCaseView.Rows.Count;

                var maxStr = maxHours < 0 ? "unlimited" : $"{maxHours}h";
                var filterDesc = $"Duration: {minHours}h to {maxStr}";
                _activeFilters.Add(filterDesc);

                return $"Filter applied: {filterDesc}\n" +
                       $"Cases: {beforeCount:N0} -> {afterCount:N0} ({afterCount - beforeCount:+#;-#;0})";
            }
            catch (Exception e)
            {
                return $"Error applying duration filter: {e.Message}";
            }
        }

        /// <summary>
        /// Filters cases that contain a specific activity.
        /// </summary>
        [KernelFunction("filter_cases_with_activity")]
        [Description("Keep only cases that contain a specific activity. Useful for focusing on a particular process path.")]
        public string FilterCasesWithActivity(
            [Description("The activity name that must be present in the case")] string activityName)
        {
            if (_log == null)
                return "Error: No data loaded.";

            try
            {
                // Validated case-sensitively against the whole log's activity names, the same way
                // as in get_time_between_activities.
                if (_log.ActivityNames == null || !_log.ActivityNames.Contains(activityName))
                    return $"Error: Activity '{activityName}' not found. Call get_activities() to see available activities.";

                var beforeCount = _activeCaseView.Rows.Count;

                // Filter cases in memory
                var filteredCases = _activeCaseView.Rows
                    .Where(c => c.Events.Any(e => e.Activity == activityName))
                    .ToArray();

                // Builds the new view directly over the same case table instead of using a filter
                // class. ToArray above finishes reading the source view before the active
                // reference is switched.
                var newCaseView = new SuperCaseView(_activeCaseView.CaseTable);
                newCaseView.Rows.AddRange(filteredCases);
                _activeCaseView = newCaseView;

                var afterCount = _activeCaseView.Rows.Count;

                var filterDesc = $"Contains activity: '{activityName}'";
                _activeFilters.Add(filterDesc);

                return $"Filter applied: {filterDesc}\n" +
                       $"Cases: {beforeCount:N0} -> {afterCount:N0} ({afterCount - beforeCount:+#;-#;0})";
            }
            catch (Exception e)
            {
                return $"Error applying activity filter: {e.Message}";
            }
        }

        /// <summary>
        /// Lists all active filters.
        /// </summary>
        [KernelFunction("list_active_filters")]
        [Description("Show what filters are currently applied to the data view.")]
        public string ListActiveFilters()
        {
            if (_log == null)
                return "Error: No data loaded.";

            // An empty list means no filter has been applied since Initialize or the last reset.
            if (_activeFilters.Count == 0)
                return "No filters are currently active. Viewing the full dataset.";

            var sb = new StringBuilder();
            sb.AppendLine("=== ACTIVE FILTERS ===");
            sb.AppendLine();

            for (int i = 0; i < _activeFilters.Count; i++)
            {
                sb.AppendLine($"{i + 1}. {_activeFilters[i]}");
            }

            sb.AppendLine();
            // Shows how many cases remain after all listed filters, read from the active view.
            sb.AppendLine($"Current view: {_activeCaseView.Rows.Count:N0} cases");
            sb.AppendLine();
            sb.AppendLine("Use reset_view() to clear all filters.");

            return sb.ToString();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Formats hours into a human-readable string.
        /// </summary>
        private static string FormatHours(double hours)
        {
            // Thresholds are below 1 hour (minutes), below 24 (hours), below 168, one week (days),
            // and above that weeks. For example, 0.5 gives "30 min", 30 gives "1.3 days" and 200
            // gives "1.2 weeks". Negative values fall into the minute branch.
            if (hours < 1)
                return $"{hours * 60:F0} min";
            if (hours < 24)
                return $"{hours:F1} hours";
            if (hours < 168)
                return $"{hours / 24:F1} days";
            return $"{hours / 24 / 7:F1} weeks";
        }

        #endregion
    }
}
