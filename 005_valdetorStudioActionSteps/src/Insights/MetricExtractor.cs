/*
 * Turns notebook calculator results into ExtractedMetric values, one per MetricSpec of a section.
 * ExtractMetrics walks the spec's metrics in order and sends each through
 * ExtractSingleMetricInternal. That method first tries a hand-written derived calculation keyed by
 * metric ID. If that gives nothing, it finds a calculator block by operator name and title, then
 * passes it to a reader chosen by the block's operator, and last falls back to a generic
 * SingleValue or table read. Derived calculations take case counts and the dataset timespan from a
 * shared context set through SetSharedContext, falling back to the section's Data Information
 * block, and one of them reads values extracted earlier in the same section. Raw values are paired
 * with display strings built by the Format helpers, and when UseFallbackExamples is on, a metric
 * that cannot be found is replaced by its spec's example.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using valdetor.Engine.Actions;
using Serilog;

namespace valdetor.Studio.ActionSteps.Insights
{
    /// <summary>
    /// Extracts metric values from valdetor notebook calculator results.
    /// Maps MetricSpec definitions to actual calculator outputs.
    /// </summary>
    public class MetricExtractor
    {
        #region Data Information Metric Mapping

        /// <summary>
        /// Mapping from our metric IDs to the actual row names in Data Information calculator output.
        /// </summary>
        private static readonly Dictionary<string, string[]> DataInfoMetricMapping = new Dictionary<string, string[]>
        {
            // Section 2: Dataset Shape
            { "total_event_count", new[] { "Total Activity Count", "Total Event Count", "Event Count" } },
            { "total_case_count", new[] { "Total Case Count", "Case Count", "Cases" } },
            { "unique_activity_count", new[] { "Activities", "Activity Count", "Unique Activities" } },
            { "date_range_start", new[] { "Start Dataset Time", "Start Time", "Min Timestamp" } },
            { "date_range_end", new[] { "End Dataset Time", "End Time", "Max Timestamp" } },
            { "data_span_days", new[] { "Dataset Timespan", "Data Span", "Timespan" } },
            { "events_per_case_average", new[] { "Average activities per case", "Average Events per Case", "Avg Events Per Case" } },
            { "case_columns", new[] { "Case Columns", "Case Attributes" } },
            { "activity_columns", new[] { "Activity Columns", "Activity Attributes" } },

            // Section 3: Data Quality (from Data Information)
            { "duplicate_events_count", new[] { "Duplicate Events", "DuplicateEventCount" } },
            { "duplicate_events_percentage", new[] { "Duplicate Percentage", "DuplicatePercentage" } },
            { "cases_with_duplicates", new[] { "Cases with Duplicates", "CasesWithDuplicates" } },
            { "future_timestamp_count", new[] { "Future Timestamps", "FutureTimestampCount" } },
            { "default_timestamp_count", new[] { "Default Timestamps", "DefaultTimestampCount" } },
            { "same_timestamp_case_count", new[] { "Cases with Same-Timestamp Events", "SameTimestampCaseCount" } },
            { "unique_timestamp_count", new[] { "Unique Timestamps", "UniqueTimestampCount" } },

            // Section 5: Executive Summary
            { "total_events", new[] { "Total Activity Count", "Total Event Count", "Event Count" } },
            { "total_cases", new[] { "Total Case Count", "Case Count", "Cases" } },
            { "unique_activities", new[] { "Activities", "Activity Count", "Unique Activities" } },
            { "total_activities", new[] { "Activities", "Activity Count", "Unique Activities" } },
            { "average_path_length", new[] { "Average activities per case", "Average Events per Case", "Avg Events Per Case" } },
            { "avg_case_duration", new[] { "Average Case Time", "Avg Case Duration", "Mean Duration" } },
            { "min_case_duration", new[] { "Min Case Time", "Minimum Case Time" } },
            { "max_case_duration", new[] { "Max Case Time", "Maximum Case Time" } },
            { "median_case_duration", new[] { "Median Case Time", "Median Duration" } },
            { "dataset_timespan", new[] { "Dataset Timespan", "Data Span", "Timespan" } },
            { "start_date", new[] { "Start Dataset Time", "Start Time", "Min Timestamp" } },
            { "end_date", new[] { "End Dataset Time", "End Time", "Max Timestamp" } },
            { "events_per_case_avg", new[] { "Average activities per case", "Average Events per Case", "Avg Events Per Case" } },
            { "case_attributes_count", new[] { "Case Columns", "Case Attributes" } },
        };

        #endregion

        #region Shared Context

        /// <summary>
        /// Shared context for derived metrics - populated from Dataset Information.
        /// </summary>
        private Dictionary<string, object> _sharedContext = new Dictionary<string, object>();

        /// <summary>
        /// Values extracted so far for the section currently being processed.
        /// </summary>
        private Dictionary<string, object> _currentSectionValues = new Dictionary<string, object>();

        /// <summary>
        /// When true, metrics that cannot be extracted will fall back to example values.
        /// Useful for testing narrative generation without needing real notebook data.
        /// </summary>
        public bool UseFallbackExamples { get; set; } = false;

        /// <summary>
        /// Sets the shared context directly from a pre-built dictionary.
        /// This allows external code to pass context without relying on search.
        /// </summary>
        public void SetSharedContext(Dictionary<string, object> context)
        {
            // A null argument becomes an empty dictionary, so the later TryGetValue lookups in
            // GetTotalCases and GetDataSpanDays need no null check. The reference is stored, not
            // copied, so entries the caller adds to the same dictionary afterwards are seen here
            // too.
            _sharedContext = context ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// Builds shared context from Basic Statistics results.
        /// Call this first before extracting metrics.
        /// </summary>
        public Dictionary<string, object> BuildSharedContext(InsightsSectionResult basicStatsResult)
        {
            // The dictionary is only returned and never stored in _sharedContext. A caller has to
            // hand it to SetSharedContext before GetTotalCases and GetDataSpanDays can find
            // total_cases and dataset_timespan_seconds there.
            var context = new Dictionary<string, object>();

            // Find the Dataset Information block
            foreach (var notebookResult in basicStatsResult.NotebookResults)
            {
                foreach (var blockResult in notebookResult.BlockResults)
                {
                    // The operator name is compared ignoring case, so any casing of
                    // CalculatorDataInformation matches.
                    if (blockResult.OperatorName?.Equals("CalculatorDataInformation", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        // A Data Information block without TableData adds nothing, but it still
                        // ends the scan of its notebook through the break below.
                        if (blockResult.TableData != null)
                        {
                            // Extract key values for derived metrics
                            if (blockResult.TableData.TryGetValue("Total Case Count", out var caseCount))
                                context["total_cases"] = caseCount;

                            // The raw Dataset Timespan value is stored unchanged; GetDataSpanDays
                            // later treats it as seconds and divides by 86400.
                            if (blockResult.TableData.TryGetValue("Dataset Timespan", out var timespan))
                                context["dataset_timespan_seconds"] = timespan;

                            if (blockResult.TableData.TryGetValue("Activities", out var activities))
                                context["total_activities"] = activities;

                            if (blockResult.TableData.TryGetValue("Average activities per case", out var avgActivities))
                                context["avg_activities_per_case"] = avgActivities;
                        }
                        // This break only leaves the inner block loop, so the outer loop goes on
                        // to the next notebook. A Data Information block there is read too, and
                        // its values overwrite keys already set.
                        break;
                    }
                }
            }

            // If no Data Information block exists the result is empty, and the derived metrics
            // then fall back to searching the section result itself.
            return context;
        }

        #endregion

        /// <summary>
        /// Extracts all metrics for a section based on its specification.
        /// </summary>
        public List<ExtractedMetric> ExtractMetrics(
            InsightsSectionSpec spec,
            InsightsSectionResult sectionResult)
        {
            var results = new List<ExtractedMetric>();
            // Clearing first means chained lookups see only values from this call, so
            // total_resources can never pick up a resource_workload value left over from a section
            // processed earlier.
            _currentSectionValues.Clear();

            // Order matters for chaining: ExtractTotalResources finds resource_workload in the
            // per-section values only if that metric comes earlier in spec.Metrics.
            foreach (var metricSpec in spec.Metrics)
            {
                var extracted = ExtractSingleMetric(metricSpec, sectionResult);
                results.Add(extracted);

                // Store extracted value for use by subsequent derived metrics
                // This enables chained extraction where derived metrics can reference
                // values from other derived metrics that have already been extracted
                if (extracted.IsAvailable && extracted.Value != null)
                {
                    // Unavailable results and null values are not stored, so a chained reader then
                    // falls back to its own block search; a repeated metric ID overwrites the
                    // earlier value.
                    _currentSectionValues[extracted.MetricId] = extracted.Value;
                }
            }

            // One ExtractedMetric is returned per spec entry, in spec order, including the
            // unavailable ones.
            return results;
        }

        /// <summary>
        /// Extracts a single metric from the notebook results.
        /// Uses fallback example if extraction fails and UseFallbackExamples is true.
        /// </summary>
        private ExtractedMetric ExtractSingleMetric(MetricSpec spec, InsightsSectionResult result)
        {
            // Real extraction always runs first; the example is only a substitute for a result
            // that is not available, never a default.
            var extracted = ExtractSingleMetricInternal(spec, result);

            // If extraction failed and fallback is enabled, use the example value
            if (!extracted.IsAvailable && UseFallbackExamples && spec.Example != null)
            {
                // The log keeps the reason real extraction failed, which is otherwise lost once
                // the example replaces the result.
                Log.Debug("[MetricExtractor] Using fallback example for metric {MetricId}: {Reason}",
                    spec.Id, extracted.UnavailableReason);
                // An example is used only when the spec supplies one; otherwise the unavailable
                // result and its reason are returned unchanged.
                return ExtractedMetric.CreateFromExample(spec);
            }

            return extracted;
        }

        /// <summary>
        /// Internal extraction logic without fallback.
        /// </summary>
        private ExtractedMetric ExtractSingleMetricInternal(MetricSpec spec, InsightsSectionResult result)
        {
            // Handle metrics that need new calculators
            if (spec.Source.NeedsNewCalculator)
            {
                // This check comes before everything else, including derived calculations, so such
                // a metric stays unavailable even when usable data is present.
                return ExtractedMetric.CreateUnavailable(spec, "Requires new calculator to be implemented");
            }

            // Handle derived metrics that calculate from shared context
            var derivedValue = TryExtractDerivedMetric(spec, result);
            // A derived handler returns null when its inputs are missing; the metric then
            // continues down the normal block path below, using spec.Source.Calculator and
            // BlockReference.
            if (derivedValue != null)
            {
                return derivedValue;
            }

            // Find the matching calculator block
            var block = FindMatchingBlock(spec.Source.Calculator, spec.Source.BlockReference, result);
            // NeedsExtraction only changes the reason text; both branches return an unavailable
            // metric.
            if (block == null)
            {
                if (spec.Source.NeedsExtraction)
                {
                    return ExtractedMetric.CreateUnavailable(spec, "Extraction logic not yet implemented");
                }
                return ExtractedMetric.CreateUnavailable(spec, "Calculator block not found in results");
            }

            // A failed block is reported with its error message, or "Unknown error", and its data
            // is never read, even if some rows are present.
            if (!block.Success)
            {
                return ExtractedMetric.CreateUnavailable(spec, $"Block execution failed: {block.ErrorMessage ?? "Unknown error"}");
            }

            // Guid.Empty here means the block was not found in any notebook. The
            // calculator-specific readers look the ID up again for themselves.
            var notebookId = FindNotebookIdForBlock(block.BlockId, result);

            // Try to extract based on calculator type
            var extractedByType = TryExtractByCalculatorType(spec, block, result);
            // A non-null result from the calculator-specific reader wins outright; null means that
            // reader had no rule for this metric ID or lacked the data it needs.
            if (extractedByType != null)
            {
                return extractedByType;
            }

            // Fall back to simple value extraction
            var (value, formattedValue) = ExtractAndFormatValue(spec, block);

            // The generic read gives null when the block has no usable TableData entry, no
            // SingleValue and, for table metrics, no tables.
            if (value == null && spec.Source.NeedsExtraction)
            {
                return ExtractedMetric.CreateUnavailable(spec, "Extraction logic not yet implemented");
            }

            if (value == null)
            {
                return ExtractedMetric.CreateUnavailable(spec, "No value available from calculator");
            }

            // formattedValue is null when ExtractAndFormatValue took the Data Information
            // TableData path, so formatting is done here from the spec's DataType and
            // DisplayFormat.
            return ExtractedMetric.CreateAvailable(
                spec,
                value,
                formattedValue ?? FormatValue(value, spec.DataType, spec.DisplayFormat),
                block.BlockId,
                notebookId,
                block.Title);
        }

        /// <summary>
        /// Tries to extract a metric using calculator-specific logic.
        /// </summary>
        private ExtractedMetric TryExtractByCalculatorType(MetricSpec spec, InsightsBlockResult block, InsightsSectionResult result)
        {
            // Each reader below gets the containing notebook's ID so its result can point back to
            // the source block.
            var notebookId = FindNotebookIdForBlock(block.BlockId, result);

            // The operator name is lower-cased before matching, so casing in OperatorName does not
            // matter; a null OperatorName matches no case and falls to default.
            switch (block.OperatorName?.ToLowerInvariant())
            {
                case "calculatordatainformation":
                    return ExtractFromDataInformation(spec, block, notebookId);

                case "calculatorpivotonerow":
                    return ExtractFromPivotOneRow(spec, block, notebookId);

                case "calculatorhistogram":
                    return ExtractFromHistogram(spec, block, notebookId);

                case "calculatorrate":
                    return ExtractFromRate(spec, block, notebookId);

                case "calculatordecisiontree":
                    return ExtractFromDecisionTree(spec, block, notebookId);

                case "calculatorpairperformance":
                    return ExtractFromPairPerformance(spec, block, notebookId);

                case "calculatorvalueovertime":
                    return ExtractFromValueOverTime(spec, block, notebookId);

                case "calculatorreworkgeneric":
                    return ExtractFromReworkGeneric(spec, block, notebookId);

                case "calculatorduplicateevents":
                    return ExtractFromDuplicateEvents(spec, block, notebookId);

                case "calculatortimestampquality":
                    return ExtractFromTimestampQuality(spec, block, notebookId);

                // Operators without a dedicated reader give null, leaving
                // ExtractSingleMetricInternal to try the generic SingleValue and table extraction.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Tries to extract derived metrics that are calculated from shared context or other metrics.
        /// </summary>
        private ExtractedMetric TryExtractDerivedMetric(MetricSpec spec, InsightsSectionResult result)
        {
            // Derived metrics are calculated from existing data
            switch (spec.Id)
            {
                // Section 2 Derived Metrics
                case "throughput_per_day":
                    // Dispatch is by exact, case-sensitive metric ID. A handler that returns null
                    // sends the metric on to normal block extraction instead of marking it
                    // unavailable.
                    return ExtractThroughputPerDay(spec, result);
                case "throughput_per_week":
                    return ExtractThroughputPerWeek(spec, result);
                case "throughput_per_month":
                    return ExtractThroughputPerMonth(spec, result);
                case "activity_coverage_100":
                    return ExtractActivityCoverage100(spec, result);
                case "rare_activities":
                    return ExtractRareActivities(spec, result);
                case "self_loops":
                    return ExtractSelfLoops(spec, result);
                case "decision_points":
                    return ExtractDecisionPoints(spec, result);
                case "merge_points":
                    return ExtractMergePoints(spec, result);

                // Section 3 Derived Metrics
                case "bottleneck_activity":
                    return ExtractBottleneckActivity(spec, result);
                case "bottleneck_wait_time":
                    return ExtractBottleneckWaitTime(spec, result);
                case "bottleneck_transition":
                    return ExtractBottleneckTransition(spec, result);
                case "short_case_rate":
                    return ExtractShortCaseRate(spec, result);
                case "coefficient_of_variation":
                    return ExtractCoefficientOfVariation(spec, result);
                case "duration_trend_direction":
                    return ExtractDurationTrendDirection(spec, result);

                // Section 4 Derived Metrics
                case "happy_path_percentage":
                    return ExtractHappyPathPercentage(spec, result);
                case "variants_for_80_percent":
                    // Both coverage IDs share one method; the third argument is the fraction of
                    // total cases that the leading variants must reach.
                    return ExtractVariantsForCoverage(spec, result, 0.8);
                case "variants_for_90_percent":
                    return ExtractVariantsForCoverage(spec, result, 0.9);
                case "single_case_variants":
                    return ExtractSingleCaseVariants(spec, result);
                case "variants_per_100_cases":
                    return ExtractVariantsPer100Cases(spec, result);
                case "avg_variant_length":
                    return ExtractAverageVariantLength(spec, result);
                case "longest_variant":
                    return ExtractLongestVariant(spec, result);

                // Section 5 Derived Metrics
                case "combined_top_issues":
                    return ExtractCombinedTopIssues(spec, result);
                case "actionable_drivers":
                    return ExtractActionableDrivers(spec, result);
                case "total_explained_percent":
                    return ExtractTotalExplainedPercent(spec, result);
                case "top_duration_driver":
                    return ExtractTopDurationDriver(spec, result);
                case "top_risk_ratio":
                    return ExtractTopRiskRatio(spec, result);
                case "cases_analyzed":
                    return ExtractCasesAnalyzed(spec, result);
                case "attributes_used":
                    return ExtractAttributesUsed(spec, result);

                // Section 6 Derived Metrics
                case "total_resources":
                    return ExtractTotalResources(spec, result);
                case "busiest_resource":
                    return ExtractBusiestResource(spec, result);
                case "fastest_resource":
                    return ExtractFastestResource(spec, result);
                case "slowest_resource":
                    return ExtractSlowestResource(spec, result);
                case "resource_workload_spread":
                    return ExtractResourceWorkloadSpread(spec, result);
                case "duration_variance":
                    return ExtractDurationVariance(spec, result);
                case "rework_resource_concentration":
                    return ExtractReworkResourceConcentration(spec, result);
                case "avg_handovers_per_case":
                    return ExtractAvgHandoversPerCase(spec, result);
                case "self_work_percentage":
                    return ExtractSelfWorkPercentage(spec, result);

                // Section 7 Derived Metrics
                case "total_idle_time":
                    return ExtractTotalIdleTime(spec, result);
                case "longest_wait_activity":
                    return ExtractLongestWaitActivity(spec, result);
                case "cycle_time_trend_direction":
                    return ExtractCycleTimeTrendDirection(spec, result);
                case "cycle_time_variability":
                    return ExtractCycleTimeVariability(spec, result);
                case "avg_repetitions_per_case":
                    return ExtractAvgRepetitionsPerCase(spec, result);
                case "most_repeated_activity":
                    return ExtractMostRepeatedActivity(spec, result);
                case "volume_growth_rate":
                    return ExtractVolumeGrowthRate(spec, result);
                case "peak_month":
                    return ExtractPeakMonth(spec, result);
                case "trough_month":
                    return ExtractTroughMonth(spec, result);
                case "throughput_trend":
                    return ExtractThroughputTrend(spec, result);
                case "trend_variability":
                    return ExtractTrendVariability(spec, result);

                // IDs not listed here are not derived and go straight to block lookup.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Extracts metrics from Data Information calculator results.
        /// </summary>
        private ExtractedMetric ExtractFromDataInformation(
            MetricSpec spec,
            InsightsBlockResult block,
            Guid notebookId)
        {
            // Returning null instead of an unavailable metric lets ExtractSingleMetricInternal
            // still try the generic extraction.
            if (block.TableData == null)
            {
                return null;
            }

            // Looks the metric ID up through DataInfoMetricMapping aliases first, then by a row
            // name built from the ID; see ExtractFromTableData.
            var value = ExtractFromTableData(spec.Id, block.TableData);

            if (value == null)
            {
                return null;
            }

            // Special handling for certain computed metrics
            if (spec.Id == "data_span_days" || spec.Id == "dataset_timespan")
            {
                // Convert seconds to days if it's a timespan
                if (double.TryParse(value.ToString(), out var seconds))
                {
                    // Timespans are held in seconds: 2592000 seconds / 86400 = 30 days, shown as
                    // "30 days" with no decimals. A value that does not parse as a number skips
                    // this and is returned unconverted below, formatted by its data type.
                    var days = seconds / 86400.0;
                    return ExtractedMetric.CreateAvailable(
                        spec,
                        days,
                        $"{days:F0} days",
                        block.BlockId,
                        notebookId,
                        block.Title);
                }
            }

            return ExtractedMetric.CreateAvailable(
                spec,
                value,
                FormatValue(value, spec.DataType, spec.DisplayFormat),
                block.BlockId,
                notebookId,
                block.Title);
        }

        /// <summary>
        /// Extracts metrics from Pivot One Row calculator results.
        /// NOTE: Unlike other calculators, OperatorName stores the ENUM name (PivotOneRow)
        /// not the aggregation method (COUNT, AVERAGE, etc.)
        /// PivotOneRow returns a single row where column headers are grouping values.
        /// </summary>
        private ExtractedMetric ExtractFromPivotOneRow(
            MetricSpec spec,
            InsightsBlockResult block,
            Guid notebookId)
        {
            if (block.TableRows == null || block.TableRows.Count == 0)
            {
                return null;
            }

            // Column detection looks only at the first row's keys, assuming every row of the pivot
            // has the same columns.
            var row = block.TableRows[0];

            // Handle different pivot patterns based on metric
            bool hasActivityName = row.Keys.Any(k => k.Equals("ActivityName", StringComparison.OrdinalIgnoreCase));
            // ActivityName and Resource must match exactly, ignoring case, while the other tests
            // accept any key that contains the phrase, so a key like "Process Variant" sets
            // hasVariant.
            bool hasResource = row.Keys.Any(k => k.Equals("Resource", StringComparison.OrdinalIgnoreCase));
            bool hasVariant = row.Keys.Any(k => k.Contains("Variant", StringComparison.OrdinalIgnoreCase));
            bool hasCaseCount = row.Keys.Any(k => k.Contains("Case Count", StringComparison.OrdinalIgnoreCase));
            bool hasEventCount = row.Keys.Any(k => k.Contains("Event Count", StringComparison.OrdinalIgnoreCase));
            bool hasIdleTime = row.Keys.Any(k => k.Contains("Idle Time", StringComparison.OrdinalIgnoreCase));
            bool hasDuration = row.Keys.Any(k => k.Contains("Duration", StringComparison.OrdinalIgnoreCase));

            // Determine which metric we're looking for
            switch (spec.Id)
            {
                // Activity/resource count metrics
                case "activity_event_counts":
                case "activity_idle_times":
                case "activity_list":
                    // When the expected column is missing, the case breaks out of the switch and
                    // reaches the generic table fallback after it.
                    if (hasActivityName) return CreateTableMetric(spec, block, notebookId);
                    break;

                case "top_rework_resource":
                    // Only the first row is read, so this reports whichever resource the
                    // calculator listed first.
                    if (hasResource && hasCaseCount && block.TableRows.Count > 0)
                    {
                        var resourceKey = row.Keys.FirstOrDefault(k => k.Equals("Resource", StringComparison.OrdinalIgnoreCase));
                        var countKey = row.Keys.FirstOrDefault(k => k.Contains("Case Count", StringComparison.OrdinalIgnoreCase));
                        if (resourceKey != null && countKey != null)
                        {
                            // The value is an anonymous object holding the resource name and its
                            // raw count; resource "R1" with 12 gives the text "R1 (12 cases)".
                            var resource = row[resourceKey]?.ToString();
                            var count = row[countKey];
                            return ExtractedMetric.CreateAvailable(
                                spec,
                                new { Resource = resource, Count = count },
                                $"{resource} ({count} cases)",
                                block.BlockId,
                                notebookId,
                                block.Title);
                        }
                    }
                    break;

                // Variant metrics
                case "variant_distribution":
                case "process_variants":
                case "variant_list":
                    if (hasVariant) return CreateTableMetric(spec, block, notebookId);
                    break;

                case "most_frequent_path":
                case "happy_path":
                    // Both IDs take the first row's variant value, relying on the calculator's row
                    // order to put the most frequent variant first.
                    if (hasVariant && block.TableRows.Count > 0)
                    {
                        var variantKey = row.Keys.FirstOrDefault(k => k.Contains("Variant", StringComparison.OrdinalIgnoreCase));
                        if (variantKey != null && row.TryGetValue(variantKey, out var variantValue))
                        {
                            return ExtractedMetric.CreateAvailable(
                                spec, variantValue, variantValue?.ToString() ?? "N/A",
                                block.BlockId, notebookId, block.Title);
                        }
                    }
                    break;

                case "unique_variants":
                case "total_variants":
                    if (hasVariant)
                    {
                        // The count is the number of pivot rows, one per variant; 1234 rows are
                        // shown as "1,234" with the current culture's group separator.
                        return ExtractedMetric.CreateAvailable(
                            spec, block.TableRows.Count, block.TableRows.Count.ToString("N0"),
                            block.BlockId, notebookId, block.Title);
                    }
                    break;

                // Rework metrics
                case "rework_by_resource":
                case "slowest_resources":
                case "fastest_resources":
                case "resource_workload":
                case "least_active_resources":
                    // These IDs return the whole row list whenever a Resource column exists; their
                    // sort order is left to the calculator.
                    if (hasResource) return CreateTableMetric(spec, block, notebookId);
                    break;

                case "slowest_resource":
                case "fastest_resource":
                    // Like top_rework_resource, this reads only the first row; the duration column
                    // is the first key containing "Duration", and FormatDuration treats a number
                    // as seconds.
                    if (hasResource && hasDuration && block.TableRows.Count > 0)
                    {
                        var resourceKey = row.Keys.FirstOrDefault(k => k.Equals("Resource", StringComparison.OrdinalIgnoreCase));
                        var durationKey = row.Keys.FirstOrDefault(k => k.Contains("Duration", StringComparison.OrdinalIgnoreCase));
                        if (resourceKey != null && durationKey != null)
                        {
                            var resource = row[resourceKey]?.ToString();
                            var duration = row[durationKey];
                            return ExtractedMetric.CreateAvailable(
                                spec,
                                new { Resource = resource, Duration = duration },
                                $"{resource}: {FormatDuration(duration)}",
                                block.BlockId,
                                notebookId,
                                block.Title);
                        }
                    }
                    break;

                // Summary metrics
                case "longest_case_duration":
                    // The key test repeats the FirstOrDefault search below; the first key
                    // containing "Duration" supplies the value, formatted as a duration.
                    if (row.Keys.Any(k => k.Contains("Duration", StringComparison.OrdinalIgnoreCase)))
                    {
                        var durationKey = row.Keys.FirstOrDefault(k => k.Contains("Duration", StringComparison.OrdinalIgnoreCase));
                        if (durationKey != null && row.TryGetValue(durationKey, out var durationValue))
                        {
                            return ExtractedMetric.CreateAvailable(
                                spec,
                                durationValue,
                                FormatDuration(durationValue),
                                block.BlockId,
                                notebookId,
                                block.Title);
                        }
                    }
                    break;

                case "longest_case_id":
                    // The case ID is returned as stored; a null value still counts as found and is
                    // shown as "N/A".
                    if (row.TryGetValue("CaseId", out var caseIdValue))
                    {
                        return ExtractedMetric.CreateAvailable(
                            spec, caseIdValue, caseIdValue?.ToString() ?? "N/A",
                            block.BlockId, notebookId, block.Title);
                    }
                    break;

                case "longest_case_variant":
                    {
                        // The braces give this case its own scope so variantKey can reuse a name
                        // declared in an earlier case.
                        var variantKey = row.Keys.FirstOrDefault(k => k.Contains("Variant", StringComparison.OrdinalIgnoreCase));
                        if (variantKey != null && row.TryGetValue(variantKey, out var variant))
                        {
                            return ExtractedMetric.CreateAvailable(
                                spec, variant, variant?.ToString() ?? "N/A",
                                block.BlockId, notebookId, block.Title);
                        }
                    }
                    break;
            }

            // Generic fallback - try to find matching property
            if (spec.DataType.ToLowerInvariant() == "table")
            {
                // Any table-typed metric that gets here, including one whose specific case above
                // broke out, is returned as the full row list.
                return CreateTableMetric(spec, block, notebookId);
            }

            // Null lets ExtractSingleMetricInternal try the generic read.
            return null;
        }

        /// <summary>
        /// Extracts metrics from Histogram calculator results.
        /// IMPORTANT: Column names from histogram output use Pascal case: FromValue, ToValue, Count, Percentage
        /// </summary>
        private ExtractedMetric ExtractFromHistogram(
            MetricSpec spec,
            InsightsBlockResult block,
            Guid notebookId)
        {
            switch (spec.Id)
            {
                case "duration_distribution":
                    // The row list is the whole distribution; its displayed text is only the row
                    // count.
                    if (block.TableRows != null && block.TableRows.Count > 0)
                    {
                        return CreateTableMetric(spec, block, notebookId);
                    }
                    break;

                case "duration_statistics":
                    // The summary statistics sit in TableData rather than in the bin rows; the
                    // whole dictionary becomes the value and only its entry count is shown.
                    if (block.TableData != null && block.TableData.Count > 0)
                    {
                        return ExtractedMetric.CreateAvailable(
                            spec,
                            block.TableData,
                            $"{block.TableData.Count} statistics",
                            block.BlockId,
                            notebookId,
                            block.Title);
                    }
                    break;

                case "percentile_90":
                    // Find the 90th percentile bin from histogram
                    if (block.TableRows != null && block.TableRows.Count > 0)
                    {
                        // The 90th percentile is interpolated within the bin where the cumulative
                        // count reaches 90 percent (see CalculatePercentileFromHistogram); the
                        // result is shown as a duration in seconds.
                        var p90 = CalculatePercentileFromHistogram(block.TableRows, 0.9);
                        if (p90.HasValue)
                        {
                            return ExtractedMetric.CreateAvailable(
                                spec,
                                p90.Value,
                                FormatDuration(p90.Value),
                                block.BlockId,
                                notebookId,
                                block.Title);
                        }
                    }
                    break;
            }

            // Other metric IDs on a histogram block fall through to the generic read.
            return null;
        }

        /// <summary>
        /// Extracts metrics from Rate calculator results.
        /// </summary>
        private ExtractedMetric ExtractFromRate(
            MetricSpec spec,
            InsightsBlockResult block,
            Guid notebookId)
        {
            // Every Rate metric reads TableData, so a block without it gives null straight away.
            if (block.TableData == null)
            {
                return null;
            }

            // Rate calculator returns: Filtered Data, All Data, Total, Percent
            switch (spec.Id)
            {
                case "long_case_count":
                case "rework_case_count":
                case "cases_with_rework":
                case "cases_with_repetitions":
                case "filtered_count":
                    // Filtered Data is preferred; a Count entry is the second choice for the same
                    // metric IDs.
                    if (block.TableData.TryGetValue("Filtered Data", out var filtered))
                    {
                        return ExtractedMetric.CreateAvailable(
                            spec, filtered, FormatInteger(filtered),
                            block.BlockId, notebookId, block.Title);
                    }
                    // Also try "Count" column from other calculators
                    if (block.TableData.TryGetValue("Count", out var count))
                    {
                        // FormatInteger prints the count with invariant separators when it parses
                        // as a whole number.
                        return ExtractedMetric.CreateAvailable(
                            spec, count, FormatInteger(count),
                            block.BlockId, notebookId, block.Title);
                    }
                    break;

                case "all_data_count":
                case "total_cases_analyzed":
                    // All Data is the denominator side of the rate, the number of cases the filter
                    // was applied to.
                    if (block.TableData.TryGetValue("All Data", out var allData))
                    {
                        return ExtractedMetric.CreateAvailable(
                            spec, allData, FormatInteger(allData),
                            block.BlockId, notebookId, block.Title);
                    }
                    break;

                case "repetition_rate":
                case "long_case_rate":
                case "rework_rate":
                    if (block.TableData.TryGetValue("Percent", out var percentage))
                    {
                        // Percent is a fraction, so 0.25 becomes 25 and is shown as "25.0%"; a
                        // missing or unparsable value becomes 0.
                        var percentValue = ConvertToDouble(percentage) * 100;
                        return ExtractedMetric.CreateAvailable(
                            spec, percentValue, $"{percentValue:F1}%",
                            block.BlockId, notebookId, block.Title);
                    }
                    break;

                case "first_time_right_rate":
                    if (block.TableData.TryGetValue("Percent", out var pct))
                    {
                        var rate = ConvertToDouble(pct) * 100;
                        // The complement of the rate: with Percent 0.25 the result is 100 - 25 =
                        // 75, shown as "75.0%".
                        var firstTimeRight = 100 - rate; // First time right = no rework
                        return ExtractedMetric.CreateAvailable(
                            spec, firstTimeRight, $"{firstTimeRight:F1}%",
                            block.BlockId, notebookId, block.Title);
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Extracts metrics from Decision Tree calculator results.
        /// </summary>
        private ExtractedMetric ExtractFromDecisionTree(
            MetricSpec spec,
            InsightsBlockResult block,
            Guid notebookId)
        {
            if (block.TableRows == null || block.TableRows.Count == 0)
            {
                return null;
            }

            // Single-value driver metrics read only this first row, relying on the calculator to
            // list the strongest driver first.
            var row = block.TableRows[0];

            switch (spec.Id)
            {
                // Table outputs
                case "long_case_root_causes":
                case "long_duration_drivers":
                case "rework_drivers":
                case "duration_factors":
                case "rework_factors":
                    // The table IDs return every row with no filtering or sorting here.
                    return CreateTableMetric(spec, block, notebookId);

                // Driver counts
                case "root_cause_count":
                case "driver_count_duration":
                case "driver_count_rework":
                    // A driver count is simply the number of rows, with no merging of rows for the
                    // same attribute.
                    return ExtractedMetric.CreateAvailable(
                        spec, block.TableRows.Count, block.TableRows.Count.ToString(),
                        block.BlockId, notebookId, block.Title);

                // Top driver
                case "top_duration_driver":
                case "top_rework_driver":
                case "top_long_duration_driver":
                    // A non-null Category is preferred; otherwise Attribute and Value are joined,
                    // for example "Region = North".
                    if (row.TryGetValue("Category", out var category) && category != null)
                    {
                        return ExtractedMetric.CreateAvailable(
                            spec, category.ToString(), category.ToString() ?? "N/A",
                            block.BlockId, notebookId, block.Title);
                    }
                    if (row.TryGetValue("Attribute", out var attr) && row.TryGetValue("Value", out var val))
                    {
                        var combined = $"{attr} = {val}";
                        return ExtractedMetric.CreateAvailable(
                            spec, combined, combined,
                            block.BlockId, notebookId, block.Title);
                    }
                    break;

                // Explained percentage
                case "duration_driver_explanation":
                case "rework_driver_explanation":
                    // Both FractionExplained and PercentExplained are multiplied by 100; 0.42
                    // becomes 42 and is shown as "42.0%".
                    if (row.TryGetValue("FractionExplained", out var fraction) && fraction != null)
                    {
                        var percentage = ConvertToDouble(fraction) * 100;
                        return ExtractedMetric.CreateAvailable(
                            spec, percentage, $"{percentage:F1}%",
                            block.BlockId, notebookId, block.Title);
                    }
                    if (row.TryGetValue("PercentExplained", out var pctExplained))
                    {
                        var pct = ConvertToDouble(pctExplained) * 100;
                        return ExtractedMetric.CreateAvailable(
                            spec, pct, $"{pct:F1}%",
                            block.BlockId, notebookId, block.Title);
                    }
                    break;

                // Top risk ratio
                case "top_risk_ratio":
                    // The ratio is shown with two decimals and an "x", so 1.5 becomes "1.50x".
                    if (row.TryGetValue("RiskRatio", out var risk) && risk != null)
                    {
                        var riskValue = ConvertToDouble(risk);
                        return ExtractedMetric.CreateAvailable(
                            spec, riskValue, $"{riskValue:F2}x",
                            block.BlockId, notebookId, block.Title);
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Extracts metrics from Pair Performance calculator results.
        /// </summary>
        private ExtractedMetric ExtractFromPairPerformance(
            MetricSpec spec,
            InsightsBlockResult block,
            Guid notebookId)
        {
            if (block.TableRows == null || block.TableRows.Count == 0)
            {
                return null;
            }

            switch (spec.Id)
            {
                case "transition_durations":
                case "bottleneck_transitions":
                case "waiting_time_by_transition":
                    // The table IDs return every transition row unchanged.
                    return CreateTableMetric(spec, block, notebookId);

                case "longest_wait_transition":
                case "top_bottleneck":
                    // Get top row by duration
                    var topRow = block.TableRows
                        .OrderByDescending(r => GetDurationValue(r))
                        .FirstOrDefault();
                    // The top row has the largest GetDurationValue, taken from the first key
                    // containing "Duration" or "Time". OrderByDescending is stable, so ties keep
                    // the earlier row.
                    if (topRow != null)
                    {
                        // A missing activity column gives null, which appears as an empty string
                        // in the transition text.
                        var fromAct = GetColumnValue(topRow, "From Activity", "FromActivity", "Source");
                        var toAct = GetColumnValue(topRow, "To Activity", "ToActivity", "Target");
                        var duration = GetColumnValue(topRow, "Average Duration", "AvgDuration", "Duration");
                        var transition = $"{fromAct} -> {toAct}";
                        return ExtractedMetric.CreateAvailable(
                            spec,
                            new { From = fromAct, To = toAct, Duration = duration },
                            $"{transition}: {FormatDuration(duration)}",
                            block.BlockId, notebookId, block.Title);
                    }
                    break;

                case "transition_count":
                case "total_bottlenecks":
                    // Counts rows, one per activity pair in the Pair Performance output.
                    return ExtractedMetric.CreateAvailable(
                        spec, block.TableRows.Count, block.TableRows.Count.ToString("N0"),
                        block.BlockId, notebookId, block.Title);

                case "avg_transition_duration":
                    // Rows whose duration is zero or unreadable are left out of the average;
                    // durations of 100, 0 and 300 seconds average to 200.
                    var durations = block.TableRows
                        .Select(r => GetDurationValue(r))
                        .Where(d => d > 0)
                        .ToList();
                    if (durations.Count > 0)
                    {
                        var avgDuration = durations.Average();
                        return ExtractedMetric.CreateAvailable(
                            spec, avgDuration, FormatDuration(avgDuration),
                            block.BlockId, notebookId, block.Title);
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Extracts metrics from Value Over Time calculator results.
        /// </summary>
        private ExtractedMetric ExtractFromValueOverTime(
            MetricSpec spec,
            InsightsBlockResult block,
            Guid notebookId)
        {
            if (block.TableRows == null || block.TableRows.Count == 0)
            {
                return null;
            }

            switch (spec.Id)
            {
                case "cases_started_by_month":
                case "cases_completed_by_month":
                case "avg_duration_by_month":
                case "cycle_time_trend":
                case "duration_over_time":
                case "rework_trend":
                    // Time-series IDs return the period rows unchanged for charting or tables.
                    return CreateTableMetric(spec, block, notebookId);

                case "cycle_time_statistics":
                case "trend_statistics":
                    // The statistics dictionary is the value; only its entry count is shown.
                    if (block.TableData != null)
                    {
                        return ExtractedMetric.CreateAvailable(
                            spec, block.TableData, $"{block.TableData.Count} statistics",
                            block.BlockId, notebookId, block.Title);
                    }
                    break;

                case "latest_month_volume":
                    // Get the last row's count value
                    var lastRow = block.TableRows.LastOrDefault();
                    // Reads the Value column of the last row, so this relies on rows being in time
                    // order with the latest period last.
                    if (lastRow != null)
                    {
                        // The column must be named Value, ignoring case; a last row without it
                        // gives null.
                        var countKey = lastRow.Keys.FirstOrDefault(k => k.Equals("Value", StringComparison.OrdinalIgnoreCase));
                        if (countKey != null && lastRow.TryGetValue(countKey, out var countValue))
                        {
                            return ExtractedMetric.CreateAvailable(
                                spec, countValue, FormatInteger(countValue),
                                block.BlockId, notebookId, block.Title);
                        }
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Extracts metrics from Rework Generic calculator results.
        /// </summary>
        private ExtractedMetric ExtractFromReworkGeneric(
            MetricSpec spec,
            InsightsBlockResult block,
            Guid notebookId)
        {
            if (block.TableRows == null || block.TableRows.Count == 0)
            {
                return null;
            }

            var row = block.TableRows[0];

            switch (spec.Id)
            {
                case "repeated_activities":
                case "rework_activities":
                    // Both IDs return the rework rows unchanged.
                    return CreateTableMetric(spec, block, notebookId);

                case "total_rework_activities":
                    // One row per reworked activity, so the row count is the number of distinct
                    // activities with rework.
                    return ExtractedMetric.CreateAvailable(
                        spec, block.TableRows.Count, block.TableRows.Count.ToString(),
                        block.BlockId, notebookId, block.Title);

                case "total_repetitions":
                    // Sum up all repetition counts
                    var totalReps = block.TableRows.Sum(r => GetIntValue(r, "Count", "Repetitions", "Frequency"));
                    // Each row adds the first of Count, Repetitions or Frequency that exists. A
                    // value that does not parse as an int, such as "3.5", adds 0 without trying
                    // the other names. Rows with Count 4 and 6 give 10.
                    return ExtractedMetric.CreateAvailable(
                        spec, totalReps, totalReps.ToString("N0"),
                        block.BlockId, notebookId, block.Title);
            }

            return null;
        }

        /// <summary>
        /// Extracts metrics from Duplicate Events calculator results.
        /// </summary>
        private ExtractedMetric ExtractFromDuplicateEvents(
            MetricSpec spec,
            InsightsBlockResult block,
            Guid notebookId)
        {
            // Duplicate counts all come from TableData, so an empty dictionary gives null.
            if (block.TableData == null || block.TableData.Count == 0)
            {
                return null;
            }

            switch (spec.Id)
            {
                case "duplicate_events_count":
                    if (block.TableData.TryGetValue("Duplicate Events", out var dupEvents))
                    {
                        // The cast truncates toward zero, so 12.9 becomes 12, and an unparsable
                        // value becomes 0.
                        var eventCount = (int)ConvertToDouble(dupEvents);
                        return ExtractedMetric.CreateAvailable(
                            spec, eventCount, eventCount.ToString("N0"),
                            block.BlockId, notebookId, block.Title);
                    }
                    break;

                case "duplicate_events_percentage":
                    if (block.TableData.TryGetValue("Duplicate Percentage", out var dupPct))
                    {
                        // Value is string like "5.00%" or "0.05"
                        var pctString = dupPct?.ToString() ?? "0";
                        // The percent sign is stripped but nothing is scaled: "5.00%" gives 5 and
                        // "0.05" gives 0.05, both shown with two decimals.
                        var pctValue = ParsePercentageString(pctString);
                        return ExtractedMetric.CreateAvailable(
                            spec, pctValue, $"{pctValue:F2}%",
                            block.BlockId, notebookId, block.Title);
                    }
                    break;

                case "cases_with_duplicates":
                    if (block.TableData.TryGetValue("Cases with Duplicates", out var caseCount))
                    {
                        // Same truncating conversion as the event count.
                        var count = (int)ConvertToDouble(caseCount);
                        return ExtractedMetric.CreateAvailable(
                            spec, count, count.ToString("N0"),
                            block.BlockId, notebookId, block.Title);
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Extracts metrics from Timestamp Quality calculator results.
        /// </summary>
        private ExtractedMetric ExtractFromTimestampQuality(
            MetricSpec spec,
            InsightsBlockResult block,
            Guid notebookId)
        {
            // All timestamp quality values come from TableData.
            if (block.TableData == null || block.TableData.Count == 0)
            {
                return null;
            }

            switch (spec.Id)
            {
                case "future_timestamp_count":
                    if (block.TableData.TryGetValue("Future Timestamps", out var futureCount))
                    {
                        // Each count branch truncates the stored number to int and shows it with a
                        // group separator.
                        var count = (int)ConvertToDouble(futureCount);
                        return ExtractedMetric.CreateAvailable(
                            spec, count, count.ToString("N0"),
                            block.BlockId, notebookId, block.Title);
                    }
                    break;

                case "default_timestamp_count":
                    if (block.TableData.TryGetValue("Default Timestamps", out var defaultCount))
                    {
                        var count = (int)ConvertToDouble(defaultCount);
                        return ExtractedMetric.CreateAvailable(
                            spec, count, count.ToString("N0"),
                            block.BlockId, notebookId, block.Title);
                    }
                    break;

                case "same_timestamp_case_count":
                    // Two row names are accepted for this count; the first that exists wins.
                    if (block.TableData.TryGetValue("Cases with Same-Timestamp Events", out var sameTimeCount) ||
                        block.TableData.TryGetValue("Same-Time Cases", out sameTimeCount))
                    {
                        var count = (int)ConvertToDouble(sameTimeCount);
                        return ExtractedMetric.CreateAvailable(
                            spec, count, count.ToString("N0"),
                            block.BlockId, notebookId, block.Title);
                    }
                    break;

                case "unique_timestamp_count":
                    if (block.TableData.TryGetValue("Unique Timestamps", out var uniqueTs))
                    {
                        var count = (int)ConvertToDouble(uniqueTs);
                        return ExtractedMetric.CreateAvailable(
                            spec, count, count.ToString("N0"),
                            block.BlockId, notebookId, block.Title);
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Parses a percentage string like "5.00%" or "0.05" into a double.
        /// </summary>
        private double ParsePercentageString(string value)
        {
            // Null or empty input gives zero, not a missing value.
            if (string.IsNullOrEmpty(value))
                return 0;

            // Remove % sign and whitespace
            value = value.Replace("%", "").Trim();

            // Parsing uses the current culture, so the decimal separator follows the host's
            // settings; text that still fails gives 0.
            if (double.TryParse(value, out var result))
                return result;

            return 0;
        }

        /// <summary>
        /// Creates a table metric from block results.
        /// </summary>
        private ExtractedMetric CreateTableMetric(MetricSpec spec, InsightsBlockResult block, Guid notebookId)
        {
            // The shown count comes from TableRows when present, else FirstTableRowCount, else 0;
            // the value is always a list, an empty one when TableRows is null.
            var rowCount = block.TableRows?.Count ?? block.FirstTableRowCount ?? 0;
            return ExtractedMetric.CreateAvailable(
                spec,
                block.TableRows ?? new List<Dictionary<string, object>>(),
                $"{rowCount} rows",
                block.BlockId,
                notebookId,
                block.Title);
        }

        /// <summary>
        /// Gets a column value, trying multiple possible names.
        /// </summary>
        private object GetColumnValue(Dictionary<string, object> row, params string[] possibleNames)
        {
            // Names are tried in the order given, each matched case-insensitively against the
            // row's keys; the first existing key wins even when its value is null.
            foreach (var name in possibleNames)
            {
                var key = row.Keys.FirstOrDefault(k => k.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (key != null && row.TryGetValue(key, out var value))
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets an integer value from a row, trying multiple possible column names.
        /// </summary>
        private int GetIntValue(Dictionary<string, object> row, params string[] possibleNames)
        {
            // Only the first existing column is read; if its text does not parse as an int, the
            // result is 0 and later names are not tried.
            var val = GetColumnValue(row, possibleNames);
            if (val != null && int.TryParse(val.ToString(), out var result))
            {
                return result;
            }
            return 0;
        }

        /// <summary>
        /// Gets a duration value from a row.
        /// </summary>
        private double GetDurationValue(Dictionary<string, object> row)
        {
            // The first key in dictionary order that contains "Duration" or "Time" is used, so a
            // column such as "Start Time" is picked if it comes before the duration column.
            var durationCol = row.Keys.FirstOrDefault(k =>
                k.Contains("Duration", StringComparison.OrdinalIgnoreCase) ||
                k.Contains("Time", StringComparison.OrdinalIgnoreCase));
            if (durationCol != null && row.TryGetValue(durationCol, out var val))
            {
                // A TimeSpan is reduced to seconds so it compares with numeric durations, which
                // are taken as seconds.
                if (val is TimeSpan ts)
                    return ts.TotalSeconds;
                if (double.TryParse(val?.ToString(), out var d))
                    return d;
            }
            return 0;
        }

        /// <summary>
        /// Converts a value to double.
        /// </summary>
        private double ConvertToDouble(object value)
        {
            // Returns 0 for null and for anything unparsable, so a missing value looks the same as
            // a real zero; most callers require a positive result. A TimeSpan becomes total
            // seconds; other types go through their string form.
            if (value == null) return 0;
            if (value is double d) return d;
            if (value is TimeSpan ts) return ts.TotalSeconds;
            if (double.TryParse(value.ToString(), out var result)) return result;
            return 0;
        }

        /// <summary>
        /// Calculates a percentile value from histogram bins.
        /// </summary>
        private double? CalculatePercentileFromHistogram(List<Dictionary<string, object>> bins, double percentile)
        {
            // Calculate total count
            var totalCount = bins.Sum(b => GetIntValue(b, "Count", "Frequency"));
            // An empty or all-zero histogram gives null, which the caller treats as no percentile.
            if (totalCount == 0) return null;

            // The target is truncated to a whole count: 100 cases at 0.9 give 90, and 15 cases
            // give 13.
            var targetCount = (int)(totalCount * percentile);
            var runningCount = 0;

            // Bins are walked in ascending order of their lower bound, so the incoming row order
            // does not matter.
            foreach (var bin in bins.OrderBy(b => ConvertToDouble(GetColumnValue(b, "FromValue", "From"))))
            {
                var count = GetIntValue(bin, "Count", "Frequency");
                runningCount += count;

                // The first bin whose cumulative count reaches the target holds the percentile.
                if (runningCount >= targetCount)
                {
                    var fromValue = ConvertToDouble(GetColumnValue(bin, "FromValue", "From"));
                    var toValue = ConvertToDouble(GetColumnValue(bin, "ToValue", "To"));

                    // Interpolate within bin
                    var binStart = runningCount - count;
                    // Worked example: bins 0-10, 10-20 and 20-30 with counts 50, 30 and 20 give a
                    // target of 90; the running count reaches 100 in the third bin, binStart is
                    // 80, needed is 10, fraction is 10 / 20 = 0.5, and the result is 20 + 0.5 * 10
                    // = 25.
                    var needed = targetCount - binStart;
                    var fraction = (double)needed / count;

                    // The bin is assumed to spread its cases evenly between FromValue and ToValue,
                    // so the answer is a linear interpolation inside it.
                    return fromValue + (fraction * (toValue - fromValue));
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a block matching the calculator name and optional block reference.
        /// </summary>
        private InsightsBlockResult FindMatchingBlock(
            string calculatorName,
            string blockReference,
            InsightsSectionResult result)
        {
            // First pass: a block whose operator matches and, when blockReference is given, whose
            // title equals it, both ignoring case. With no blockReference, the first operator
            // match in notebook order is returned.
            foreach (var notebookResult in result.NotebookResults)
            {
                foreach (var blockResult in notebookResult.BlockResults)
                {
                    // Check operator name match
                    if (blockResult.OperatorName != null &&
                        blockResult.OperatorName.Equals(calculatorName, StringComparison.OrdinalIgnoreCase))
                    {
                        // If blockReference specified, check title match
                        if (!string.IsNullOrEmpty(blockReference))
                        {
                            if (blockResult.Title != null &&
                                blockResult.Title.Equals(blockReference, StringComparison.OrdinalIgnoreCase))
                            {
                                return blockResult;
                            }
                            // If block reference doesn't match title, continue looking
                            continue;
                        }

                        // No block reference, return first operator match
                        return blockResult;
                    }
                }
            }

            // If blockReference specified but didn't match any title,
            // fall back to the first operator match
            if (!string.IsNullOrEmpty(blockReference))
            {
                // Second pass: a blockReference that matched no title still accepts the first
                // block with the right operator, in notebook order.
                foreach (var notebookResult in result.NotebookResults)
                {
                    foreach (var blockResult in notebookResult.BlockResults)
                    {
                        if (blockResult.OperatorName != null &&
                            blockResult.OperatorName.Equals(calculatorName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Found by operator, title didn't match but use it anyway
                            return blockResult;
                        }
                    }
                }
            }

            // Try matching just the block title
            if (!string.IsNullOrEmpty(blockReference))
            {
                // The title-only passes run only when no block has the requested operator at all,
                // because the second pass would otherwise have returned. An exact title match on
                // any operator comes first.
                foreach (var notebookResult in result.NotebookResults)
                {
                    foreach (var blockResult in notebookResult.BlockResults)
                    {
                        if (blockResult.Title != null &&
                            blockResult.Title.Equals(blockReference, StringComparison.OrdinalIgnoreCase))
                        {
                            return blockResult;
                        }
                    }
                }

                // Try partial title match as last resort
                foreach (var notebookResult in result.NotebookResults)
                {
                    // Last resort: either string containing the other counts, so a reference "Case
                    // Duration" matches a block titled "Case Duration by Month".
                    foreach (var blockResult in notebookResult.BlockResults)
                    {
                        if (blockResult.Title != null &&
                            (blockResult.Title.Contains(blockReference, StringComparison.OrdinalIgnoreCase) ||
                             blockReference.Contains(blockResult.Title, StringComparison.OrdinalIgnoreCase)))
                        {
                            return blockResult;
                        }
                    }
                }
            }

            // Without a blockReference, null means no block with this operator exists.
            return null;
        }

        /// <summary>
        /// Finds the notebook ID that contains a specific block.
        /// </summary>
        private Guid FindNotebookIdForBlock(Guid blockId, InsightsSectionResult result)
        {
            // Guid.Empty is returned when no notebook contains the block.
            foreach (var notebookResult in result.NotebookResults)
            {
                if (notebookResult.BlockResults.Any(b => b.BlockId == blockId))
                {
                    return notebookResult.NotebookId;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Extracts a value from Data Information calculator's table data.
        /// </summary>
        private object ExtractFromTableData(string metricId, Dictionary<string, object> tableData)
        {
            // Check mapping first
            if (DataInfoMetricMapping.TryGetValue(metricId, out var possibleKeys))
            {
                // Aliases are tried in listed order and a null value is skipped, so a later alias
                // can still supply the value.
                foreach (var key in possibleKeys)
                {
                    if (tableData.TryGetValue(key, out var value) && value != null)
                    {
                        return value;
                    }
                }
            }

            // Try direct match (snake_case to Title Case conversion)
            var titleKey = metricId.Replace("_", " ");
            // Fallback for IDs with no alias entry, or whose aliases were all missing:
            // "total_case_count" becomes "total case count", which matches "Total Case Count"
            // ignoring case, and the second test also matches "TotalCaseCount" by dropping spaces
            // and underscores. Unlike the alias pass, a null value found here is returned.
            foreach (var kvp in tableData)
            {
                if (kvp.Key.Equals(titleKey, StringComparison.OrdinalIgnoreCase) ||
                    kvp.Key.Replace(" ", "").Equals(metricId.Replace("_", ""), StringComparison.OrdinalIgnoreCase))
                {
                    return kvp.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Extracts and formats a value based on the extraction metadata.
        /// Prioritizes TableData extraction for Data Information blocks over SingleValue.
        /// </summary>
        private (object value, string formattedValue) ExtractAndFormatValue(
            MetricSpec spec,
            InsightsBlockResult block)
        {
            // For Data Information blocks, ALWAYS try TableData first
            // Data Information returns FIRST ROW in SingleValue which is incorrect
            if (block.OperatorName == "CalculatorDataInformation" && block.TableData != null)
            {
                // A null formatted string defers formatting to ExtractSingleMetricInternal, which
                // runs FormatValue with the spec's display format.
                var tableValue = ExtractFromTableData(spec.Id, block.TableData);
                if (tableValue != null)
                {
                    return (tableValue, null); // Format will be applied by ExtractSingleMetric
                }
            }

            // For single value scalars on non-Data Information blocks
            if (block.SingleValue != null)
            {
                // SingleValue is formatted by the spec's DataType; the raw value is returned
                // unchanged beside its text.
                var value = block.SingleValue;

                // Format based on data type
                switch (spec.DataType.ToLowerInvariant())
                {
                    // FormatInteger only regroups values that parse as whole numbers; other text
                    // is returned as given.
                    case "integer":
                        return (value, FormatInteger(value));
                    case "decimal":
                        return (value, FormatDecimal(value, spec.DisplayFormat));
                    case "percentage":
                        return (value, FormatPercentage(value, spec.DisplayFormat));
                    case "duration":
                        return (value, FormatDuration(value));
                    case "string":
                        return (value, value?.ToString());
                    case "table":
                        // For a table-typed metric the value becomes the first table's row count;
                        // a null FirstTableRowCount leaves the value null and the metric
                        // unavailable. With no tables the switch breaks to the check below, which
                        // also needs a table and so returns nothing.
                        if (block.TableCount > 0)
                        {
                            return (block.FirstTableRowCount, $"{block.FirstTableRowCount ?? 0} rows");
                        }
                        break;
                    default:
                        return (value, value?.ToString());
                }
            }

            // For table data, return the table
            if (spec.DataType.ToLowerInvariant() == "table" && block.TableCount > 0)
            {
                // Reached when there is no SingleValue: a table-typed metric with at least one
                // table reports the first table's row count, or 0 if that is unknown.
                var rowCount = block.FirstTableRowCount ?? 0;
                return (rowCount, $"{rowCount} rows");
            }

            // Both nulls tell the caller that no value was found.
            return (null, null);
        }

        /// <summary>
        /// Formats a value based on its data type.
        /// </summary>
        private string FormatValue(object value, string dataType, string displayFormat)
        {
            if (value == null)
            {
                return "N/A";
            }

            // DataType is compared case-insensitively; an unknown type prints the value's
            // ToString().
            switch (dataType.ToLowerInvariant())
            {
                case "integer":
                    return FormatInteger(value);
                case "decimal":
                    return FormatDecimal(value, displayFormat);
                case "percentage":
                    return FormatPercentage(value, displayFormat);
                case "duration":
                    return FormatDuration(value);
                case "datetime":
                    return FormatDateTime(value);
                case "string":
                    return value.ToString() ?? "N/A";
                case "string[]":
                    // A string sequence is joined with commas, so "A" and "B" give "A, B"; other
                    // objects use ToString().
                    if (value is IEnumerable<string> strings)
                    {
                        return string.Join(", ", strings);
                    }
                    return value.ToString() ?? "N/A";
                // Table and object values get a fixed placeholder, not their content.
                case "table":
                    return $"[Table Data]";
                case "object":
                    return $"[Complex Data]";
                default:
                    return value.ToString() ?? "N/A";
            }
        }

        private string FormatInteger(object value)
        {
            if (value == null) return "N/A";

            // Only whole numbers parse as long: "1234567" prints as "1,234,567" with invariant
            // separators, while "12.5" fails the parse and is printed as given.
            if (long.TryParse(value.ToString(), out var intValue))
            {
                return intValue.ToString("N0", CultureInfo.InvariantCulture);
            }

            return value.ToString() ?? "N/A";
        }

        private string FormatDecimal(object value, string displayFormat)
        {
            if (value == null) return "N/A";

            if (double.TryParse(value.ToString(), out var decValue))
            {
                if (!string.IsNullOrEmpty(displayFormat))
                {
                    try
                    {
                        // A composite format such as "{0:N3}" is reduced to its specifier "N3"; a
                        // specifier that double.ToString rejects throws FormatException, which is
                        // caught, and the default below is used. 3.14159 with "{0:F3}" gives
                        // "3.142".
                        var format = displayFormat.Replace("{0:", "").Replace("}", "").Trim();
                        return decValue.ToString(format, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        // Fall through to default formatting
                    }
                }

                // Without a usable DisplayFormat the number gets two fixed decimals in invariant
                // culture, so 3.14159 gives "3.14".
                return decValue.ToString("F2", CultureInfo.InvariantCulture);
            }

            return value.ToString() ?? "N/A";
        }

        private string FormatPercentage(object value, string displayFormat)
        {
            if (value == null) return "N/A";

            // The number is printed as given with one decimal and a percent sign, so a value must
            // already be on the 0-100 scale: 12.34 gives "12.3%".
            if (double.TryParse(value.ToString(), out var pctValue))
            {
                return $"{pctValue:F1}%";
            }

            return value.ToString() ?? "N/A";
        }

        private string FormatDuration(object value)
        {
            if (value == null) return "N/A";

            // A TimeSpan goes to the shared helper directly; a number is taken as seconds, so 90
            // is passed as a 90-second TimeSpan.
            if (value is TimeSpan ts)
            {
                return valdetor.Shared.Helpers.TimeSpanFormatHelper.FormatTimeSpanValue(ts);
            }

            if (double.TryParse(value.ToString(), out var seconds))
            {
                return valdetor.Shared.Helpers.TimeSpanFormatHelper.FormatTimeSpanValue(TimeSpan.FromSeconds(seconds));
            }

            // Text that is not a number is shown as it is.
            return value.ToString() ?? "N/A";
        }

        private string FormatDateTime(object value)
        {
            if (value == null) return "N/A";

            if (value is DateTime dt)
            {
                return dt.ToString("yyyy-MM-dd HH:mm");
            }

            // Dates are shown to the minute in year-month-day order; a string is parsed with the
            // current culture first, and unparsable text is returned unchanged.
            if (DateTime.TryParse(value.ToString(), out var parsed))
            {
                return parsed.ToString("yyyy-MM-dd HH:mm");
            }

            return value.ToString() ?? "N/A";
        }

        #region Helper Methods for Calculator Metrics

        /// <summary>
        /// Finds a block result by operator name.
        /// Searches all notebooks in the section result.
        /// </summary>
        private InsightsBlockResult FindBlockByOperator(InsightsSectionResult result, string operatorName)
        {
            // Returns the first block, in notebook then block order, whose operator matches
            // ignoring case. Unlike FindMatchingBlock it ignores titles, so with several blocks of
            // one operator it always gives the first.
            foreach (var notebook in result.NotebookResults)
            {
                foreach (var blockResult in notebook.BlockResults)
                {
                    if (blockResult.OperatorName?.Equals(operatorName, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        return blockResult;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets total cases from Dataset Information block.
        /// </summary>
        private double? GetTotalCases(InsightsSectionResult result)
        {
            // Try shared context first
            if (_sharedContext.TryGetValue("total_cases", out var cachedCases) && cachedCases != null)
            {
                // The shared context wins over this section's own Data Information block; a cached
                // value that does not parse falls through to the block search.
                if (double.TryParse(cachedCases.ToString(), out var cases))
                    return cases;
            }

            // Find Dataset Information block
            var dataInfoBlock = FindBlockByOperator(result, "CalculatorDataInformation");
            if (dataInfoBlock?.TableData != null)
            {
                // The row is read by its exact Total Case Count name, without the alias list used
                // for metric extraction.
                if (dataInfoBlock.TableData.TryGetValue("Total Case Count", out var countObj) && countObj != null)
                {
                    if (double.TryParse(countObj.ToString(), out var count))
                        return count;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets data span in days from Dataset Information block.
        /// </summary>
        private double? GetDataSpanDays(InsightsSectionResult result)
        {
            // Try shared context first
            if (_sharedContext.TryGetValue("dataset_timespan_seconds", out var cachedSeconds) && cachedSeconds != null)
            {
                // The timespan is stored in seconds: 2592000 / 86400 gives 30 days.
                if (double.TryParse(cachedSeconds.ToString(), out var seconds))
                    return seconds / 86400.0;
            }

            // Find Dataset Information block
            var dataInfoBlock = FindBlockByOperator(result, "CalculatorDataInformation");
            // Same Data Information fallback as GetTotalCases, reading the Dataset Timespan row.
            if (dataInfoBlock?.TableData != null)
            {
                if (dataInfoBlock.TableData.TryGetValue("Dataset Timespan", out var spanObj) && spanObj != null)
                {
                    if (double.TryParse(spanObj.ToString(), out var seconds))
                        return seconds / 86400.0;
                }
            }

            return null;
        }

        #endregion

        #region Section 2 Derived Metrics - Calculation Methods

        /// <summary>
        /// Cases per day over the whole dataset span: 1200 cases over 2592000 seconds (30 days)
        /// give 40, shown as "40.0". Block and notebook IDs are Guid.Empty because the value is
        /// computed, not read from a single block.
        /// </summary>
        private ExtractedMetric ExtractThroughputPerDay(MetricSpec spec, InsightsSectionResult result)
        {
            var totalCases = GetTotalCases(result);
            var dataSpanDays = GetDataSpanDays(result);

            // A zero or missing span gives null, so there is never a division by zero; the metric
            // then falls through to normal block extraction.
            if (totalCases.HasValue && dataSpanDays.HasValue && dataSpanDays.Value > 0)
            {
                var throughput = totalCases.Value / dataSpanDays.Value;
                return ExtractedMetric.CreateAvailable(spec, throughput, $"{throughput:F1}",
                    Guid.Empty, Guid.Empty, "Calculated from Dataset Information");
            }

            return null;
        }

        private ExtractedMetric ExtractThroughputPerWeek(MetricSpec spec, InsightsSectionResult result)
        {
            var totalCases = GetTotalCases(result);
            var dataSpanDays = GetDataSpanDays(result);

            if (totalCases.HasValue && dataSpanDays.HasValue && dataSpanDays.Value > 0)
            {
                // The daily rate times 7, so 40 per day gives 280.0.
                var throughput = (totalCases.Value / dataSpanDays.Value) * 7;
                return ExtractedMetric.CreateAvailable(spec, throughput, $"{throughput:F1}",
                    Guid.Empty, Guid.Empty, "Calculated from Dataset Information");
            }

            return null;
        }

        private ExtractedMetric ExtractThroughputPerMonth(MetricSpec spec, InsightsSectionResult result)
        {
            var totalCases = GetTotalCases(result);
            var dataSpanDays = GetDataSpanDays(result);

            if (totalCases.HasValue && dataSpanDays.HasValue && dataSpanDays.Value > 0)
            {
                // A month counts as 30 days and is shown without decimals, so 40 per day gives
                // "1200".
                var throughput = (totalCases.Value / dataSpanDays.Value) * 30;
                return ExtractedMetric.CreateAvailable(spec, throughput, $"{throughput:F0}",
                    Guid.Empty, Guid.Empty, "Calculated from Dataset Information");
            }

            return null;
        }

        private ExtractedMetric ExtractSelfLoops(MetricSpec spec, InsightsSectionResult result)
        {
            // Self-loops: activities that repeat consecutively (A->A)
            // Look for Direct Follows block
            var directFollowsBlock = FindBlockByOperator(result, "CalculatorDirectFollows");
            // Without direct-follows rows there is nothing to count; null lets the metric fall
            // through to block extraction.
            if (directFollowsBlock?.TableRows == null || directFollowsBlock.TableRows.Count == 0)
            {
                // Can't compute without data
                return null;
            }

            // Count pairs where From and To are the same activity
            var selfLoops = new List<Dictionary<string, object>>();
            // Each row is one activity pair; a pair of the same activity, such as A followed by A,
            // counts once per row it appears in.
            foreach (var row in directFollowsBlock.TableRows)
            {
                // Look for columns - could be "From"/"To" or "Activity1"/"Activity2"
                string fromActivity = null;
                string toActivity = null;
                object frequency = null;

                foreach (var kvp in row)
                {
                    // Keys are lower-cased so the classifiers below can test against lower-case
                    // literals.
                    var lowerKey = kvp.Key.ToLowerInvariant();
                    // Keys are checked in dictionary order.
                    if (IsFromActivityKey(lowerKey))
                    {
                        fromActivity = kvp.Value?.ToString();
                    }
                    else if (IsToActivityKey(lowerKey))
                    {
                        toActivity = kvp.Value?.ToString();
                    }
                    else if (lowerKey.Contains("count") || lowerKey.Contains("frequency") || lowerKey == "cases")
                    {
                        frequency = kvp.Value;
                    }
                }

                // Activity names are compared ignoring case; a row missing either side is skipped.
                if (fromActivity != null && toActivity != null &&
                    fromActivity.Equals(toActivity, StringComparison.OrdinalIgnoreCase))
                {
                    selfLoops.Add(new Dictionary<string, object>
                    {
                        { "Activity", fromActivity },
                        { "Frequency", frequency }
                    });
                }
            }

            // Zero self-loops is a real result, not missing data, so it is reported as available
            // with the text "None found".
            if (selfLoops.Count == 0)
            {
                return ExtractedMetric.CreateAvailable(spec, 0, "None found",
                    directFollowsBlock.BlockId, FindNotebookIdForBlock(directFollowsBlock.BlockId, result),
                    directFollowsBlock.Title);
            }

            // The value is the number of self-loop rows found.
            return ExtractedMetric.CreateAvailable(spec, selfLoops.Count, $"{selfLoops.Count} self-loop activities",
                directFollowsBlock.BlockId, FindNotebookIdForBlock(directFollowsBlock.BlockId, result),
                directFollowsBlock.Title);
        }

        /// <summary>
        /// The columns of a direct-follows row: "From"/"To" or "Activity1"/"Activity2". Any key
        /// containing "to", other than one containing "total", is read as the target column.
        /// </summary>
        private static bool IsFromActivityKey(string lowerKey)
        {
            // Every caller checks this before IsToActivityKey, so a key that passes both is read
            // as the source.
            return lowerKey.Contains("from") || lowerKey == "activity" || lowerKey == "activity1" || lowerKey == "source";
        }

        private static bool IsToActivityKey(string lowerKey)
        {
            // Keys containing "to", such as "to activity", qualify, but any containing "total" is
            // excluded so a total column is not read as the target.
            return (lowerKey.Contains("to") && !lowerKey.Contains("total")) || lowerKey == "activity2" || lowerKey == "successor" || lowerKey == "target";
        }

        /// <summary>
        /// Counts activities with more than one distinct successor: rows A-&gt;B, A-&gt;C and
        /// B-&gt;C give A two successors and B one, so the result is 1.
        /// </summary>
        private ExtractedMetric ExtractDecisionPoints(MetricSpec spec, InsightsSectionResult result)
        {
            // Decision points: activities that have multiple different outgoing paths
            var directFollowsBlock = FindBlockByOperator(result, "CalculatorDirectFollows");
            if (directFollowsBlock?.TableRows == null || directFollowsBlock.TableRows.Count == 0)
            {
                return null;
            }

            // Group by From activity, count distinct To activities
            var activityOutgoing = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

            // Each row adds one successor to its source activity's set, so duplicate rows for the
            // same pair do not raise the count.
            foreach (var row in directFollowsBlock.TableRows)
            {
                string fromActivity = null;
                string toActivity = null;

                foreach (var kvp in row)
                {
                    var lowerKey = kvp.Key.ToLowerInvariant();
                    if (IsFromActivityKey(lowerKey))
                    {
                        fromActivity = kvp.Value?.ToString();
                    }
                    else if (IsToActivityKey(lowerKey))
                    {
                        toActivity = kvp.Value?.ToString();
                    }
                }

                // Rows with an empty or missing side are ignored.
                if (!string.IsNullOrEmpty(fromActivity) && !string.IsNullOrEmpty(toActivity))
                {
                    if (!activityOutgoing.ContainsKey(fromActivity))
                    {
                        activityOutgoing[fromActivity] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    }
                    // The set ignores case, so "Review" and "review" as successors count once.
                    activityOutgoing[fromActivity].Add(toActivity);
                }
            }

            // Decision points are activities with more than one outgoing path
            var decisionPoints = activityOutgoing.Where(kvp => kvp.Value.Count > 1).ToList();

            return ExtractedMetric.CreateAvailable(
                spec,
                decisionPoints.Count,
                $"{decisionPoints.Count} decision points",
                directFollowsBlock.BlockId,
                FindNotebookIdForBlock(directFollowsBlock.BlockId, result),
                directFollowsBlock.Title);
        }

        /// <summary>
        /// Counts activities with more than one distinct predecessor: with rows A-&gt;B, A-&gt;C
        /// and B-&gt;C, C has predecessors A and B, so the result is 1.
        /// </summary>
        private ExtractedMetric ExtractMergePoints(MetricSpec spec, InsightsSectionResult result)
        {
            // Merge points: activities that receive paths from multiple different source activities
            var directFollowsBlock = FindBlockByOperator(result, "CalculatorDirectFollows");
            if (directFollowsBlock?.TableRows == null || directFollowsBlock.TableRows.Count == 0)
            {
                return null;
            }

            // Group by To activity, count distinct From activities
            var activityIncoming = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

            foreach (var row in directFollowsBlock.TableRows)
            {
                string fromActivity = null;
                string toActivity = null;

                foreach (var kvp in row)
                {
                    var lowerKey = kvp.Key.ToLowerInvariant();
                    if (IsFromActivityKey(lowerKey))
                    {
                        fromActivity = kvp.Value?.ToString();
                    }
                    else if (IsToActivityKey(lowerKey))
                    {
                        toActivity = kvp.Value?.ToString();
                    }
                }

                // As in ExtractDecisionPoints, rows with an empty side are skipped and duplicate
                // pairs count once.
                if (!string.IsNullOrEmpty(fromActivity) && !string.IsNullOrEmpty(toActivity))
                {
                    if (!activityIncoming.ContainsKey(toActivity))
                    {
                        activityIncoming[toActivity] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    }
                    activityIncoming[toActivity].Add(fromActivity);
                }
            }

            // Merge points are activities with more than one incoming path source
            var mergePoints = activityIncoming.Where(kvp => kvp.Value.Count > 1).ToList();

            return ExtractedMetric.CreateAvailable(
                spec,
                mergePoints.Count,
                $"{mergePoints.Count} merge points",
                directFollowsBlock.BlockId,
                FindNotebookIdForBlock(directFollowsBlock.BlockId, result),
                directFollowsBlock.Title);
        }

        #endregion

        #region Section 3 Derived Metrics - Bottleneck Calculation Methods

        /// <summary>
        /// Finds the transition with the longest total duration from Pair Performance calculator.
        /// </summary>
        private ExtractedMetric ExtractBottleneckActivity(MetricSpec spec, InsightsSectionResult result)
        {
            // Uses the transition with the largest duration, as chosen by
            // FindMaxDurationTransition.
            var bottleneck = FindMaxDurationTransition(result);
            if (bottleneck == null)
            {
                return null;
            }

            var (fromAct, toAct, duration, caseCount) = bottleneck.Value;
            var pairPerfBlock = FindBlockByOperator(result, "CalculatorPairPerformance");

            // Only the target activity of that transition is reported, as both value and text; a
            // missing Pair Performance block leaves Guid.Empty IDs and a null title.
            return ExtractedMetric.CreateAvailable(
                spec,
                toAct, // The bottleneck activity is typically where flow stops
                toAct,
                pairPerfBlock?.BlockId ?? Guid.Empty,
                pairPerfBlock != null ? FindNotebookIdForBlock(pairPerfBlock.BlockId, result) : Guid.Empty,
                pairPerfBlock?.Title);
        }

        /// <summary>
        /// Gets the duration of the bottleneck transition (max total duration) from Pair Performance.
        /// </summary>
        private ExtractedMetric ExtractBottleneckWaitTime(MetricSpec spec, InsightsSectionResult result)
        {
            var bottleneck = FindMaxDurationTransition(result);
            if (bottleneck == null)
            {
                return null;
            }

            var (fromAct, toAct, duration, caseCount) = bottleneck.Value;
            var pairPerfBlock = FindBlockByOperator(result, "CalculatorPairPerformance");

            // The duration is the number GetDurationValue read from the chosen row, formatted as
            // seconds.
            return ExtractedMetric.CreateAvailable(
                spec,
                duration,
                FormatDuration(duration),
                pairPerfBlock?.BlockId ?? Guid.Empty,
                pairPerfBlock != null ? FindNotebookIdForBlock(pairPerfBlock.BlockId, result) : Guid.Empty,
                pairPerfBlock?.Title);
        }

        /// <summary>
        /// Gets the bottleneck transition (from -> to) with maximum duration.
        /// </summary>
        private ExtractedMetric ExtractBottleneckTransition(MetricSpec spec, InsightsSectionResult result)
        {
            var bottleneck = FindMaxDurationTransition(result);
            if (bottleneck == null)
            {
                return null;
            }

            var (fromAct, toAct, duration, caseCount) = bottleneck.Value;
            // The text reads like "Check -> Approve" followed by the formatted duration in
            // brackets; the value also carries the row's case count.
            var transition = $"{fromAct} -> {toAct}";
            var pairPerfBlock = FindBlockByOperator(result, "CalculatorPairPerformance");

            return ExtractedMetric.CreateAvailable(
                spec,
                new { From = fromAct, To = toAct, Duration = duration, Cases = caseCount },
                $"{transition} ({FormatDuration(duration)})",
                pairPerfBlock?.BlockId ?? Guid.Empty,
                pairPerfBlock != null ? FindNotebookIdForBlock(pairPerfBlock.BlockId, result) : Guid.Empty,
                pairPerfBlock?.Title);
        }

        /// <summary>
        /// Helper to find transition with maximum duration from Pair Performance calculator.
        /// </summary>
        private (string from, string to, double duration, int caseCount)? FindMaxDurationTransition(InsightsSectionResult result)
        {
            // Shared by the three bottleneck metrics; each call repeats the block search and the
            // sort.
            var pairPerfBlock = FindBlockByOperator(result, "CalculatorPairPerformance");
            if (pairPerfBlock?.TableRows == null || pairPerfBlock.TableRows.Count == 0)
            {
                return null;
            }

            // Get the row with maximum total duration
            var maxRow = pairPerfBlock.TableRows
                .OrderByDescending(r => GetDurationValue(r))
                .FirstOrDefault();

            // FirstOrDefault on a non-empty list always returns a row, so this guard only matters
            // if the list holds a null row.
            if (maxRow == null)
            {
                return null;
            }

            // Activity1 and Activity2 are tried before the longer names; a transition without both
            // names gives null below, so all three bottleneck metrics become null.
            var fromAct = GetColumnValue(maxRow, "Activity1", "From Activity", "FromActivity", "Source", "From")?.ToString();
            var toAct = GetColumnValue(maxRow, "Activity2", "To Activity", "ToActivity", "Target", "To")?.ToString();
            var duration = GetDurationValue(maxRow);
            // The case count is truncated to int and is 0 when no count column exists.
            var caseCount = (int)ConvertToDouble(GetColumnValue(maxRow, "CaseCount", "Case Count", "Count", "Cases"));

            if (string.IsNullOrEmpty(fromAct) || string.IsNullOrEmpty(toAct))
            {
                return null;
            }

            return (fromAct, toAct, duration, caseCount);
        }

        /// <summary>
        /// Extracts the share of cases following the most common variant (happy path).
        /// </summary>
        private ExtractedMetric ExtractHappyPathPercentage(MetricSpec spec, InsightsSectionResult result)
        {
            // Look for Pivot One Row with variant/case percentage, or Process Variants
            var pivotBlock = FindBlockByOperator(result, "CalculatorPivotOneRow")
                          ?? FindBlockByOperator(result, "CalculatorProcessVariants");
            // A PivotOneRow block is preferred and ProcessVariants is used only when none exists;
            // the first PivotOneRow block is taken even if it describes something other than
            // variants.
            if (pivotBlock?.TableRows == null || pivotBlock.TableRows.Count == 0)
            {
                return null;
            }

            // Typically row 1 is the most common variant (happy path)
            var row = pivotBlock.TableRows[0];

            // The first column whose name contains "percent", or is exactly "%", and that parses
            // as a number is returned as is, so its scale is whatever the calculator used.
            foreach (var kvp in row)
            {
                var lowerKey = kvp.Key.ToLowerInvariant();
                if (lowerKey.Contains("percent") || lowerKey == "%")
                {
                    if (double.TryParse(kvp.Value?.ToString(), out var pct))
                    {
                        return ExtractedMetric.CreateAvailable(
                            spec,
                            pct,
                            $"{pct:F1}%",
                            pivotBlock.BlockId,
                            FindNotebookIdForBlock(pivotBlock.BlockId, result),
                            pivotBlock.Title);
                    }
                }
            }

            // Try to calculate from variant count and total cases
            var totalCases = GetTotalCases(result);
            // Fallback: the first count-like column of the first row divided by total cases, so
            // 300 of 1200 cases gives 25.0%.
            if (totalCases.HasValue && totalCases.Value > 0)
            {
                foreach (var kvp in row)
                {
                    var lowerKey = kvp.Key.ToLowerInvariant();
                    if (lowerKey.Contains("count") || lowerKey.Contains("cases") || lowerKey == "frequency")
                    {
                        if (double.TryParse(kvp.Value?.ToString(), out var count))
                        {
                            var pct = (count / totalCases.Value) * 100;
                            return ExtractedMetric.CreateAvailable(
                                spec,
                                pct,
                                $"{pct:F1}%",
                                pivotBlock.BlockId,
                                FindNotebookIdForBlock(pivotBlock.BlockId, result),
                                pivotBlock.Title);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Extracts the number of variants needed to cover X% of cases.
        /// </summary>
        private ExtractedMetric ExtractVariantsForCoverage(MetricSpec spec, InsightsSectionResult result, double targetCoverage)
        {
            var pivotBlock = FindBlockByOperator(result, "CalculatorPivotOneRow")
                          ?? FindBlockByOperator(result, "CalculatorProcessVariants");
            if (pivotBlock?.TableRows == null || pivotBlock.TableRows.Count == 0)
            {
                return null;
            }

            var totalCases = GetTotalCases(result);
            // Without a positive case total there is no target to reach, so null is returned.
            if (!totalCases.HasValue || totalCases.Value <= 0)
            {
                return null;
            }

            // Find the count column
            string countColumn = null;
            // The count column is the first key of the first row that contains "count" or "cases",
            // or equals "frequency".
            foreach (var kvp in pivotBlock.TableRows[0])
            {
                var lowerKey = kvp.Key.ToLowerInvariant();
                if (lowerKey.Contains("count") || lowerKey.Contains("cases") || lowerKey == "frequency")
                {
                    countColumn = kvp.Key;
                    break;
                }
            }

            if (countColumn == null)
            {
                return null;
            }

            // Sum variants in order until we hit target coverage
            double running = 0;
            int variantsNeeded = 0;
            // Worked example: 100 total cases at 0.8 need 80; rows with 50, 20 and 15 cases reach
            // 50, 70, 85, so 3 variants are needed. Rows are taken in their given order, so they
            // must already be sorted by descending count for this to be the minimum.
            double targetCases = totalCases.Value * targetCoverage;

            foreach (var row in pivotBlock.TableRows)
            {
                if (row.TryGetValue(countColumn, out var countObj) && countObj != null)
                {
                    if (double.TryParse(countObj.ToString(), out var count))
                    {
                        running += count;
                        variantsNeeded++;
                        // If the rows never reach the target, variantsNeeded ends as the number of
                        // rows with a parsable count.
                        if (running >= targetCases)
                        {
                            break;
                        }
                    }
                }
            }

            return ExtractedMetric.CreateAvailable(
                spec,
                variantsNeeded,
                $"{variantsNeeded}",
                pivotBlock.BlockId,
                FindNotebookIdForBlock(pivotBlock.BlockId, result),
                pivotBlock.Title);
        }

        /// <summary>
        /// Counts variants that contain exactly 1 case.
        /// </summary>
        private ExtractedMetric ExtractSingleCaseVariants(MetricSpec spec, InsightsSectionResult result)
        {
            var pivotBlock = FindBlockByOperator(result, "CalculatorPivotOneRow")
                          ?? FindBlockByOperator(result, "CalculatorProcessVariants");
            if (pivotBlock?.TableRows == null || pivotBlock.TableRows.Count == 0)
            {
                return null;
            }

            string countColumn = null;
            foreach (var kvp in pivotBlock.TableRows[0])
            {
                var lowerKey = kvp.Key.ToLowerInvariant();
                if (lowerKey.Contains("count") || lowerKey.Contains("cases") || lowerKey == "frequency")
                {
                    countColumn = kvp.Key;
                    break;
                }
            }

            if (countColumn == null)
            {
                return null;
            }

            int singleCaseVariants = 0;
            foreach (var row in pivotBlock.TableRows)
            {
                if (row.TryGetValue(countColumn, out var countObj) && countObj != null)
                {
                    // Only a count of exactly 1 qualifies; unparsable counts are skipped.
                    if (double.TryParse(countObj.ToString(), out var count) && count == 1)
                    {
                        singleCaseVariants++;
                    }
                }
            }

            return ExtractedMetric.CreateAvailable(
                spec,
                singleCaseVariants,
                $"{singleCaseVariants}",
                pivotBlock.BlockId,
                FindNotebookIdForBlock(pivotBlock.BlockId, result),
                pivotBlock.Title);
        }

        /// <summary>
        /// Calculates variants per 100 cases (diversity metric).
        /// </summary>
        private ExtractedMetric ExtractVariantsPer100Cases(MetricSpec spec, InsightsSectionResult result)
        {
            // Worked example: 150 variants and 1200 cases give 150 / 1200 * 100 = 12.50.
            var totalCases = GetTotalCases(result);
            if (!totalCases.HasValue || totalCases.Value <= 0)
            {
                return null;
            }

            // Try to get unique variant count
            var variantCountBlock = FindBlockByOperator(result, "CalculatorUniqueCaseColumnValues");
            int variantCount = 0;

            // Check SingleValue first (scalar output)
            if (variantCountBlock?.SingleValue != null)
            {
                // When a UniqueCaseColumnValues block has a SingleValue, the pivot blocks are not
                // consulted even if that value fails to parse; variantCount then stays 0 and the
                // metric is null.
                if (int.TryParse(variantCountBlock.SingleValue.ToString(), out var count))
                {
                    variantCount = count;
                }
            }
            else
            {
                // Try pivot one row
                var pivotBlock = FindBlockByOperator(result, "CalculatorPivotOneRow")
                              ?? FindBlockByOperator(result, "CalculatorProcessVariants");
                // The pivot fallback uses FirstTableRowCount, taken as one row per variant, and
                // leaves the count at 0 when it is not set.
                if (pivotBlock != null)
                {
                    // Check FirstTableRowCount first
                    if (pivotBlock.FirstTableRowCount.HasValue)
                    {
                        variantCount = pivotBlock.FirstTableRowCount.Value;
                    }
                }
            }

            // An unknown variant count gives null instead of reporting zero variants per 100
            // cases.
            if (variantCount == 0)
            {
                return null;
            }

            var per100 = (variantCount / totalCases.Value) * 100;
            return ExtractedMetric.CreateAvailable(
                spec,
                per100,
                $"{per100:F2}",
                Guid.Empty,
                Guid.Empty,
                "Calculated from variant count and total cases");
        }

        /// <summary>
        /// Calculates average number of activities per variant path.
        /// </summary>
        private ExtractedMetric ExtractAverageVariantLength(MetricSpec spec, InsightsSectionResult result)
        {
            var pivotBlock = FindBlockByOperator(result, "CalculatorPivotOneRow")
                          ?? FindBlockByOperator(result, "CalculatorProcessVariants");
            if (pivotBlock?.TableRows == null || pivotBlock.TableRows.Count == 0)
            {
                return null;
            }

            // Find variant path column
            string variantColumn = null;
            string lengthColumn = null;

            // The loop does not stop at a match, so when several keys qualify, the last one in
            // dictionary order wins for each role.
            foreach (var kvp in pivotBlock.TableRows[0])
            {
                var lowerKey = kvp.Key.ToLowerInvariant();
                if (lowerKey.Contains("variant") || lowerKey.Contains("path") || lowerKey == "process variant")
                {
                    variantColumn = kvp.Key;
                }
                else if (lowerKey.Contains("length") || lowerKey.Contains("steps") || lowerKey.Contains("activities"))
                {
                    lengthColumn = kvp.Key;
                }
            }

            // If we have explicit length column, use it
            if (lengthColumn != null)
            {
                // An explicit length column is preferred; if none of its values parse, the code
                // moves on to counting path steps.
                double totalLength = 0;
                int count = 0;
                foreach (var row in pivotBlock.TableRows)
                {
                    if (row.TryGetValue(lengthColumn, out var lenObj) && lenObj != null)
                    {
                        if (double.TryParse(lenObj.ToString(), out var len))
                        {
                            totalLength += len;
                            count++;
                        }
                    }
                }

                if (count > 0)
                {
                    var avgLength = totalLength / count;
                    return ExtractedMetric.CreateAvailable(
                        spec,
                        avgLength,
                        $"{avgLength:F1} steps",
                        pivotBlock.BlockId,
                        FindNotebookIdForBlock(pivotBlock.BlockId, result),
                        pivotBlock.Title);
                }
            }

            // Count steps from variant path string (e.g., "A->B->C")
            if (variantColumn != null)
            {
                // Step counting runs only when no length column produced a result.
                double totalLength = 0;
                int count = 0;

                foreach (var row in pivotBlock.TableRows)
                {
                    if (row.TryGetValue(variantColumn, out var varObj) && varObj != null)
                    {
                        var variantPath = varObj.ToString();
                        // Count steps by splitting on common delimiters
                        var steps = (variantPath ?? "")
                            .Split(new[] { "->", " -> ", ", ", ";" }, StringSplitOptions.RemoveEmptyEntries);
                        // Steps are split on "->", " -> ", ", " and ";", dropping empty pieces, so
                        // "A->B->C" gives 3 steps; a path with no delimiter counts as 1.
                        if (steps.Length > 0)
                        {
                            totalLength += steps.Length;
                            count++;
                        }
                    }
                }

                if (count > 0)
                {
                    var avgLength = totalLength / count;
                    return ExtractedMetric.CreateAvailable(
                        spec,
                        avgLength,
                        $"{avgLength:F1} steps",
                        pivotBlock.BlockId,
                        FindNotebookIdForBlock(pivotBlock.BlockId, result),
                        pivotBlock.Title);
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the longest variant by number of activities.
        /// </summary>
        private ExtractedMetric ExtractLongestVariant(MetricSpec spec, InsightsSectionResult result)
        {
            var pivotBlock = FindBlockByOperator(result, "CalculatorPivotOneRow")
                          ?? FindBlockByOperator(result, "CalculatorProcessVariants");
            if (pivotBlock?.TableRows == null || pivotBlock.TableRows.Count == 0)
            {
                return null;
            }

            // Find variant path column
            string variantColumn = null;
            // Unlike ExtractAverageVariantLength, this stops at the first variant-like key.
            foreach (var kvp in pivotBlock.TableRows[0])
            {
                var lowerKey = kvp.Key.ToLowerInvariant();
                if (lowerKey.Contains("variant") || lowerKey.Contains("path") || lowerKey == "process variant")
                {
                    variantColumn = kvp.Key;
                    break;
                }
            }

            if (variantColumn == null)
            {
                return null;
            }

            string longestVariant = null;
            int maxLength = 0;

            foreach (var row in pivotBlock.TableRows)
            {
                if (row.TryGetValue(variantColumn, out var varObj) && varObj != null)
                {
                    var variantPath = varObj.ToString();
                    // Count steps by splitting on common delimiters
                    var steps = (variantPath ?? "")
                        .Split(new[] { "->", " -> ", ", ", ";" }, StringSplitOptions.RemoveEmptyEntries);
                    // A strict comparison keeps the first of equally long variants.
                    if (steps.Length > maxLength)
                    {
                        maxLength = steps.Length;
                        longestVariant = variantPath;
                    }
                }
            }

            if (longestVariant != null)
            {
                // The value is the step count, not the path, so a longest path "A->B->C->D" gives
                // 4 and "4 steps".
                return ExtractedMetric.CreateAvailable(
                    spec,
                    maxLength,
                    $"{maxLength} steps",
                    pivotBlock.BlockId,
                    FindNotebookIdForBlock(pivotBlock.BlockId, result),
                    pivotBlock.Title);
            }

            return null;
        }

        #endregion

        #region Section 6 Derived Metrics - Resource Calculation Methods

        /// <summary>
        /// Extracts the resource with the highest case count from resource frequency calculator.
        /// </summary>
        private ExtractedMetric ExtractBusiestResource(MetricSpec spec, InsightsSectionResult result)
        {
            // A ResourceFrequency block is preferred; otherwise the first PivotOneRow block in the
            // section is used, whatever it counts.
            var resourceBlock = FindBlockByOperator(result, "CalculatorResourceFrequency")
                             ?? FindBlockByOperator(result, "CalculatorPivotOneRow");
            if (resourceBlock?.TableRows == null || resourceBlock.TableRows.Count == 0)
            {
                return null;
            }

            // First row should be the busiest resource
            var firstRow = resourceBlock.TableRows[0];

            // Look for any column containing resource, user, name, performer
            foreach (var kvp in firstRow)
            {
                var lowerKey = kvp.Key.ToLowerInvariant();
                // The first row's first key that contains "resource" or "name", or equals "user"
                // or "performer", supplies the answer, so the calculator must list the busiest
                // resource first; the raw value is the metric value.
                if (lowerKey.Contains("resource") || lowerKey.Contains("name") || lowerKey == "user" || lowerKey == "performer")
                {
                    return ExtractedMetric.CreateAvailable(
                        spec,
                        kvp.Value,
                        kvp.Value?.ToString() ?? "Unknown",
                        resourceBlock.BlockId,
                        FindNotebookIdForBlock(resourceBlock.BlockId, result),
                        resourceBlock.Title);
                }
            }

            return null;
        }

        /// <summary>
        /// Extracts the resource with the lowest average duration (fastest).
        /// </summary>
        private ExtractedMetric ExtractFastestResource(MetricSpec spec, InsightsSectionResult result)
        {
            var pivotBlock = FindBlockByOperator(result, "CalculatorPivotOneRow");
            if (pivotBlock?.TableRows == null || pivotBlock.TableRows.Count == 0)
            {
                return null;
            }

            var row = pivotBlock.TableRows[0];
            string resourceCol = null;
            string durationCol = null;

            // Find resource and duration columns (flexible column detection)
            foreach (var kvp in row)
            {
                var lowerKey = kvp.Key.ToLowerInvariant();
                // Neither column search stops early, so the last matching key in dictionary order
                // is used for each role; a key that passes both tests counts as the resource
                // column because that test runs first.
                if (lowerKey.Contains("resource") || lowerKey.Contains("name") || lowerKey == "user" || lowerKey == "performer")
                {
                    resourceCol = kvp.Key;
                }
                else if (lowerKey.Contains("duration") || lowerKey.Contains("avg") || lowerKey.Contains("time"))
                {
                    durationCol = kvp.Key;
                }
            }

            if (resourceCol == null || durationCol == null)
            {
                return null;
            }

            // Find minimum duration (excluding 0)
            string fastestResource = null;
            // Starting at double.MaxValue lets the first positive duration win; zero and
            // unparsable durations are skipped, and ties keep the earlier row.
            double minDuration = double.MaxValue;
            object minDurationValue = null;

            foreach (var r in pivotBlock.TableRows)
            {
                var duration = ConvertToDouble(r.GetValueOrDefault(durationCol));
                if (duration > 0 && duration < minDuration)
                {
                    minDuration = duration;
                    fastestResource = r.GetValueOrDefault(resourceCol)?.ToString();
                    minDurationValue = r.GetValueOrDefault(durationCol);
                }
            }

            if (fastestResource == null)
            {
                return null;
            }

            // The raw duration object is kept for display, and FormatDuration reads a number as
            // seconds.
            return ExtractedMetric.CreateAvailable(
                spec,
                new { Resource = fastestResource, Duration = minDurationValue },
                fastestResource + ": " + FormatDuration(minDurationValue),
                pivotBlock.BlockId,
                FindNotebookIdForBlock(pivotBlock.BlockId, result),
                pivotBlock.Title);
        }

        /// <summary>
        /// Extracts the resource with the highest average duration (slowest).
        /// </summary>
        private ExtractedMetric ExtractSlowestResource(MetricSpec spec, InsightsSectionResult result)
        {
            var pivotBlock = FindBlockByOperator(result, "CalculatorPivotOneRow");
            if (pivotBlock?.TableRows == null || pivotBlock.TableRows.Count == 0)
            {
                return null;
            }

            var row = pivotBlock.TableRows[0];
            string resourceCol = null;
            string durationCol = null;

            // Find resource and duration columns (flexible column detection)
            foreach (var kvp in row)
            {
                var lowerKey = kvp.Key.ToLowerInvariant();
                if (lowerKey.Contains("resource") || lowerKey.Contains("name") || lowerKey == "user" || lowerKey == "performer")
                {
                    resourceCol = kvp.Key;
                }
                else if (lowerKey.Contains("duration") || lowerKey.Contains("avg") || lowerKey.Contains("time"))
                {
                    durationCol = kvp.Key;
                }
            }

            if (resourceCol == null || durationCol == null)
            {
                return null;
            }

            // Find maximum duration
            string slowestResource = null;
            // Starting at 0 means only positive durations can be chosen; if every duration is zero
            // or unparsable, slowestResource stays null and the metric is null.
            double maxDuration = 0;
            object maxDurationValue = null;

            foreach (var r in pivotBlock.TableRows)
            {
                var duration = ConvertToDouble(r.GetValueOrDefault(durationCol));
                if (duration > maxDuration)
                {
                    maxDuration = duration;
                    slowestResource = r.GetValueOrDefault(resourceCol)?.ToString();
                    maxDurationValue = r.GetValueOrDefault(durationCol);
                }
            }

            if (slowestResource == null)
            {
                return null;
            }

            return ExtractedMetric.CreateAvailable(
                spec,
                new { Resource = slowestResource, Duration = maxDurationValue },
                slowestResource + ": " + FormatDuration(maxDurationValue),
                pivotBlock.BlockId,
                FindNotebookIdForBlock(pivotBlock.BlockId, result),
                pivotBlock.Title);
        }

        /// <summary>
        /// Calculates the percentage of handovers where from and to are the same resource.
        /// </summary>
        private ExtractedMetric ExtractSelfWorkPercentage(MetricSpec spec, InsightsSectionResult result)
        {
            // Look for Handover block which contains From/To resource pairs
            var handoverBlock = FindBlockByOperator(result, "CalculatorHandover");
            if (handoverBlock?.TableRows == null || handoverBlock.TableRows.Count == 0)
            {
                return null;
            }

            // Counts are summed as doubles, so fractional counts are kept.
            double totalHandovers = 0;
            double selfHandovers = 0;

            foreach (var row in handoverBlock.TableRows)
            {
                string fromResource = null;
                string toResource = null;
                double count = 0;

                // Each key is classified by the first test it passes: source, then target, then
                // count.
                foreach (var kvp in row)
                {
                    var lowerKey = kvp.Key.ToLowerInvariant();
                    if (lowerKey.Contains("from") || lowerKey == "source")
                    {
                        fromResource = kvp.Value?.ToString();
                    }
                    else if (lowerKey.Contains("to") || lowerKey == "target" || lowerKey == "successor")
                    {
                        toResource = kvp.Value?.ToString();
                    }
                    else if (lowerKey.Contains("count") || lowerKey == "value" || lowerKey == "frequency")
                    {
                        count = ConvertToDouble(kvp.Value);
                    }
                }

                // Rows without a positive count add to neither total.
                if (count > 0)
                {
                    totalHandovers += count;
                    // Resource names are compared ignoring case, and two null names also count as
                    // equal.
                    if (string.Equals(fromResource, toResource, StringComparison.OrdinalIgnoreCase))
                    {
                        selfHandovers += count;
                    }
                }
            }

            if (totalHandovers <= 0)
            {
                return null;
            }

            // Worked example: rows (A, A, 10) and (A, B, 30) give 10 self handovers out of 40,
            // which is 25.0%.
            var percentage = (selfHandovers / totalHandovers) * 100;
            return ExtractedMetric.CreateAvailable(
                spec,
                percentage,
                $"{percentage:F1}%",
                handoverBlock.BlockId,
                FindNotebookIdForBlock(handoverBlock.BlockId, result),
                handoverBlock.Title);
        }

        /// <summary>
        /// Gets the average number of handovers per case.
        /// </summary>
        private ExtractedMetric ExtractAvgHandoversPerCase(MetricSpec spec, InsightsSectionResult result)
        {
            // Handover calculator returns a scalar (SingleValue) representing total handovers
            var handoverBlock = FindBlockByOperator(result, "CalculatorHandover");
            // Here the Handover block is read as a scalar total, unlike ExtractSelfWorkPercentage,
            // which reads its rows.
            if (handoverBlock?.SingleValue == null)
            {
                return null;
            }

            var totalCases = GetTotalCases(result);
            if (!totalCases.HasValue || totalCases.Value <= 0)
            {
                return null;
            }

            // Average = total handovers / total cases
            if (double.TryParse(handoverBlock.SingleValue.ToString(), out var totalHandovers))
            {
                // Worked example: 2400 handovers over 1200 cases give 2.00.
                var avg = totalHandovers / totalCases.Value;
                return ExtractedMetric.CreateAvailable(
                    spec,
                    avg,
                    $"{avg:F2}",
                    handoverBlock.BlockId,
                    FindNotebookIdForBlock(handoverBlock.BlockId, result),
                    handoverBlock.Title);
            }

            return null;
        }

        /// <summary>
        /// Gets the average repetitions per case.
        /// Not derivable from this section's results, so it is reported as unavailable.
        /// </summary>
        private ExtractedMetric ExtractAvgRepetitionsPerCase(MetricSpec spec, InsightsSectionResult result)
        {
            var rateBlock = FindBlockByOperator(result, "CalculatorRate");

            // Returning null hands the metric on to the calculator-block path in
            // ExtractSingleMetricInternal.
            return null;
        }

        #endregion

        #region Section 4 Derived Metrics - Activity & Variant Calculation Methods

        /// <summary>
        /// Gets count of unique activities present in 100% of cases (core activities).
        /// </summary>
        private ExtractedMetric ExtractActivityCoverage100(MetricSpec spec, InsightsSectionResult result)
        {
            var pivotBlock = FindBlockByOperator(result, "CalculatorPivotOneRow");
            if (pivotBlock?.TableRows == null || pivotBlock.TableRows.Count == 0)
            {
                return null;
            }

            // Find case percent column
            string percentColumn = null;
            // The percent column is the first key containing "percent" or equal to "%".
            foreach (var kvp in pivotBlock.TableRows[0])
            {
                var lowerKey = kvp.Key.ToLowerInvariant();
                if (lowerKey.Contains("percent") || lowerKey == "%" || lowerKey.Contains("case percent"))
                {
                    percentColumn = kvp.Key;
                    break;
                }
            }

            if (percentColumn == null)
            {
                return null;
            }

            // Count activities with 100% case coverage
            int count = 0;
            foreach (var row in pivotBlock.TableRows)
            {
                if (row.TryGetValue(percentColumn, out var pctValue) && pctValue != null)
                {
                    // Coverage counts as full when it lies within 0.001 of 1 on a fraction scale
                    // or within 0.1 of 100 on a percent scale, which absorbs floating-point error.
                    if (double.TryParse(pctValue.ToString(), out var pct))
                    {
                        // Check for 1.0 or 100% (use tolerance for floating point)
                        if (pct >= 0.999 && pct <= 1.001 || pct >= 99.9 && pct <= 100.1)
                        {
                            count++;
                        }
                    }
                }
            }

            // No matching activity still gives an available result of 0.
            return ExtractedMetric.CreateAvailable(
                spec,
                count,
                $"{count}",
                pivotBlock.BlockId,
                FindNotebookIdForBlock(pivotBlock.BlockId, result),
                pivotBlock.Title);
        }

        /// <summary>
        /// Gets count of activities appearing in <5% of cases (outlier activities).
        /// </summary>
        private ExtractedMetric ExtractRareActivities(MetricSpec spec, InsightsSectionResult result)
        {
            var pivotBlock = FindBlockByOperator(result, "CalculatorPivotOneRow");
            if (pivotBlock?.TableRows == null || pivotBlock.TableRows.Count == 0)
            {
                return null;
            }

            // Find case percent column
            string percentColumn = null;
            foreach (var kvp in pivotBlock.TableRows[0])
            {
                var lowerKey = kvp.Key.ToLowerInvariant();
                if (lowerKey.Contains("percent") || lowerKey == "%" || lowerKey.Contains("case percent"))
                {
                    percentColumn = kvp.Key;
                    break;
                }
            }

            if (percentColumn == null)
            {
                return null;
            }

            // Count activities with < 5% case coverage
            int count = 0;
            foreach (var row in pivotBlock.TableRows)
            {
                if (row.TryGetValue(percentColumn, out var pctValue) && pctValue != null)
                {
                    // Both scales are handled: below 0.05 is under 5% on the 0-1 scale, and values
                    // between 1 and 5 count on the 0-100 scale. So 0.03 and 3 both count, while
                    // 0.5, 50 and exactly 1 do not.
                    if (double.TryParse(pctValue.ToString(), out var pct))
                    {
                        // Percent might be 0-1 or 0-100 scale
                        if (pct < 0.05 || pct > 1 && pct < 5) // 0-1 scale or 0-100 scale
                        {
                            count++;
                        }
                    }
                }
            }

            return ExtractedMetric.CreateAvailable(
                spec,
                count,
                $"{count}",
                pivotBlock.BlockId,
                FindNotebookIdForBlock(pivotBlock.BlockId, result),
                pivotBlock.Title);
        }

        /// <summary>
        /// Gets percentage of cases completing in <1 hour total duration.
        /// </summary>
        private ExtractedMetric ExtractShortCaseRate(MetricSpec spec, InsightsSectionResult result)
        {
            // Use histogram data to count cases with duration < 1 hour
            var histogramBlock = FindBlockByOperator(result, "CalculatorHistogram");
            if (histogramBlock?.TableRows == null || histogramBlock.TableRows.Count == 0)
            {
                return null;
            }

            // Total cases comes from the shared context or the Data Information block, not from
            // the sum of the histogram bins.
            var totalCases = GetTotalCases(result);
            if (!totalCases.HasValue || totalCases.Value <= 0)
            {
                return null;
            }

            // Sum counts where duration is < 3600 seconds (1 hour)
            double shortCasesCount = 0;
            // A bin counts in full when its lower bound is under 3600 seconds, even if it reaches
            // past one hour. Bins from 0 (40 cases), from 1800 (30) and from 5400 (30) with 100
            // total cases give 70, shown as 70.0%.
            foreach (var row in histogramBlock.TableRows)
            {
                // The lower bound comes from FromValue, From or Min, and the count from Count or
                // Frequency; see GetIntValue for how unparsable counts become 0.
                var fromValue = ConvertToDouble(GetColumnValue(row, "FromValue", "From", "Min"));
                var count = GetIntValue(row, "Count", "Frequency");

                // Duration in seconds - less than 3600 (1 hour)
                if (fromValue < 3600)
                {
                    shortCasesCount += count;
                }
            }

            var percentage = (shortCasesCount / totalCases.Value) * 100;
            return ExtractedMetric.CreateAvailable(
                spec,
                percentage,
                $"{percentage:F1}%",
                histogramBlock.BlockId,
                FindNotebookIdForBlock(histogramBlock.BlockId, result),
                histogramBlock.Title);
        }

        /// <summary>
        /// Gets coefficient of variation (stddev / mean * 100) from histogram.
        /// </summary>
        private ExtractedMetric ExtractCoefficientOfVariation(MetricSpec spec, InsightsSectionResult result)
        {
            var histogramBlock = FindBlockByOperator(result, "CalculatorHistogram");
            if (histogramBlock?.TableData != null)
            {
                var mean = ConvertToDouble(histogramBlock.TableData.GetValueOrDefault("Mean"));
                var stdev = ConvertToDouble(histogramBlock.TableData.GetValueOrDefault("Stdev"));

                if (mean > 0)
                {
                    // Worked example: mean 200 and Stdev 50 give 25.0%; a missing or zero mean
                    // gives null.
                    var cv = (stdev / mean) * 100;
                    return ExtractedMetric.CreateAvailable(
                        spec,
                        cv,
                        $"{cv:F1}%",
                        histogramBlock.BlockId,
                        FindNotebookIdForBlock(histogramBlock.BlockId, result),
                        histogramBlock.Title);
                }
            }

            return null;
        }

        /// <summary>
        /// Calculates linear trend slope from Value Over Time data.
        /// Returns "Improving" if slope is negative (decreasing duration), "Degrading" if positive.
        /// </summary>
        private ExtractedMetric ExtractDurationTrendDirection(MetricSpec spec, InsightsSectionResult result)
        {
            // At least three periods are needed before a trend is reported.
            var vtoBlock = FindBlockByOperator(result, "CalculatorValueOverTime");
            if (vtoBlock?.TableRows == null || vtoBlock.TableRows.Count < 3)
            {
                return null;
            }

            var values = new List<double>();
            foreach (var row in vtoBlock.TableRows)
            {
                // Only a column named exactly Value, ignoring case, is read; rows without it are
                // skipped, which can leave fewer than three values.
                var valueCol = row.Keys.FirstOrDefault(k =>
                    k.Equals("Value", StringComparison.OrdinalIgnoreCase));
                if (valueCol != null && row.TryGetValue(valueCol, out var val))
                {
                    values.Add(ConvertToDouble(val));
                }
            }

            if (values.Count < 3)
            {
                return null;
            }

            // Calculate simple linear regression slope
            var slope = CalculateSlope(values.ToArray());
            var mean = values.Average();
            // The slope times the number of periods approximates the total change across the
            // series, expressed as a percentage of the mean. Values 10, 12, 14 have slope 2 and
            // mean 12, so 2 * 3 / 12 * 100 = 50, reported as "Degrading (up 50%)".
            var normalizedSlope = (mean > 0) ? (slope * values.Count) / mean * 100 : 0;

            string direction;
            // A change within plus or minus 5% counts as Stable; a falling series is labelled
            // Improving.
            if (normalizedSlope < -5)
            {
                direction = $"Improving (down {Math.Abs(normalizedSlope):F0}%)";
            }
            else if (normalizedSlope > 5)
            {
                direction = $"Degrading (up {normalizedSlope:F0}%)";
            }
            else
            {
                direction = "Stable";
            }

            return ExtractedMetric.CreateAvailable(
                spec,
                direction,
                direction,
                vtoBlock.BlockId,
                FindNotebookIdForBlock(vtoBlock.BlockId, result),
                vtoBlock.Title);
        }

        /// <summary>
        /// Simple linear regression slope calculation.
        /// </summary>
        private static double CalculateSlope(double[] values)
        {
            // Least-squares slope with x as the index 0, 1, 2 and so on. For 10, 12, 14: sumX 3,
            // sumY 36, sumXY 40, sumX2 5, giving (3 * 40 - 3 * 36) / (3 * 5 - 9) = 12 / 6 = 2.
            int n = values.Length;
            if (n < 2) return 0;

            double sumX = 0, sumY = 0, sumXY = 0, sumX2 = 0;

            for (int i = 0; i < n; i++)
            {
                sumX += i;
                sumY += values[i];
                sumXY += i * values[i];
                sumX2 += i * i;
            }

            var denominator = n * sumX2 - sumX * sumX;
            // Guards the division; with x as indexes the denominator is positive whenever there
            // are two or more values.
            if (Math.Abs(denominator) < 0.0001)
                return 0;

            return (n * sumXY - sumX * sumY) / denominator;
        }

        #endregion

        #region Section 5 Derived Metrics - Decision Tree Calculation Methods

        /// <summary>
        /// Gets combined top issues from both duration and rework driver analysis.
        /// </summary>
        private ExtractedMetric ExtractCombinedTopIssues(MetricSpec spec, InsightsSectionResult result)
        {
            var drivers = new List<string>();

            // Collect from decision tree blocks
            foreach (var notebook in result.NotebookResults)
            {
                foreach (var block in notebook.BlockResults)
                {
                    // Every DecisionTree block in every notebook adds its first row, so a section
                    // with both a duration tree and a rework tree yields two entries.
                    if (block.OperatorName?.Equals("CalculatorDecisionTree", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        if (block.TableRows != null && block.TableRows.Count > 0)
                        {
                            var topRow = block.TableRows[0];
                            var category = GetColumnValue(topRow, "Attribute", "AttributeName")?.ToString();
                            var value = GetColumnValue(topRow, "Value", "AttributeValue")?.ToString();

                            // Rows lacking an attribute or a value are skipped; the value is the
                            // list of strings, joined with "; " for display.
                            if (!string.IsNullOrEmpty(category) && !string.IsNullOrEmpty(value))
                            {
                                drivers.Add($"{category} = {value}");
                            }
                        }
                    }
                }
            }

            if (drivers.Count == 0)
            {
                return null;
            }

            return ExtractedMetric.CreateAvailable(
                spec,
                drivers,
                string.Join("; ", drivers),
                Guid.Empty,
                Guid.Empty,
                "Combined from Decision Tree analysis");
        }

        /// <summary>
        /// Gets actionable drivers from decision trees.
        /// </summary>
        private ExtractedMetric ExtractActionableDrivers(MetricSpec spec, InsightsSectionResult result)
        {
            // Same calculation and output as combined_top_issues.
            return ExtractCombinedTopIssues(spec, result);
        }

        /// <summary>
        /// Gets total percentage explained by decision tree analysis across all factors.
        /// </summary>
        private ExtractedMetric ExtractTotalExplainedPercent(MetricSpec spec, InsightsSectionResult result)
        {
            double totalExplained = 0;

            foreach (var notebook in result.NotebookResults)
            {
                foreach (var block in notebook.BlockResults)
                {
                    if (block.OperatorName?.Equals("CalculatorDecisionTree", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        if (block.TableRows != null)
                        {
                            foreach (var row in block.TableRows)
                            {
                                // Values in (0, 1] are fractions and are scaled to percent; larger
                                // values are taken as percent already. So 0.3, 0.25 and 45 add up
                                // to 30 + 25 + 45 = 100.
                                var pctValue = ConvertToDouble(GetColumnValue(row, "PercentExplained", "Percent", "Coverage"));
                                if (pctValue > 0 && pctValue <= 1)
                                {
                                    totalExplained += pctValue * 100;
                                }
                                else if (pctValue > 1)
                                {
                                    totalExplained += pctValue; // Already in percentage
                                }
                            }

                            // Cap at 100%
                            if (totalExplained > 100) totalExplained = 100;

                            // Only the first DecisionTree block with a row list is summed, because
                            // the method returns inside the loop; a block with no rows gives 0.0%.
                            return ExtractedMetric.CreateAvailable(
                                spec,
                                totalExplained,
                                $"{totalExplained:F1}%",
                                block.BlockId,
                                FindNotebookIdForBlock(block.BlockId, result),
                                block.Title);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the top duration driver from decision tree analysis.
        /// </summary>
        private ExtractedMetric ExtractTopDurationDriver(MetricSpec spec, InsightsSectionResult result)
        {
            var decisionTreeBlock = FindBlockByOperator(result, "CalculatorDecisionTree");
            if (decisionTreeBlock?.TableRows == null || decisionTreeBlock.TableRows.Count == 0)
            {
                return null;
            }

            // First row is the top predictor (highest importance/duration impact)
            var topRow = decisionTreeBlock.TableRows[0];
            // Column names are tried in the order Category, Factor, Attribute, and only the first
            // row of the first DecisionTree block is read.
            var category = GetColumnValue(topRow, "Category", "Factor", "Attribute");

            if (category == null)
            {
                return null;
            }

            return ExtractedMetric.CreateAvailable(
                spec,
                category,
                category.ToString() ?? "Unknown",
                decisionTreeBlock.BlockId,
                FindNotebookIdForBlock(decisionTreeBlock.BlockId, result),
                decisionTreeBlock.Title);
        }

        /// <summary>
        /// Gets the highest risk ratio from decision tree analysis.
        /// </summary>
        private ExtractedMetric ExtractTopRiskRatio(MetricSpec spec, InsightsSectionResult result)
        {
            var decisionTreeBlock = FindBlockByOperator(result, "CalculatorDecisionTree");
            if (decisionTreeBlock?.TableRows == null || decisionTreeBlock.TableRows.Count == 0)
            {
                return null;
            }

            // Look for risk ratio column
            var topRow = decisionTreeBlock.TableRows[0];
            var riskValue = ConvertToDouble(GetColumnValue(topRow, "RiskRatio", "Risk", "Ratio"));

            // ConvertToDouble turns a missing column into 0, so a missing or non-positive ratio
            // gives null.
            if (riskValue <= 0)
            {
                return null;
            }

            return ExtractedMetric.CreateAvailable(
                spec,
                riskValue,
                $"{riskValue:F2}x",
                decisionTreeBlock.BlockId,
                FindNotebookIdForBlock(decisionTreeBlock.BlockId, result),
                decisionTreeBlock.Title);
        }

        /// <summary>
        /// Gets the count of cases analyzed in the decision tree (from Rate calculator).
        /// </summary>
        private ExtractedMetric ExtractCasesAnalyzed(MetricSpec spec, InsightsSectionResult result)
        {
            var rateBlock = FindBlockByOperator(result, "CalculatorRate");
            if (rateBlock?.TableData == null)
            {
                return null;
            }

            // Rate calculator returns "All Data" count
            var allDataCol = rateBlock.TableData.GetValueOrDefault("All Data") ??
                             rateBlock.TableData.GetValueOrDefault("Total") ??
                             rateBlock.TableData.GetValueOrDefault("TotalCases");

            // The ?? chain moves on when a key is missing or holds null; the first non-null entry
            // of All Data, Total and TotalCases is used and truncated to int.
            if (allDataCol == null)
            {
                return null;
            }

            var count = (int)ConvertToDouble(allDataCol);
            return ExtractedMetric.CreateAvailable(
                spec,
                count,
                count.ToString("N0"),
                rateBlock.BlockId,
                FindNotebookIdForBlock(rateBlock.BlockId, result),
                rateBlock.Title);
        }

        /// <summary>
        /// Gets count of attributes used in decision tree (from Decision Tree calculator).
        /// </summary>
        private ExtractedMetric ExtractAttributesUsed(MetricSpec spec, InsightsSectionResult result)
        {
            var decisionTreeBlock = FindBlockByOperator(result, "CalculatorDecisionTree");
            if (decisionTreeBlock?.TableRows == null || decisionTreeBlock.TableRows.Count == 0)
            {
                return null;
            }

            // Count unique attributes
            var uniqueAttributes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in decisionTreeBlock.TableRows)
            {
                var attr = GetColumnValue(row, "Category", "Factor", "Attribute")?.ToString();
                if (!string.IsNullOrEmpty(attr))
                {
                    // If "Category = Value" format, extract just the attribute name
                    var attrName = attr.Contains('=') ? attr.Substring(0, attr.IndexOf('=')).Trim() : attr;
                    // An entry such as "Region = North" is reduced to "Region", so several splits
                    // on one attribute count once; the set also ignores case.
                    uniqueAttributes.Add(attrName);
                }
            }

            if (uniqueAttributes.Count == 0)
            {
                return null;
            }

            return ExtractedMetric.CreateAvailable(
                spec,
                uniqueAttributes.Count,
                $"{uniqueAttributes.Count} attributes",
                decisionTreeBlock.BlockId,
                FindNotebookIdForBlock(decisionTreeBlock.BlockId, result),
                decisionTreeBlock.Title);
        }

        #endregion

        #region Section 7 Derived Metrics - Time & Change Calculation Methods

        /// <summary>
        /// Gets total resources count from resource workload calculator.
        /// </summary>
        private ExtractedMetric ExtractTotalResources(MetricSpec spec, InsightsSectionResult result)
        {
            // Check if resource workload was already extracted for this section
            if (_currentSectionValues.TryGetValue("resource_workload", out var workloadObj))
            {
                // Available only when resource_workload was extracted earlier in the same
                // ExtractMetrics call with a row list as its value, as CreateTableMetric builds;
                // one resource is counted per row.
                if (workloadObj is List<Dictionary<string, object>> workload)
                {
                    return ExtractedMetric.CreateAvailable(
                        spec,
                        workload.Count,
                        workload.Count.ToString("N0"),
                        Guid.Empty,
                        Guid.Empty,
                        "Calculated from resource workload");
                }
            }

            // Fallback: Find the resource workload block
            var resourceBlock = FindBlockByOperator(result, "CalculatorPivotOneRow");
            // Otherwise the first PivotOneRow block is used, if its first row has a column
            // containing "resource".
            if (resourceBlock?.TableRows != null)
            {
                var hasResource = resourceBlock.TableRows.Count > 0 &&
                    resourceBlock.TableRows[0].Keys.Any(k =>
                        k.ToLowerInvariant().Contains("resource"));

                if (hasResource)
                {
                    return ExtractedMetric.CreateAvailable(
                        spec,
                        resourceBlock.TableRows.Count,
                        resourceBlock.TableRows.Count.ToString("N0"),
                        resourceBlock.BlockId,
                        FindNotebookIdForBlock(resourceBlock.BlockId, result),
                        resourceBlock.Title);
                }
            }

            return null;
        }

        /// <summary>
        /// Calculates ratio of busiest to least busy resource (workload imbalance).
        /// </summary>
        private ExtractedMetric ExtractResourceWorkloadSpread(MetricSpec spec, InsightsSectionResult result)
        {
            // A ratio between busiest and least busy needs at least two rows.
            var resourceBlock = FindBlockByOperator(result, "CalculatorPivotOneRow");
            if (resourceBlock?.TableRows == null || resourceBlock.TableRows.Count < 2)
            {
                return null;
            }

            var firstRow = resourceBlock.TableRows[0];
            // A resource column must exist in the first row; the count column is then the first
            // key containing "count" or "cases", or equal to "frequency".
            var hasResource = firstRow.Keys.Any(k => k.ToLowerInvariant().Contains("resource"));

            if (!hasResource)
            {
                return null;
            }

            // Find the case count column
            string countColumn = null;
            foreach (var kvp in firstRow)
            {
                var lowerKey = kvp.Key.ToLowerInvariant();
                if (lowerKey.Contains("count") || lowerKey.Contains("cases") || lowerKey == "frequency")
                {
                    countColumn = kvp.Key;
                    break;
                }
            }

            if (countColumn == null)
            {
                return null;
            }

            // Zero, missing and unparsable counts are dropped before the max and min are taken.
            var workloads = resourceBlock.TableRows
                .Select(r => r.TryGetValue(countColumn, out var val) && val != null && double.TryParse(val.ToString(), out var d) ? d : 0)
                .Where(c => c > 0)
                .ToList();

            if (workloads.Count < 2)
            {
                return null;
            }

            var max = workloads.Max();
            var min = workloads.Min();

            if (min <= 0)
            {
                return null;
            }

            // Worked example: counts 120, 60 and 30 give 120 / 30 = 4.0x.
            var ratio = max / min;
            return ExtractedMetric.CreateAvailable(
                spec,
                ratio,
                $"{ratio:F1}x",
                resourceBlock.BlockId,
                FindNotebookIdForBlock(resourceBlock.BlockId, result),
                resourceBlock.Title);
        }

        /// <summary>
        /// Calculates duration variance between fastest and slowest resources.
        /// </summary>
        private ExtractedMetric ExtractDurationVariance(MetricSpec spec, InsightsSectionResult result)
        {
            // Try to find blocks with resource-level duration data
            InsightsBlockResult fastestBlock = null;
            InsightsBlockResult slowestBlock = null;

            // Blocks are matched by words in their titles, and a later match overwrites an earlier
            // one, so the last slowest/longest and the last fastest/shortest block in the section
            // are used.
            foreach (var notebook in result.NotebookResults)
            {
                foreach (var block in notebook.BlockResults)
                {
                    if (block.OperatorName?.Equals("CalculatorPivotOneRow", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        if (block.TableRows != null && block.TableRows.Count > 0)
                        {
                            var firstRow = block.TableRows[0];
                            var hasResource = firstRow.Keys.Any(k =>
                                k.ToLowerInvariant().Contains("resource"));
                            var hasDuration = firstRow.Keys.Any(k =>
                                k.ToLowerInvariant().Contains("duration"));

                            if (hasResource && hasDuration)
                            {
                                var title = block.Title?.ToLowerInvariant() ?? "";
                                if (title.Contains("slowest") || title.Contains("longest"))
                                {
                                    slowestBlock = block;
                                }
                                else if (title.Contains("fastest") || title.Contains("shortest"))
                                {
                                    fastestBlock = block;
                                }
                            }
                        }
                    }
                }
            }

            // A slowest block and a fastest block must both be found, or the result is null.
            if (slowestBlock?.TableRows == null || fastestBlock?.TableRows == null)
            {
                return null;
            }

            // Only each block's first row is compared, relying on the slowest list being led by
            // the slowest resource and the fastest list by the fastest.
            var slowestDuration = GetDurationValue(slowestBlock.TableRows[0]);
            var fastestDuration = GetDurationValue(fastestBlock.TableRows[0]);

            if (fastestDuration <= 0)
            {
                return null;
            }

            // Worked example: 7200 seconds against 1800 gives (7200 - 1800) / 1800 * 100 = 300%.
            var variance = ((slowestDuration - fastestDuration) / fastestDuration) * 100;
            return ExtractedMetric.CreateAvailable(
                spec,
                variance,
                $"{variance:F0}%",
                slowestBlock.BlockId,
                FindNotebookIdForBlock(slowestBlock.BlockId, result),
                "Calculated from resource duration comparison");
        }

        /// <summary>
        /// Calculates what percentage of rework cases came from the top resource.
        /// </summary>
        private ExtractedMetric ExtractReworkResourceConcentration(MetricSpec spec, InsightsSectionResult result)
        {
            // Look for rework resource analysis block
            InsightsBlockResult reworkResourceBlock = null;

            foreach (var notebook in result.NotebookResults)
            {
                foreach (var block in notebook.BlockResults)
                {
                    if (block.OperatorName?.Equals("CalculatorPivotOneRow", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        if (block.TableRows != null && block.TableRows.Count > 0)
                        {
                            var hasResource = block.TableRows[0].Keys.Any(k =>
                                k.ToLowerInvariant().Contains("resource"));
                            var title = block.Title?.ToLowerInvariant() ?? "";

                            // The break only leaves the block loop of the current notebook, so a
                            // matching block in a later notebook replaces the choice.
                            if (hasResource && (title.Contains("rework") || title.Contains("repetition")))
                            {
                                reworkResourceBlock = block;
                                break;
                            }
                        }
                    }
                }
            }

            if (reworkResourceBlock?.TableRows == null || reworkResourceBlock.TableRows.Count == 0)
            {
                return null;
            }

            // Find count column
            string countColumn = null;
            // The count column is the first key containing "count" or "cases"; unparsable values
            // add 0 to the total.
            foreach (var kvp in reworkResourceBlock.TableRows[0])
            {
                var lowerKey = kvp.Key.ToLowerInvariant();
                if (lowerKey.Contains("count") || lowerKey.Contains("cases"))
                {
                    countColumn = kvp.Key;
                    break;
                }
            }

            if (countColumn == null)
            {
                return null;
            }

            // Sum total rework cases
            double totalRework = reworkResourceBlock.TableRows.Sum(r =>
                r.TryGetValue(countColumn, out var val) && val != null && double.TryParse(val.ToString(), out var d) ? d : 0);

            if (totalRework <= 0)
            {
                return null;
            }

            // Top resource's rework
            double topRework = reworkResourceBlock.TableRows[0].TryGetValue(countColumn, out var topVal) && topVal != null && double.TryParse(topVal.ToString(), out var topD) ? topD : 0;
            // The first row is taken as the top resource: 40 of 160 rework cases give 25.0%.
            var percentage = (topRework / totalRework) * 100;

            return ExtractedMetric.CreateAvailable(
                spec,
                percentage,
                $"{percentage:F1}%",
                reworkResourceBlock.BlockId,
                FindNotebookIdForBlock(reworkResourceBlock.BlockId, result),
                reworkResourceBlock.Title);
        }

        /// <summary>
        /// Gets total idle time from idle time calculator.
        /// </summary>
        private ExtractedMetric ExtractTotalIdleTime(MetricSpec spec, InsightsSectionResult result)
        {
            // Find the idle time calculator block
            InsightsBlockResult idleTimeBlock = null;

            // A block of any operator qualifies when its first row has a key containing "activity"
            // and one containing "idle"; as in the loops above, a match in a later notebook
            // replaces an earlier one.
            foreach (var notebook in result.NotebookResults)
            {
                foreach (var block in notebook.BlockResults)
                {
                    // Check for activity and idle columns in the data
                    if (block.TableRows != null && block.TableRows.Count > 0)
                    {
                        var firstRow = block.TableRows[0];
                        var hasActivity = firstRow.Keys.Any(k => k.ToLowerInvariant().Contains("activity"));
                        var hasIdle = firstRow.Keys.Any(k => k.ToLowerInvariant().Contains("idle"));

                        if (hasActivity && hasIdle)
                        {
                            idleTimeBlock = block;
                            break;
                        }
                    }
                }
            }

            if (idleTimeBlock?.TableRows == null)
            {
                return null;
            }

            // Find idle time column
            string idleColumn = null;
            // The summed column must contain both "idle" and "time", a stricter test than the one
            // that picked the block, so a chosen block can still give null here.
            foreach (var kvp in idleTimeBlock.TableRows[0])
            {
                var lowerKey = kvp.Key.ToLowerInvariant();
                if (lowerKey.Contains("idle") && lowerKey.Contains("time"))
                {
                    idleColumn = kvp.Key;
                    break;
                }
            }

            if (idleColumn == null)
            {
                return null;
            }

            // Sum total idle time
            double totalIdle = 0;
            // Values are added as seconds, with TimeSpans converted; unparsable entries add 0.
            foreach (var row in idleTimeBlock.TableRows)
            {
                if (row.TryGetValue(idleColumn, out var val) && val != null)
                {
                    totalIdle += ConvertToDouble(val);
                }
            }

            return ExtractedMetric.CreateAvailable(
                spec,
                totalIdle,
                FormatDuration(totalIdle),
                idleTimeBlock.BlockId,
                FindNotebookIdForBlock(idleTimeBlock.BlockId, result),
                idleTimeBlock.Title);
        }

        /// <summary>
        /// Gets the activity with the longest idle/wait time.
        /// </summary>
        private ExtractedMetric ExtractLongestWaitActivity(MetricSpec spec, InsightsSectionResult result)
        {
            // Find the idle time calculator block
            InsightsBlockResult idleTimeBlock = null;

            foreach (var notebook in result.NotebookResults)
            {
                foreach (var block in notebook.BlockResults)
                {
                    if (block.TableRows != null && block.TableRows.Count > 0)
                    {
                        var firstRow = block.TableRows[0];
                        var hasActivity = firstRow.Keys.Any(k => k.ToLowerInvariant().Contains("activity"));
                        var hasIdle = firstRow.Keys.Any(k => k.ToLowerInvariant().Contains("idle"));

                        if (hasActivity && hasIdle)
                        {
                            idleTimeBlock = block;
                            break;
                        }
                    }
                }
            }

            if (idleTimeBlock?.TableRows == null || idleTimeBlock.TableRows.Count == 0)
            {
                return null;
            }

            // First row should be the one with longest idle time
            var topRow = idleTimeBlock.TableRows[0];
            // Takes the first key containing "activity" and the first containing "idle" from the
            // first row, which is assumed to be the longest wait.
            var activityCol = topRow.Keys.FirstOrDefault(k => k.ToLowerInvariant().Contains("activity"));
            var idleCol = topRow.Keys.FirstOrDefault(k => k.ToLowerInvariant().Contains("idle"));

            if (activityCol != null && idleCol != null)
            {
                var activityName = topRow[activityCol]?.ToString();
                var idleTime = topRow[idleCol];

                return ExtractedMetric.CreateAvailable(
                    spec,
                    new { Activity = activityName, Idle = idleTime },
                    $"{activityName}: {FormatDuration(idleTime)}",
                    idleTimeBlock.BlockId,
                    FindNotebookIdForBlock(idleTimeBlock.BlockId, result),
                    idleTimeBlock.Title);
            }

            return null;
        }

        /// <summary>
        /// Gets the cycle time trend direction (same as duration_trend_direction).
        /// </summary>
        private ExtractedMetric ExtractCycleTimeTrendDirection(MetricSpec spec, InsightsSectionResult result)
        {
            // Use same logic as Section 3 duration_trend_direction
            return ExtractDurationTrendDirection(spec, result);
        }

        /// <summary>
        /// Gets coefficient of variation for cycle times (if available in Value Over Time).
        /// </summary>
        private ExtractedMetric ExtractCycleTimeVariability(MetricSpec spec, InsightsSectionResult result)
        {
            // Calculate from Value Over Time data
            var vtoBlock = FindBlockByOperator(result, "CalculatorValueOverTime");
            // Only the summary statistics in TableData are used here, unlike
            // ExtractTrendVariability, which can also fall back to the rows.
            if (vtoBlock?.TableData != null)
            {
                var mean = ConvertToDouble(vtoBlock.TableData.GetValueOrDefault("Mean"));
                var stdev = ConvertToDouble(vtoBlock.TableData.GetValueOrDefault("Stdev"));

                if (mean > 0)
                {
                    var cv = (stdev / mean) * 100;
                    return ExtractedMetric.CreateAvailable(
                        spec,
                        cv,
                        $"{cv:F1}%",
                        vtoBlock.BlockId,
                        FindNotebookIdForBlock(vtoBlock.BlockId, result),
                        vtoBlock.Title);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the most repeated activity (by count of repetitions).
        /// </summary>
        private ExtractedMetric ExtractMostRepeatedActivity(MetricSpec spec, InsightsSectionResult result)
        {
            // Only the first row of the first ReworkGeneric block is read, relying on it being the
            // most repeated activity.
            var reworkBlock = FindBlockByOperator(result, "CalculatorReworkGeneric");
            if (reworkBlock?.TableRows == null || reworkBlock.TableRows.Count == 0)
            {
                return null;
            }

            // First row should be most repeated
            var topRow = reworkBlock.TableRows[0];
            // The activity column is the first key containing "activity" or named exactly Name.
            var activityCol = topRow.Keys.FirstOrDefault(k =>
                k.ToLowerInvariant().Contains("activity") || k.Equals("Name", StringComparison.OrdinalIgnoreCase));

            if (activityCol != null)
            {
                // Try to get repetition count
                var countCol = topRow.Keys.FirstOrDefault(k =>
                    k.ToLowerInvariant().Contains("count") || k.ToLowerInvariant().Contains("frequency"));

                var activityName = topRow[activityCol]?.ToString();

                var count = countCol != null ? topRow.GetValueOrDefault(countCol) : null;

                // Without a count column the text is just the activity name; "Approve" with count
                // 5 gives "Approve (5 repetitions)".
                var formattedValue = count == null
                    ? activityName ?? "Unknown"
                    : $"{activityName} ({count} repetitions)";

                return ExtractedMetric.CreateAvailable(
                    spec,
                    new { Activity = activityName, Count = count },
                    formattedValue,
                    reworkBlock.BlockId,
                    FindNotebookIdForBlock(reworkBlock.BlockId, result),
                    reworkBlock.Title);
            }

            return null;
        }

        /// <summary>
        /// Gets the volume growth rate from Value Over Time (first to last period).
        /// </summary>
        private ExtractedMetric ExtractVolumeGrowthRate(MetricSpec spec, InsightsSectionResult result)
        {
            // Calculate trend from Value Over Time data
            var vtoBlock = FindBlockByOperator(result, "CalculatorValueOverTime");
            if (vtoBlock?.TableRows == null || vtoBlock.TableRows.Count < 2)
            {
                return null;
            }

            // Only a column named exactly Value or Count qualifies, and the first row's keys
            // decide it for all rows.
            var valueCol = vtoBlock.TableRows[0].Keys.FirstOrDefault(k =>
                k.Equals("Value", StringComparison.OrdinalIgnoreCase) ||
                k.Equals("Count", StringComparison.OrdinalIgnoreCase));

            if (valueCol == null)
            {
                return null;
            }

            // Rows are taken in their given order as first and last period; the periods between do
            // not affect the result.
            var firstValue = ConvertToDouble(vtoBlock.TableRows[0].GetValueOrDefault(valueCol));
            var lastValue = ConvertToDouble(vtoBlock.TableRows[vtoBlock.TableRows.Count - 1].GetValueOrDefault(valueCol));

            // A first value of zero or less gives null, so the percentage is always defined.
            if (firstValue <= 0)
            {
                return null;
            }

            // Worked example: 200 in the first period and 250 in the last give +25.0%, and 150 in
            // the last gives -25.0%; zero growth is shown as "0.0%" with no sign.
            var growthRate = ((lastValue - firstValue) / firstValue) * 100;
            string formattedValue;
            if (growthRate > 0)
            {
                formattedValue = $"+{growthRate:F1}%";
            }
            else
            {
                formattedValue = $"{growthRate:F1}%";
            }

            return ExtractedMetric.CreateAvailable(
                spec,
                growthRate,
                formattedValue,
                vtoBlock.BlockId,
                FindNotebookIdForBlock(vtoBlock.BlockId, result),
                vtoBlock.Title);
        }

        /// <summary>
        /// Gets the month with highest volume.
        /// </summary>
        private ExtractedMetric ExtractPeakMonth(MetricSpec spec, InsightsSectionResult result)
        {
            var vtoBlock = FindBlockByOperator(result, "CalculatorValueOverTime");
            if (vtoBlock?.TableRows == null || vtoBlock.TableRows.Count == 0)
            {
                return null;
            }

            // Find column with the value (case/volume)
            var valueCol = vtoBlock.TableRows[0].Keys.FirstOrDefault(k =>
                k.Equals("Value", StringComparison.OrdinalIgnoreCase) ||
                k.Equals("Count", StringComparison.OrdinalIgnoreCase));

            if (valueCol == null)
            {
                return null;
            }

            Dictionary<string, object> highestRow = null;
            // Starting at double.MinValue means the first row always becomes the candidate, so
            // highestRow is set whenever rows exist; ties keep the earlier row.
            double maxValue = double.MinValue;

            foreach (var row in vtoBlock.TableRows)
            {
                var value = ConvertToDouble(row.GetValueOrDefault(valueCol));
                if (value > maxValue)
                {
                    maxValue = value;
                    highestRow = row;
                }
            }

            if (highestRow == null)
            {
                return null;
            }

            // The label column is the first key containing "date" or "period", or named Year.
            var dateCol = highestRow.Keys.FirstOrDefault(k =>
                k.ToLowerInvariant().Contains("date") ||
                k.ToLowerInvariant().Contains("period") ||
                k.Equals("Year", StringComparison.OrdinalIgnoreCase));

            var dateValue = "Unknown";
            if (dateCol != null && highestRow.TryGetValue(dateCol, out var dateObj))
            {
                dateValue = dateObj?.ToString() ?? "Unknown";
                // Try to format as "YYYY-MM"
                if (highestRow.TryGetValue("Year", out var year) && highestRow.TryGetValue("SubYear", out var subYear))
                {
                    // When both Year and SubYear exist they replace the label, and the "00" format
                    // pads a numeric SubYear of 3 to "03"; this happens only when a label column
                    // was found above.
                    dateValue = $"{year}-{subYear:00}";
                }
            }

            return ExtractedMetric.CreateAvailable(
                spec,
                new { Month = dateValue, Value = maxValue },
                $"{dateValue} ({maxValue:N0})",
                vtoBlock.BlockId,
                FindNotebookIdForBlock(vtoBlock.BlockId, result),
                vtoBlock.Title);
        }

        /// <summary>
        /// Gets the month with lowest volume.
        /// </summary>
        private ExtractedMetric ExtractTroughMonth(MetricSpec spec, InsightsSectionResult result)
        {
            var vtoBlock = FindBlockByOperator(result, "CalculatorValueOverTime");
            if (vtoBlock?.TableRows == null || vtoBlock.TableRows.Count == 0)
            {
                return null;
            }

            var valueCol = vtoBlock.TableRows[0].Keys.FirstOrDefault(k =>
                k.Equals("Value", StringComparison.OrdinalIgnoreCase) ||
                k.Equals("Count", StringComparison.OrdinalIgnoreCase));

            if (valueCol == null)
            {
                return null;
            }

            Dictionary<string, object> lowestRow = null;
            // Zero-value rows are excluded, so if every value is zero or unparsable no row is
            // chosen and the metric is null.
            double minValue = double.MaxValue;

            foreach (var row in vtoBlock.TableRows)
            {
                var value = ConvertToDouble(row.GetValueOrDefault(valueCol));
                if (value > 0 && value < minValue) // Exclude 0 as it might not have data
                {
                    minValue = value;
                    lowestRow = row;
                }
            }

            if (lowestRow == null)
            {
                return null;
            }

            var dateValue = "Unknown";
            // Year and SubYear are checked first here, with no label column needed, and a
            // date-like column is the fallback.
            if (lowestRow.TryGetValue("Year", out var year) && lowestRow.TryGetValue("SubYear", out var subYear))
            {
                dateValue = $"{year}-{subYear:00}";
            }
            else
            {
                var dateCol = lowestRow.Keys.FirstOrDefault(k => k.ToLowerInvariant().Contains("date") || k.ToLowerInvariant().Contains("period"));
                if (dateCol != null && lowestRow.TryGetValue(dateCol, out var dateObj))
                {
                    dateValue = dateObj?.ToString() ?? "Unknown";
                }
            }

            return ExtractedMetric.CreateAvailable(
                spec,
                new { Month = dateValue, Value = minValue },
                $"{dateValue} ({minValue:N0})",
                vtoBlock.BlockId,
                FindNotebookIdForBlock(vtoBlock.BlockId, result),
                vtoBlock.Title);
        }

        /// <summary>
        /// Gets throughput trend data (converts monthly Value Over Time values to cases per day).
        /// </summary>
        private ExtractedMetric ExtractThroughputTrend(MetricSpec spec, InsightsSectionResult result)
        {
            var vtoBlock = FindBlockByOperator(result, "CalculatorValueOverTime");
            if (vtoBlock?.TableRows == null || vtoBlock.TableRows.Count == 0)
            {
                return null;
            }

            var valueCol = vtoBlock.TableRows[0].Keys.FirstOrDefault(k =>
                k.Equals("Value", StringComparison.OrdinalIgnoreCase) ||
                k.Equals("Count", StringComparison.OrdinalIgnoreCase));

            if (valueCol == null)
            {
                return null;
            }

            // Convert monthly values to per-day rates (divide by 30)
            var trendData = new List<Dictionary<string, object>>();
            foreach (var row in vtoBlock.TableRows)
            {
                // Each period's value is divided by 30 and rounded to one decimal, so 900 becomes
                // 30.0 in CasesPerDay.
                var dayValue = ConvertToDouble(row.GetValueOrDefault(valueCol));
                var monthlyValue = dayValue / 30.0; // Convert to cases per day

                var trendRow = new Dictionary<string, object>();
                // Year, SubYear (stored as Month) and Date are copied only when present, so output
                // rows can differ in their keys.
                if (row.TryGetValue("Year", out var year))
                    trendRow["Year"] = year;
                if (row.TryGetValue("SubYear", out var month))
                    trendRow["Month"] = month;
                if (row.TryGetValue("Date", out var date))
                    trendRow["Date"] = date;

                trendRow["CasesPerDay"] = Math.Round(monthlyValue, 1);
                trendData.Add(trendRow);
            }

            return ExtractedMetric.CreateAvailable(
                spec,
                trendData,
                $"{trendData.Count} months of throughput data",
                vtoBlock.BlockId,
                FindNotebookIdForBlock(vtoBlock.BlockId, result),
                vtoBlock.Title);
        }

        /// <summary>
        /// Calculates trend variability (coefficient of variation) from Value Over Time.
        /// </summary>
        private ExtractedMetric ExtractTrendVariability(MetricSpec spec, InsightsSectionResult result)
        {
            // First try the summary statistics of the Value Over Time block
            var vtoBlock = FindBlockByOperator(result, "CalculatorValueOverTime");
            if (vtoBlock?.TableData != null)
            {
                var mean = ConvertToDouble(vtoBlock.TableData.GetValueOrDefault("Mean"));
                var stdev = ConvertToDouble(vtoBlock.TableData.GetValueOrDefault("Stdev"));

                if (mean > 0)
                {
                    var cv = (stdev / mean) * 100;
                    return ExtractedMetric.CreateAvailable(
                        spec,
                        cv,
                        $"{cv:F1}%",
                        vtoBlock.BlockId,
                        FindNotebookIdForBlock(vtoBlock.BlockId, result),
                        vtoBlock.Title);
                }
            }

            // Otherwise calculate from Value Over Time rows
            if (vtoBlock?.TableRows != null && vtoBlock.TableRows.Count > 1)
            {
                var valueCol = vtoBlock.TableRows[0].Keys.FirstOrDefault(k =>
                    k.Equals("Value", StringComparison.OrdinalIgnoreCase) ||
                    k.Equals("Count", StringComparison.OrdinalIgnoreCase));

                if (valueCol != null)
                {
                    // Fallback: population standard deviation over positive values only. For 80,
                    // 100 and 120 the mean is 100, the variance (400 + 0 + 400) / 3 is about 266.7
                    // and the stdev about 16.3, so the result is 16.3%.
                    var values = vtoBlock.TableRows
                        .Select(r => ConvertToDouble(r.GetValueOrDefault(valueCol)))
                        .Where(v => v > 0)
                        .ToList();

                    if (values.Count > 1)
                    {
                        var mean = values.Average();
                        var variance = values.Sum(v => Math.Pow(v - mean, 2)) / values.Count;
                        var stdev = Math.Sqrt(variance);

                        if (mean > 0)
                        {
                            var cv = (stdev / mean) * 100;
                            return ExtractedMetric.CreateAvailable(
                                spec,
                                cv,
                                $"{cv:F1}%",
                                vtoBlock.BlockId,
                                FindNotebookIdForBlock(vtoBlock.BlockId, result),
                                vtoBlock.Title);
                        }
                    }
                }
            }

            return null;
        }

        #endregion
    }
}
