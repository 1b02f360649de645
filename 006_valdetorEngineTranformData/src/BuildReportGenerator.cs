/*
 * Builds a Markdown build report as a single string, either for a finished event log or for a
 * failed build. GenerateSuccessReport writes the header, then hands one shared StringBuilder to
 * private Append helpers in a fixed order, so the sections always appear in that order. The
 * events-per-case array is computed once and passed to both the distribution and the quality
 * assessment. AppendDistribution sorts that array in place before the quality check reads it,
 * which does not change the single-event count. The SQL script and build file sections read the
 * disk, so their content depends on which files exist when the report is made.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using valdetor.Engine;
using valdetor.Engine.Helpers;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Tranform.Connectors;
using valdetor.Engine.TranformData.Results;

namespace valdetor.Engine.TranformData
{
    /// <summary>
    /// Generates a markdown build report summarizing the results of an event log build,
    /// including a data summary, activities, attributes, a quality assessment, and file outputs.
    /// </summary>
    public static class BuildReportGenerator
    {
        /// <summary>
        /// Event columns whose names start with any of these strings are hidden from the Event
        /// Attributes table, so "InternalCaseIdX" is hidden as well. The case table hides only
        /// names starting with "~calc~".
        /// </summary>
        private static readonly string[] _internalEventColumns = new[]
        {
            "~calc~", "InternalCaseId", "InternalEventIndex", "ScriptSource"
        };

        /// <summary>
        /// Generate a complete build report in Markdown format.
        /// </summary>
        /// <param name="eventLog">The completed event log.</param>
        /// <param name="transformResult">Transform results including warnings.</param>
        /// <param name="settings">Project settings with file paths.</param>
        /// <param name="elapsed">Total build duration.</param>
        /// <param name="projectName">Project name for the report header.</param>
        /// <param name="dataSourceName">Data source (file or database) name.</param>
        /// <param name="dataSourceType">Data source type (Excel, CSV, MySQL, etc.)</param>
        /// <returns>Markdown report content.</returns>
        public static string GenerateSuccessReport(SuperLog eventLog,
                                                    TransformResult transformResult,
                                                    TransformProjectSettings settings,
                                                    TimeSpan elapsed,
                                                    string projectName = null,
                                                    string dataSourceName = null,
                                                    string dataSourceType = null)
        {
            // Only these three inputs are required; the optional strings may be null and have
            // their own fallbacks.
            ArgumentNullException.ThrowIfNull(eventLog);
            ArgumentNullException.ThrowIfNull(transformResult);
            ArgumentNullException.ThrowIfNull(settings);

            var sb = new StringBuilder();

            // Without a project name, the last segment of ProjectDirectory is used. A path ending
            // in a separator gives an empty string from Path.GetFileName, and the header then
            // shows no name.
            var name = projectName ?? Path.GetFileName(settings.ProjectDirectory);
            // Uses local time, not UTC.
            var buildDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var durationText = FormatDuration(elapsed);

            // Header
            sb.AppendLine($"# Build Report - {name}");
            sb.AppendLine();
            sb.AppendLine($"**Build Date:** {buildDate}");
            sb.AppendLine($"**Duration:** {durationText}");
            sb.AppendLine($"**Result:** SUCCESS");
            // The Datasource line appears only when at least one value is given. Only null is
            // replaced by "unknown", so an empty name with type "CSV" prints " (CSV)".
            if (!string.IsNullOrEmpty(dataSourceName) || !string.IsNullOrEmpty(dataSourceType))
            {
                var sourceName = dataSourceName ?? "unknown";
                var sourceType = dataSourceType ?? "unknown";
                sb.AppendLine($"**Datasource:** {sourceName} ({sourceType})");
            }
            sb.AppendLine();

            // Data Summary
            var caseCount = eventLog.CaseTable.RowCount;
            var eventCount = eventLog.EventTable.RowCount;
            var activityNames = eventLog.ActivityNames ?? Array.Empty<string>();
            // Guards against division by zero when there are no cases. For example, 250 events
            // over 100 cases gives 2.5, printed as "2.5".
            var avgEventsPerCase = caseCount > 0 ? (double)eventCount / caseCount : 0;

            sb.AppendLine("## Summary");
            sb.AppendLine();
            sb.AppendLine("| Metric | Value |");
            sb.AppendLine("|--------|-------|");
            sb.AppendLine($"| Cases | {caseCount:N0} |");
            sb.AppendLine($"| Events | {eventCount:N0} |");
            // This count comes from ActivityNames and not from the event table, so it can differ
            // from the number of rows in the Activities table.
            sb.AppendLine($"| Activity Types | {activityNames.Length} |");
            sb.AppendLine($"| Avg Events/Case | {avgEventsPerCase:F1} |");
            sb.AppendLine();

            // Event date range
            AppendDateRange(sb, eventLog);

            // Activity breakdown
            AppendActivities(sb, eventLog, activityNames, eventCount);

            // Events per case distribution
            var eventsPerCase = ComputeEventsPerCase(eventLog, caseCount);
            // Sorts eventsPerCase in place, so AppendQualityAssessment below receives the sorted
            // array.
            AppendDistribution(sb, eventsPerCase, caseCount);

            // Attribute tables
            AppendColumnTable(sb, "Case Attributes",
                eventLog.CaseTable.ColumnList, isEventTable: false);
            AppendColumnTable(sb, "Event Attributes",
                eventLog.EventTable.ColumnList, isEventTable: true);

            // Quality assessment
            AppendQualityAssessment(sb, caseCount, activityNames.Length, avgEventsPerCase, eventsPerCase);

            // SQL scripts referenced
            AppendSqlScripts(sb, settings);

            // Build files
            AppendBuildFiles(sb, settings);

            // Warnings
            if (transformResult.HasWarnings)
            {
                sb.AppendLine("## Warnings");
                sb.AppendLine();
                foreach (var warning in transformResult.WarningMessageList)
                {
                    sb.AppendLine($"- {warning}");
                }
                sb.AppendLine();
            }

            // A warnings section is added only when the transform reported warnings; otherwise the
            // report ends with the build files.
            return sb.ToString();
        }

        /// <summary>
        /// Generate a minimal report for failed builds.
        /// </summary>
        /// <param name="errors">Error messages.</param>
        /// <param name="elapsed">Duration before failure.</param>
        /// <param name="projectName">Project name.</param>
        /// <returns>Markdown report content.</returns>
        public static string GenerateErrorReport(List<string> errors,
                                                  TimeSpan elapsed,
                                                  string projectName = null)
        {
            // An empty list still produces the Errors heading, with no bullets under it.
            ArgumentNullException.ThrowIfNull(errors);

            var sb = new StringBuilder();
            // Falls back to "Unknown" here, whereas the success report falls back to the directory
            // name.
            var name = projectName ?? "Unknown";
            var buildDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var durationText = FormatDuration(elapsed);

            sb.AppendLine($"# Build Report - {name}");
            sb.AppendLine();
            sb.AppendLine($"**Build Date:** {buildDate}");
            sb.AppendLine($"**Duration:** {durationText}");
            sb.AppendLine("**Result:** FAILED");
            sb.AppendLine();
            sb.AppendLine("## Errors");
            sb.AppendLine();
            foreach (var error in errors)
            {
                sb.AppendLine($"- {error}");
            }
            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// Scans every event row's ActivityTime and keeps the smallest and largest values. Values
        /// that are not boxed DateTime, such as null or strings, are skipped. The section is
        /// omitted when the column is missing or holds no dates.
        /// </summary>
        private static void AppendDateRange(StringBuilder sb, SuperLog eventLog)
        {
            var timeColumn = eventLog.EventTable.GetColumnOrNull("ActivityTime");
            if (timeColumn == null)
                return;

            DateTime? earliest = null;
            DateTime? latest = null;
            var rowCount = eventLog.EventTable.RowCount;
            for (var i = 0; i < rowCount; i++)
            {
                if (timeColumn.GetValue(i) is DateTime dt)
                {
                    if (!earliest.HasValue || dt < earliest.Value)
                        earliest = dt;
                    if (!latest.HasValue || dt > latest.Value)
                        latest = dt;
                }
            }

            // Both values are set on the same first match, so either both have values or neither
            // does.
            if (!earliest.HasValue || !latest.HasValue)
                return;

            var span = latest.Value - earliest.Value;

            sb.AppendLine("## Event Date Range");
            sb.AppendLine();
            sb.AppendLine($"**Earliest:** {earliest.Value:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine($"**Latest:** {latest.Value:yyyy-MM-dd HH:mm:ss}");
            // The cast truncates: a span of 2.9 days prints as "2 days", and events within one day
            // print "0 days".
            sb.AppendLine($"**Span:** {(int)span.TotalDays} days");
            sb.AppendLine();
        }

        /// <summary>
        /// Skipped when the log has no activity names. When counts are available, rows come from
        /// the counted values, not from activityNames, sorted by count from high to low.
        /// </summary>
        private static void AppendActivities(StringBuilder sb, SuperLog eventLog,
                                              string[] activityNames, int totalEvents)
        {
            if (activityNames.Length == 0)
                return;

            // Count events per activity from the event table
            var activityCounts = CountActivities(eventLog);

            sb.AppendLine("## Activities");
            sb.AppendLine();
            sb.AppendLine("| Activity | Count | % |");
            sb.AppendLine("|----------|------:|--:|");

            // An empty count dictionary means the ActivityName column is missing or holds no
            // string values, so only the names are listed.
            if (activityCounts.Count == 0)
            {
                // Fall back to just names without counts
                foreach (var name in activityNames)
                {
                    sb.AppendLine($"| {name} | - | - |");
                }
            }
            else
            {
                var sorted = activityCounts.OrderByDescending(kvp => kvp.Value).ToList();
                foreach (var kvp in sorted)
                {
                    // Percent of all events, including rows whose activity was not a string, so
                    // the column can add up to less than 100. For example, 30 of 120 events shows
                    // 25.0.
                    var pct = totalEvents > 0 ? (double)kvp.Value / totalEvents * 100 : 0;
                    sb.AppendLine($"| {kvp.Key} | {kvp.Value:N0} | {pct:F1} |");
                }
            }

            sb.AppendLine();
        }

        /// <summary>
        /// Counts event rows per ActivityName value using exact, case-sensitive keys. Rows whose
        /// value is not a string are ignored, and a missing column yields an empty dictionary.
        /// </summary>
        private static Dictionary<string, int> CountActivities(SuperLog eventLog)
        {
            var counts = new Dictionary<string, int>();
            var activityColumn = eventLog.EventTable.GetColumnOrNull("ActivityName");
            if (activityColumn == null)
                return counts;

            var rowCount = eventLog.EventTable.RowCount;
            for (var i = 0; i < rowCount; i++)
            {
                var value = activityColumn.GetValue(i) as string;
                if (value == null)
                    continue;
                if (counts.TryGetValue(value, out var count))
                    counts[value] = count + 1;
                else
                    counts[value] = 1;
            }

            return counts;
        }

        /// <summary>
        /// InternalCaseId is used as a row index into the case table, so counts[i] is the number of
        /// events for case row i. Null or out-of-range ids are ignored, and cases with no events
        /// keep 0. For example, caseCount 3 with ids [0,0,2] gives [2,0,1]. Any missing input
        /// returns an empty array, which makes later steps skip the distribution and the
        /// single-event check.
        /// </summary>
        private static int[] ComputeEventsPerCase(SuperLog eventLog, int caseCount)
        {
            if (caseCount == 0)
                return Array.Empty<int>();

            var caseIdColumn = eventLog.EventTable.GetColumnOrNull("InternalCaseId");
            if (caseIdColumn == null)
                return Array.Empty<int>();

            // Use SuperColumn's typed array accessor
            var caseIds = caseIdColumn.GetIntArray();
            if (caseIds == null)
                return Array.Empty<int>();

            // Count events per case row index
            var counts = new int[caseCount];
            for (var i = 0; i < caseIds.Length; i++)
            {
                var caseId = caseIds[i];
                if (caseId.HasValue && caseId.Value >= 0 && caseId.Value < caseCount)
                    counts[caseId.Value]++;
            }

            return counts;
        }

        /// <summary>
        /// Percentiles are read at a truncated index into the sorted array, without interpolation.
        /// For 10 cases, P10, P25, median, P75 and P90 come from indexes 1, 2, 5, 7 and 9. Because
        /// each factor is below 1, every index stays within the array, and for even lengths the
        /// median is the upper of the two middle values.
        /// </summary>
        private static void AppendDistribution(StringBuilder sb, int[] eventsPerCase, int caseCount)
        {
            if (eventsPerCase.Length == 0)
                return;

            // Sorts the caller's array in place; the percentile lookups below depend on this
            // order.
            Array.Sort(eventsPerCase);
            var min = eventsPerCase[0];
            var max = eventsPerCase[^1];
            var median = eventsPerCase[eventsPerCase.Length / 2];
            var p10 = eventsPerCase[(int)(eventsPerCase.Length * 0.1)];
            var p25 = eventsPerCase[(int)(eventsPerCase.Length * 0.25)];
            var p75 = eventsPerCase[(int)(eventsPerCase.Length * 0.75)];
            var p90 = eventsPerCase[(int)(eventsPerCase.Length * 0.9)];
            var singleEventCases = eventsPerCase.Count(c => c == 1);
            // When the array is not empty, its length equals caseCount, so the percentage covers
            // all cases.
            var singleEventPct = caseCount > 0 ? (double)singleEventCases / caseCount * 100 : 0;

            sb.AppendLine("## Events Per Case Distribution");
            sb.AppendLine();
            sb.AppendLine("| Percentile | Events |");
            sb.AppendLine("|------------|-------:|");
            sb.AppendLine($"| Min | {min} |");
            sb.AppendLine($"| P10 | {p10} |");
            sb.AppendLine($"| P25 | {p25} |");
            sb.AppendLine($"| Median | {median} |");
            sb.AppendLine($"| P75 | {p75} |");
            sb.AppendLine($"| P90 | {p90} |");
            sb.AppendLine($"| Max | {max} |");
            sb.AppendLine();
            sb.AppendLine($"**Single-event cases:** {singleEventCases:N0} ({singleEventPct:F1}%)");
            sb.AppendLine();
        }

        /// <summary>
        /// Lists the name and data type of each column, skipping columns with null names and
        /// internal columns. The whole section is omitted when nothing is left.
        /// </summary>
        private static void AppendColumnTable(StringBuilder sb, string title,
                                               ReadOnlyCollection<SuperColumn> columns,
                                               bool isEventTable)
        {
            var filtered = columns
                .Where(c => c.ColumnName != null && !IsInternalColumn(c.ColumnName, isEventTable))
                .ToList();

            if (filtered.Count == 0)
                return;

            sb.AppendLine($"## {title}");
            sb.AppendLine();
            sb.AppendLine("| Column | Type |");
            sb.AppendLine("|--------|------|");

            foreach (var col in filtered)
            {
                sb.AppendLine($"| {col.ColumnName} | {col.DataType} |");
            }

            sb.AppendLine();
        }

        /// <summary>
        /// For the case table only the "~calc~" prefix counts as internal. For the event table any
        /// prefix in _internalEventColumns does, using culture-sensitive StartsWith.
        /// </summary>
        private static bool IsInternalColumn(string columnName, bool isEventTable)
        {
            if (!isEventTable)
                return columnName.StartsWith("~calc~");

            foreach (var internalCol in _internalEventColumns)
            {
                if (columnName.StartsWith(internalCol) || columnName == internalCol)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Verdict scale: no issues gives GOOD, one or two give OK, and three or more give NEEDS
        /// REVIEW. At most four issues can arise, so NEEDS REVIEW means three or four. Strengths
        /// are written before issues, and an empty list is left out.
        /// </summary>
        private static void AppendQualityAssessment(StringBuilder sb, int caseCount,
                                                     int activityCount, double avgEventsPerCase,
                                                     int[] eventsPerCase)
        {
            var issues = new List<string>();
            var strengths = new List<string>();

            EvaluateQualityMetrics(caseCount, activityCount, avgEventsPerCase, eventsPerCase, issues, strengths);

            var verdict = issues.Count == 0 ? "GOOD - Event log looks healthy"
                        : issues.Count <= 2 ? "OK - Minor issues to consider"
                        : "NEEDS REVIEW - Several quality issues found";

            sb.AppendLine("## Quality Assessment");
            sb.AppendLine();
            sb.AppendLine($"**Verdict:** {verdict}");
            sb.AppendLine();

            AppendBulletList(sb, "Strengths", strengths);
            AppendBulletList(sb, "Issues", issues);
        }

        /// <summary>
        /// Each metric adds at most one issue or one strength, and some ranges add neither: 10 to
        /// 99 cases, exactly 2 activity types, or an average from 2 up to but not including 3. Each
        /// message is added to whichever list the caller passed in.
        /// </summary>
        private static void EvaluateQualityMetrics(int caseCount, int activityCount,
                                                    double avgEventsPerCase, int[] eventsPerCase,
                                                    List<string> issues, List<string> strengths)
        {
            // Case count
            if (caseCount < 10)
                issues.Add($"Very few cases ({caseCount}). Consider a different case ID with more instances.");
            else if (caseCount >= 100)
                strengths.Add($"Good case count ({caseCount:N0}).");

            // Activity diversity
            if (activityCount < 2)
                issues.Add($"Only {activityCount} activity type(s). The process needs more event types.");
            else if (activityCount >= 3)
                strengths.Add($"Good activity diversity ({activityCount} types).");

            // Events per case
            if (avgEventsPerCase < 2)
                issues.Add($"Average events per case is {avgEventsPerCase:F1}. Cases have too few events for process mining.");
            else if (avgEventsPerCase is >= 3 and <= 50)
                strengths.Add($"Good events per case average ({avgEventsPerCase:F1}).");
            else if (avgEventsPerCase > 50)
                issues.Add($"Average events per case is {avgEventsPerCase:F1}. Cases may be too large - consider more specific case IDs.");

            // Single-event cases
            if (eventsPerCase.Length > 0)
            {
                var singleEventCases = eventsPerCase.Count(c => c == 1);
                // The threshold is strictly more than half, so 50 single-event cases out of 100
                // are not flagged but 51 are, reported as "51%". eventsPerCase is non-empty only
                // when caseCount is above zero, so the division below cannot be by zero.
                if (singleEventCases > caseCount * 0.5)
                    issues.Add($"{singleEventCases} cases ({(double)singleEventCases / caseCount * 100:F0}%) have only 1 event. These add noise without process value.");
            }
        }

        private static void AppendBulletList(StringBuilder sb, string heading, List<string> items)
        {
            if (items.Count == 0)
                return;

            sb.AppendLine($"**{heading}:**");
            foreach (var item in items)
                sb.AppendLine($"- {item}");
            sb.AppendLine();
        }

        /// <summary>
        /// Lists *.sql file names from the top level of the case-attribute and activity
        /// directories. A missing directory counts as empty, and the section is omitted when both
        /// are empty. Names are listed in the order GetFiles returns them, without sorting.
        /// </summary>
        private static void AppendSqlScripts(StringBuilder sb, TransformProjectSettings settings)
        {
            var caseScripts = Directory.Exists(settings.CaseAttributesDirectoryPath)
                ? Directory.GetFiles(settings.CaseAttributesDirectoryPath, "*.sql")
                : Array.Empty<string>();
            var activityScripts = Directory.Exists(settings.ActivitiesDirectoryPath)
                ? Directory.GetFiles(settings.ActivitiesDirectoryPath, "*.sql")
                : Array.Empty<string>();

            if (caseScripts.Length == 0 && activityScripts.Length == 0)
                return;

            sb.AppendLine("## SQL Scripts");
            sb.AppendLine();

            if (caseScripts.Length > 0)
            {
                sb.AppendLine("**Case Attributes:**");
                foreach (var script in caseScripts)
                    sb.AppendLine($"- {Path.GetFileName(script)}");
                sb.AppendLine();
            }

            if (activityScripts.Length > 0)
            {
                sb.AppendLine("**Activities:**");
                foreach (var script in activityScripts)
                    sb.AppendLine($"- {Path.GetFileName(script)}");
                sb.AppendLine();
            }
        }

        /// <summary>
        /// The heading and table header are always written, but a row is added only for files that
        /// exist. The names shown are fixed labels, not the real file names. The BuildReport.md row
        /// shows whatever file is at that path while this report is being generated.
        /// </summary>
        private static void AppendBuildFiles(StringBuilder sb, TransformProjectSettings settings)
        {
            sb.AppendLine("## Build Files");
            sb.AppendLine();
            sb.AppendLine("| File | Size |");
            sb.AppendLine("|------|-----:|");

            AppendFileRow(sb, settings.EventLogBinaryFilePath, "event_log.mzz");
            AppendFileRow(sb, settings.EventLogCsvFilePath, "event_log.csv");

            var schemaFile = Path.Combine(settings.BuildDirectoryPath, "EventLogSchema.json");
            AppendFileRow(sb, schemaFile, "EventLogSchema.json");
            AppendFileRow(sb, settings.BuildReportFilePath, "BuildReport.md");

            sb.AppendLine();
        }

        /// <summary>
        /// File.Exists returns false for a null or invalid path, so such paths simply add no row.
        /// </summary>
        private static void AppendFileRow(StringBuilder sb, string filePath, string displayName)
        {
            if (!File.Exists(filePath))
                return;

            var info = new FileInfo(filePath);
            var sizeStr = FormatFileSize(info.Length);
            sb.AppendLine($"| {displayName} | {sizeStr} |");
        }

        /// <summary>
        /// Uses 1024-based units. For example, 1023 gives "1023 B", 1536 gives "1.5 KB", and
        /// 5,242,880 gives "5.00 MB".
        /// </summary>
        private static string FormatFileSize(long bytes)
        {
            if (bytes < 1024)
                return $"{bytes} B";
            if (bytes < 1024 * 1024)
                return $"{bytes / 1024.0:F1} KB";
            return $"{bytes / (1024.0 * 1024.0):F2} MB";
        }

        /// <summary>
        /// Below one minute the result is fractional seconds, such as "12.3s". Otherwise hours are
        /// folded into minutes: 125.7 s gives "2m 5s" and 3725 s gives "62m 5s".
        /// </summary>
        private static string FormatDuration(TimeSpan duration)
        {
            if (duration.TotalSeconds < 60)
                return $"{duration.TotalSeconds:F1}s";
            var minutes = (int)duration.TotalMinutes;
            var seconds = duration.Seconds;
            return $"{minutes}m {seconds}s";
        }
    }
}
