/*
 * Turns an event log and any earlier insight results into a process-analysis report made of a
 * summary, an HTML page and, when rendering succeeds, PDF bytes. GenerateReportAsync runs the
 * steps in order: it computes statistics from the event and case tables, derives bottleneck,
 * rework, variant and conformance data, and sends four sequential LLM requests built from one
 * shared context string. It then builds the summary from the parsed improvements and hands
 * everything to the HTML and PDF generators. The helper methods keep no state between calls apart
 * from the prompt helper created in the constructor. Each helper scans the tables again on its
 * own, so activity counts and durations are computed more than once per report. Column lookups try
 * alternative column names in a fixed order, and a missing column yields empty or default results
 * rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using valdetor.Engine.Llm;
using valdetor.Engine.Model.Super;
using valdetor.Studio.ActionSteps.Insights;
using valdetor.SuperLogging;

namespace valdetor.Studio.ActionSteps.AIReports.ProcessAnalyst
{
    /// <summary>
    /// Generates an AI-powered Process Analyst report from process mining data
    /// </summary>
    public class ProcessAnalystReportGenerator
    {
        /// <summary>
        /// Builds the analysis context and the four system prompts, and parses each LLM reply;
        /// GenerateLlmAnalysisAsync is the only method that uses it.
        /// </summary>
        private readonly ProcessAnalystPrompts _prompts;

        public ProcessAnalystReportGenerator()
        {
            _prompts = new ProcessAnalystPrompts();
        }

        /// <summary>
        /// Generate a complete process analyst report
        /// </summary>
        public async Task<ProcessAnalystReportOutput> GenerateReportAsync(
            SuperLog eventLog,
            List<InsightsSectionResult> existingInsights,
            string datasetName,
            string projectName,
            string language,
            ILLMService llmService,
            CancellationToken cancellationToken)
        {
            // Created before the try block so it can be returned with Summary and Html set even
            // when PDF rendering fails.
            var output = new ProcessAnalystReportOutput();

            try
            {
                // Step 1: Extract process statistics
                var processStats = ExtractProcessStatistics(eventLog);
                Log.Information($"[ProcessAnalystReportGenerator] Extracted process stats: {processStats.TotalCases} cases, {processStats.TotalEvents} events");

                // Step 2: Extract analysis data from existing insights
                var bottleneckData = ExtractBottleneckData(eventLog, existingInsights);
                // Rework and variant data are always derived from the event log itself, while
                // conformance data comes only from the insight list, so a null list leaves
                // conformance at its defaults.
                var reworkData = ExtractReworkData(eventLog, existingInsights);
                var variantData = ExtractVariantData(eventLog);
                var conformanceData = ExtractConformanceData(existingInsights);

                // Step 3: Generate LLM analysis
                var llmAnalysis = await GenerateLlmAnalysisAsync(
                    processStats,
                    bottleneckData,
                    reworkData,
                    variantData,
                    conformanceData,
                    datasetName,
                    language,
                    llmService,
                    cancellationToken);

                // The summary below depends on the parsed improvements. TopImprovements takes the
                // first five in the order the parser returned them, and improvements without an
                // estimated saving count as 0 in the annual total.
                var improvements = llmAnalysis.Improvements;
                var executiveSummary = llmAnalysis.ExecutiveSummary;
                var automationOpportunities = llmAnalysis.AutomationOpportunities;
                var recommendedMetrics = llmAnalysis.RecommendedMetrics;

                // Step 4: Build summary
                output.Summary = new ProcessAnalystSummary
                {
                    TopImprovements = improvements.Take(5).ToList(),
                    EstimatedAnnualSavings = improvements.Sum(i => i.EstimatedSavings ?? 0),
                    EstimatedTimeSavingsHours = CalculateTimeSavings(improvements, processStats),
                    OverallAssessment = DetermineOverallAssessment(processStats, bottleneckData, reworkData)
                };

                // Step 5: Generate HTML report
                var htmlGenerator = new ProcessAnalystHtmlGenerator();
                // The same extracted data feeds the HTML, and this HTML string is the only input
                // to the PDF step.
                output.Html = htmlGenerator.GenerateHtml(
                    datasetName,
                    projectName,
                    processStats,
                    executiveSummary,
                    improvements,
                    bottleneckData,
                    reworkData,
                    variantData,
                    conformanceData,
                    automationOpportunities,
                    recommendedMetrics);

                // Step 6: Generate PDF
                try
                {
                    // Wrapped in its own try so a rendering failure leaves PdfBytes unset but
                    // still returns the HTML report.
                    output.PdfBytes = await InsightsHtmlReportGenerator.GeneratePdfAsync(output.Html);
                }
                catch (Exception pdfEx)
                {
                    Log.Warning($"[ProcessAnalystReportGenerator] PDF generation failed: {pdfEx.Message}");
                    // Continue even if PDF generation fails
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including an LLM request failure or cancellation, is logged
                // and rethrown unchanged, so callers get no partial output.
                Log.Error(ex, "[ProcessAnalystReportGenerator] Report generation failed");
                throw;
            }

            return output;
        }

        /// <summary>
        /// Extract overall process statistics from the event log
        /// </summary>
        private ProcessStatistics ExtractProcessStatistics(SuperLog eventLog)
        {
            // Case and event totals are raw row counts, so rows without usable activity or
            // timestamp values still count here.
            var stats = new ProcessStatistics
            {
                TotalCases = eventLog.CaseTable.RowCount,
                TotalEvents = eventLog.EventTable.RowCount
            };

            // A missing activity or variant list gives 0 rather than throwing.
            stats.TotalActivities = eventLog.ActivityInfoList?.GetList()?.Count ?? 0;
            stats.TotalVariants = eventLog.VariantInfoList?.GetVariantInfoList()?.Count() ?? 0;

            if (stats.TotalCases > 0)
            {
                // Guarded so an empty case table leaves the average at its default instead of
                // dividing by zero; for example, 1,200 events over 300 cases gives 4.0.
                stats.AverageEventsPerCase = (double)stats.TotalEvents / stats.TotalCases;
            }

            // Fills the median, average, min and max case-duration fields on the same stats object
            // in place.
            CalculateCaseDurations(eventLog, stats);

            // Build top activities from computed counts and durations
            var activityCounts = ComputeActivityCounts(eventLog);
            // Both dictionaries use case-insensitive keys taken from the same activity column, so
            // the TryGetValue below finds the duration for each counted activity.
            var activityDurations = ComputeActivityDurations(eventLog);
            var activityInfoList = eventLog.ActivityInfoList?.GetList() ?? new List<valdetor.Engine.Model.Super.SuperActivityInfo>();

            // The ten most frequent activities. Names are resolved to display names where an
            // activity-info entry matches case-insensitively, and otherwise the raw column value
            // is kept.
            stats.TopActivities = activityCounts
                .OrderByDescending(kvp => kvp.Value)
                .Take(10)
                .Select(kvp =>
                {
                    var actInfo = activityInfoList.FirstOrDefault(a =>
                        a.ActivityName?.Equals(kvp.Key, StringComparison.OrdinalIgnoreCase) == true);
                    // Activities with no qualifying gap to a following event get an average
                    // duration of zero.
                    activityDurations.TryGetValue(kvp.Key, out var durationStats);
                    return new ActivityStatistic
                    {
                        Name = actInfo?.DisplayName ?? kvp.Key,
                        Count = kvp.Value,
                        AverageDuration = durationStats?.AverageDuration ?? TimeSpan.Zero
                    };
                })
                .ToList();

            return stats;
        }

        /// <summary>
        /// Compute per-activity event counts directly from the EventTable.
        /// </summary>
        private Dictionary<string, int> ComputeActivityCounts(SuperLog eventLog)
        {
            // Case-insensitive keys merge spellings such as "Approve" and "approve" into one
            // entry, kept under the first casing seen.
            var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // Tries three column names in this order. The same lookup is repeated in
            // ComputeActivityDurations, so both methods read the same column.
            var activityColumn = eventLog.EventTable.GetColumnOrNull("Activity")
                              ?? eventLog.EventTable.GetColumnOrNull("_Activity")
                              ?? eventLog.EventTable.GetColumnOrNull("ActivityName");

            if (activityColumn == null)
            {
                // With no activity column, callers get an empty dictionary and their activity
                // lists stay empty.
                return counts;
            }

            for (int row = 0; row < eventLog.EventTable.RowCount; row++)
            {
                var value = activityColumn.GetValue(row);
                // Values are compared through ToString; null or empty values are skipped, so the
                // counts can total less than the event row count.
                var actName = value?.ToString();
                if (!string.IsNullOrEmpty(actName))
                {
                    if (counts.TryGetValue(actName, out int existing))
                    {
                        counts[actName] = existing + 1;
                    }
                    else
                    {
                        counts[actName] = 1;
                    }
                }
            }

            return counts;
        }

        /// <summary>
        /// Calculate per-activity durations (time between consecutive events)
        /// </summary>
        private Dictionary<string, ActivityDurationStats> ComputeActivityDurations(SuperLog eventLog)
        {
            // Keyed by activity name; each value collects the gaps from that activity to the next
            // event in the same case.
            var result = new Dictionary<string, ActivityDurationStats>(StringComparer.OrdinalIgnoreCase);

            var activityColumn = eventLog.EventTable.GetColumnOrNull("Activity")
                              ?? eventLog.EventTable.GetColumnOrNull("_Activity")
                              ?? eventLog.EventTable.GetColumnOrNull("ActivityName");
            // The timestamp and case-index columns use the same fallback order as
            // CalculateCaseDurations, so both methods group events the same way.
            var timestampColumn = eventLog.EventTable.GetColumnOrNull("_Timestamp")
                               ?? eventLog.EventTable.GetColumnOrNull("Timestamp")
                               ?? eventLog.EventTable.GetColumnOrNull("ActivityTime");
            var caseColumn = eventLog.EventTable.GetColumnOrNull("_CaseIndex")
                          ?? eventLog.EventTable.GetColumnOrNull("InternalCaseId");

            // All three columns are required; if any is missing, no durations are produced and
            // callers fall back to count-only data.
            if (activityColumn == null || timestampColumn == null || caseColumn == null)
            {
                return result;
            }

            // Group events by case, sorted by timestamp within each case
            var caseEvents = new Dictionary<int, List<(string activityName, DateTime timestamp, int row)>>();

            // The first pass groups rows per case; the ordering by time happens per case
            // afterwards.
            for (int row = 0; row < eventLog.EventTable.RowCount; row++)
            {
                var actName = activityColumn.GetValue(row)?.ToString() as string;
                var ts = timestampColumn.GetValue(row);
                var cIdxVal = caseColumn.GetValue(row);

                // A row is kept only if its timestamp is boxed as DateTime and its case index as
                // int; values of any other type are skipped without notice.
                if (string.IsNullOrEmpty(actName) || !(ts is DateTime timestamp) || !(cIdxVal is int caseIdx))
                {
                    continue;
                }

                if (!caseEvents.ContainsKey(caseIdx))
                {
                    caseEvents[caseIdx] = new List<(string, DateTime, int)>();
                }

                caseEvents[caseIdx].Add((actName, timestamp, row));
            }

            // For each case, calculate duration from each activity to the next
            foreach (var kvp in caseEvents)
            {
                // Rows are ordered by timestamp, and ties are broken by row position, so events
                // with equal timestamps keep their table order.
                var events = kvp.Value.OrderBy(e => e.timestamp).ThenBy(e => e.row).ToList();

                // Each gap is charged to the earlier activity, and the last event of a case gets
                // none. Example: A at 09:00, B at 09:30 and C at 11:00 give A 30 minutes and B 90
                // minutes, and C gets nothing from this case.
                for (int i = 0; i < events.Count - 1; i++)
                {
                    var current = events[i];
                    var next = events[i + 1];
                    var duration = next.timestamp - current.timestamp;

                    // Skip negative or unreasonably large durations (> 30 days)
                    if (duration.TotalSeconds > 0 && duration.TotalDays <= 30)
                    {
                        // Zero-length gaps from equal timestamps are excluded as well, so an
                        // activity appears in the result only if at least one of its gaps is
                        // positive and at most 30 days.
                        if (!result.ContainsKey(current.activityName))
                        {
                            result[current.activityName] = new ActivityDurationStats();
                        }

                        result[current.activityName].Durations.Add(duration);
                    }
                }
            }

            // Calculate averages
            foreach (var kvp in result)
            {
                // Each entry is created only when a duration is added, so every list reaching here
                // has at least one item.
                if (kvp.Value.Durations.Count > 0)
                {
                    var totalTicks = kvp.Value.Durations.Sum(d => d.Ticks);
                    // The mean is taken in ticks with integer division. Example: gaps of 30 and 90
                    // minutes average to 60 minutes; any sub-tick remainder is dropped.
                    kvp.Value.AverageDuration = TimeSpan.FromTicks(totalTicks / kvp.Value.Durations.Count);
                }
            }

            return result;
        }

        /// <summary>
        /// Compute per-variant case counts directly from the CaseTable's variant column
        /// </summary>
        private Dictionary<string, int> ComputeVariantCaseCounts(SuperLog eventLog)
        {
            // Counts cases per distinct variant value, case-insensitively, for ExtractVariantData.
            var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            // Tries three case-table column names in order; if none exists, the caller uses its
            // proportional fallback.
            var variantColumn = eventLog.CaseTable.GetColumnOrNull("Variant")
                             ?? eventLog.CaseTable.GetColumnOrNull("_Variant")
                             ?? eventLog.CaseTable.GetColumnOrNull("VariantFullString");

            if (variantColumn == null)
            {
                return counts;
            }

            for (int row = 0; row < eventLog.CaseTable.RowCount; row++)
            {
                var value = variantColumn.GetValue(row);
                // Variant values are compared as strings, and cases with an empty variant are left
                // out of the counts.
                var variant = value?.ToString();
                if (!string.IsNullOrEmpty(variant))
                {
                    if (counts.TryGetValue(variant, out int existing))
                    {
                        counts[variant] = existing + 1;
                    }
                    else
                    {
                        counts[variant] = 1;
                    }
                }
            }

            return counts;
        }

        /// <summary>
        /// Measures each case as the span from its earliest to its latest event, in hours, and
        /// writes the median, average, min and max. If a column is missing or no row has usable
        /// types, the fields keep their previous values, and any exception is logged as a warning
        /// and swallowed.
        /// </summary>
        private void CalculateCaseDurations(SuperLog eventLog, ProcessStatistics stats)
        {
            try
            {
                var durations = new List<double>();

                // Get the case index and timestamp columns
                var timestampColumn = eventLog.EventTable.GetColumnOrNull("_Timestamp")
                                   ?? eventLog.EventTable.GetColumnOrNull("Timestamp")
                                   ?? eventLog.EventTable.GetColumnOrNull("ActivityTime");

                var caseColumn = eventLog.EventTable.GetColumnOrNull("_CaseIndex")
                              ?? eventLog.EventTable.GetColumnOrNull("InternalCaseId");

                if (timestampColumn != null && caseColumn != null)
                {
                    // Group events by case and calculate duration for each case
                    var caseTimestamps = new Dictionary<int, (DateTime min, DateTime max)>();

                    for (int row = 0; row < eventLog.EventTable.RowCount; row++)
                    {
                        var ts = timestampColumn.GetValue(row);
                        var caseIdx = caseColumn.GetValue(row);

                        if (ts is DateTime timestamp && caseIdx is int idx)
                        {
                            // The first event seen for a case seeds both ends of its range; later
                            // events only widen it.
                            if (!caseTimestamps.TryGetValue(idx, out var range))
                            {
                                caseTimestamps[idx] = (timestamp, timestamp);
                            }
                            else
                            {
                                caseTimestamps[idx] = (
                                    timestamp < range.min ? timestamp : range.min,
                                    timestamp > range.max ? timestamp : range.max
                                );
                            }
                        }
                    }

                    foreach (var kvp in caseTimestamps)
                    {
                        // Because max is never below min, each case passes this check.
                        // Single-event cases contribute 0 hours, which pulls the minimum, median
                        // and average down.
                        var duration = (kvp.Value.max - kvp.Value.min).TotalHours;
                        if (duration >= 0)
                        {
                            durations.Add(duration);
                        }
                    }

                    if (durations.Count > 0)
                    {
                        durations.Sort();
                        // For an even count this takes the upper of the two middle values, not
                        // their mean: spans of 1, 2, 3 and 4 hours give a median of 3.
                        stats.MedianCaseDurationHours = durations[durations.Count / 2];
                        stats.AverageCaseDurationHours = durations.Average();
                        stats.MinCaseDurationHours = durations.Min();
                        stats.MaxCaseDurationHours = durations.Max();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"[ProcessAnalystReportGenerator] Error calculating case durations: {ex.Message}");
            }
        }

        /// <summary>
        /// If a completed bottleneck section has any successful block, only the flag is set: no
        /// entries are read from that section and the event-table derivation below is skipped.
        /// Otherwise up to five activities are listed, ranked by average gap length, or by
        /// frequency when no gaps exist.
        /// </summary>
        private BottleneckData ExtractBottleneckData(SuperLog eventLog, List<InsightsSectionResult> existingInsights)
        {
            var bottleneckData = new BottleneckData();

            // Try to extract from existing insights first
            if (existingInsights != null)
            {
                // Only the first completed section of the bottleneck type is considered.
                var bottleneckSection = existingInsights.FirstOrDefault(s =>
                    s.SectionType == InsightsSectionType.BottleneckAnalysis &&
                    s.Status == InsightsSectionStatus.Complete);

                if (bottleneckSection != null)
                {
                    bottleneckData.HasBottleneckData = bottleneckSection.NotebookResults
                        .Any(n => n.BlockResults.Any(b => b.Success));
                }
            }

            // Derive activity data from EventTable directly when no insight data is available
            if (!bottleneckData.HasBottleneckData)
            {
                // Compute per-activity event counts from EventTable
                var activityCounts = ComputeActivityCounts(eventLog);

                // Calculate per-activity durations from timestamp columns
                var activityDurations = ComputeActivityDurations(eventLog);

                // Build top activities using computed data (prefer duration data over counts)
                var allActivityInfos = eventLog.ActivityInfoList?.GetList() ?? new List<valdetor.Engine.Model.Super.SuperActivityInfo>();
                // Ranks activities by average time until the next event, using only positive
                // averages, and keeps the five longest.
                var topByDuration = activityDurations
                    .Where(ad => ad.Value.AverageDuration > TimeSpan.Zero)
                    .OrderByDescending(ad => ad.Value.AverageDuration)
                    .Take(5)
                    .ToList();

                if (topByDuration.Count > 0)
                {
                    foreach (var ad in topByDuration)
                    {
                        var actInfo = allActivityInfos.FirstOrDefault(a =>
                            a.ActivityName?.Equals(ad.Key, StringComparison.OrdinalIgnoreCase) == true);
                        var count = 0;
                        // Defaults to 0 if the activity is absent from the counts.
                        activityCounts.TryGetValue(ad.Key, out count);
                        // Impact is occurrences per case times log10(hours + 1). Example: 200
                        // occurrences over 100 cases with a 9-hour average gives 2 × log10(10) =
                        // 2.0. Math.Max keeps an empty case table from dividing by zero.
                        bottleneckData.Bottlenecks.Add(new BottleneckInfo
                        {
                            ActivityName = actInfo?.DisplayName ?? ad.Key,
                            AverageWaitTime = ad.Value.AverageDuration,
                            OccurrenceCount = count,
                            ImpactScore = (double)count / Math.Max(1, eventLog.CaseTable.RowCount) *
                                         (ad.Value.AverageDuration.TotalHours > 0
                                             ? Math.Log10(ad.Value.AverageDuration.TotalHours + 1)
                                             : 0.1)
                        });
                    }
                }
                else
                {
                    // Fall back to activity counts only
                    var topByCount = activityCounts
                        .OrderByDescending(kvp => kvp.Value)
                        .Take(5)
                        .ToList();

                    // Without duration data, impact is just occurrences per case and the wait time
                    // is zero; for example, 150 occurrences over 100 cases gives 1.5.
                    foreach (var kvp in topByCount)
                    {
                        var actInfo = allActivityInfos.FirstOrDefault(a =>
                            a.ActivityName?.Equals(kvp.Key, StringComparison.OrdinalIgnoreCase) == true);
                        bottleneckData.Bottlenecks.Add(new BottleneckInfo
                        {
                            ActivityName = actInfo?.DisplayName ?? kvp.Key,
                            AverageWaitTime = TimeSpan.Zero,
                            OccurrenceCount = kvp.Value,
                            ImpactScore = (double)kvp.Value / Math.Max(1, eventLog.CaseTable.RowCount)
                        });
                    }
                }

                // The flag then reflects only whether this derivation produced entries.
                bottleneckData.HasBottleneckData = bottleneckData.Bottlenecks.Count > 0;
            }

            return bottleneckData;
        }

        /// <summary>
        /// Flags rework for any activity whose total occurrences exceed 1.1 times the case count.
        /// This measure is per log, not per case: an activity occurring exactly twice in every case
        /// gets a rate of 1.0.
        /// </summary>
        private ReworkData ExtractReworkData(SuperLog eventLog, List<InsightsSectionResult> existingInsights)
        {
            var reworkData = new ReworkData();

            // Try to extract from existing insights
            if (existingInsights != null)
            {
                // A section matches by a name containing "Rework" or "Loop", case-insensitively,
                // and the first match is the one checked for completion.
                var reworkSection = existingInsights.FirstOrDefault(s =>
                    s.SectionName?.Contains("Rework", StringComparison.OrdinalIgnoreCase) == true ||
                    s.SectionName?.Contains("Loop", StringComparison.OrdinalIgnoreCase) == true);

                if (reworkSection != null && reworkSection.Status == InsightsSectionStatus.Complete)
                {
                    reworkData.HasReworkData = true;
                }
            }

            // Calculate rework from repeated activities
            var activityCounts = ComputeActivityCounts(eventLog);

            var allActivityInfos = eventLog.ActivityInfoList?.GetList() ?? new List<valdetor.Engine.Model.Super.SuperActivityInfo>();

            foreach (var kvp in activityCounts)
            {
                var activityName = kvp.Key;
                var totalOccurrences = kvp.Value;

                // Heuristic: if an activity occurs more than 1.1x the number of cases, there's likely rework
                if (totalOccurrences > eventLog.CaseTable.RowCount * 1.1)
                {
                    // Rate is occurrences per case minus one. Example: 130 occurrences over 100
                    // cases passes the 110 gate and gives 0.3.
                    var reworkRate = (double)totalOccurrences / eventLog.CaseTable.RowCount - 1;
                    if (reworkRate > 0.05) // 5% threshold
                    {
                        var actInfo = allActivityInfos.FirstOrDefault(a =>
                            a.ActivityName?.Equals(activityName, StringComparison.OrdinalIgnoreCase) == true);

                        // AverageRepeats is the occurrences per case, which is the rework rate
                        // plus one (1.3 in the example above).
                        reworkData.ReworkActivities.Add(new ReworkInfo
                        {
                            ActivityName = actInfo?.DisplayName ?? activityName,
                            ReworkRate = reworkRate,
                            TotalOccurrences = totalOccurrences,
                            AverageRepeats = (double)totalOccurrences / eventLog.CaseTable.RowCount
                        });
                    }
                }
            }

            // Reassigned from the computed list, so the final flag depends only on the event-table
            // heuristic and not on the section check above.
            reworkData.HasReworkData = reworkData.ReworkActivities.Count > 0;
            // This is the unweighted mean of the per-activity rates, and it is 0 when the list is
            // empty. Example: rates of 0.3 and 0.1 give 0.2, whatever the activity frequencies.
            reworkData.OverallReworkRate = reworkData.ReworkActivities.Sum(r => r.ReworkRate) /
                                          Math.Max(1, reworkData.ReworkActivities.Count);

            return reworkData;
        }

        /// <summary>
        /// Fills the concentration and happy-path figures only when the log has a non-empty variant
        /// list. Otherwise HasVariantData stays false and every figure keeps its default.
        /// </summary>
        private VariantData ExtractVariantData(SuperLog eventLog)
        {
            var variantData = new VariantData();

            var variants = eventLog.VariantInfoList?.GetVariantInfoList()?.ToList();

            if (variants != null && variants.Count > 0)
            {
                variantData.TotalVariants = variants.Count;
                variantData.TotalCases = eventLog.CaseTable.RowCount;

                // Try to compute case counts directly from CaseTable for accuracy
                var variantCaseCounts = ComputeVariantCaseCounts(eventLog);

                // Counts from the case table are preferred; when the variant column is missing or
                // empty, proportions are assumed from the variant count alone.
                if (variantCaseCounts.Count > 0)
                {
                    // Sort by actual case count descending
                    var sortedVariants = variantCaseCounts.OrderByDescending(v => v.Value).ToList();
                    var totalVariantCases = sortedVariants.Sum(v => v.Value);

                    // Take returns every item when there are fewer than requested. Example: counts
                    // of 50, 30, 10, 5, 3 and 2 give a top-5 share of 98/100 = 0.98 and a top-10
                    // share of 1.0.
                    var top5Cases = sortedVariants.Take(5).Sum(v => v.Value);
                    var top10Cases = sortedVariants.Take(10).Sum(v => v.Value);

                    variantData.Top5Concentration = totalVariantCases > 0
                        ? (double)top5Cases / totalVariantCases
                        : 0;
                    variantData.Top10Concentration = totalVariantCases > 0
                        ? (double)top10Cases / totalVariantCases
                        : 0;

                    // The happy path here is the variant with the most cases; its share of the
                    // counted cases becomes HappyPathPercentage.
                    var heaviestVariant = sortedVariants.FirstOrDefault();
                    if (!string.IsNullOrEmpty(heaviestVariant.Key))
                    {
                        variantData.HappyPathPercentage = totalVariantCases > 0
                            ? (double)heaviestVariant.Value / totalVariantCases
                            : 0;

                        // Steps are counted by splitting the variant string on '|' and ignoring
                        // empty pieces; for example, "A|B||C" gives 3.
                        var stepCount = heaviestVariant.Key.Split('|', StringSplitOptions.RemoveEmptyEntries).Length;
                        variantData.HappyPathSteps = stepCount;
                    }
                }
                else
                {
                    // Fallback: use variant list proportions
                    var heaviestVariant = variants.FirstOrDefault();
                    // This fallback assumes every variant has an equal share. With 20 variants it
                    // gives a top-5 share of 0.25, a top-10 share of 0.5 and a happy-path share of
                    // 0.05, and the step count is taken from the first variant in the list.
                    if (heaviestVariant != null)
                    {
                        variantData.Top5Concentration = Math.Min(1.0, 5.0 / Math.Max(1, variantData.TotalVariants));
                        variantData.Top10Concentration = Math.Min(1.0, 10.0 / Math.Max(1, variantData.TotalVariants));
                        variantData.HappyPathPercentage = 1.0 / Math.Max(1, variantData.TotalVariants);

                        if (!string.IsNullOrEmpty(heaviestVariant.VariantFullString))
                        {
                            var stepCount = heaviestVariant.VariantFullString.Split('|', StringSplitOptions.RemoveEmptyEntries).Length;
                            variantData.HappyPathSteps = stepCount;
                        }
                    }
                }

                // Set whenever a variant list exists, even if only the proportional fallback ran.
                variantData.HasVariantData = true;
            }

            return variantData;
        }

        /// <summary>
        /// Reads a conformance rate and violation labels from the first completed
        /// conformance-checking section; with no such section, every field stays at its default.
        /// </summary>
        private ConformanceData ExtractConformanceData(List<InsightsSectionResult> existingInsights)
        {
            var conformanceData = new ConformanceData();

            if (existingInsights != null)
            {
                var conformanceSection = existingInsights.FirstOrDefault(s =>
                    s.SectionType == InsightsSectionType.ConformanceChecking &&
                    s.Status == InsightsSectionStatus.Complete);

                if (conformanceSection != null)
                {
                    // Set as soon as the section is found, even if no block yields a rate or a
                    // violation type.
                    conformanceData.HasConformanceData = true;

                    // Extract conformance metrics from the notebook results
                    foreach (var notebook in conformanceSection.NotebookResults)
                    {
                        foreach (var block in notebook.BlockResults.Where(b => b.Success))
                        {
                            // Look for conformance rate in single values
                            if (block.SingleValue != null)
                            {
                                // Every successful block with a parsable single value overwrites
                                // the rate, so the last one wins. The value is formatted and
                                // parsed with the current culture.
                                var valueStr = block.SingleValue.ToString();
                                if (!string.IsNullOrEmpty(valueStr) && double.TryParse(valueStr, out var rate))
                                {
                                    // If the value is a percentage (e.g., 93.5), convert to decimal
                                    conformanceData.ConformanceRate = rate > 1 ? rate / 100.0 : rate;
                                }
                            }

                            // Look for violation types in block titles
                            if (!string.IsNullOrEmpty(block.Title))
                            {
                                // Titles are lower-cased and checked by substring against a fixed
                                // keyword list, so one title can add several violation types.
                                var title = block.Title.ToLowerInvariant();
                                var violationKeywords = new[]
                                {
                                    "missing activity", "skipped step", "wrong sequence", "out of order",
                                    "unauthorized", "segregation of duties", "sod violation",
                                    "duplicate activity", "repeated step", "loop detected"
                                };

                                foreach (var keyword in violationKeywords)
                                {
                                    if (title.Contains(keyword))
                                    {
                                        // The keyword is converted to title case with the current
                                        // culture's text rules before it is stored as the
                                        // violation type.
                                        var violationType = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(keyword.Replace("sod", "SoD"));
                                        // Prevents the same type from being added twice when
                                        // several blocks match the same keyword.
                                        if (!conformanceData.ViolationTypes.Contains(violationType))
                                        {
                                            conformanceData.ViolationTypes.Add(violationType);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return conformanceData;
        }

        /// <summary>
        /// Builds one context string and sends it as the user message with four different system
        /// prompts. The calls are awaited one after another, so total latency is their sum, and any
        /// failure or cancellation ends the whole report.
        /// </summary>
        private async Task<LlmAnalysisResult> GenerateLlmAnalysisAsync(
            ProcessStatistics processStats,
            BottleneckData bottleneckData,
            ReworkData reworkData,
            VariantData variantData,
            ConformanceData conformanceData,
            string datasetName,
            string language,
            ILLMService llmService,
            CancellationToken cancellationToken)
        {
            var analysisContext = _prompts.BuildAnalysisContext(
                processStats, bottleneckData, reworkData, variantData, conformanceData, datasetName);

            // Generate executive summary
            var executiveSummaryPrompt = _prompts.GetExecutiveSummarySystemPrompt(language);
            var executiveSummaryResponse = await SendLlmRequest(llmService, executiveSummaryPrompt, analysisContext, cancellationToken);

            // Generate improvements
            var improvementsPrompt = _prompts.GetImprovementsSystemPrompt(language);
            var improvementsResponse = await SendLlmRequest(llmService, improvementsPrompt, analysisContext, cancellationToken);

            // Generate automation opportunities
            var automationPrompt = _prompts.GetAutomationSystemPrompt(language);
            var automationResponse = await SendLlmRequest(llmService, automationPrompt, analysisContext, cancellationToken);

            // Generate recommended metrics
            var metricsPrompt = _prompts.GetMetricsSystemPrompt(language);
            var metricsResponse = await SendLlmRequest(llmService, metricsPrompt, analysisContext, cancellationToken);

            // Each raw reply is parsed by the matching method on the prompt helper.
            return new LlmAnalysisResult
            {
                ExecutiveSummary = _prompts.ParseExecutiveSummary(executiveSummaryResponse),
                Improvements = _prompts.ParseImprovements(improvementsResponse),
                AutomationOpportunities = _prompts.ParseAutomationOpportunities(automationResponse),
                RecommendedMetrics = _prompts.ParseRecommendedMetrics(metricsResponse)
            };
        }

        /// <summary>
        /// Sends a two-message conversation, system prompt first and then the user content, and
        /// returns only the reply text.
        /// </summary>
        private async Task<string> SendLlmRequest(
            ILLMService llmService,
            string systemPrompt,
            string userContent,
            CancellationToken cancellationToken)
        {
            var request = new valdetor.Engine.Llm.Models.LLMRequest
            {
                Messages = new List<valdetor.Engine.Llm.Models.LLMMessage>
                {
                    new valdetor.Engine.Llm.Models.LLMMessage
                    {
                        Role = valdetor.Engine.Llm.Models.LLMMessageRole.System,
                        Content = systemPrompt
                    },
                    new valdetor.Engine.Llm.Models.LLMMessage
                    {
                        Role = valdetor.Engine.Llm.Models.LLMMessageRole.User,
                        Content = userContent
                    }
                }
            };

            // The cancellation token is passed to each request, so cancelling stops the sequence
            // at the current call.
            var response = await llmService.SendAsync(request, cancellationToken);
            return response.Content;
        }

        /// <summary>
        /// Each improvement adds the average case duration times an impact multiplier times the
        /// case count, with no cap on the total. Example: a 10-hour average over 1,000 cases with
        /// one "High" and one "Low" improvement gives 1,500 + 300 = 1,800 hours.
        /// </summary>
        private decimal CalculateTimeSavings(List<ProcessImprovement> improvements, ProcessStatistics stats)
        {
            // Estimate time savings based on improvements
            decimal totalHoursSaved = 0;

            foreach (var improvement in improvements)
            {
                // Estimate based on impact level and process metrics
                var impactMultiplier = improvement.ImpactLevel switch
                {
                    "High" => 0.15m,
                    "Medium" => 0.08m,
                    "Low" => 0.03m,
                    _ => 0.05m
                };

                // Impact levels are matched exactly and case-sensitively, and any other value,
                // null included, uses 0.05. When durations were not computed, the average stays at
                // its default and adds nothing.
                totalHoursSaved += (decimal)stats.AverageCaseDurationHours * impactMultiplier * stats.TotalCases;
            }

            return totalHoursSaved;
        }

        /// <summary>
        /// Scores up to six points from three checks, each worth 2 above its higher threshold or 1
        /// above its lower one. Example: 100 cases with 40 variants (+1), five bottlenecks (+2) and
        /// a rework rate of 0.1 (+1) total 4, which is Critical.
        /// </summary>
        private string DetermineOverallAssessment(
            ProcessStatistics stats,
            BottleneckData bottleneckData,
            ReworkData reworkData)
        {
            var issues = 0;

            // Determine based on issues found
            if (stats.TotalVariants > stats.TotalCases * 0.5) issues += 2;
            else if (stats.TotalVariants > stats.TotalCases * 0.3) issues += 1;

            if (bottleneckData.Bottlenecks.Count > 3) issues += 2;
            else if (bottleneckData.Bottlenecks.Count > 1) issues += 1;

            if (reworkData.OverallReworkRate > 0.15) issues += 2;
            else if (reworkData.OverallReworkRate > 0.08) issues += 1;

            // All comparisons above are strict, so a value exactly at a threshold scores nothing
            // for that tier.
            if (issues >= 4) return "Critical - Significant process issues requiring immediate attention";
            if (issues >= 2) return "Needs Attention - Several areas for improvement identified";
            return "Good - Process is performing reasonably well with minor optimization opportunities";
        }

        /// <summary>
        /// Internal class to track per-activity duration statistics
        /// </summary>
        private class ActivityDurationStats
        {
            /// <summary>
            /// Filled by ComputeActivityDurations with each positive gap of at most 30 days that
            /// follows this activity.
            /// </summary>
            public List<TimeSpan> Durations { get; } = new List<TimeSpan>();
            /// <summary>
            /// Stays zero until the averaging pass in ComputeActivityDurations sets it.
            /// </summary>
            public TimeSpan AverageDuration { get; set; } = TimeSpan.Zero;
        }
    }
}
