using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Predicts remaining time using statistical historical averages.
    ///
    /// This operator analyzes completed cases to build statistics about how long
    /// cases typically take from each point in the process, then applies that
    /// knowledge to running cases.
    ///
    /// Two modes available:
    /// 1. Global Statistics: Average remaining time across all cases
    /// 2. Position-Aware: Remaining time based on current activity position
    /// </summary>
    public class OperatorPredictedRemainingTimeStatistical : IEnrichmentOperator
    {
        /// <summary>
        /// Name of the attribute to create for predicted remaining time
        /// </summary>
        public string NewAttributeName { get; set; } = "PredictedRemainingTime";

        /// <summary>
        /// Name of the attribute to create for prediction confidence score
        /// </summary>
        public string ConfidenceAttributeName { get; set; } = "PredictionConfidence";

        /// <summary>
        /// Whether to include confidence score
        /// </summary>
        public bool IncludeConfidence { get; set; } = true;

        /// <summary>
        /// Minimum number of historical cases required for prediction
        /// </summary>
        public int MinHistoricalCases { get; set; } = 10;

        /// <summary>
        /// Whether to use position-aware prediction (based on current activity)
        /// </summary>
        public bool UsePositionAware { get; set; } = true;

        /// <summary>
        /// Optional attribute name to identify completed cases
        /// </summary>
        public string? CompletedIndicatorAttribute { get; set; }

        /// <summary>
        /// Optional value to identify completed cases
        /// </summary>
        public string? CompletedIndicatorValue { get; set; }

        [JsonIgnore]
        public string OperatorName => GetType().Name;

        [JsonIgnore]
        private Dictionary<(string activity, int position), RemainingTimeStatistics> _statistics = new Dictionary<(string activity, int position), RemainingTimeStatistics>();

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            Log.Debug("OperatorPredictedRemainingTimeStatistical: Starting execution");

            // Create output attributes if they don't exist
            if (!log.CaseTable.HasColumn(NewAttributeName))
            {
                log.CaseTable.AddColumnLater(
                    NewAttributeName,
                    TypeEnum.TimeSpan,
                    false,
                    SuperColumnType.Derived,
                    new[] { "ActivityTime" },  // SourceMetrics
                    null,  // SourceComplexMetrics
                    "Predicted Remaining Time",  // Description
                    DisplayFormatEnum.TimeSpan);  // Format
            }

            if (IncludeConfidence && !log.CaseTable.HasColumn(ConfidenceAttributeName))
            {
                log.CaseTable.AddColumnLater(
                    ConfidenceAttributeName,
                    TypeEnum.Double,
                    false,
                    SuperColumnType.Data,
                    null,  // SourceMetrics
                    null,  // SourceComplexMetrics
                    "Prediction Confidence",  // Description
                    DisplayFormatEnum.Percentage);  // Format
            }

            // Get completed cases for training
            var completedCases = GetCompletedCases(log.CaseView);
            Log.Debug($"OperatorPredictedRemainingTimeStatistical: Found {completedCases.Count} completed cases for training");

            // Without any finished cases there are no statistics, so execution returns early. The
            // columns are still queued, and IsAlreadyCalculated may later report true for them.
            if (completedCases.Count == 0)
            {
                Log.Warning("OperatorPredictedRemainingTimeStatistical: No completed cases found, cannot make predictions");
                return log;
            }

            // Build statistics from completed cases
            _statistics = BuildRemainingTimeStatistics(completedCases);

            Log.Debug($"OperatorPredictedRemainingTimeStatistical: Built statistics for {_statistics.Count} activity-position combinations");

            // Apply predictions to running cases
            var runningCases = GetRunningCases(log.CaseView);
            Log.Debug($"OperatorPredictedRemainingTimeStatistical: Found {runningCases.Count} running cases to predict");

            var predicted = 0;
            var skipped = 0;

            foreach (var caseRow in runningCases)
            {
                // A case that already holds a value keeps it; predictions are only filled into
                // empty cells.
                if (caseRow.GetValue(NewAttributeName) != null)
                {
                    skipped++;
                    continue;  // Already predicted
                }

                var prediction = PredictRemainingTime(caseRow);
                if (prediction.HasValue)
                {
                    caseRow.SetValue(NewAttributeName, prediction.Value.timeSpan);
                    if (IncludeConfidence)
                    {
                        caseRow.SetValue(ConfidenceAttributeName, prediction.Value.confidence);
                    }
                    predicted++;
                }
            }

            Log.Debug($"OperatorPredictedRemainingTimeStatistical: Predicted {predicted} cases, skipped {skipped} already predicted");

            return log;
        }

        private List<SuperCaseRow> GetCompletedCases(SuperCaseView caseView)
        {
            // An attribute-based split is used only when both attribute and value are non-empty.
            // Values are compared through ToString, so the configured value must match that exact
            // text.
            if (!string.IsNullOrEmpty(CompletedIndicatorAttribute) && !string.IsNullOrEmpty(CompletedIndicatorValue))
            {
                return caseView.Rows.Where(c =>
                {
                    var value = c.GetValue(CompletedIndicatorAttribute);
                    return value != null && value.ToString() == CompletedIndicatorValue;
                }).ToList();
            }

            // Otherwise, consider cases with at least 2 events as completed
            return caseView.Rows.Where(IsCompletedByItsEvents).ToList();
        }

        private static bool IsCompletedByItsEvents(SuperCaseRow c)
        {
            return c.Events.Length > 1 && c.GetCaseDuration().TotalSeconds > 0;
        }

        private List<SuperCaseRow> GetRunningCases(SuperCaseView caseView)
        {
            if (!string.IsNullOrEmpty(CompletedIndicatorAttribute) && !string.IsNullOrEmpty(CompletedIndicatorValue))
            {
                return caseView.Rows.Where(c =>
                {
                    var value = c.GetValue(CompletedIndicatorAttribute);
                    return value == null || value.ToString() != CompletedIndicatorValue;
                }).ToList();
            }

            // Otherwise, consider cases not counted as completed and without our prediction attribute
            return caseView.Rows.Where(c => c.Events.Length > 0 && !IsCompletedByItsEvents(c) && c.GetValue(NewAttributeName) == null).ToList();
        }

        private Dictionary<(string activity, int position), RemainingTimeStatistics> BuildRemainingTimeStatistics(List<SuperCaseRow> completedCases)
        {
            var temp = new Dictionary<(string activity, int position), List<double>>();

            foreach (var caseRow in completedCases)
            {
                var duration = caseRow.GetCaseDuration();
                var startTime = caseRow.CalcCaseStartTime();

                for (int i = 0; i < caseRow.Events.Length; i++)
                {
                    var activity = caseRow.Events[i].Activity;
                    var position = UsePositionAware ? i : 0;

                    // Calculate remaining time from this point
                    var timeSinceStart = caseRow.Events[i].TimeRaw - startTime;
                    // Remaining time is the case duration minus the offset of this event from the
                    // case start. Example: a 10 h case with this event 4 h after its start
                    // contributes 6 h.
                    var remainingTime = duration - timeSinceStart;

                    // Negative values are dropped so that events that would give a negative
                    // remaining time do not pull the mean below zero.
                    if (remainingTime.TotalSeconds < 0) continue;

                    var key = (activity, position);
                    if (!temp.ContainsKey(key))
                    {
                        temp[key] = new List<double>();
                    }
                    temp[key].Add(remainingTime.TotalSeconds);
                }
            }

            // Calculate statistics
            var result = new Dictionary<(string activity, int position), RemainingTimeStatistics>();

            foreach (var kvp in temp)
            {
                // Keys with fewer samples than MinHistoricalCases get no statistics at all, so
                // running cases at such a point fall through to the fallbacks or get no
                // prediction.
                if (kvp.Value.Count < MinHistoricalCases) continue;

                var mean = kvp.Value.Average();
                var stdDev = CalculateStandardDeviation(kvp.Value, mean);

                result[kvp.Key] = new RemainingTimeStatistics
                {
                    MeanRemainingSeconds = mean,
                    StdDevRemainingSeconds = stdDev,
                    SampleCount = kvp.Value.Count
                };
            }

            return result;
        }

        private (TimeSpan timeSpan, double confidence)? PredictRemainingTime(SuperCaseRow caseRow)
        {
            if (caseRow.Events.Length == 0)
            {
                return null;
            }

            var lastEvent = caseRow.Events.Last();
            var activity = lastEvent.Activity;
            // Must use the same indexing as BuildRemainingTimeStatistics: zero-based event index
            // when position-aware, otherwise always 0, or lookups never hit.
            var position = UsePositionAware ? caseRow.Events.Length - 1 : 0;

            // Try to find exact match
            var key = (activity, position);
            if (_statistics.TryGetValue(key, out var stats))
            {
                var confidence = CalculateConfidence(stats);
                return (TimeSpan.FromSeconds(stats.MeanRemainingSeconds), confidence);
            }

            // If position-aware didn't find match, try without position
            if (UsePositionAware)
            {
                key = (activity, 0);
                if (_statistics.TryGetValue(key, out stats))
                {
                    // The position-less key (activity, 0) is also where index 0 of every finished
                    // case lands, so this fallback reuses first-event statistics; the 0.8 factor
                    // marks the weaker match.
                    var confidence = CalculateConfidence(stats) * 0.8;  // Reduce confidence
                    return (TimeSpan.FromSeconds(stats.MeanRemainingSeconds), confidence);
                }

                // Try to find any entry for this activity at any position
                var anyPositionMatch = _statistics
                    .Where(kvp => kvp.Key.activity == activity)
                    .OrderByDescending(kvp => kvp.Value.SampleCount)
                    .FirstOrDefault();

                // FirstOrDefault on an empty sequence yields a default KeyValuePair whose Value is
                // null, so this null check is the "no entry for this activity" test.
                if (anyPositionMatch.Value != null)
                {
                    // This is the last fallback and takes the position with the most samples; the
                    // 0.6 factor ranks it below both the exact match and the (activity, 0) match.
                    var confidence = CalculateConfidence(anyPositionMatch.Value) * 0.6;
                    return (TimeSpan.FromSeconds(anyPositionMatch.Value.MeanRemainingSeconds), confidence);
                }
            }

            return null;
        }

        private double CalculateConfidence(RemainingTimeStatistics stats)
        {
            // Confidence based on sample size and consistency
            // More samples = higher confidence
            // Lower standard deviation = higher confidence

            var sampleConfidence = Math.Min(1.0, (double)stats.SampleCount / 100.0);

            // Coefficient of variation (lower is better)
            var cv = stats.MeanRemainingSeconds > 0
                ? stats.StdDevRemainingSeconds / stats.MeanRemainingSeconds
                : 1.0;

            // Convert CV to confidence (invert and bound)
            var consistencyConfidence = 1.0 / (1.0 + cv);

            // Combined confidence (weighted average)
            var confidence = sampleConfidence * 0.4 + consistencyConfidence * 0.6;

            return Math.Max(0, Math.Min(1.0, confidence));
        }

        private static double CalculateStandardDeviation(List<double> values, double mean)
        {
            if (values.Count <= 1) return 0;

            var sumOfSquares = values.Sum(v => Math.Pow(v - mean, 2));
            // This is the sample variance (n - 1). A single value returns 0 above, which is needed
            // because dividing by zero would otherwise give NaN or infinity.
            var variance = sumOfSquares / (values.Count - 1);
            return Math.Sqrt(variance);
        }

        /// <summary>
        /// The operator counts as done as soon as the output column exists, whether or not any row
        /// has a value.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            // The settings text is deserialized into a throwaway instance, and only these
            // properties are copied. A null result leaves every current setting unchanged.
            var settings = JsonConvert.DeserializeObject<OperatorPredictedRemainingTimeStatistical>(text);
            if (settings != null)
            {
                NewAttributeName = settings.NewAttributeName;
                ConfidenceAttributeName = settings.ConfidenceAttributeName;
                IncludeConfidence = settings.IncludeConfidence;
                MinHistoricalCases = settings.MinHistoricalCases;
                UsePositionAware = settings.UsePositionAware;
                CompletedIndicatorAttribute = settings.CompletedIndicatorAttribute;
                CompletedIndicatorValue = settings.CompletedIndicatorValue;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }

    /// <summary>
    /// Holds the aggregated remaining time for one (activity, position) key, with values in
    /// seconds.
    /// </summary>
    internal class RemainingTimeStatistics
    {
        public double MeanRemainingSeconds { get; set; }
        public double StdDevRemainingSeconds { get; set; }
        public int SampleCount { get; set; }
    }
}
