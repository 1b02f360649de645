/*
 * Exposes process-mining queries to a Semantic Kernel model as kernel functions, and each returns
 * its answer or error as a plain string rather than throwing. The first group builds an engine
 * calculator inside a lambda, sets its properties from the arguments, and passes that lambda to
 * RunCalculator with a heading and a number. That number is topN or maxVariants where the function
 * takes one, and 50 otherwise. The second group walks the events of each row in
 * _context.ActiveCaseView directly and writes a text report with a StringBuilder, formatting
 * durations through FormatHours. All functions read the shared _context, and several first return
 * an error message when IsLogLoaded is false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.ProcessMining.Context;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations;
using valdetor.Engine.FilterAndCalculator.Calculators.Frequency;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.FilterAndCalculator.Calculator.Variants;
using valdetor.Engine.FilterAndCalculator.Calculator.Resource;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculator.Compare;
using valdetor.Engine.FilterAndCalculator.Calculators.Pivot;
using valdetor.Engine.FilterAndCalculator.Calculators.Process;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.SemanticKernel.ProcessMining.Plugins;

/// <summary>
/// Plugin that executes valdetor process mining calculators and returns results for LLM interpretation.
/// </summary>
public partial class DataQuestionsPlugin
{
    /// <summary>
    /// Maps the bucketCount argument onto the calculator's NumberOfBins. The calculator is built
    /// inside a lambda, so it is only created when that lambda is called, never before the loaded
    /// check below has passed.
    /// </summary>
    [KernelFunction("calc_histogram")]
    [Description("Generate a histogram showing the distribution of values for a numeric or duration column.")]
    public string CalcHistogram(
        [Description("The column name to create histogram for")] string columnName,
        [Description("Number of buckets (default 10)")] int bucketCount = 10)
    {
        // Returns early with an error text when no log is loaded; the model reads this string as
        // the function result, just as it would read a real answer.
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        return RunCalculator<CalculatorOutputHistogram>(
            () => new CalculatorHistogram { ColumnName = columnName, NumberOfBins = bucketCount }.Calculate(_context.ActiveCaseView),
            $"Histogram of {columnName}", 50);
    }

    /// <summary>
    /// Validates both activity names against the log before calculating, so a misspelled name comes
    /// back as a message pointing the model to get_activities instead of reaching the calculator.
    /// </summary>
    [KernelFunction("calc_time_between_activities")]
    [Description("Calculate the duration between two specific activities using the valdetor engine. Returns statistics including mean, median, min, max, and std dev.")]
    public string CalcTimeBetweenActivities(
        [Description("The starting activity name")] string fromActivity,
        [Description("The ending activity name")] string toActivity)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        // Checked before the Contains calls below, which would otherwise dereference a null
        // ActivityNames.
        if (_context.Log?.ActivityNames == null)
        {
            return "Error: No activities found in the data.";
        }

        // Each name gets its own message so the model learns which of the two was wrong; when both
        // are missing, only fromActivity is reported because this check runs first.
        if (!_context.Log.ActivityNames.Contains(fromActivity))
        {
            return $"Error: Activity '{fromActivity}' not found. Use get_activities() to see available activities.";
        }
        if (!_context.Log.ActivityNames.Contains(toActivity))
        {
            return $"Error: Activity '{toActivity}' not found. Use get_activities() to see available activities.";
        }

        // The column is fixed to "Activity" rather than taken from an argument, and the two
        // validated names become FromEventValue and ToEventValue.
        return RunCalculator<DurationStats>(
            () => new CalculatorTimeFromActivityToActivity { ColumnName = "Activity", FromEventValue = fromActivity, ToEventValue = toActivity }.Calculate(_context.ActiveCaseView),
            $"Time from '{fromActivity}' to '{toActivity}'", 50);
    }

    [KernelFunction("calc_time_to_activity")]
    [Description("Calculate the duration from case start to a specific activity. Returns statistics including mean, median, min, max.")]
    public string CalcTimeToActivity(
        [Description("The target activity name")] string activityName)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        // Folds the missing-list case and the unknown-name case into one not-found message; the ||
        // short-circuit keeps Contains from running on a null list.
        if (_context.Log?.ActivityNames == null || !_context.Log.ActivityNames.Contains(activityName))
        {
            return $"Error: Activity '{activityName}' not found. Use get_activities() to see available activities.";
        }

        // Measures from case start to the named activity, using the same fixed "Activity" column
        // as calc_time_between_activities.
        return RunCalculator<DurationStats>(
            () => new CalculatorTimeToActivity { ColumnName = "Activity", EventValue = activityName }.Calculate(_context.ActiveCaseView),
            $"Time to {activityName}", 50);
    }

    [KernelFunction("calc_bottleneck_pairs")]
    [Description("Analyze performance between all activity pairs (bottlenecks). Shows duration statistics for each transition between activities.")]
    public string CalcBottleneckPairs(
        [Description("Number of top pairs to return (default 20)")] int topN = 20)
    {
        // Passes the caller's topN as the third argument to RunCalculator, in the position where
        // most other calculator functions pass a fixed 50.
        return RunCalculator<PairPerformanceOutput>(
            () => new CalculatorPairPerformance().Calculate(_context.ActiveCaseView),
            "Activity Pair Performance", topN);
    }

    [KernelFunction("calc_concurrent_activities")]
    [Description("Find activities that run concurrently (overlapping in time) within cases.")]
    public string CalcConcurrentActivities()
    {
        // Takes no arguments; the calculator runs on the whole active case view with its default
        // settings.
        return RunCalculator<ConcurrentActivitiesOutput>(
            () => new CalculatorConcurrentActivities().Calculate(_context.ActiveCaseView),
            "Concurrent Activities", 50);
    }

    [KernelFunction("calc_activity_info")]
    [Description("Get detailed information about all activities including frequency, first/last occurrence times, and case participation.")]
    public string CalcActivityInfo()
    {
        // The type argument here is the general CalculatorOutputBase, as for several calculators
        // below, rather than a calculator-specific output class.
        return RunCalculator<CalculatorOutputBase>(
            () => new CalculatorActivityInfo().Calculate(_context.ActiveCaseView),
            "Activity Information", 50);
    }

    [KernelFunction("calc_events_by_day")]
    [Description("Get event frequency distribution by day of week (Monday through Sunday).")]
    public string CalcEventsByDay()
    {
        // Like the month variant below, takes no parameters and relies entirely on the
        // calculator's defaults.
        return RunCalculator<CalculatorOutputBase>(
            () => new CalculatorEventFrequencyByDay().Calculate(_context.ActiveCaseView),
            "Events by Day of Week", 50);
    }

    [KernelFunction("calc_events_by_month")]
    [Description("Get event frequency distribution by month (January through December).")]
    public string CalcEventsByMonth()
    {
        return RunCalculator<CalculatorOutputBase>(
            () => new CalculatorEventFrequencyByMonth().Calculate(_context.ActiveCaseView),
            "Events by Month", 50);
    }

    [KernelFunction("calc_main_duration_pairs")]
    [Description("Find the top bottleneck activity pairs by average duration. Shows which transitions between activities take the longest time.")]
    public string CalcMainDurationPairs(
        [Description("Number of top pairs to return (default 20)")] int topN = 20)
    {
        // Same shape as calc_bottleneck_pairs but using CalculatorMainDurationPairs and its own
        // output type; topN again takes the place of the fixed 50.
        return RunCalculator<CalculatorMainDurationPairsOutput>(
            () => new CalculatorMainDurationPairs().Calculate(_context.ActiveCaseView),
            "Main Duration Pairs", topN);
    }

    [KernelFunction("calc_variant_performance")]
    [Description("Analyze performance statistics by process variant. Shows case count, mean/median duration for each unique process path.")]
    public string CalcVariantPerformance(
        [Description("Number of top variants to return (default 50)")] int maxVariants = 50)
    {
        // maxVariants is forwarded only as the count argument to RunCalculator; the calculator
        // itself receives no limit property.
        return RunCalculator<CalculatorOutputBase>(
            () => new CalculatorVariantPerformance().Calculate(_context.ActiveCaseView),
            "Variant Performance", maxVariants);
    }

    [KernelFunction("calc_resource_allocation")]
    [Description("Analyze resource allocation and workload distribution across different resources.")]
    public string CalcResourceAllocation(
        [Description("Optional: Name of the category/resource column to group by")] string? categoryColumn = null)
    {
        return RunCalculator<CalculatorResourceAllocationOutput>(
            () =>
            {
                var resourceCalc = new CalculatorResourceAllocation();
                // The category is assigned only for a non-empty argument, so null or "" leaves
                // CategoryAttribute at whatever value the calculator starts with.
                if (!string.IsNullOrEmpty(categoryColumn))
                {
                    resourceCalc.CategoryAttribute = categoryColumn;
                }
                return resourceCalc.Calculate(_context.ActiveCaseView);
            },
            "Resource Allocation", 50);
    }

    [KernelFunction("calc_utilization")]
    [Description("Calculate resource utilization percentage over time. Shows how busy resources are.")]
    public string CalcUtilization(
        [Description("Optional: Name of the attribute/category column to group by")] string? attributeName = null)
    {
        return RunCalculator<CalculatorOutputBase>(
            () =>
            {
                var utilCalc = new CalculatorUtilization();
                // As with resource allocation, a null or empty attributeName keeps the
                // calculator's own AttributeName.
                if (!string.IsNullOrEmpty(attributeName))
                {
                    utilCalc.AttributeName = attributeName;
                }
                return utilCalc.Calculate(_context.ActiveCaseView);
            },
            "Utilization", 50);
    }

    [KernelFunction("calc_performance_matrix")]
    [Description("Generate a performance matrix showing how different activity combinations affect case duration.")]
    public string CalcPerformanceMatrix()
    {
        return RunCalculator<CalculatorOutputBase>(
            () => new CalculatorProcessPerformanceMatrix().Calculate(_context.ActiveCaseView),
            "Performance Matrix", 50);
    }

    [KernelFunction("calc_attribute_statistics")]
    [Description("Get comprehensive statistical summary of a numeric attribute including mean, median, std dev, percentiles.")]
    public string CalcAttributeStatistics(
        [Description("The numeric column name to analyze")] string columnName)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        // The column name is passed through unchecked; no lookup confirms it exists before
        // calculating, unlike the activity functions above.
        return RunCalculator<CalculatorOutputBase>(
            () => new CalculatorAttributeStatistics { AttributeColumnName = columnName }.Calculate(_context.ActiveCaseView),
            $"Statistics for {columnName}", 50);
    }

    [KernelFunction("calc_trend")]
    [Description("Analyze trends over time. Compares metrics between two groups to identify changes. Use group names like 'Period 1' and 'Period 2'.")]
    public string CalcTrend(
        [Description("Name for the first comparison group (e.g., 'Q1 2024')")] string group1Name = "Group 1",
        [Description("Name for the second comparison group (e.g., 'Q2 2024')")] string group2Name = "Group 2")
    {
        // The group names go straight into TrendGroupName1 and TrendGroupName2; when the model
        // omits them, the defaults "Group 1" and "Group 2" are used.
        return RunCalculator<CalculatorTrendOutput>(
            () => new CalculatorTrend { TrendGroupName1 = group1Name, TrendGroupName2 = group2Name }.Calculate(_context.ActiveCaseView),
            "Trend Analysis", 50);
    }

    [KernelFunction("calc_duplicate_cases")]
    [Description("Detect potential duplicate cases based on similar attribute values and timing.")]
    public string CalcDuplicateCases()
    {
        return RunCalculator<OutputDuplicateCases>(
            () => new CalculatorDuplicateCases().Calculate(_context.ActiveCaseView),
            "Duplicate Cases", 50);
    }

    [KernelFunction("calc_date_outliers")]
    [Description("Detect date outliers - timestamps that are suspiciously early or late compared to the main data range.")]
    public string CalcDateOutliers()
    {
        return RunCalculator<CalculatorOutputBase>(
            () => new CalculatorDateOutliers().Calculate(_context.ActiveCaseView),
            "Date Outliers", 50);
    }

    [KernelFunction("calc_pivot_one")]
    [Description("Create a pivot analysis breaking down a metric by a single categorical column.")]
    public string CalcPivotOne(
        [Description("The category column to pivot by")] string categoryColumn,
        [Description("Aggregation function: CaseCount, EventCount, Sum, Mean, Median, Min, Max")] string function = "CaseCount")
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        return RunCalculator<CalculatorPivotOutput>(
            () =>
            {
                var pivotCalc = new CalculatorPivotOneColumn { CategoryColumnName = categoryColumn };
                // TryParse is called with ignoreCase true, so "mean" or "MEAN" select Mean; a name
                // that does not parse leaves Function at the calculator's initial value and
                // produces no error message.
                if (Enum.TryParse<EnumAggregateFunction>(function, true, out var aggFunc))
                {
                    pivotCalc.Function = aggFunc;
                }
                return pivotCalc.Calculate(_context.ActiveCaseView);
            },
            $"Pivot by {categoryColumn}", 50);
    }

    [KernelFunction("calc_rate")]
    [Description("Calculate a rate or percentage metric. Useful for KPIs like completion rate, pass rate, etc. Returns case count and percentage of total.")]
    public string CalcRate(
        [Description("Aggregation function: CaseCount, EventCount, Sum, Mean, Median")] string function = "CaseCount",
        [Description("Optional: Name of the column to aggregate when using Sum/Mean/Median")] string? valueColumn = null)
    {
        return RunCalculator<CalculatorRateOutput>(
            () =>
            {
                var rateCalc = new CalculatorRate();
                // Same case-insensitive parse as calc_pivot_one; an unrecognised function name
                // silently keeps the calculator's own Function value.
                if (Enum.TryParse<EnumAggregateFunction>(function, true, out var aggFunc))
                {
                    rateCalc.Function = aggFunc;
                }
                // ValueColumnName is set only when given, so count functions that need no column
                // leave the calculator's setting alone.
                if (!string.IsNullOrEmpty(valueColumn))
                {
                    rateCalc.ValueColumnName = valueColumn;
                }
                return rateCalc.Calculate(_context.ActiveCaseView);
            },
            "Rate Calculation", 50);
    }

    // =========================================================================
    // Manual Analysis Functions (using data directly, not valdetor.Engine)
    // =========================================================================

    [KernelFunction("get_process_flow")]
    [Description("Get the process flow showing all activity transitions with frequencies and durations. Shows how activities connect to each other.")]
    public string GetProcessFlow()
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded.";
        }

        // Keyed by the display text "from -> to", each entry keeps how many times that direct
        // succession occurred and the summed gap in hours, from which the average is taken later.
        var transitions = new Dictionary<string, (int Count, double TotalHours)>();

        foreach (var caseRow in _context.ActiveCaseView.Rows)
        {
            var events = caseRow.Events;
            // Walks adjacent event pairs, so a case with n events gives n-1 transitions, and cases
            // with zero or one event add nothing. Example: A at 0h, B at 2h and C at 5h add A -> B
            // with 2 hours and B -> C with 3 hours.
            for (int i = 0; i < events.Length - 1; i++)
            {
                var from = events[i].Activity;
                var to = events[i + 1].Activity;
                var key = $"{from} -> {to}";
                var duration = (events[i + 1].Time - events[i].Time).TotalHours;

                // A first sighting seeds a zero tuple so the read below always finds the key;
                // tuples are values, so the updated tuple has to be written back into the
                // dictionary.
                if (!transitions.ContainsKey(key))
                {
                    transitions[key] = (0, 0);
                }

                var current = transitions[key];
                transitions[key] = (current.Count + 1, current.TotalHours + duration);
            }
        }

        // Most frequent transitions come first; LINQ ordering is stable, so ties keep the
        // dictionary's enumeration order.
        var sorted = transitions.OrderByDescending(x => x.Value.Count).ToList();
        var sb = new StringBuilder();
        sb.AppendLine($"=== PROCESS FLOW ({sorted.Count} transitions) ===");
        sb.AppendLine();

        foreach (var kvp in sorted)
        {
            // Count is at least 1 for every stored key, so this division never divides by zero.
            // Example: A -> B seen 4 times totalling 10 hours shows an average of 2.5 hours.
            var avgHours = kvp.Value.TotalHours / kvp.Value.Count;
            sb.AppendLine($"  {kvp.Key}  [{kvp.Value.Count:N0} times, avg {FormatHours(avgHours)}]");
        }

        return sb.ToString();
    }

    [KernelFunction("get_case_details")]
    [Description("Show the full event history for a specific case. Use this to investigate individual cases.")]
    public string GetCaseDetails(
        [Description("The case ID to look up")] string caseId)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded.";
        }

        // An exact match on the case id text is tried first, so an id that also appears inside
        // longer ids is still found precisely.
        var caseRow = _context.ActiveCaseView.Rows.FirstOrDefault(c => c.CaseIdString.ToString() == caseId);
        // When no exact id exists, falls back to the first row in view order whose id contains the
        // text, so "12" may return case "112"; comparing the ?. result with == true treats a null
        // id string as no match.
        if (caseRow == null)
        {
            // Try partial match
            caseRow = _context.ActiveCaseView.Rows.FirstOrDefault(c => c.CaseIdString.ToString()?.Contains(caseId) == true);
        }

        if (caseRow == null)
        {
            return $"Case '{caseId}' not found. Use get_case_count to see available cases.";
        }

        var events = caseRow.Events;
        // A single event yields a zero duration; otherwise the duration spans the first to the
        // last event in stored order.
        var duration = events.Length > 1 ? events.Last().Time - events.First().Time : TimeSpan.Zero;

        var sb = new StringBuilder();
        sb.AppendLine($"=== CASE: {caseRow.CaseIdString} ===");
        sb.AppendLine($"Events: {events.Length}");
        sb.AppendLine($"Duration: {FormatHours(duration.TotalHours)}");
        sb.AppendLine($"Start: {events.First().Time:yyyy-MM-dd HH:mm}");
        sb.AppendLine($"End: {events.Last().Time:yyyy-MM-dd HH:mm}");
        sb.AppendLine();

        for (int i = 0; i < events.Length; i++)
        {
            var evt = events[i];
            // Every event after the first shows the gap since the previous one, so events at 09:00
            // and 11:30 give the second line the formatted gap of 2.5 hours.
            var gap = i > 0 ? $" (+{FormatHours((evt.Time - events[i - 1].Time).TotalHours)})" : "";
            sb.AppendLine($"  {i+1}. [{evt.Time:yyyy-MM-dd HH:mm}] {evt.Activity}{gap}");
        }

        return sb.ToString();
    }

    [KernelFunction("get_activity_transitions")]
    [Description("Show what happens before and after a specific activity. Shows predecessor and successor activities with frequencies.")]
    public string GetActivityTransitions(
        [Description("The activity name to analyze")] string activityName)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded.";
        }

        // Counts are kept per neighbouring activity name, and each occurrence of the target
        // counts, so a case that visits it twice contributes twice.
        var predecessors = new Dictionary<string, int>();
        var successors = new Dictionary<string, int>();

        foreach (var caseRow in _context.ActiveCaseView.Rows)
        {
            var events = caseRow.Events;
            for (int i = 0; i < events.Length; i++)
            {
                // Matching ignores case, so "approve" also finds "Approve".
                if (events[i].Activity.Equals(activityName, StringComparison.OrdinalIgnoreCase))
                {
                    // The first event of a case has no predecessor and the last has no successor,
                    // so the bounds checks skip those sides. Example: A, B, A gives A a successor
                    // B from the first A and a predecessor B from the second.
                    if (i > 0)
                    {
                        var pred = events[i - 1].Activity;
                        // GetValueOrDefault returns 0 for a new name, so this one line both
                        // inserts and increments.
                        predecessors[pred] = predecessors.GetValueOrDefault(pred) + 1;
                    }
                    if (i < events.Length - 1)
                    {
                        var succ = events[i + 1].Activity;
                        successors[succ] = successors.GetValueOrDefault(succ) + 1;
                    }
                }
            }
        }

        // An unknown activity name produces the two headings with empty lists rather than an error
        // message.
        var sb = new StringBuilder();
        sb.AppendLine($"=== TRANSITIONS FOR: {activityName} ===");
        sb.AppendLine();
        sb.AppendLine("PREDECESSORS (what comes before):");
        foreach (var kvp in predecessors.OrderByDescending(x => x.Value))
        {
            sb.AppendLine($"  {kvp.Key}: {kvp.Value:N0} times");
        }

        sb.AppendLine();
        sb.AppendLine("SUCCESSORS (what comes after):");
        foreach (var kvp in successors.OrderByDescending(x => x.Value))
        {
            sb.AppendLine($"  {kvp.Key}: {kvp.Value:N0} times");
        }

        return sb.ToString();
    }

    [KernelFunction("get_cases_by_duration")]
    [Description("Count how many cases fall within a specific duration range.")]
    public string GetCasesByDuration(
        [Description("Minimum duration in hours")] double minHours = 0,
        [Description("Maximum duration in hours")] double maxHours = double.MaxValue)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded.";
        }

        // Cases with fewer than two events are not counted here but still count toward total
        // below.
        var count = _context.ActiveCaseView.Rows.Count(c =>
        {
            var events = c.Events;
            if (events.Length < 2) return false;
            var hours = (events.Last().Time - events.First().Time).TotalHours;
            // Both bounds are inclusive: with minHours 24 and maxHours 48, a case of exactly 48
            // hours counts.
            return hours >= minHours && hours <= maxHours;
        });

        var total = _context.ActiveCaseView.Rows.Count;
        // Guards against an empty view; otherwise, for example, 3 matches out of 12 cases gives
        // 25.0%.
        var pct = total > 0 ? ((double)count / total * 100.0) : 0;

        // With the default maxHours, the upper bound passed to FormatHours is double.MaxValue.
        return $"Cases with duration between {FormatHours(minHours)} and {FormatHours(maxHours)}: {count:N0} out of {total:N0} ({pct:F1}%)";
    }

    [KernelFunction("get_slow_cases")]
    [Description("List the slowest cases with their durations and activity sequences.")]
    public string GetSlowCases(
        [Description("Number of slowest cases to return (default 10)")] int topN = 10)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded.";
        }

        // Only cases with at least two events are ranked; duration runs from the first to the last
        // event, sorted descending and cut to topN.
        var cases = _context.ActiveCaseView.Rows
            .Where(c => c.Events.Length >= 2)
            .Select(c => new
            {
                CaseId = c.CaseIdString.ToString() ?? "?",
                Duration = c.Events.Last().Time - c.Events.First().Time,
                EventCount = c.Events.Length,
                Activities = string.Join(" -> ", c.Events.Select(e => e.Activity).Distinct())
            })
            .OrderByDescending(x => x.Duration)
            .Take(topN)
            .ToList();

        var sb = new StringBuilder();
        // The heading repeats the requested topN even when fewer qualifying cases exist.
        sb.AppendLine($"=== TOP {topN} SLOWEST CASES ===");
        sb.AppendLine();

        for (int i = 0; i < cases.Count; i++)
        {
            var c = cases[i];
            sb.AppendLine($"{i+1}. Case {c.CaseId}");
            sb.AppendLine($"   Duration: {FormatHours(c.Duration.TotalHours)}");
            sb.AppendLine($"   Events: {c.EventCount}");
            // Path is built with Distinct, which keeps the first occurrence of each activity, so
            // repeated steps vanish: A, B, A, C prints as A -> B -> C.
            sb.AppendLine($"   Path: {c.Activities}");
            sb.AppendLine();
        }

        return sb.ToString();
    }
}
