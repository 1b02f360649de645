/*
 * Builds a report on whether a SuperLog's cases suit AutoML training, and grades the dataset as
 * High, Medium, Low, NotViable or Unknown. Analyze runs five steps in a fixed order on one shared
 * DatasetAnalysisResult: basic counts and date range, case duration statistics, per-activity
 * coverage and timing, per-column attribute profiling, and finally a scored viability verdict.
 * Later steps read fields that earlier ones wrote, such as TotalCases, the date range,
 * MedianCaseDuration, Activities and the attribute lists, so reordering the steps breaks them. An
 * exception in any step skips the remaining steps and is turned into a warning, while the fields
 * already filled stay in the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.Enrichment.AutoML
{
    /// <summary>
    /// Analyzes a SuperLog dataset to assess its suitability for AutoML model training.
    /// Provides dataset statistics, case duration analysis, activity analysis, and attribute analysis.
    /// </summary>
    public static class DatasetAnalyzer
    {
        // Thresholds for dataset viability assessment
        private const double GoodTargetMinPercentage = 30.0;
        private const double GoodTargetMaxPercentage = 70.0;
        /// <summary>
        /// Only the 30–70 band sets IsGoodTarget; this narrower 40–60 band only filters the named
        /// target recommendations in AssessViability.
        /// </summary>
        private const double IdealTargetMinPercentage = 40.0;
        private const double IdealTargetMaxPercentage = 60.0;
        /// <summary>
        /// Fewer cases than this makes the dataset NotViable at once, before any scoring.
        /// </summary>
        private const int MinCasesForViability = 100;
        /// <summary>
        /// Months are computed as days divided by 30, so this means roughly 180 days between the
        /// earliest and latest event.
        /// </summary>
        private const double MinDatasetMonthsForWalkForward = 6.0;
        /// <summary>
        /// Compared with the distinct value count of string columns, alongside a second test
        /// against half the case count.
        /// </summary>
        private const double HighCardinalityThreshold = 50.0;
        private const double NearConstantThreshold = 95.0; // Percentage of most common value
        /// <summary>
        /// Percentage of all cases with a null or blank value; above this a column is excluded, and
        /// this rule is checked first.
        /// </summary>
        private const double HighMissingThreshold = 10.0;
        /// <summary>
        /// Caps the length of TopValues for categorical columns.
        /// </summary>
        private const int MaxTopValuesToShow = 5;

        /// <summary>
        /// Analyzes the dataset to assess its suitability for AutoML training.
        /// </summary>
        /// <param name="log">The SuperLog to analyze.</param>
        /// <param name="onProgress">Optional callback to report progress messages.</param>
        /// <returns>A comprehensive analysis result.</returns>
        public static DatasetAnalysisResult Analyze(SuperLog log, Action<string> onProgress = null)
        {
            // Checked outside the try block, so a null log throws to the caller instead of
            // becoming a warning.
            if (log == null)
                throw new ArgumentNullException(nameof(log));

            var result = new DatasetAnalysisResult();

            try
            {
                onProgress?.Invoke("Analyzing basic statistics...");
                // Must run first because TotalCases and the dataset date range feed the
                // percentages, temporal bias and viability checks.
                AnalyzeBasicStats(log, result);

                onProgress?.Invoke("Analyzing case durations...");
                // Fills MedianCaseDuration, which AssessViability compares with the dataset span.
                AnalyzeCaseDurations(log, result);

                onProgress?.Invoke("Analyzing activities...");
                // Needs TotalCases for occurrence percentages and EarliestDate/LatestDate for
                // temporal bias.
                AnalyzeActivities(log, result);

                onProgress?.Invoke("Analyzing attributes...");
                // Needs TotalCases to compute missing and most-common percentages.
                AnalyzeAttributes(log, result);

                onProgress?.Invoke("Assessing viability...");
                AssessViability(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "DatasetAnalyzer: Analysis failed");
                // Results from the steps that finished stay in the object; only the remaining
                // steps are skipped.
                result.Warnings.Add($"Analysis error: {ex.Message}");
                // Replaces any viability value that might already have been set.
                result.Viability = DatasetViability.Unknown;
            }

            return result;
        }

        /// <summary>
        /// Analyzes basic dataset statistics like case count, event count, date range.
        /// </summary>
        private static void AnalyzeBasicStats(SuperLog log, DatasetAnalysisResult result)
        {
            // Counts every case row, including rows that have no events.
            result.TotalCases = log.CaseView.Rows.Count;

            DateTime? earliest = null;
            DateTime? latest = null;
            int totalEvents = 0;

            foreach (var caseRow in log.CaseView.Rows)
            {
                totalEvents += caseRow.Events.Length;
                foreach (var evt in caseRow.Events)
                {
                    // The first event seen sets both bounds; after that each bound only moves
                    // outward.
                    if (!earliest.HasValue || evt.TimeRaw < earliest.Value)
                        earliest = evt.TimeRaw;
                    if (!latest.HasValue || evt.TimeRaw > latest.Value)
                        latest = evt.TimeRaw;
                }
            }

            result.TotalEvents = totalEvents;

            // Both stay null when no case has any event, and then the date fields and month span
            // are left as the result object holds them.
            if (earliest.HasValue && latest.HasValue)
            {
                result.EarliestDate = earliest.Value;
                result.LatestDate = latest.Value;
                // Example: events spanning 365 days give 365 / 30 = 12.17 months.
                result.DatasetDurationMonths = (latest.Value - earliest.Value).TotalDays / 30.0;
            }
        }

        /// <summary>
        /// Analyzes case durations (throughput times).
        /// </summary>
        private static void AnalyzeCaseDurations(SuperLog log, DatasetAnalysisResult result)
        {
            var durations = new List<TimeSpan>();

            foreach (var caseRow in log.CaseView.Rows)
            {
                // Cases without events add no duration, so every duration statistic covers only
                // cases that have events.
                if (caseRow.Events.Length > 0)
                {
                    var caseStart = caseRow.CalcCaseStartTime();
                    var caseEnd = caseRow.CalcCaseEndTime();
                    durations.Add(caseEnd - caseStart);
                }
            }

            if (durations.Count == 0)
                return;

            // Ascending order lets the index lookups below read order statistics directly.
            durations.Sort();

            result.MinCaseDuration = durations[0];
            result.MaxCaseDuration = durations[durations.Count - 1];

            var totalSeconds = durations.Sum(d => d.TotalSeconds);
            result.AverageCaseDuration = TimeSpan.FromSeconds(totalSeconds / durations.Count);

            // Takes the upper middle element and does not average: with 4 durations, index 2 is
            // the third smallest.
            int medianIndex = durations.Count / 2;
            result.MedianCaseDuration = durations[medianIndex];

            // Example: 10 durations give index 9, the largest; 25 give (int)22.5 = 22. The
            // Math.Min clamp keeps the index in range for any count.
            int p90Index = (int)(durations.Count * 0.9);
            result.P90CaseDuration = durations[Math.Min(p90Index, durations.Count - 1)];
        }

        /// <summary>
        /// Analyzes activities in the log and their occurrence patterns.
        /// </summary>
        private static void AnalyzeActivities(SuperLog log, DatasetAnalysisResult result)
        {
            // These four dictionaries are always filled together for a new name, so they share the
            // same keys and can be indexed without lookup checks later.
            var activityCases = new Dictionary<string, HashSet<int>>();
            var activityOccurrences = new Dictionary<string, int>();
            var activityTimes = new Dictionary<string, List<TimeSpan>>();
            var activityFirstLast = new Dictionary<string, (DateTime? first, DateTime? last)>();

            // Position in CaseView.Rows identifies a case within the activityCases sets.
            int caseIndex = 0;
            foreach (var caseRow in log.CaseView.Rows)
            {
                var caseStart = caseRow.CalcCaseStartTime();
                // Reset per case so the time-to-activity list gets one entry per case, for the
                // first occurrence only.
                var seenActivities = new HashSet<string>();

                foreach (var evt in caseRow.Events)
                {
                    // Events with a null activity are pooled under "Unknown", together with any
                    // activity actually named that.
                    var activityName = evt.Activity ?? "Unknown";

                    // Track which cases have this activity
                    if (!activityCases.ContainsKey(activityName))
                    {
                        activityCases[activityName] = new HashSet<int>();
                        activityOccurrences[activityName] = 0;
                        activityTimes[activityName] = new List<TimeSpan>();
                        activityFirstLast[activityName] = (null, null);
                    }

                    // A set, so repeats within one case count once for coverage while
                    // activityOccurrences counts every event.
                    activityCases[activityName].Add(caseIndex);
                    activityOccurrences[activityName]++;

                    // Track time to first occurrence in this case
                    if (!seenActivities.Contains(activityName))
                    {
                        seenActivities.Add(activityName);
                        // Offset from the case start. Example: a case starting at 09:00 whose
                        // first matching event is at 11:30 records 2.5 hours.
                        activityTimes[activityName].Add(evt.TimeRaw - caseStart);
                    }

                    // Track first/last occurrence for temporal bias
                    var (first, last) = activityFirstLast[activityName];
                    if (!first.HasValue || evt.TimeRaw < first.Value)
                        first = evt.TimeRaw;
                    if (!last.HasValue || evt.TimeRaw > last.Value)
                        last = evt.TimeRaw;
                    // The tuple is a value, so the updated pair must be written back into the
                    // dictionary.
                    activityFirstLast[activityName] = (first, last);
                }

                caseIndex++;
            }

            // Build activity stats
            result.UniqueActivityCount = activityCases.Count;

            foreach (var kvp in activityCases)
            {
                var activityName = kvp.Key;
                var casesWithActivity = kvp.Value.Count;
                var casesWithout = result.TotalCases - casesWithActivity;
                // Example: an activity in 250 of 1000 cases gives 25%, which is below the 30%
                // lower bound and so not a good target.
                var occurrencePercentage = result.TotalCases > 0
                    ? (casesWithActivity * 100.0 / result.TotalCases)
                    : 0;

                // IsGoodTarget uses inclusive bounds, so exactly 30% and 70% qualify;
                // IsLikelyOutcome is only a keyword match on the name.
                var stats = new ActivityStats
                {
                    ActivityName = activityName,
                    CasesWithActivity = casesWithActivity,
                    CasesWithoutActivity = casesWithout,
                    OccurrencePercentage = occurrencePercentage,
                    TotalOccurrences = activityOccurrences[activityName],
                    AverageOccurrencesPerCase = casesWithActivity > 0
                        ? (double)activityOccurrences[activityName] / casesWithActivity
                        : 0,
                    IsGoodTarget = occurrencePercentage >= GoodTargetMinPercentage &&
                                   occurrencePercentage <= GoodTargetMaxPercentage,
                    IsLikelyOutcome = IsLikelyOutcomeActivity(activityName)
                };

                // Calculate time statistics
                var times = activityTimes[activityName];
                if (times.Count > 0)
                {
                    // Sorted so that the median lookup can take the upper middle element, as the
                    // case-duration median does.
                    times.Sort();
                    var totalSeconds = times.Sum(t => t.TotalSeconds);
                    stats.AverageTimeToActivity = TimeSpan.FromSeconds(totalSeconds / times.Count);
                    stats.MedianTimeToActivity = times[times.Count / 2];
                }

                // Temporal bias
                var (first, last) = activityFirstLast[activityName];
                stats.EarliestOccurrence = first;
                stats.LatestOccurrence = last;
                // Compares this activity's timestamp range with the dataset range recorded by
                // AnalyzeBasicStats.
                stats.TemporalBias = AssessTemporalDistribution(first, last, result.EarliestDate, result.LatestDate);

                // After the loop the list is reordered: good targets first, then by closeness to
                // 50% via min(p, 100 − p). For example, 45% scores 45 and 80% scores 20.
                result.Activities.Add(stats);
            }

            // Sort activities by recommendation (good targets first, then by occurrence)
            result.Activities = result.Activities
                .OrderByDescending(a => a.IsGoodTarget)
                .ThenByDescending(a => Math.Min(a.OccurrencePercentage, 100 - a.OccurrencePercentage))
                .ToList();
        }

        /// <summary>
        /// Determines if an activity name suggests it's an outcome/terminal activity.
        /// </summary>
        private static bool IsLikelyOutcomeActivity(string activityName)
        {
            // Lowercasing with the invariant culture makes the keyword match case-insensitive
            // regardless of locale.
            var lowerName = activityName.ToLowerInvariant();
            var outcomeKeywords = new[]
            {
                "close", "closed", "complete", "completed", "finish", "finished",
                "approve", "approved", "reject", "rejected", "deny", "denied",
                "resolve", "resolved", "cancel", "cancelled", "canceled",
                "end", "final", "terminate", "terminated", "done"
            };

            // Matching is by substring, so a keyword inside a longer word also counts, such as
            // "end" within "Pending" or "Send Invoice".
            return outcomeKeywords.Any(keyword => lowerName.Contains(keyword));
        }

        /// <summary>
        /// Assesses how temporally distributed an activity is across the dataset.
        /// </summary>
        private static TemporalDistribution AssessTemporalDistribution(
            DateTime? activityEarliest,
            DateTime? activityLatest,
            DateTime datasetEarliest,
            DateTime datasetLatest)
        {
            // Without both timestamps there is nothing to measure, so the activity is treated as
            // spread evenly.
            if (!activityEarliest.HasValue || !activityLatest.HasValue)
                return TemporalDistribution.EvenlyDistributed;

            var datasetSpan = (datasetLatest - datasetEarliest).TotalDays;
            // The span is zero when every event shares one timestamp; returning here also avoids
            // dividing by zero below.
            if (datasetSpan <= 0)
                return TemporalDistribution.EvenlyDistributed;

            var activitySpan = (activityLatest.Value - activityEarliest.Value).TotalDays;
            // Example: a 365-day dataset and an activity seen over 60 days give 0.16, which is
            // classed as Concentrated.
            var coverageRatio = activitySpan / datasetSpan;

            // If activity is concentrated in less than 20% of dataset time, it's concentrated
            if (coverageRatio < 0.2)
                return TemporalDistribution.Concentrated;

            // Check if activity is skewed toward beginning or end
            var datasetMidpoint = datasetSpan / 2;
            // Both midpoints are measured in days from the dataset's first event.
            var activityMidpoint = (activityEarliest.Value - datasetEarliest).TotalDays + activitySpan / 2;
            // Distance between midpoints relative to half the span. Example: 360-day dataset,
            // activity from day 200 to 360: coverage 0.44, midpoint 280, skew 100/180 = 0.56, so
            // HeavilySkewed.
            var skew = Math.Abs(activityMidpoint - datasetMidpoint) / datasetMidpoint;

            if (skew > 0.5)
                return TemporalDistribution.HeavilySkewed;
            // Skews above 0.25 and up to 0.5 count as slight.
            if (skew > 0.25)
                return TemporalDistribution.SlightlySkewed;

            return TemporalDistribution.EvenlyDistributed;
        }

        /// <summary>
        /// Analyzes case-level attributes (columns in the case table).
        /// </summary>
        private static void AnalyzeAttributes(SuperLog log, DatasetAnalysisResult result)
        {
            // With no cases no column can be profiled, and the percentage calculations would have
            // no base.
            if (result.TotalCases == 0)
                return;

            // Get all column names from the case table
            var columnNames = log.CaseTable.GetColumnNames();

            // Column names come from CaseTable while values are read through CaseView rows by the
            // same name.
            foreach (var columnName in columnNames)
            {
                // Skip standard columns
                if (columnName == null || IsStandardColumn(columnName))
                    continue;

                var attrStats = AnalyzeAttribute(log, columnName, result.TotalCases);

                // Unknown-typed columns match no case here, so they are left out of every result
                // list.
                switch (attrStats.DataType)
                {
                    case AttributeDataType.Numeric:
                        result.NumericAttributes.Add(attrStats);
                        break;
                    case AttributeDataType.Categorical:
                    case AttributeDataType.Boolean:
                        result.CategoricalAttributes.Add(attrStats);
                        break;
                    case AttributeDataType.DateTime:
                        result.DateAttributes.Add(attrStats);
                        break;
                    case AttributeDataType.HighCardinality:
                        // Overwrites whatever reason DetermineRecommendation gave, such as a high
                        // missing rate, with the cardinality reason.
                        attrStats.RecommendedForInclusion = false;
                        attrStats.ExclusionReason = "High cardinality (likely ID column)";
                        result.CategoricalAttributes.Add(attrStats);
                        break;
                }
            }
        }

        /// <summary>
        /// Checks if a column is a standard valdetor column that should be excluded.
        /// </summary>
        private static bool IsStandardColumn(string columnName)
        {
            var lower = columnName.ToLowerInvariant();
            // Only exact names match, apart from the "~calc~" prefix, so a variant like "Case-ID"
            // is profiled as a normal column.
            return lower == "caseid" || lower == "case_id" || lower == "case id" ||
                   lower == "~caseid~" || lower == "~case~" ||
                   lower.StartsWith("~calc~");
        }

        /// <summary>
        /// Analyzes a single attribute column.
        /// </summary>
        private static AttributeStats AnalyzeAttribute(SuperLog log, string columnName, int totalCases)
        {
            var stats = new AttributeStats { AttributeName = columnName };
            var values = new List<object>();
            int missingCount = 0;

            // Collect values from all cases
            foreach (var caseRow in log.CaseView.Rows)
            {
                var value = caseRow.GetValue(columnName);
                // Whitespace-only strings count as missing, the same as null.
                if (value == null || (value is string str && string.IsNullOrWhiteSpace(str)))
                {
                    missingCount++;
                }
                else
                {
                    values.Add(value);
                }
            }

            // The base is the total case count, so 15 blanks among 100 cases give 15%.
            stats.MissingPercentage = totalCases > 0 ? (missingCount * 100.0 / totalCases) : 0;

            // With every value missing, no type can be inferred and the column is dropped in
            // AnalyzeAttributes.
            if (values.Count == 0)
            {
                stats.DataType = AttributeDataType.Unknown;
                stats.RecommendedForInclusion = false;
                stats.ExclusionReason = "All values missing";
                return stats;
            }

            // Determine data type
            var firstValue = values[0];
            if (firstValue == null)
            {
                stats.DataType = AttributeDataType.Unknown;
                stats.RecommendedForInclusion = false;
                stats.ExclusionReason = "No valid non-null values found";
                return stats;
            }

            // The type comes from the first non-missing value, so a mixed column takes on that
            // value's type.
            stats.DataType = DetermineDataType(firstValue, values, totalCases);

            // Calculate type-specific statistics
            switch (stats.DataType)
            {
                case AttributeDataType.Numeric:
                    CalculateNumericStats(values, stats);
                    break;
                case AttributeDataType.Categorical:
                case AttributeDataType.Boolean:
                case AttributeDataType.HighCardinality:
                    CalculateCategoricalStats(values, totalCases, stats);
                    break;
            }

            // Determine recommendation
            DetermineRecommendation(stats);

            return stats;
        }

        /// <summary>
        /// Determines the data type of a column based on its values.
        /// </summary>
        private static AttributeDataType DetermineDataType(object firstValue, List<object> values, int totalCases)
        {
            // Check for boolean
            if (firstValue is bool)
                return AttributeDataType.Boolean;

            // Check for DateTime
            if (firstValue is DateTime)
                return AttributeDataType.DateTime;

            // Check for numeric
            if (firstValue is int || firstValue is long || firstValue is float || firstValue is double || firstValue is decimal)
                return AttributeDataType.Numeric;

            // For strings, try to determine if numeric or categorical
            if (firstValue is string)
            {
                // Check if strings can be parsed as numbers
                if (double.TryParse((string)firstValue, out _))
                {
                    // Verify most values are numeric
                    var numericCount = values.Count(v =>
                        v is string s && double.TryParse(s, out _));
                    // Strictly more than 90% of the non-missing values must parse: with 10 values
                    // all 10 must parse, since 9 is not more than 9. double.TryParse uses the
                    // current culture.
                    if (numericCount > values.Count * 0.9)
                        return AttributeDataType.Numeric;
                }

                // Check cardinality for categorical vs high cardinality
                var uniqueCount = values.Select(v => v?.ToString() ?? "").Distinct().Count();
                // Example: 200 cases with 60 distinct values exceed 50, and 40 cases with 25
                // distinct values exceed 40 × 0.5 = 20; both count as HighCardinality.
                if (uniqueCount > HighCardinalityThreshold || uniqueCount > totalCases * 0.5)
                    return AttributeDataType.HighCardinality;

                return AttributeDataType.Categorical;
            }

            // Any other value type yields Unknown, so the column gets no statistics and is left
            // out of the result lists.
            return AttributeDataType.Unknown;
        }

        /// <summary>
        /// Calculates statistics for numeric attributes.
        /// </summary>
        private static void CalculateNumericStats(List<object> values, AttributeStats stats)
        {
            var numericValues = new List<double>();

            foreach (var v in values)
            {
                // Boxed numbers are converted to double; strings that fail to parse become null
                // and are skipped.
                double? numVal = v switch
                {
                    int i => i,
                    long l => l,
                    float f => f,
                    double d => d,
                    decimal dec => (double)dec,
                    string s when double.TryParse(s, out var parsed) => parsed,
                    _ => null
                };

                // Drops NaN and infinities, which a parsed string such as "NaN" can produce, so
                // they cannot distort min, max or mean.
                if (numVal.HasValue && !double.IsNaN(numVal.Value) && !double.IsInfinity(numVal.Value))
                    numericValues.Add(numVal.Value);
            }

            if (numericValues.Count == 0)
                return;

            stats.MinValue = numericValues.Min();
            stats.MaxValue = numericValues.Max();
            stats.MeanValue = numericValues.Average();
            // Counts distinct parsed values, so "1" and "1.0" count as one value.
            stats.UniqueValueCount = numericValues.Distinct().Count();

            // Calculate standard deviation
            if (numericValues.Count > 1)
            {
                var mean = stats.MeanValue.Value;
                var sumSquaredDiff = numericValues.Sum(v => (v - mean) * (v - mean));
                // Sample standard deviation with n − 1. Example: 2, 4, 6 have mean 4, squared
                // deviations summing to 8, 8 / 2 = 4, standard deviation 2.
                stats.StandardDeviation = Math.Sqrt(sumSquaredDiff / (numericValues.Count - 1));
            }
        }

        /// <summary>
        /// Calculates statistics for categorical attributes.
        /// </summary>
        private static void CalculateCategoricalStats(List<object> values, int totalCases, AttributeStats stats)
        {
            // Count occurrences of each value
            var valueCounts = values
                .Select(v => v?.ToString() ?? "")
                .GroupBy(v => v)
                .ToDictionary(g => g.Key, g => g.Count());

            // Values are compared as strings, so a numeric-looking string and the same text
            // compare equal.
            stats.UniqueValueCount = valueCounts.Count;

            // Get top values
            stats.TopValues = valueCounts
                .OrderByDescending(kvp => kvp.Value)
                .Take(MaxTopValuesToShow)
                .Select(kvp => (kvp.Key, kvp.Value))
                .ToList();

            // Calculate most common value percentage
            if (valueCounts.Count > 0)
            {
                var maxCount = valueCounts.Values.Max();
                // The base is all cases, including missing ones. Example: 100 cases, 20 missing,
                // 76 equal to "A" gives 76%, not 95%.
                stats.MostCommonValuePercentage = totalCases > 0 ? (maxCount * 100.0 / totalCases) : 0;
            }
        }

        /// <summary>
        /// Determines if an attribute is recommended for model use.
        /// </summary>
        private static void DetermineRecommendation(AttributeStats stats)
        {
            // Starts as included; the first rule that fails sets the reason and returns, so only
            // one reason is ever recorded.
            stats.RecommendedForInclusion = true;

            // Exclude if too many missing values
            if (stats.MissingPercentage > HighMissingThreshold)
            {
                stats.RecommendedForInclusion = false;
                stats.ExclusionReason = $"High missing rate ({stats.MissingPercentage:F1}%)";
                return;
            }

            // Exclude if near constant (>95% same value)
            if (stats.MostCommonValuePercentage > NearConstantThreshold)
            {
                // Numeric statistics never set MostCommonValuePercentage here, so this rule is
                // meant for categorical and boolean columns.
                stats.RecommendedForInclusion = false;
                stats.ExclusionReason = $"Near-constant ({stats.MostCommonValuePercentage:F1}% same value)";
                return;
            }

            // Exclude high cardinality categorical (likely ID columns)
            if (stats.DataType == AttributeDataType.HighCardinality)
            {
                stats.RecommendedForInclusion = false;
                stats.ExclusionReason = "High cardinality (likely ID column)";
                return;
            }

            // Exclude numeric columns that are essentially constant
            if (stats.DataType == AttributeDataType.Numeric &&
                stats.StandardDeviation.HasValue &&
                stats.MeanValue.HasValue &&
                Math.Abs(stats.MeanValue.Value) > 0.001)
            {
                // Coefficient of variation. Example: mean 1000 and standard deviation 5 give
                // 0.005, which is excluded. Means within 0.001 of zero skip this check.
                var cv = stats.StandardDeviation.Value / Math.Abs(stats.MeanValue.Value);
                if (cv < 0.01) // Less than 1% variation
                {
                    stats.RecommendedForInclusion = false;
                    stats.ExclusionReason = "Very low variance";
                    return;
                }
            }
        }

        /// <summary>
        /// Assesses overall dataset viability for AutoML training.
        /// </summary>
        private static void AssessViability(DatasetAnalysisResult result)
        {
            // Check if dataset is too small
            if (result.TotalCases < MinCasesForViability)
            {
                // Returning early skips scoring and every positive recommendation.
                result.Viability = DatasetViability.NotViable;
                result.Warnings.Add($"Dataset has only {result.TotalCases} cases (need at least {MinCasesForViability})");
                return;
            }

            // Check time span for walk-forward validation
            if (result.DatasetDurationMonths < MinDatasetMonthsForWalkForward)
            {
                // A dataset without events never sets the month span, so its value here is
                // whatever the result object holds.
                result.Viability = DatasetViability.NotViable;
                result.Warnings.Add($"Dataset spans only {result.DatasetDurationMonths:F1} months (need at least {MinDatasetMonthsForWalkForward} for walk-forward validation)");
                return;
            }

            // Calculate viability score based on multiple factors
            var score = 100;

            // Factor 1: Check case throughput vs dataset span
            if (result.MedianCaseDuration.TotalDays / (result.DatasetDurationMonths * 30) > 0.5)
            {
                // Example: 12 months is treated as 360 days; a 200-day median gives 0.56, which
                // triggers this 30-point penalty.
                score -= 30;
                result.Warnings.Add($"Median case duration ({FormatDuration(result.MedianCaseDuration)}) is high relative to dataset span");
            }

            // Factor 2: Check if we have good target activities
            var goodTargets = result.Activities.Count(a => a.IsGoodTarget);
            if (goodTargets == 0)
            {
                score -= 20;
                result.Warnings.Add("No activities found in the ideal 30-70% occurrence range");
                // The 20–80 range is advisory text only; IsGoodTarget still uses 30–70.
                result.Recommendations.Add("Consider activities with 20-80% occurrence, but expect lower model quality");
            }

            // Factor 3: Check for temporal concentration
            var concentratedActivities = result.Activities.Count(a => a.TemporalBias == TemporalDistribution.Concentrated);
            // Integer division: with 5 activities, Activities.Count / 2 is 2, so 3 or more
            // concentrated activities trigger the penalty.
            if (concentratedActivities > result.Activities.Count / 2)
            {
                // Combined example: the duration penalty alone leaves 70 (Medium), targets plus
                // concentration leave 65 (Medium), and all three leave 35 (Low).
                score -= 15;
                result.Warnings.Add("Many activities are temporally concentrated - may indicate seasonality or data collection issues");
            }

            // Factor 4: Check for good attributes
            var goodAttributes = result.NumericAttributes.Count(a => a.RecommendedForInclusion) +
                               result.CategoricalAttributes.Count(a => a.RecommendedForInclusion);
            if (goodAttributes == 0)
            {
                // Only adds a warning with no score penalty; date attributes do not count toward
                // this total.
                result.Warnings.Add("No case attributes available for use as features - model will rely only on activity patterns");
            }

            // Set viability based on score
            result.Viability = score switch
            {
                >= 80 => DatasetViability.High,
                >= 50 => DatasetViability.Medium,
                >= 30 => DatasetViability.Low,
                _ => DatasetViability.NotViable
            };

            // Add positive recommendations for good targets
            if (result.Viability >= DatasetViability.Medium)
            {
                // Takes the first three activities in the sorted order whose occurrence is between
                // 40% and 60% and whose activity is not Concentrated.
                var idealTargets = result.Activities
                    .Where(a => a.OccurrencePercentage >= IdealTargetMinPercentage &&
                               a.OccurrencePercentage <= IdealTargetMaxPercentage &&
                               a.TemporalBias != TemporalDistribution.Concentrated)
                    .Take(3)
                    .ToList();

                if (idealTargets.Count > 0)
                {
                    var recommendedNames = string.Join(", ", idealTargets.Select(a => $"'{a.ActivityName}' ({a.OccurrencePercentage:F1}%)"));
                    result.Recommendations.Add($"Recommended target activities: {recommendedNames}");
                }

                // Find outcome-like activities
                var outcomes = result.Activities
                    .Where(a => a.IsLikelyOutcome && a.IsGoodTarget)
                    .Take(3)
                    .ToList();

                // The outcome line is added only when at least one outcome activity is not already
                // named among the ideal targets.
                if (outcomes.Count > 0 && !outcomes.All(o => idealTargets.Any(i => i.ActivityName == o.ActivityName)))
                {
                    var outcomeNames = string.Join(", ", outcomes.Select(a => $"'{a.ActivityName}'"));
                    result.Recommendations.Add($"Outcome activities available: {outcomeNames}");
                }
            }
        }

        /// <summary>
        /// Formats a TimeSpan for display.
        /// </summary>
        private static string FormatDuration(TimeSpan duration)
        {
            // Example: 36 hours shows as "1.5 days", 90 minutes as "1.5 hours", and 45 minutes as
            // "45 minutes".
            if (duration.TotalDays >= 1)
                return $"{duration.TotalDays:F1} days";
            if (duration.TotalHours >= 1)
                return $"{duration.TotalHours:F1} hours";
            return $"{duration.TotalMinutes:F0} minutes";
        }
    }
}
