/*
 * Turns a process log into SOP summary data: per-activity frequency, average duration and most
 * frequent resource; roles built from which resources perform which activities; and a flow summary
 * that ranks variants by case count. Each method finds its columns in the event or case table by
 * scanning for the first column whose name matches one of several accepted names, ignoring case.
 * ExtractActivities combines ComputeActivityStats with GetPrimaryResource, and ExtractProcessFlow
 * combines ComputeVariantCaseCounts with ParseVariantActivities. No state survives between calls.
 * The resource, role and variant-count lookups catch exceptions, log a warning and return what
 * they had built so far.
 */
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Studio.ActionSteps.AIReports.Sop
{
    /// <summary>
    /// Extracts activity and role information from the process log.
    /// </summary>
    public class SopActivityExtractor
    {
        /// <summary>
        /// Extract all activities from the log.
        /// </summary>
        public List<SopActivity> ExtractActivities(SuperLog log)
        {
            var activities = new List<SopActivity>();

            // Get activity statistics
            var activityStats = ComputeActivityStats(log);

            // Get activity info from log
            var activityInfoList = log.ActivityInfoList?.GetList() ?? new List<SuperActivityInfo>();

            // Activities are emitted in order of event count, highest first.
            foreach (var stats in activityStats.OrderByDescending(a => a.Value.Count))
            {
                // The first info entry whose name matches, ignoring case, supplies the display
                // name. The stats key is the spelling of the activity's first occurrence in the
                // event table.
                var activityInfo = activityInfoList.FirstOrDefault(a =>
                    a.ActivityName?.Equals(stats.Key, StringComparison.OrdinalIgnoreCase) == true);

                // GetPrimaryResource rescans the whole event table for each activity, so the cost
                // grows with activities times rows.
                activities.Add(new SopActivity
                {
                    Name = activityInfo?.DisplayName ?? stats.Key,
                    Frequency = stats.Value.Count,
                    AverageDuration = stats.Value.AverageDuration,
                    PrimaryResource = GetPrimaryResource(log, stats.Key)
                });
            }

            return activities;
        }

        private Dictionary<string, ActivityStats> ComputeActivityStats(SuperLog log)
        {
            // Keys ignore case, so "Approve" and "approve" merge into one entry keyed by whichever
            // spelling appears first.
            var stats = new Dictionary<string, ActivityStats>(StringComparer.OrdinalIgnoreCase);

            // The winner is the first column in ColumnList order whose name matches any of the
            // three names, not the first name in this list.
            var activityColumn = log.EventTable.ColumnList.FirstOrDefault(c =>
                c.ColumnName?.Equals("Activity", StringComparison.OrdinalIgnoreCase) == true ||
                c.ColumnName?.Equals("_Activity", StringComparison.OrdinalIgnoreCase) == true ||
                c.ColumnName?.Equals("ActivityName", StringComparison.OrdinalIgnoreCase) == true);

            var timestampColumn = log.EventTable.ColumnList.FirstOrDefault(c =>
                c.ColumnName?.Equals("_Timestamp", StringComparison.OrdinalIgnoreCase) == true ||
                c.ColumnName?.Equals("Timestamp", StringComparison.OrdinalIgnoreCase) == true ||
                c.ColumnName?.Equals("ActivityTime", StringComparison.OrdinalIgnoreCase) == true);

            var caseIdColumn = log.EventTable.ColumnList.FirstOrDefault(c =>
                c.ColumnName?.Equals("_CaseIndex", StringComparison.OrdinalIgnoreCase) == true ||
                c.ColumnName?.Equals("InternalCaseId", StringComparison.OrdinalIgnoreCase) == true);

            // Without an activity column the result is empty. A missing timestamp or case ID
            // column only skips the duration pass.
            if (activityColumn == null) return stats;

            // Count frequencies
            for (int i = 0; i < log.EventTable.RowCount; i++)
            {
                var activity = activityColumn.GetValue(i)?.ToString() as string;
                // Null or empty activity values are not counted.
                if (!string.IsNullOrEmpty(activity))
                {
                    if (!stats.TryGetValue(activity, out var stat))
                    {
                        stat = new ActivityStats();
                        stats[activity] = stat;
                    }
                    stat.Count++;
                }
            }

            // Calculate average durations if we have timestamp and case ID
            if (timestampColumn != null && caseIdColumn != null)
            {
                // Build case activity timelines
                var caseTimelines = new Dictionary<int, List<(string Activity, DateTime Timestamp, int EventIndex)>>();

                // Rows whose timestamp is not a DateTime or whose case ID is not an int stay out
                // of the timelines, but they were still counted in Count above.
                for (int i = 0; i < log.EventTable.RowCount; i++)
                {
                    var activity = activityColumn.GetValue(i)?.ToString() as string;
                    var timestamp = timestampColumn.GetValue(i);
                    var caseId = caseIdColumn.GetValue(i);

                    if (!string.IsNullOrEmpty(activity) && timestamp is DateTime ts && caseId is int cId)
                    {
                        if (!caseTimelines.ContainsKey(cId))
                            caseTimelines[cId] = new List<(string, DateTime, int)>();
                        caseTimelines[cId].Add((activity, ts, i));
                    }
                }

                // Calculate time between consecutive activities
                foreach (var caseTimeline in caseTimelines)
                {
                    // Sorting first by time and then by row index keeps events that share a
                    // timestamp in log order.
                    var sortedActivities = caseTimeline.Value.OrderBy(e => e.Timestamp).ThenBy(e => e.EventIndex).ToList();

                    for (int i = 0; i < sortedActivities.Count - 1; i++)
                    {
                        var current = sortedActivities[i];
                        var next = sortedActivities[i + 1];
                        // Each gap is credited to the earlier activity as the time until the
                        // case's next event. Example: A 10:00, B 10:05, C 10:05 gives A five
                        // minutes; B's zero gap is dropped, and C, the last event, gets nothing.
                        var duration = next.Timestamp - current.Timestamp;

                        // Only gaps that are strictly positive and at most 30 days long are kept.
                        if (duration.TotalSeconds > 0 && duration.TotalDays <= 30 && stats.TryGetValue(current.Activity, out var stat))
                        {
                            stat.Durations.Add(duration);
                        }
                    }
                }

                // Calculate averages
                foreach (var stat in stats)
                {
                    if (stat.Value.Durations.Count > 0)
                    {
                        // Ticks are summed as a long and divided with integer division. Example: 3
                        // min and 4 min average to 3 min 30 s. Activities with no kept gaps keep
                        // TimeSpan.Zero.
                        var totalTicks = stat.Value.Durations.Sum(d => d.Ticks);
                        stat.Value.AverageDuration = TimeSpan.FromTicks(totalTicks / stat.Value.Durations.Count);
                    }
                }
            }

            return stats;
        }

        private string GetPrimaryResource(SuperLog log, string activityName)
        {
            // Returns null for an empty name, and likewise below when either column is missing,
            // when no resource matches, or on an exception.
            if (string.IsNullOrEmpty(activityName)) return null;

            try
            {
                var resourceColumn = log.EventTable.ColumnList.FirstOrDefault(c =>
                    c.ColumnName?.Equals("Resource", StringComparison.OrdinalIgnoreCase) == true ||
                    c.ColumnName?.Equals("_Resource", StringComparison.OrdinalIgnoreCase) == true ||
                    c.ColumnName?.Equals("User", StringComparison.OrdinalIgnoreCase) == true);

                var activityColumn = log.EventTable.ColumnList.FirstOrDefault(c =>
                    c.ColumnName?.Equals("Activity", StringComparison.OrdinalIgnoreCase) == true ||
                    c.ColumnName?.Equals("_Activity", StringComparison.OrdinalIgnoreCase) == true ||
                    c.ColumnName?.Equals("ActivityName", StringComparison.OrdinalIgnoreCase) == true);

                if (resourceColumn == null || activityColumn == null) return null;

                var resourceCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

                for (int i = 0; i < log.EventTable.RowCount; i++)
                {
                    var activity = activityColumn.GetValue(i)?.ToString();
                    // Matching ignores case, which mirrors the key merging in
                    // ComputeActivityStats.
                    if (!string.Equals(activity, activityName, StringComparison.OrdinalIgnoreCase))
                        continue;

                    var resource = resourceColumn.GetValue(i)?.ToString();
                    // Null or empty resources are not counted.
                    if (!string.IsNullOrEmpty(resource))
                    {
                        if (!resourceCounts.TryGetValue(resource, out int count))
                            resourceCounts[resource] = 0;
                        resourceCounts[resource]++;
                    }
                }

                if (resourceCounts.Count > 0)
                {
                    // The resource with the highest event count for this activity wins.
                    return resourceCounts.OrderByDescending(r => r.Value).First().Key;
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"[SopActivityExtractor] Error getting primary resource for {activityName}: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Extract role information from resources.
        /// </summary>
        public List<SopRole> ExtractRoles(SuperLog log)
        {
            var roles = new List<SopRole>();

            try
            {
                var resourceColumn = log.EventTable.ColumnList.FirstOrDefault(c =>
                    c.ColumnName?.Equals("Resource", StringComparison.OrdinalIgnoreCase) == true ||
                    c.ColumnName?.Equals("_Resource", StringComparison.OrdinalIgnoreCase) == true ||
                    c.ColumnName?.Equals("User", StringComparison.OrdinalIgnoreCase) == true);

                var activityColumn = log.EventTable.ColumnList.FirstOrDefault(c =>
                    c.ColumnName?.Equals("Activity", StringComparison.OrdinalIgnoreCase) == true ||
                    c.ColumnName?.Equals("_Activity", StringComparison.OrdinalIgnoreCase) == true ||
                    c.ColumnName?.Equals("ActivityName", StringComparison.OrdinalIgnoreCase) == true);

                // Without both columns no roles are produced.
                if (resourceColumn == null || activityColumn == null) return roles;

                // Group resources by activities performed
                var resourceActivities = new Dictionary<string, HashSet<string>>();
                // These dictionaries use the default comparer, which is case sensitive. Resources
                // that differ only in case therefore become separate roles, and an activity set
                // can hold case variants of one activity.
                var resourceCounts = new Dictionary<string, int>();

                for (int i = 0; i < log.EventTable.RowCount; i++)
                {
                    var resource = GetStringValue(resourceColumn, i);
                    var activity = GetStringValue(activityColumn, i);

                    // Rows that lack either value are skipped here but still count toward
                    // totalEvents, so role percentages can sum to less than 1.
                    if (string.IsNullOrEmpty(resource) || string.IsNullOrEmpty(activity)) continue;

                    if (!resourceActivities.ContainsKey(resource))
                    {
                        resourceActivities[resource] = new HashSet<string>();
                        resourceCounts[resource] = 0;
                    }
                    resourceActivities[resource].Add(activity);
                    resourceCounts[resource]++;
                }

                // Convert to roles
                int totalEvents = log.EventTable.RowCount;
                // Roles are ordered by event count, highest first.
                foreach (var kvp in resourceActivities.OrderByDescending(r => resourceCounts[r.Key]))
                {
                    // Percentage is a fraction between 0 and 1 of all event rows. Example: 30 of
                    // 120 rows gives 0.25. Math.Max keeps an empty table from dividing by zero.
                    roles.Add(new SopRole
                    {
                        Name = kvp.Key,
                        Activities = kvp.Value.ToList(),
                        ActivityCount = kvp.Value.Count,
                        EventCount = resourceCounts[kvp.Key],
                        Percentage = (double)resourceCounts[kvp.Key] / Math.Max(1, totalEvents)
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"[SopActivityExtractor] Error extracting roles: {ex.Message}");
            }

            return roles;
        }

        /// <summary>
        /// Extract process flow information.
        /// </summary>
        public SopProcessFlow ExtractProcessFlow(SuperLog log)
        {
            // TotalActivities counts the activity info entries, not the distinct activities found
            // in the event table.
            var activityInfoList = log.ActivityInfoList?.GetList();
            var variantInfoList = log.VariantInfoList?.GetVariantInfoList()?.ToList();

            var flow = new SopProcessFlow
            {
                TotalActivities = activityInfoList?.Count() ?? 0,
                TotalVariants = variantInfoList?.Count ?? 0
            };

            // Without variant info the flow carries only the two totals, and the happy-path fields
            // keep their defaults.
            if (variantInfoList != null && variantInfoList.Count > 0)
            {
                // Count cases per variant
                var variantCaseCounts = ComputeVariantCaseCounts(log);

                // Variants are ranked by case count from the case table. A variant string missing
                // from the counts ranks as 0.
                var sortedVariants = variantInfoList
                    .OrderByDescending(v => variantCaseCounts.GetValueOrDefault(v.VariantFullString, 0))
                    .ToList();

                // The denominator is every case row, including cases whose variant value is empty.
                int totalCases = log.CaseTable.RowCount;

                // Happy path (most common variant)
                var mostCommonVariant = sortedVariants.FirstOrDefault();
                // The top-ranked variant becomes the happy path even if its case count is 0.
                if (mostCommonVariant != null)
                {
                    var caseCount = variantCaseCounts.GetValueOrDefault(mostCommonVariant.VariantFullString, 0);
                    var activities = ParseVariantActivities(mostCommonVariant.VariantFullString);

                    flow.HappyPathSteps = activities.Count;
                    // Example: 45 of 180 cases gives a happy-path percentage of 0.25.
                    flow.HappyPathPercentage = (double)caseCount / Math.Max(1, totalCases);
                    flow.HappyPathActivities = activities;
                }

                // Top 10 variants
                int rank = 1;
                // At most 10 variants are listed, ranked from 1, so the first entry repeats the
                // happy path.
                foreach (var variant in sortedVariants.Take(10))
                {
                    var caseCount = variantCaseCounts.GetValueOrDefault(variant.VariantFullString, 0);
                    var activities = ParseVariantActivities(variant.VariantFullString);

                    flow.TopVariants.Add(new SopVariant
                    {
                        Rank = rank++,
                        Steps = activities.Count,
                        CaseCount = caseCount,
                        Percentage = (double)caseCount / Math.Max(1, totalCases),
                        Activities = activities
                    });
                }
            }

            return flow;
        }

        /// <summary>
        /// Returns null for a null column; otherwise the cell's ToString result, or null for a null
        /// cell.
        /// </summary>
        private string GetStringValue(SuperColumn column, int index)
        {
            if (column == null) return null;
            return column.GetValue(index)?.ToString();
        }

        private Dictionary<string, int> ComputeVariantCaseCounts(SuperLog log)
        {
            // Keys ignore case, matching the case-insensitive lookup used in ExtractProcessFlow.
            var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            try
            {
                // Uses the first case-table column whose name matches any of the three variant
                // names.
                var variantColumn = log.CaseTable.ColumnList.FirstOrDefault(c =>
                    c.ColumnName?.Equals("Variant", StringComparison.OrdinalIgnoreCase) == true ||
                    c.ColumnName?.Equals("_Variant", StringComparison.OrdinalIgnoreCase) == true ||
                    c.ColumnName?.Equals("VariantFullString", StringComparison.OrdinalIgnoreCase) == true);

                // Without a variant column every variant counts as 0, so the ranking leaves the
                // info list order as it was.
                if (variantColumn == null) return counts;

                for (int i = 0; i < log.CaseTable.RowCount; i++)
                {
                    var variant = variantColumn.GetValue(i)?.ToString();
                    if (!string.IsNullOrEmpty(variant))
                    {
                        if (!counts.ContainsKey(variant))
                            counts[variant] = 0;
                        counts[variant]++;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"[SopActivityExtractor] Error computing variant case counts: {ex.Message}");
            }

            return counts;
        }

        private List<string> ParseVariantActivities(string variantFullString)
        {
            if (string.IsNullOrEmpty(variantFullString))
                return new List<string>();

            // Splits on '|' and drops empty segments without trimming. Example: "A||B|" gives [A,
            // B], while " A" keeps its leading space.
            return variantFullString.Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Holds one activity's accumulated statistics: the event count, the gaps credited to it
        /// during the duration pass, and their average, which stays zero when no gap is kept.
        /// </summary>
        private class ActivityStats
        {
            public int Count { get; set; }
            public List<TimeSpan> Durations { get; } = new List<TimeSpan>();
            public TimeSpan AverageDuration { get; set; } = TimeSpan.Zero;
        }
    }
}
