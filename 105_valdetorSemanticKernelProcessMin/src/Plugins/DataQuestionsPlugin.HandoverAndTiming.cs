/*
 * Two kernel functions answer questions about the loaded event log by reading the shared
 * `_context`, which must have a log loaded before either does any work. The handover function
 * walks consecutive event pairs in each case of the active case view and counts resource changes.
 * The timing function collects the hour, weekday and relative case position of every matching
 * activity. Both return formatted report text, and they also report problems as plain text instead
 * of throwing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.ProcessMining.Context;

namespace valdetor.SemanticKernel.ProcessMining.Plugins
{
    public partial class DataQuestionsPlugin
    {
        [KernelFunction("get_handover_analysis")]
        [Description("Analyze work handovers between resources/teams. Shows which resources pass work to each other.")]
        public string GetHandoverAnalysis(
            [Description("Name of the column containing resource identifiers (optional - will auto-detect)")]
            string resourceColumn = "")
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded.";
            }

            if (string.IsNullOrEmpty(resourceColumn))
            {
                var eventCols = _context.Log.EventTable?.ColumnList?.Select(c => c.ColumnName).ToList() ?? new System.Collections.Generic.List<string>();
                // Candidates are tried in list order against the event columns, ignoring case, and
                // the candidate's own spelling is kept: an event column named "RESOURCE" leaves
                // resourceColumn as "Resource".
                resourceColumn = new[] { "Resource", "User", "Agent", "Operator", "Handler", "resource", "user", "agent" }
                    .FirstOrDefault(n => eventCols.Contains(n, StringComparer.OrdinalIgnoreCase)) ?? "";
            }

            if (string.IsNullOrEmpty(resourceColumn))
            {
                return "No resource column found. Specify the column name containing resource identifiers.";
            }

            var handovers = new System.Collections.Generic.Dictionary<string, int>();

            foreach (var superCase in _context.ActiveCaseView.Rows)
            {
                var events = superCase.Events;
                // Stopping one before the end makes each step compare an event with its successor,
                // so cases with fewer than two events add nothing.
                for (int i = 0; i < events.Length - 1; i++)
                {
                    var from = events[i].GetValue(resourceColumn)?.ToString() ?? "";
                    var to = events[i + 1].GetValue(resourceColumn)?.ToString() ?? "";

                    // Missing values and unchanged resources are skipped. For resources A, A, B,
                    // empty, B, only one "A -> B" handover is counted.
                    if (!string.IsNullOrEmpty(from) && !string.IsNullOrEmpty(to) && from != to)
                    {
                        var key = $"{from} -> {to}";
                        // GetValueOrDefault yields 0 for a new key, so the first sighting stores
                        // 1.
                        handovers[key] = handovers.GetValueOrDefault(key) + 1;
                    }
                }
            }

            if (handovers.Count == 0)
            {
                return $"No handovers found in column '{resourceColumn}'. All events may have the same resource.";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"=== HANDOVER ANALYSIS (column: {resourceColumn}) ===");
            sb.AppendLine();
            // This counts every distinct pattern, while the list below shows at most the 20 most
            // frequent.
            sb.AppendLine($"Total unique handover patterns: {handovers.Count}");
            sb.AppendLine();

            foreach (var h in handovers.OrderByDescending(x => x.Value).Take(20))
            {
                sb.AppendLine($"  {h.Key}: {h.Value:N0} times");
            }

            return sb.ToString();
        }

        [KernelFunction("get_activity_timing")]
        [Description("Analyze when a specific activity typically happens - time of day, day of week, and position in the case.")]
        public string GetActivityTiming(
            [Description("The activity name to analyze")]
            string activityName)
        {
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded.";
            }

            var hours = new System.Collections.Generic.List<int>();
            var daysOfWeek = new int[7];
            var positions = new System.Collections.Generic.List<double>();

            foreach (var superCase in _context.ActiveCaseView.Rows)
            {
                var events = superCase.Events;
                for (int i = 0; i < events.Length; i++)
                {
                    // Activity names match regardless of case, so the header echoes the caller's
                    // spelling rather than the log's.
                    if (events[i].Activity.Equals(activityName, StringComparison.OrdinalIgnoreCase))
                    {
                        hours.Add(events[i].Time.Hour);
                        // DayOfWeek casts to 0 for Sunday through 6 for Saturday, which lines up
                        // with dayNames below.
                        daysOfWeek[(int)events[i].Time.DayOfWeek]++;
                        // Position is the event index scaled over the case length: the third of
                        // five events gives 2 / 4 * 100 = 50. A single-event case is placed at 50.
                        positions.Add(events.Length > 1 ? (double)i / (events.Length - 1) * 100 : 50);
                    }
                }
            }

            if (hours.Count == 0)
            {
                return $"Activity '{activityName}' not found.";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"=== TIMING ANALYSIS: {activityName} ===");
            sb.AppendLine($"Occurrences: {hours.Count:N0}");
            sb.AppendLine();

            sb.AppendLine("Time of day:");
            var avgHour = hours.Average();
            // The average is truncated rather than rounded, so 9.8 prints as "09:00".
            sb.AppendLine($"  Average hour: {(int)avgHour:D2}:00");
            // GroupBy keeps first-seen order and the sort is stable, so a tie goes to the hour
            // encountered first.
            sb.AppendLine($"  Most common: {hours.GroupBy(h => h).OrderByDescending(g => g.Count()).First().Key:D2}:00");

            sb.AppendLine();
            sb.AppendLine("Day of week:");
            var dayNames = new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
            for (int i = 0; i < 7; i++)
            {
                if (daysOfWeek[i] > 0)
                    sb.AppendLine($"  {dayNames[i]}: {daysOfWeek[i]:N0}");
            }

            sb.AppendLine();
            // F0 rounds the mean position to a whole percent.
            sb.AppendLine($"Position in case: Average at {positions.Average():F0}% through the process");

            return sb.ToString();
        }

    }
}
