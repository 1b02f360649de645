/*
 * Builds per-activity cost and time estimates for an event log in three phases. LoadDataAsync
 * counts how often each activity occurs and averages its duration, GetAiRecommendationAsync sends
 * those figures to the wizard LLM and turns its role tier and minute estimates into costs, and
 * ApplyAsync writes the results into the log's activity info list. LoadDataAsync stores the log in
 * _eventLog, and ApplyAsync reads it. Both must therefore run on the same instance, load first.
 * Errors from the LLM call are caught and reported on the recommendation rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.DatabaseRepository;
using valdetor.Studio.Shared.Services.WizardLlm;

namespace valdetor.Studio.Shared.Services.AutoConfig.Steps
{
    /// <summary>
    /// Auto Config step for activity costs and time estimation.
    /// Assigns cost and time estimates to activities.
    /// </summary>
    public class ActivityCostsAutoConfig : IAutoConfigStep
    {
        private readonly ValdetorDbService _dbService;
        private readonly ILogger<ActivityCostsAutoConfig> _logger;
        /// <summary>
        /// Null until LoadDataAsync runs. Each call replaces it, so an instance holds at most one
        /// log at a time, and ApplyAsync writes to whichever log was loaded last.
        /// </summary>
        private SuperLog? _eventLog;

        public string StepName => "Activity Costs";
        public int Order => 1;

        public ActivityCostsAutoConfig(ValdetorDbService dbService, ILogger<ActivityCostsAutoConfig> logger)
        {
            _dbService = dbService;
            _logger = logger;
        }

        /// <summary>
        /// All work here is synchronous; the result is only wrapped in a completed task.
        /// </summary>
        public Task<AutoConfigStepData> LoadDataAsync(SuperLog log, ValdetorEnrichment enrichment)
        {
            _eventLog = log;
            var result = new ActivityCostsStepData { StepName = StepName, DatasetId = log.DatasetId };

            // Get activities
            var activities = log.CaseView?.GetAllActivities(false);
            // With no activities the returned data is flagged insufficient and its Activities list
            // stays empty.
            if (activities == null || activities.Length == 0)
            {
                result.HasSufficientData = false;
                result.InsufficientDataReason = "No activities found in the event log.";
                return Task.FromResult<AutoConfigStepData>(result);
            }

            // Collect frequency and duration stats per activity.
            // Duration is the time until the NEXT event in the case (how long did this work take),
            // not the time between case start and this activity.
            var activityStats = new Dictionary<string, (int count, TimeSpan totalDuration)>();

            var timeColumn = log.EventTable.TimeColumnName;
            var activityColumn = log.EventTable.ActivityColumnName;

            // CaseView cannot be null here, because a null CaseView would have made activities
            // null and returned above.
            foreach (var caseRow in log.CaseView!.Rows)
            {
                var events = caseRow.Events;
                if (events == null || events.Length == 0) continue;

                for (int i = 0; i < events.Length; i++)
                {
                    var eventRow = events[i];
                    string? activityName = eventRow.GetValue(activityColumn)?.ToString();
                    // Events without an activity name are skipped and count toward no activity.
                    if (string.IsNullOrEmpty(activityName)) continue;

                    if (!activityStats.ContainsKey(activityName))
                        activityStats[activityName] = (0, TimeSpan.Zero);

                    var current = activityStats[activityName];

                    TimeSpan duration = TimeSpan.Zero;
                    if (i < events.Length - 1)
                    {
                        var currentTime = eventRow.GetValue(timeColumn);
                        var nextTime = events[i + 1].GetValue(timeColumn);
                        // If either timestamp is not a DateTime, duration stays zero but the event
                        // still counts, which pulls that activity's average down.
                        if (currentTime is DateTime ct && nextTime is DateTime nt)
                        {
                            duration = nt - ct;
                            // Out-of-order timestamps would give a negative gap, so it is floored
                            // at zero.
                            if (duration < TimeSpan.Zero) duration = TimeSpan.Zero;
                            // Cap at 7 days to avoid inflated averages from long case gaps
                            if (duration > TimeSpan.FromDays(7)) duration = TimeSpan.FromDays(7);
                        }
                    }
                    else
                    {
                        // Last event in a case: no successor timestamp. Give it a token
                        // 1-minute duration.
                        duration = TimeSpan.FromMinutes(1);
                    }

                    // Example: activity A appears once with a 30-minute gap to the next event and
                    // once as a case's last event (1 minute). The total is 31 minutes over a count
                    // of 2, so its average later becomes 15.5.
                    activityStats[activityName] = (current.count + 1, current.totalDuration + duration);
                }
            }

            // Convert to ActivityStatistics with frequency and average duration
            foreach (var name in activities.OrderBy(a => a))
            {
                double avgMinutes = 1.0;
                var frequency = 0;

                if (activityStats.TryGetValue(name, out var stats) && stats.count > 0)
                {
                    frequency = stats.count;
                    var avgTimeSpan = stats.totalDuration.TotalMinutes / stats.count;

                    // If zero time (e.g., Start/End activities), default to 1 minute
                    avgMinutes = avgTimeSpan < 0.1 ? 1.0 : avgTimeSpan;
                }

                result.Activities.Add(new ActivityStatistics
                {
                    Name = name,
                    Frequency = frequency,
                    AverageDurationMinutes = avgMinutes
                });
            }

            _logger.LogInformation("Loaded {Count} activities with cost statistics", result.Activities.Count);
            return Task.FromResult<AutoConfigStepData>(result);
        }

        public async Task<AutoConfigRecommendation> GetAiRecommendationAsync(
            AutoConfigStepData stepData,
            Guid tenantId,
            CancellationToken cancellationToken)
        {
            // The cast sits outside the try block, so step data of any other type throws to the
            // caller instead of producing an error recommendation.
            var data = (ActivityCostsStepData)stepData;
            var recommendation = new AutoConfigRecommendation { StepName = StepName };

            try
            {
                var aiResult = await WizardLlm.WizardLlm.SuggestActivityCostsAsync(
                    data.Activities.Select(a => new ActivityCostData
                    {
                        Name = a.Name,
                        Frequency = a.Frequency,
                        AverageDurationMinutes = a.AverageDurationMinutes
                    }).ToList(),
                    tenantId,
                    cancellationToken);

                // An empty or missing reply yields a disabled recommendation with empty settings;
                // Success is not changed.
                if (aiResult?.Assignments == null || aiResult.Assignments.Count == 0)
                {
                    recommendation.IsEnabled = false;
                    recommendation.Reasoning = "Could not determine activity costs.";
                    recommendation.Settings = new ActivityCostsSettings();
                    return recommendation;
                }

                recommendation.IsEnabled = true;
                recommendation.Reasoning = aiResult.Reasoning;
                recommendation.Settings = new ActivityCostsSettings
                {
                    Assignments = aiResult.Assignments.Select(a =>
                    {
                        // Defense in depth: if the LLM replies with an implausible processing time,
                        // clamp it to an 8-hour working-day ceiling.
                        var minutesCapped = a.EstimatedTimeMinutes;
                        const decimal ProcessingTimeCapMinutes = 60 * 8; // 8-hour working day cap
                        // Only the upper end is limited: a reply of 600 minutes becomes 480, and
                        // 300 passes through unchanged.
                        if (minutesCapped > ProcessingTimeCapMinutes)
                        {
                            _logger.LogWarning(
                                "LLM returned implausible processing time {Minutes} min for activity '{Activity}'; clamping to {Cap} min",
                                a.EstimatedTimeMinutes, a.ActivityName, ProcessingTimeCapMinutes);
                            minutesCapped = ProcessingTimeCapMinutes;
                        }

                        // The hourly rate of the role tier the LLM picked drives the Cost column.
                        // The LLM only judges which tier fits.
                        var hourlyRate = RoleTierRates.HourlyRate(a.RoleTier);
                        // Cost is hours times the tier rate, rounded to cents. For example, 45
                        // minutes at a rate of 40 per hour gives 0.75 × 40 = 30.00.
                        var cost = decimal.Round((minutesCapped / 60m) * hourlyRate, 2);
                        _logger.LogInformation(
                            "Activity '{Activity}': tier={Tier} ({Rate:C}/hr) x {Minutes} min => {Cost:C}",
                            a.ActivityName, a.RoleTier, hourlyRate, minutesCapped, cost);

                        return new ActivityCostAssignment
                        {
                            ActivityName = a.ActivityName,
                            Cost = cost,
                            EstimatedTimeMinutes = minutesCapped
                        };
                    }).ToList()
                };

                // The logged count is the number of assignments returned by the LLM, one cost
                // entry each.
                _logger.LogInformation("AI suggested costs for {Count} activities", aiResult.Assignments.Count);
            }
            catch (Exception ex)
            {
                // Cancellation also lands here, because OperationCanceledException derives from
                // Exception. IsEnabled keeps its default value.
                _logger.LogError(ex, "Error getting AI recommendation for activity costs");
                recommendation.Success = false;
                recommendation.ErrorMessage = ex.Message;
            }

            return recommendation;
        }

        public Task ApplyAsync(ValdetorEnrichment enrichment, AutoConfigRecommendation recommendation, ValdetorApplicationState appState)
        {
            // The pattern match both tests the type and binds settings. A recommendation that is
            // disabled, or that carries other settings, is skipped without error.
            if (!recommendation.IsEnabled || recommendation.Settings is not ActivityCostsSettings settings)
            {
                _logger.LogInformation("Activity Costs: Feature disabled, skipping");
                return Task.CompletedTask;
            }

            // This happens when LoadDataAsync was never called on this instance.
            if (_eventLog == null)
            {
                _logger.LogWarning("Activity Costs: Event log not available");
                return Task.CompletedTask;
            }

            var activityInfoList = _eventLog.ActivityInfoList;

            foreach (var assignment in settings.Assignments)
            {
                // An existing entry is updated in place; otherwise a new entry is added. Decimal
                // values are converted to double for storage.
                var info = activityInfoList.FindInfo(assignment.ActivityName);
                if (info != null)
                {
                    info.EstimatedCost = (double)assignment.Cost;
                    info.EstimatedTime = TimeSpan.FromMinutes((double)assignment.EstimatedTimeMinutes);
                }
                else
                {
                    activityInfoList.AddInfo(new SuperActivityInfo
                    {
                        ActivityName = assignment.ActivityName,
                        EstimatedCost = (double)assignment.Cost,
                        EstimatedTime = TimeSpan.FromMinutes((double)assignment.EstimatedTimeMinutes)
                    });
                }
            }

            // The count covers both updated and newly added entries.
            _logger.LogInformation("Activity Costs applied for {Count} activities", settings.Assignments.Count);
            return Task.CompletedTask;
        }
    }
}
