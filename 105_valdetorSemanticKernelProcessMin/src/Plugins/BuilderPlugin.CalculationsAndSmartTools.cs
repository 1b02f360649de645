/*
 * Builds plain-text reports from the active case view (bottlenecks between consecutive activities,
 * rework, path variants, case durations, activity frequency) and exposes Semantic Kernel functions
 * that check filter inputs against the loaded log or add starts-with, ends-with and follows
 * filters. Every kernel function first checks _context.IsLogLoaded, then works inside a try/catch
 * that turns exceptions into an error string instead of throwing. The filter tools check that the
 * activity exists in log.ActivityNames, build an engine filter object, give it a display name and
 * a JSON id made from the call arguments, and pass all three to _context.AddFilterBlockAsync. The
 * validators read from the whole log for column and activity names but from
 * _context.ActiveCaseView for values and case counts.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SemanticKernel;
using System.ComponentModel;
using System.Text;
using valdetor.SemanticKernel.ProcessMining.Context;
using Newtonsoft.Json;

namespace valdetor.SemanticKernel.ProcessMining.Plugins
{
    public partial class BuilderPlugin
    {
        #region Calculation Helpers

        /// <summary>
        /// Collects every gap between consecutive events under an "X -&gt; Y" key and ranks the
        /// keys by mean gap. For example, events A at 09:00, B at 12:00 and C at 13:30 add 3.0
        /// hours to "A -&gt; B" and 1.5 hours to "B -&gt; C".
        /// </summary>
        private string CalculateBottlenecks(valdetor.Engine.Model.Super.SuperCaseView view)
        {
            var stats = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<double>>();

            foreach (var caseRow in view.Rows)
            {
                var events = caseRow.Events;
                // Stopping at Length - 1 means a case with n events adds n - 1 gaps, and a case
                // with zero or one event adds none.
                for (int i = 0; i < events.Length - 1; i++)
                {
                    var key = $"{events[i].Activity} -> {events[i + 1].Activity}";
                    var duration = (events[i + 1].Time - events[i].Time).TotalHours;

                    if (!stats.ContainsKey(key))
                        stats[key] = new System.Collections.Generic.List<double>();
                    stats[key].Add(duration);
                }
            }

            // Ranking is by mean, not total time, so a pair seen once with a long gap can outrank
            // a frequent pair. OrderByDescending is stable, so ties keep dictionary enumeration
            // order.
            var topBottlenecks = stats
                .Select(kvp => new { Pair = kvp.Key, Mean = kvp.Value.Average(), Count = kvp.Value.Count })
                .OrderByDescending(x => x.Mean)
                .Take(10)
                .ToList();

            var sb = new StringBuilder();
            sb.AppendLine("Bottleneck Analysis:");
            sb.AppendLine();
            sb.AppendLine("Top Activity Pairs by Duration:");
            foreach (var b in topBottlenecks)
            {
                sb.AppendLine($"  {b.Pair}:");
                // The mean is in hours, so it is turned back into a TimeSpan for FormatTimeSpan;
                // N0 prints the count with group separators, e.g. 12,345.
                sb.AppendLine($"    Mean: {FormatTimeSpan(TimeSpan.FromHours(b.Mean))}, Occurrences: {b.Count:N0}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Counts, per activity, how many cases repeat it and how many extra occurrences those
        /// repeats add. A case with events A, B, A, A, C yields A mapped to 2 (three occurrences
        /// minus the first); B and C appear once and are dropped.
        /// </summary>
        private string CalculateRework(valdetor.Engine.Model.Super.SuperCaseView view)
        {
            var reworkStats = new System.Collections.Generic.Dictionary<string, (int Cases, int Total)>();
            int casesWithRework = 0;

            foreach (var caseRow in view.Rows)
            {
                var activityCounts = caseRow.Events
                    .GroupBy(e => e.Activity)
                    .Where(g => g.Count() > 1)
                    .ToDictionary(g => g.Key, g => g.Count() - 1);

                // A case counts once toward casesWithRework however many of its activities repeat.
                if (activityCounts.Count > 0)
                    casesWithRework++;

                foreach (var kvp in activityCounts)
                {
                    if (!reworkStats.ContainsKey(kvp.Key))
                        reworkStats[kvp.Key] = (0, 0);
                    var current = reworkStats[kvp.Key];
                    reworkStats[kvp.Key] = (current.Cases + 1, current.Total + kvp.Value);
                }
            }

            var totalCases = view.Rows.Count;
            // Guards against an empty view; otherwise e.g. 25 of 200 cases gives 12.5.
            var reworkRate = totalCases > 0 ? (double)casesWithRework / totalCases * 100 : 0;

            var sb = new StringBuilder();
            sb.AppendLine($"Rework Analysis:");
            sb.AppendLine($"  Cases with rework: {casesWithRework:N0} ({reworkRate:F1}%)");
            sb.AppendLine();
            sb.AppendLine("Top Repeated Activities:");
            // The list is ranked by the number of cases with the repeat, not by extra occurrences,
            // and capped at ten.
            foreach (var kvp in reworkStats.OrderByDescending(x => x.Value.Cases).Take(10))
            {
                var pct = totalCases > 0 ? (double)kvp.Value.Cases / totalCases * 100 : 0;
                sb.AppendLine($"  {kvp.Key}: {kvp.Value.Cases:N0} cases ({pct:F1}%)");
            }

            return sb.ToString();
        }

        private string CalculateVariants(valdetor.Engine.Model.Super.SuperCaseView view)
        {
            // The variant key is the full activity sequence joined with " -> ", so order and
            // repeats both matter: A, B, C and A, C, B are separate variants, as are A, B and A,
            // B, B.
            var variants = view.Rows
                .GroupBy(c => string.Join(" -> ", c.Events.Select(e => e.Activity)))
                .Select(g => new { Variant = g.Key, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .Take(5)
                .ToList();

            var sb = new StringBuilder();
            // The unique count covers all cases, while the list below shows at most five variants.
            sb.AppendLine($"Total Unique Variants: {view.Rows.Select(c => string.Join("", c.Events.Select(e => e.Activity))).Distinct().Count():N0}");
            sb.AppendLine();
            sb.AppendLine("Top 5 Variants:");
            for (int i = 0; i < variants.Count; i++)
            {
                var v = variants[i];
                // Percent of all rows in the view; when the view is empty the variants list is
                // empty too, so this division is not reached.
                var pct = (double)v.Count / view.Rows.Count * 100;
                sb.AppendLine($"  {i + 1}. ({v.Count:N0} cases, {pct:F1}%) {v.Variant}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// The statistics come from the engine's CalculatorCaseDurations over the view; a zero
        /// SamleCount short-circuits to a message before any TimeSpan is formatted.
        /// </summary>
        private string CalculateDuration(valdetor.Engine.Model.Super.SuperCaseView view)
        {
            var calculator = new valdetor.Engine.FilterAndCalculator.Calculators.Durations.CalculatorCaseDurations();
            var stats = calculator.Calculate(view);

            if (stats.SamleCount == 0)
                return "No duration data (cases need at least 2 events).";

            var sb = new StringBuilder();
            sb.AppendLine($"Case Duration Statistics:");
            sb.AppendLine($"  Sample Count: {stats.SamleCount:N0} cases");
            sb.AppendLine($"  Average: {FormatTimeSpan(stats.Mean)}");
            sb.AppendLine($"  Median: {FormatTimeSpan(stats.Median)}");
            sb.AppendLine($"  Maximum: {FormatTimeSpan(stats.Max)}");
            sb.AppendLine($"  Std Dev: {FormatTimeSpan(stats.Stdev)}");
            sb.AppendLine($"  Total: {FormatTimeSpan(stats.Sum)}");

            return sb.ToString();
        }

        private string CalculateFrequency(valdetor.Engine.Model.Super.SuperCaseView view)
        {
            // Counts come from every event returned by GetAllEvents, so an activity done three
            // times in one case adds three, unlike CalculateRework, which counts cases.
            var activityCounts = view.GetAllEvents()
                .GroupBy(e => e.Activity)
                .Select(g => new { Activity = g.Key, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .ToList();

            var sb = new StringBuilder();
            sb.AppendLine($"Total Events: {activityCounts.Sum(f => f.Count):N0}");
            sb.AppendLine($"Unique Activities: {activityCounts.Count}");
            sb.AppendLine();
            sb.AppendLine("Activity Frequency:");
            foreach (var ac in activityCounts.Take(10))
            {
                sb.AppendLine($"  {ac.Activity}: {ac.Count:N0}");
            }
            // With 14 distinct activities, ten are listed and this line adds "... and 4 more
            // activities".
            if (activityCounts.Count > 10)
                sb.AppendLine($"  ... and {activityCounts.Count - 10} more activities");

            return sb.ToString();
        }

        /// <summary>
        /// Takes the first non-blank line of a report and caps it at 50 characters: a 60-character
        /// line becomes its first 47 characters plus "...", while a line of exactly 50 is kept
        /// whole. Splitting on '\n' can leave a trailing '\r', but a line holding only "\r" counts
        /// as blank and is skipped. A result with no non-blank line gives "".
        /// </summary>
        private string GetCalculatorSummary(string type, string result)
        {
            var firstLine = result.Split('\n').FirstOrDefault(l => !string.IsNullOrWhiteSpace(l)) ?? "";
            return firstLine.Length > 50 ? firstLine[..47] + "..." : firstLine;
        }

        #endregion

        #region Smart Tools - Validation

        /// <summary>
        /// Checks the column name without regard to case against both case and event tables; when
        /// the column exists, it samples up to 100 distinct values (null read as "") from the case
        /// rows, or from all events when the column is only an event column. A name found in both
        /// tables is treated as a case attribute.
        /// </summary>
        [Microsoft.SemanticKernel.KernelFunction("validate_attribute_filter")]
        [Description("Check if attribute filter settings are valid before applying. Returns validation status and suggestions.")]
        public string ValidateAttributeFilter(
            [Description("The attribute/column name to filter on")] string attributeName,
            [Description("The value to compare against")] string value)
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            try
            {
                var log = _context.Log;
                var view = _context.ActiveCaseView;

                // Check if attribute exists
                var caseColumns = log.CaseTable.ColumnList.Select(c => c.ColumnName).ToList();
                var eventColumns = log.EventTable.ColumnList.Select(c => c.ColumnName).ToList();

                bool isCaseAttr = caseColumns.Any(c => string.Equals(c, attributeName, StringComparison.OrdinalIgnoreCase));
                bool isEventAttr = eventColumns.Any(c => string.Equals(c, attributeName, StringComparison.OrdinalIgnoreCase));

                // Reached only when neither table has the column; up to three near matches are
                // suggested.
                if (!isCaseAttr && !isEventAttr)
                {
                    // Find similar columns
                    var allColumns = caseColumns.Concat(eventColumns)
                        .Where(c => !string.IsNullOrEmpty(c))
                        .ToList();
                    // Substring matching runs both ways, so "Dept" suggests "Department" and
                    // "CustomerRegion" suggests a column named "Region".
                    var similar = allColumns
                        .Where(c => c.Contains(attributeName, StringComparison.OrdinalIgnoreCase) ||
                                   attributeName.Contains(c, StringComparison.OrdinalIgnoreCase))
                        .Take(3)
                        .ToList();

                    var result = $"INVALID: Column '{attributeName}' not found.";
                    if (similar.Any())
                        result += $"\nDid you mean: {string.Join(", ", similar)}?";
                    result += "\nUse get_attributes() to see all columns.";
                    return result;
                }

                // Get sample values for validation
                var attrValues = isCaseAttr
                    ? view.Rows.Select(c => c.GetValue(attributeName)?.ToString() ?? "").Distinct().Take(100).ToList()
                    : view.GetAllEvents().Select(e => e.GetValue(attributeName)?.ToString() ?? "").Distinct().Take(100).ToList();

                // Only the first 100 distinct values in view order are compared, so a value
                // present beyond that sample is reported as not found; the comparison ignores
                // case.
                var matchingValues = attrValues.Where(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase)).ToList();

                if (!matchingValues.Any())
                {
                    // Reached when no sampled value equals the input; up to five values related by
                    // substring in either direction are offered as hints.
                    var similarValues = attrValues
                        .Where(v => v.Contains(value, StringComparison.OrdinalIgnoreCase) ||
                                   value.Contains(v, StringComparison.OrdinalIgnoreCase))
                        .Take(5)
                        .ToList();

                    if (similarValues.Any())
                    {
                        return $"WARNING: Value '{value}' not found exactly.\n" +
                               $"Similar values: {string.Join(", ", similarValues.Select(v => $"'{v}'"))}\n" +
                               $"The filter may still work with 'Contains' comparison.";
                    }

                    return $"WARNING: Value '{value}' not found in column '{attributeName}'.\n" +
                           $"The filter may return 0 results.\n" +
                           $"Use get_attribute_values('{attributeName}') to see available values.";
                }

                return $"VALID: Column '{attributeName}' exists and contains value '{value}'.\n" +
                       $"You can safely apply this filter.";
            }
            catch (Exception ex)
            {
                return $"Error validating filter: {ex.Message}";
            }
        }

        /// <summary>
        /// Existence is checked against log.ActivityNames, but the share of cases comes from the
        /// active view, which may already be filtered.
        /// </summary>
        [Microsoft.SemanticKernel.KernelFunction("validate_activity_filter")]
        [Description("Check if activity filter settings are valid before applying.")]
        public string ValidateActivityFilter(
            [Description("The activity name to filter on")] string activityName)
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            try
            {
                var log = _context.Log;

                if (log.ActivityNames == null || log.ActivityNames.Length == 0)
                    return "INVALID: No activities found in the data.";

                // Enumerable.Contains on a string array uses default string equality, so this
                // match is case-sensitive, while the suggestions below ignore case.
                if (log.ActivityNames.Contains(activityName))
                {
                    // Count matching events
                    var matchingCases = _context.ActiveCaseView.Rows
                        .Count(c => c.Events.Any(e => e.Activity == activityName));

                    var totalCases = _context.ActiveCaseView.Rows.Count;
                    // A case counts once however many matching events it has; e.g. 300 of 1,200
                    // cases reports 25.0%.
                    var pct = totalCases > 0 ? (double)matchingCases / totalCases * 100 : 0;

                    return $"VALID: Activity '{activityName}' exists.\n" +
                           $"Found in {matchingCases:N0} cases ({pct:F1}% of {totalCases:N0} cases).\n" +
                           $"You can safely apply this filter.";
                }
                else
                {
                    var similar = log.ActivityNames
                        .Where(a => a.Contains(activityName, StringComparison.OrdinalIgnoreCase) ||
                                   activityName.Contains(a, StringComparison.OrdinalIgnoreCase))
                        .Take(5)
                        .ToList();

                    var result = $"INVALID: Activity '{activityName}' not found.";
                    if (similar.Any())
                        result += $"\nDid you mean: {string.Join(", ", similar.Select(s => $"'{s}'"))}?";
                    result += "\nUse get_activities() to see all activities.";
                    return result;
                }
            }
            catch (Exception ex)
            {
                return $"Error validating filter: {ex.Message}";
            }
        }

        #endregion

        #region Smart Tools - Filters

        /// <summary>
        /// Adds a FilterStartsWith on the event table's activity column; with remove set to true
        /// the filter is built with RemoveFilter, which drops the matching cases instead of keeping
        /// them.
        /// </summary>
        [Microsoft.SemanticKernel.KernelFunction("add_filter_starts_with")]
        [Description("Filter cases that start with a specific activity.")]
        public async Task<string> AddFilterStartsWith(
            [Description("Activity name that cases must start with")] string activityName,
            [Description("If true, exclude matching cases instead of keeping them")] bool remove = false)
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            try
            {
                var log = _context.Log;
                // An exact, case-sensitive match against the log's activity names is required
                // before any filter is built.
                if (log.ActivityNames == null || !log.ActivityNames.Contains(activityName))
                {
                    return $"Error: Activity '{activityName}' not found. Use get_activities() to see available activities.";
                }

                // Uses "Activity" when EventTable or its ActivityColumnName is null.
                string columnName = log.EventTable?.ActivityColumnName ?? "Activity";
                var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterStartsWith
                {
                    ColumnName = columnName,
                    ColumnValues = new[] { activityName },
                    RemoveFilter = remove
                };

                var before = _context.ActiveCaseView.Rows.Count;

                string displayName = remove ? $"Not starting with: '{activityName}'" : $"Starting with: '{activityName}'";

                // The id is the arguments as JSON, e.g. {"activityName":"Submit","remove":false},
                // so the same call twice yields the same id.
                string filterId = Newtonsoft.Json.JsonConvert.SerializeObject(new { activityName, remove });
                var result = await _context.AddFilterBlockAsync(filter, displayName, filterId);

                // On error the block's message is used, with a generic text when it is null.
                if (result.HasError)
                    return $"Error adding filter: {result.ErrorMessage ?? "Unknown error during block execution"}";

                var sb = new StringBuilder();
                sb.AppendLine($"[+] Filter added: {displayName}");
                // The custom format +#;-#;0 shows the sign of the change: going from 1,200 to 950
                // cases prints (-250), and no change prints (0).
                sb.AppendLine($"    Cases: {result.CasesBefore:N0} -> {result.CasesAfter:N0} ({(result.CasesAfter - result.CasesBefore):+#;-#;0})");
                sb.AppendLine($"    Block ID: {result.BlockId}");
                if (result.HasWarning)
                    sb.AppendLine($"    WARNING: {result.WarningMessage}");
                return sb.ToString();
            }
            catch (Exception ex)
            {
                return $"Error adding starts-with filter: {ex.Message}";
            }
        }

        /// <summary>
        /// Does the same checks and naming as AddFilterStartsWith, but builds a FilterEndsWith and
        /// leaves the reply text to FormatBlockAddResult.
        /// </summary>
        [Microsoft.SemanticKernel.KernelFunction("add_filter_ends_with")]
        [Description("Filter cases that end with a specific activity.")]
        public async Task<string> AddFilterEndsWith(
            [Description("Activity name that cases must end with")] string activityName,
            [Description("If true, exclude matching cases instead of keeping them")] bool remove = false)
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            try
            {
                var log = _context.Log;
                if (log.ActivityNames == null || !log.ActivityNames.Contains(activityName))
                {
                    return $"Error: Activity '{activityName}' not found. Use get_activities() to see available activities.";
                }

                string columnName = log.EventTable?.ActivityColumnName ?? "Activity";
                var filter = new valdetor.Engine.FilterAndCalculator.Filter.Event.FilterEndsWith
                {
                    ColumnName = columnName,
                    ColumnValues = new[] { activityName },
                    RemoveFilter = remove
                };

                var before = _context.ActiveCaseView.Rows.Count;

                string displayName = remove ? $"Not ending with: '{activityName}'" : $"Ending with: '{activityName}'";

                string filterId = Newtonsoft.Json.JsonConvert.SerializeObject(new { activityName, remove });
                var result = await _context.AddFilterBlockAsync(filter, displayName, filterId);

                return FormatBlockAddResult(result, displayName, "Filter");
            }
            catch (Exception ex)
            {
                return $"Error adding ends-with filter: {ex.Message}";
            }
        }

        /// <summary>
        /// Adds a follows filter between two activities that must both exist in the log.
        /// </summary>
        [Microsoft.SemanticKernel.KernelFunction("add_filter_follows")]
        [Description("Filter cases where one activity follows another.")]
        public async Task<string> AddFilterFollows(
            [Description("The first activity")] string fromActivity,
            [Description("The activity that follows")] string toActivity,
            [Description("Follow mode: 'directly' (immediate) or 'eventually' (any time after)")] string mode = "eventually",
            [Description("If true, exclude matching cases instead of keeping them")] bool remove = false)
        {
            if (!_context.IsLogLoaded)
                return "Error: No data loaded. Load a CSV file first.";

            try
            {
                var log = _context.Log;
                if (log.ActivityNames == null || !log.ActivityNames.Contains(fromActivity))
                {
                    return $"Error: Activity '{fromActivity}' not found. Use get_activities() to see available activities.";
                }
                // ActivityNames is non-null here, since the first check returns when it is null.
                if (!log.ActivityNames.Contains(toActivity))
                {
                    return $"Error: Activity '{toActivity}' not found. Use get_activities() to see available activities.";
                }

                // Only "directly", in any letter case, selects DirectlyFollows; any other string,
                // including a typo, selects EventuallyFollows.
                var followMethod = mode.ToLower() == "directly"
                    ? valdetor.Engine.FilterAndCalculator.Filter.FollowMethodEnum.DirectlyFollows
                    : valdetor.Engine.FilterAndCalculator.Filter.FollowMethodEnum.EventuallyFollows;

                var filter = new valdetor.Engine.FilterAndCalculator.Filter.Follows.FilterFollows
                {
                    ActivityFirst = fromActivity,
                    ActivityFollows = toActivity,
                    FollowMethod = followMethod,
                    RemoveFilter = remove
                };

                var before = _context.ActiveCaseView.Rows.Count;

                string modeStr = mode.ToLower() == "directly" ? "directly follows" : "eventually follows";
                // The display text names the later activity first: from "A" to "B" in directly
                // mode gives "'B' directly follows 'A'".
                string displayName = remove ? $"Not: '{toActivity}' {modeStr} '{fromActivity}'" : $"'{toActivity}' {modeStr} '{fromActivity}'";

                // The id holds mode as it was passed, not lowercased, so "Directly" and "directly"
                // give different ids for the same filter.
                string filterId = Newtonsoft.Json.JsonConvert.SerializeObject(new { fromActivity, toActivity, mode, remove });
                var result = await _context.AddFilterBlockAsync(filter, displayName, filterId);

                return FormatBlockAddResult(result, displayName, "Filter");
            }
            catch (Exception ex)
            {
                return $"Error adding follows filter: {ex.Message}";
            }
        }

        #endregion
    }
}
