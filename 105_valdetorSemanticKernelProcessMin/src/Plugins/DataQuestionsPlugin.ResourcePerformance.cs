/*
 * Builds a plain-text workload table for the kernel: for each value of a resource column it counts
 * the cases where that value appears and averages those cases' durations. It reads the loaded log
 * and its active case view from the shared context, and returns error text instead of throwing.
 * Results are sorted by case count and cut to twenty rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.Json;
using valdetor.Engine.Model.Super;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.ProcessMining.Context;

namespace valdetor.SemanticKernel.ProcessMining.Plugins
{
    /// <summary>
    /// Plugin for answering questions about the loaded data (not calling external systems).
    /// Provides resource performance, activity trends, and other ad-hoc data queries.
    /// </summary>
    public partial class DataQuestionsPlugin
    {
        [KernelFunction("get_resource_performance")]
        [Description("Show resource (person/team/system) workload and performance.")]
        public string GetResourcePerformance(
            [Description("Name of the column containing resource identifiers (optional - will try to auto-detect)")] string resourceColumn = "")
        {
            // Both the log and the active case view come from the context, so nothing is computed
            // until a log is loaded.
            if (!_context.IsLogLoaded)
            {
                return "Error: No data loaded. Load a CSV file first.";
            }

            try
            {
                var superLog = _context.Log;
                var caseView = _context.ActiveCaseView;

                // Auto-detect resource column if not specified
                if (string.IsNullOrEmpty(resourceColumn))
                {
                    var commonNames = new[] { "Resource", "User", "Agent", "Operator", "Handler", "resource", "user", "agent" };
                    var eventColumns = superLog.EventTable.ColumnList.Select(c => c.ColumnName).ToList();
                    // The first entry in the list that matches an event column, ignoring case,
                    // wins, so "Resource" is preferred over "User".
                    resourceColumn = commonNames.FirstOrDefault(n =>
                        eventColumns.Contains(n, StringComparer.OrdinalIgnoreCase)) ?? "";

                    if (string.IsNullOrEmpty(resourceColumn))
                    {
                        return "Error: Could not auto-detect resource column. Please specify the column name containing resource identifiers.";
                    }
                }

                // Collect resource stats
                var resourceStats = new Dictionary<string, (int caseCount, List<double> durations)>();

                // Each resource is counted once per case, even if it handles several events there,
                // and events with no value fall under "(unknown)".
                foreach (var caseRow in caseView.Rows)
                {
                    // Get unique resources in this case
                    var caseResources = caseRow.Events
                        .Select(e => (string)(e.GetValue(resourceColumn)?.ToString() ?? "(unknown)"))
                        .Distinct()
                        .ToList();

                    // This is the time from the first to the last event in the case, for example
                    // 08:00 to 14:30 gives 6.5 hours. A single-event case counts as 0 hours.
                    var caseDuration = caseRow.Events.Length > 1
                        ? (caseRow.Events[^1].Time - caseRow.Events[0].Time).TotalHours
                        : 0;

                    foreach (var resource in caseResources)
                    {
                        if (!resourceStats.ContainsKey(resource))
                            resourceStats[resource] = (0, new List<double>());

                        // The tuple is a value type, so the incremented count must be written
                        // back. The list is shared by reference, so Add updates the stored entry.
                        var stats = resourceStats[resource];
                        resourceStats[resource] = (stats.caseCount + 1, stats.durations);
                        resourceStats[resource].durations.Add(caseDuration);
                    }
                }

                var result = new StringBuilder();
                result.AppendLine($"=== RESOURCE PERFORMANCE (by '{resourceColumn}') ===");
                result.AppendLine();

                // Each durations list holds one entry per counted case and is never empty, so
                // Average is safe here.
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

                // Columns are padded to 30, 10 and 15 characters. Longer resource names are not
                // truncated and push the row out of line.
                result.AppendLine($"{"Resource",-30} {"Cases",10} {"Avg Duration",15}");
                result.AppendLine(new string('-', 60));

                foreach (var r in topResources)
                {
                    result.AppendLine($"{r.Resource,-30} {r.CaseCount,10:N0} {FormatHours(r.AvgDuration),15}");
                }

                return result.ToString();
            }
            catch (Exception ex)
            {
                return $"Error analyzing resource performance: {ex.Message}";
            }
        }
    }
}
