/*
 * Builds performance enrichment for a dataset: case-duration and activity-to-activity timing
 * attributes plus fast, normal and slow categories. LoadDataAsync derives case-duration
 * percentiles and average waits between consecutive activities. GetAiRecommendationAsync sends
 * these to WizardLlm.SuggestPerformanceConfigAsync and sanitises the returned thresholds and
 * pairs. ApplyAsync then rebuilds a "Performance" notebook from the resulting PerformanceSettings.
 * Data moves between the methods only through PerformanceStepData and AutoConfigRecommendation,
 * and applying replaces every block of an existing notebook rather than merging with it.
 */
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Shared.Services.WizardLlm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services.AutoConfig.Steps
{
    /// <summary>
    /// Auto-config step for configuring performance thresholds.
    /// AI analyzes case duration distribution and suggests fast/normal/slow thresholds.
    /// Also suggests important activity pairs to track.
    /// </summary>
    public class PerformanceAutoConfig : IAutoConfigStep
    {
        private readonly ILogger<PerformanceAutoConfig> _logger;

        public string StepName => "Performance";
        public int Order => 5;

        public PerformanceAutoConfig(ILogger<PerformanceAutoConfig> logger)
        {
            _logger = logger;
        }

        public Task<AutoConfigStepData> LoadDataAsync(SuperLog log, ValdetorEnrichment enrichment)
        {
            var stepData = new PerformanceStepData
            {
                StepName = StepName
            };

            // Get case durations
            var activities = log.CaseView?.GetAllActivities(false);
            if (activities == null || activities.Length == 0)
            {
                stepData.HasSufficientData = false;
                stepData.InsufficientDataReason = "No activities found in the event log.";
                return Task.FromResult<AutoConfigStepData>(stepData);
            }

            // The names are sorted with the default string ordering, so the list sent to the model
            // comes in a predictable order.
            stepData.Activities = activities.OrderBy(a => a).ToList();

            // Calculate case durations from first to last event
            var caseDurations = new List<TimeSpan>();
            var timeColumnName = log.EventTable.TimeColumnName;
            var activityColumnName = log.EventTable.ActivityColumnName;

            // Track activity pair durations
            var activityPairDurations = new Dictionary<(string, string), (int count, TimeSpan totalDuration)>();

            if (log.CaseView?.Rows != null)
            {
                foreach (var caseRow in log.CaseView.Rows)
                {
                    var events = caseRow.Events;
                    // Cases with fewer than two events are skipped for both measurements, since
                    // they have neither a span nor a consecutive pair.
                    if (events == null || events.Length < 2)
                        continue;

                    // Case duration: first to last event
                    var firstEvent = events[0];
                    var lastEvent = events[events.Length - 1];

                    var firstTime = firstEvent.GetValue(timeColumnName);
                    var lastTime = lastEvent.GetValue(timeColumnName);

                    if (firstTime is DateTime first && lastTime is DateTime last)
                    {
                        var duration = last - first;
                        if (duration >= TimeSpan.Zero)
                            caseDurations.Add(duration);
                    }

                    // Track activity pair durations within this case
                    for (int i = 0; i < events.Length - 1; i++)
                    {
                        string fromActivity = events[i].GetValue(activityColumnName)?.ToString();
                        string toActivity = events[i + 1].GetValue(activityColumnName)?.ToString();
                        var fromTime = events[i].GetValue(timeColumnName);
                        var toTime = events[i + 1].GetValue(timeColumnName);

                        if (!string.IsNullOrEmpty(fromActivity) &&
                            !string.IsNullOrEmpty(toActivity) &&
                            fromTime is DateTime fromT &&
                            toTime is DateTime toT)
                        {
                            var duration = toT - fromT;
                            // Waits from zero up to and including 30 days are kept. Negative or
                            // longer gaps are left out of both the count and the total.
                            if (duration >= TimeSpan.Zero && duration <= TimeSpan.FromDays(30)) // Exclude very long waits
                            {
                                var key = (fromActivity, toActivity);
                                if (activityPairDurations.TryGetValue(key, out var existing))
                                {
                                    activityPairDurations[key] = (existing.count + 1, existing.totalDuration + duration);
                                }
                                else
                                {
                                    activityPairDurations[key] = (1, duration);
                                }
                            }
                        }
                    }
                }
            }

            // Calculate case duration statistics
            if (caseDurations.Count > 0)
            {
                // Sorting in place is required because GetPercentile and the Min and Max picks
                // below assume ascending order.
                caseDurations.Sort();
                stepData.CaseDurationStats = new DurationStatistics
                {
                    Min = caseDurations[0],
                    P25 = GetPercentile(caseDurations, 25),
                    Median = GetPercentile(caseDurations, 50),
                    P75 = GetPercentile(caseDurations, 75),
                    Max = caseDurations[caseDurations.Count - 1]
                };
            }

            // Convert activity pair durations to list
            stepData.ActivityPairDurations = activityPairDurations
                .Where(kvp => kvp.Value.count >= 5) // Only pairs with at least 5 occurrences
                .OrderByDescending(kvp => kvp.Value.count)
                .Take(20)
                .Select(kvp => new ActivityPairDuration
                {
                    FromActivity = kvp.Key.Item1,
                    ToActivity = kvp.Key.Item2,
                    Frequency = kvp.Value.count,
                    AverageDuration = TimeSpan.FromTicks(kvp.Value.totalDuration.Ticks / kvp.Value.count)
                })
                .ToList();

            // The logged pair count is taken after filtering. Only pairs seen at least five times
            // are kept, at most the 20 most frequent, each averaged by integer tick division of
            // its total by its count.
            _logger.LogInformation("Loaded {CaseCount} case durations and {PairCount} activity pairs",
                caseDurations.Count, stepData.ActivityPairDurations.Count);

            return Task.FromResult<AutoConfigStepData>(stepData);
        }

        /// <summary>
        /// Uses linear interpolation at index percentile/100 × (n−1). With 1h, 2h, 4h, 8h and
        /// percentile 50, the index is 1.5, giving halfway between 2h and 4h, which is 3h. With
        /// five values and percentile 25, the index is exactly 1, so the second value is returned.
        /// An empty list gives zero.
        /// </summary>
        private static TimeSpan GetPercentile(List<TimeSpan> sortedValues, int percentile)
        {
            if (sortedValues.Count == 0)
                return TimeSpan.Zero;

            var index = (percentile / 100.0) * (sortedValues.Count - 1);
            var lowerIndex = (int)Math.Floor(index);
            var upperIndex = (int)Math.Ceiling(index);

            if (lowerIndex == upperIndex || upperIndex >= sortedValues.Count)
                return sortedValues[lowerIndex];

            var fraction = index - lowerIndex;
            // The tick difference is scaled as a double and truncated back to whole ticks.
            return TimeSpan.FromTicks((long)(sortedValues[lowerIndex].Ticks +
                (sortedValues[upperIndex].Ticks - sortedValues[lowerIndex].Ticks) * fraction));
        }

        public async Task<AutoConfigRecommendation> GetAiRecommendationAsync(
            AutoConfigStepData stepData,
            Guid tenantId,
            CancellationToken cancellationToken)
        {
            // Step data of another type makes this cast throw, outside the try block.
            var data = (PerformanceStepData)stepData;

            var recommendation = new AutoConfigRecommendation
            {
                StepName = StepName
            };

            try
            {
                // Percentiles are converted to fractional days for the model request.
                var stats = new WizardLlm.PerformanceStatisticsData
                {
                    MinDays = data.CaseDurationStats.Min.TotalDays,
                    P25Days = data.CaseDurationStats.P25.TotalDays,
                    MedianDays = data.CaseDurationStats.Median.TotalDays,
                    P75Days = data.CaseDurationStats.P75.TotalDays,
                    MaxDays = data.CaseDurationStats.Max.TotalDays
                };

                var durationData = data.ActivityPairDurations.Select(p => new WizardLlm.ActivityPairDurationData
                {
                    FromActivity = p.FromActivity,
                    ToActivity = p.ToActivity,
                    Frequency = p.Frequency,
                    AverageDurationDays = p.AverageDuration.TotalDays
                }).ToList();

                // The call is awaited inside the try, so a model failure or cancellation is
                // reported through the catch block instead of propagating.
                var aiResult = await WizardLlm.WizardLlm.SuggestPerformanceConfigAsync(
                    data.Activities,
                    stats,
                    durationData,
                    tenantId,
                    cancellationToken);

                // Convert days to TimeSpan
                var fastThreshold = TimeSpan.FromDays(aiResult?.FastThresholdDays ?? data.CaseDurationStats.P25.TotalDays);
                // Each threshold falls back on its own to the data's P25 or P75 when the model
                // returns no result or omits that value.
                var slowThreshold = TimeSpan.FromDays(aiResult?.SlowThresholdDays ?? data.CaseDurationStats.P75.TotalDays);

                // Ensure minimum values
                if (fastThreshold < TimeSpan.FromHours(1))
                    fastThreshold = TimeSpan.FromHours(1);
                // After the fast threshold is raised to at least one hour, a slow threshold below
                // it becomes three times the fast one. For example, fast 0.02 days (about 29
                // minutes) is raised to 1 hour, and slow 0.03 days (about 43 minutes) then becomes
                // 3 hours.
                if (slowThreshold < fastThreshold)
                    slowThreshold = TimeSpan.FromTicks(fastThreshold.Ticks * 3);

                // Validate activities exist
                var validActivityPairs = new HashSet<string>(data.Activities, StringComparer.Ordinal);
                var pairs = new List<ActivityPair>();

                if (aiResult?.ActivityPairs != null)
                {
                    foreach (var pair in aiResult.ActivityPairs)
                    {
                        if (!validActivityPairs.Contains(pair.From) || !validActivityPairs.Contains(pair.To))
                        {
                            continue;
                        }

                        pairs.Add(new ActivityPair
                        {
                            FromActivity = pair.From,
                            ToActivity = pair.To,
                            AttributeName = pair.AttributeName
                        });
                    }
                }

                recommendation.IsEnabled = true; // Performance is always enabled if we have durations
                recommendation.Reasoning = aiResult?.Reasoning ?? "Performance thresholds set based on data percentiles.";
                // Case-duration tracking is forced on, so the model shapes only the thresholds,
                // the pairs and the reasoning text.
                recommendation.Settings = new PerformanceSettings
                {
                    TrackCaseDuration = true,
                    FastThreshold = fastThreshold,
                    SlowThreshold = slowThreshold,
                    ActivityPairs = pairs
                };

                _logger.LogInformation("Performance config: Fast={Fast}, Slow={Slow}, Pairs={Count}",
                    fastThreshold, slowThreshold, pairs.Count);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting AI recommendation for performance");
                // On failure, IsEnabled and Settings stay at their defaults, Success is set to
                // false and the exception message is kept.
                recommendation.Success = false;
                recommendation.ErrorMessage = ex.Message;
            }

            return recommendation;
        }

        public Task ApplyAsync(ValdetorEnrichment enrichment, AutoConfigRecommendation recommendation, ValdetorApplicationState appState)
        {
            // A Settings object that is not PerformanceSettings is treated like a disabled
            // recommendation.
            if (!recommendation.IsEnabled || recommendation.Settings is not PerformanceSettings settings)
            {
                _logger.LogInformation("Performance: Feature disabled, skipping");
                return Task.CompletedTask;
            }

            // Build new notebook with operators
            var notebook = enrichment.FindNotebook("Performance");
            var isNew = notebook == null;

            if (isNew)
            {
                notebook = new ValdetorEnrichmentNotebook
                {
                    EnrichmentNotebookId = Guid.NewGuid(),
                    Name = "Performance",
                    Enrichment = enrichment,
                    EngineGenerated = false,
                    DateCreated = DateTime.Now
                };
            }
            else
            {
                // Existing blocks are removed so that reapplying rebuilds the notebook from
                // scratch instead of appending duplicates; any other blocks in this notebook are
                // removed as well.
                notebook.Blocks?.Clear();
            }

            // Add OperatorDurationBetweenActivities for case duration if tracking is enabled
            if (settings.TrackCaseDuration)
            {
                // The categorization block below reads this attribute under the same name
                // "CaseDuration", so the two strings must match.
                var caseDurationOp = new OperatorDurationBetweenActivities
                {
                    FirstActivityName = "~Start~",
                    SecondActivityName = "~End~",
                    NewAttributeName = "CaseDuration"
                };
                // The null-forgiving operator reflects that the notebook is assigned in both
                // branches above.
                notebook!.AddLast(new EnrichmentBlock(caseDurationOp)
                {
                    Title = "Case Duration",
                    Description = "Duration from first to last activity",
                    DateCreated = DateTime.UtcNow
                });

                // Add categorization for case duration
                var midThreshold = TimeSpan.FromTicks((settings.FastThreshold.Ticks + settings.SlowThreshold.Ticks) / 2);
                // The normal boundary is the midpoint of the two thresholds in ticks; fast 2 days
                // and slow 6 days give 4 days.
                var caseDurationCategorizationOp = new OperatorDurationCategorization
                {
                    AttributeName = "CaseDuration",
                    FastDuration = settings.FastThreshold,
                    NormalDuration = midThreshold,
                    SlowDuration = settings.SlowThreshold
                };
                notebook.AddLast(new EnrichmentBlock(caseDurationCategorizationOp)
                {
                    Title = "Case Duration Category",
                    Description = recommendation.Reasoning,
                    DateCreated = DateTime.UtcNow
                });
            }

            // Add OperatorDurationBetweenActivities for each activity pair
            foreach (var pair in settings.ActivityPairs)
            {
                // Without a model-supplied name, the attribute is named after the pair, for
                // example "A -> B".
                var attributeName = !string.IsNullOrWhiteSpace(pair.AttributeName)
                    ? pair.AttributeName
                    : $"{pair.FromActivity} -> {pair.ToActivity}";

                var pairOp = new OperatorDurationBetweenActivities
                {
                    FirstActivityName = pair.FromActivity,
                    SecondActivityName = pair.ToActivity,
                    NewAttributeName = attributeName
                };
                notebook!.AddLast(new EnrichmentBlock(pairOp)
                {
                    Title = $"Duration: {pair.FromActivity} to {pair.ToActivity}",
                    DateCreated = DateTime.UtcNow
                });
            }

            // Only add new notebooks; existing ones are tracked in memory
            if (isNew)
                enrichment.AddNotebook(notebook!);

            // The notebook is saved in both cases; only a new one also has to be registered with
            // the enrichment first.
            appState.SaveDatasetNotebook(notebook);

            _logger.LogInformation("Performance applied: CaseDuration={Track}, Pairs={Count}",
                settings.TrackCaseDuration, settings.ActivityPairs.Count);

            return Task.CompletedTask;
        }
    }
}
