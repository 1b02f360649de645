/*
 * Four kernel functions on the partial plugin read the active case view from the shared context
 * and build plain-text reports for the model to read. Each first checks that a log is loaded and
 * otherwise returns an error string. Three of them wrap their work in a try block and return any
 * exception message as text, while the events-per-case statistics have no such wrapper. The
 * reports cover repeated activities per case, value frequencies for one attribute, hours between
 * two activities, and the spread of event counts per case.
 */
using System.ComponentModel;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.ProcessMining.Context;

namespace valdetor.SemanticKernel.ProcessMining.Plugins;

/// <summary>
/// Plugin for answering common data questions about process mining data.
/// </summary>
public partial class DataQuestionsPlugin
{
    [KernelFunction("get_rework_activities")]
    [Description("Identify activities that are repeated within cases (rework/loops).")]
    public string GetReworkActivities()
    {
        // Guard: every later step reads the context's log or active view, so no work is attempted
        // before data is loaded.
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var result = new System.Text.StringBuilder();
            result.AppendLine("=== REWORK ANALYSIS ===");
            result.AppendLine();

            var view = _context.ActiveCaseView;

            // Find activities that occur multiple times in same case
            var reworkCounts = new Dictionary<string, (int cases, int total)>();
            int casesWithRework = 0;
            int totalReworkInstances = 0;

            foreach (var caseRow in view.Rows)
            {
                // An activity seen n times in a case contributes n minus 1 repetitions, and
                // activities seen once are dropped. Example: events A, B, A, A give {A: 2}, so the
                // case counts once toward casesWithRework and adds 2 to totalReworkInstances.
                var activityCounts = caseRow.Events
                    .GroupBy(e => e.Activity)
                    .Where(g => g.Count() > 1)
                    .ToDictionary(g => g.Key, g => g.Count() - 1);

                if (activityCounts.Count > 0)
                {
                    casesWithRework++;
                    totalReworkInstances += activityCounts.Values.Sum();
                }

                foreach (var kvp in activityCounts)
                {
                    // The first sighting seeds a (0, 0) tuple. Because the tuple is a value type,
                    // the updated pair must be written back into the dictionary rather than
                    // changed in place.
                    if (!reworkCounts.ContainsKey(kvp.Key))
                        reworkCounts[kvp.Key] = (0, 0);

                    var current = reworkCounts[kvp.Key];
                    reworkCounts[kvp.Key] = (current.cases + 1, current.total + kvp.Value);
                }
            }

            int totalCases = view.Rows.Count;
            // Guarded so an empty view yields 0 instead of dividing by zero. Example: 30 rework
            // cases out of 200 gives 15.0%.
            double reworkPercent = totalCases > 0 ? (double)casesWithRework / totalCases * 100 : 0;
            // Averages only over cases that have rework, not over all cases. Example: 45
            // repetitions across 30 such cases gives 1.50.
            double avgRepetitions = casesWithRework > 0 ? (double)totalReworkInstances / casesWithRework : 0;

            result.AppendLine($"Cases with Repetitions: {casesWithRework:N0} ({reworkPercent:F1}% of all cases)");
            result.AppendLine($"Total Repetitions: {totalReworkInstances:N0}");
            result.AppendLine($"Average Repetitions per Case (with rework): {avgRepetitions:F2}");
            result.AppendLine();

            result.AppendLine("Activities with Most Repetitions:");
            // Ranked by the number of affected cases, not by total repetitions, and cut to the top
            // ten.
            var topRework = reworkCounts.OrderByDescending(x => x.Value.cases).Take(10).ToList();

            foreach (var item in topRework)
            {
                // totalCases is nonzero here, because any entry in reworkCounts implies at least
                // one case row.
                double activityPercent = (double)item.Value.cases / totalCases * 100;
                result.AppendLine($"  {item.Key}: {item.Value.cases:N0} cases ({activityPercent:F1}%), {item.Value.total:N0} total repetitions");
            }

            return result.ToString();
        }
        catch (Exception ex)
        {
            return "Error analyzing rework: " + ex.Message;
        }
    }

    [KernelFunction("get_attribute_values")]
    [Description("Get the distinct values for any attribute with their frequencies.")]
    public string GetAttributeValues(
        [Description("The name of the attribute/column to analyze")]
        string attributeName,
        [Description("Maximum number of values to return (default 20)")]
        int maxValues = 20)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var log = _context.Log;
            var view = _context.ActiveCaseView;
            var caseColumns = log.CaseTable?.ColumnList;
            var eventColumns = log.EventTable?.ColumnList;

            // Matching ignores letter case, and the attribute may exist in the case table, the
            // event table, or both.
            bool isCaseAttr = caseColumns != null &&
                              caseColumns.Any(c => string.Equals(c.ColumnName, attributeName, StringComparison.OrdinalIgnoreCase));
            bool isEventAttr = eventColumns != null &&
                               eventColumns.Any(c => string.Equals(c.ColumnName, attributeName, StringComparison.OrdinalIgnoreCase));

            if (!isCaseAttr && !isEventAttr)
            {
                return $"Error: Attribute '{attributeName}' not found. Call get_attributes() to see available attributes.";
            }

            var result = new System.Text.StringBuilder();
            result.AppendLine($"=== VALUES FOR '{attributeName.ToUpper()}' ===");
            result.AppendLine();

            // If the name exists in both tables, the case-level branch wins and counts one value
            // per case.
            if (isCaseAttr)
            {
                // Null values are grouped under "(empty)", so missing data shows up as its own
                // bucket. maxValues only limits how many buckets are listed.
                var values = view.Rows
                    .Select(c => c.GetValue(attributeName)?.ToString() ?? "(empty)")
                    .GroupBy(v => v)
                    .Select(g => new { Value = g.Key, Count = g.Count() })
                    .OrderByDescending(x => x.Count)
                    .Take(maxValues)
                    .ToList();

                int totalCases = view.Rows.Count;
                foreach (var item in values)
                {
                    // Percentages are taken against all cases in the view, not against the listed
                    // buckets. The shown lines can therefore sum to less than 100% when values are
                    // cut off.
                    double percent = (double)item.Count / totalCases * 100;
                    result.AppendLine($"  {item.Value}: {item.Count:N0} cases ({percent:F1}%)");
                }
            }
            else
            {
                var values = view.GetAllEvents()
                    .Select(e => e.GetValue(attributeName)?.ToString() ?? "(empty)")
                    .GroupBy(v => v)
                    .Select(g => new { Value = g.Key, Count = g.Count() })
                    .OrderByDescending(x => x.Count)
                    .Take(maxValues)
                    .ToList();

                // The event percentages use every event in the view as the denominator. The events
                // are enumerated a second time to get this count.
                int totalEvents = view.GetAllEvents().Count();
                foreach (var item in values)
                {
                    double percent = (double)item.Count / totalEvents * 100;
                    result.AppendLine($"  {item.Value}: {item.Count:N0} events ({percent:F1}%)");
                }
            }

            return result.ToString();
        }
        catch (Exception ex)
        {
            return "Error getting attribute values: " + ex.Message;
        }
    }

    [KernelFunction("get_time_between_activities")]
    [Description("Calculate the duration between two specific activities.")]
    public string GetTimeBetweenActivities(
        [Description("The starting activity name")]
        string fromActivity,
        [Description("The ending activity name")]
        string toActivity)
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        try
        {
            var log = _context.Log;

            // Check if activities exist
            if (log.ActivityNames == null || !log.ActivityNames.Contains(fromActivity))
            {
                return $"Error: Activity '{fromActivity}' not found. Call get_activities() to see available activities.";
            }
            // A null ActivityNames has already returned an error, so this check needs no null
            // test.
            if (!log.ActivityNames.Contains(toActivity))
            {
                return $"Error: Activity '{toActivity}' not found. Call get_activities() to see available activities.";
            }

            var result = new System.Text.StringBuilder();
            result.AppendLine($"=== TIME: '{fromActivity}' -> '{toActivity}' ===");
            result.AppendLine();

            var view = _context.ActiveCaseView;

            var durations = new List<double>();

            foreach (var caseRow in view.Rows)
            {
                // Only the first occurrence of each activity in the case's event order is used.
                // Later loops or repeats are ignored.
                var fromEvent = caseRow.Events.FirstOrDefault(e => e.Activity == fromActivity);
                var toEvent = caseRow.Events.FirstOrDefault(e => e.Activity == toActivity);

                // Pairs where the end event is not strictly later are skipped, including equal
                // timestamps. Example: from at 08:00 and to at 14:30 adds 6.5 hours.
                if (fromEvent != null && toEvent != null && toEvent.Time > fromEvent.Time)
                {
                    durations.Add((toEvent.Time - fromEvent.Time).TotalHours);
                }
            }

            if (durations.Count == 0)
            {
                result.AppendLine("No cases found with this activity sequence.");
            }
            else
            {
                durations.Sort();
                result.AppendLine($"Cases with this sequence: {durations.Count:N0}");
                result.AppendLine($"Mean: {FormatHours(durations.Average())}");
                // The median is the upper-middle element of the sorted list. Example: [1, 2, 5, 9]
                // picks index 2, giving 5 rather than 3.5.
                result.AppendLine($"Median: {FormatHours(durations[durations.Count / 2])}");
                result.AppendLine($"Minimum: {FormatHours(durations.Min())}");
                result.AppendLine($"Maximum: {FormatHours(durations.Max())}");
            }

            return result.ToString();
        }
        catch (Exception ex)
        {
            return "Error calculating time between activities: " + ex.Message;
        }
    }

    [KernelFunction("get_events_per_case_stats")]
    [Description("Get statistics about the number of events per case.")]
    public string GetEventsPerCaseStats()
    {
        if (!_context.IsLogLoaded)
        {
            return "Error: No data loaded. Load a CSV file first.";
        }

        var view = _context.ActiveCaseView;

        // One count per case, taken from the length of its event array.
        var eventCounts = view.Rows.Select(c => c.Events.Length).ToList();

        // An empty view returns early, because Average, Min and Max would throw on an empty list.
        if (eventCounts.Count == 0)
        {
            return "No cases found.";
        }

        eventCounts.Sort();
        double avg = eventCounts.Average();
        int min = eventCounts.Min();
        int max = eventCounts.Max();
        // Uses the same upper-middle median rule. Example: sorted counts [3, 4, 7] give median 4
        // and average 4.7.
        int median = eventCounts[eventCounts.Count / 2];

        var result = new System.Text.StringBuilder();
        result.AppendLine("Events Per Case Statistics:");
        result.AppendLine($"  Average: {avg:F1} events");
        result.AppendLine($"  Median: {median} events");
        result.AppendLine($"  Minimum: {min} events");
        result.AppendLine($"  Maximum: {max} events");

        return result.ToString();
    }
}
