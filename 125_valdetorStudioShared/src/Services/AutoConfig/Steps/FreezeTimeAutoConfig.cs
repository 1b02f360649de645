/*
 * Decides whether analysis time should be frozen and, if so, writes a freeze operator into a
 * notebook named "Time Settings". LoadDataAsync scans every event timestamp to find the earliest
 * and latest. GetAiRecommendationAsync compares the latest one with today's date against a 30-day
 * threshold, with no model call. ApplyAsync turns an enabled recommendation into a FreezeLogTime
 * block. The methods pass state only through FreezeTimeStepData and AutoConfigRecommendation, so
 * ApplyAsync expects a recommendation built by this step and carrying FreezeTimeSettings.
 */
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Shared.Services.WizardLlm;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services.AutoConfig.Steps
{
    /// <summary>
    /// Auto-config step for freezing the analysis time.
    /// If data is not current (latest event is more than 30 days old),
    /// the step recommends freezing to the last timestamp in the dataset.
    /// </summary>
    public class FreezeTimeAutoConfig : IAutoConfigStep
    {
        private readonly ILogger<FreezeTimeAutoConfig> _logger;

        /// <summary>
        /// The threshold must be strictly exceeded, not merely reached: a latest event exactly 30
        /// days before today counts as current.
        /// </summary>
        private static readonly TimeSpan HistoricalDataThreshold = TimeSpan.FromDays(30);

        public string StepName => "Freeze Time";
        public int Order => 6;

        public FreezeTimeAutoConfig(ILogger<FreezeTimeAutoConfig> logger)
        {
            _logger = logger;
        }

        public Task<AutoConfigStepData> LoadDataAsync(SuperLog log, ValdetorEnrichment enrichment)
        {
            // CurrentDate is midnight of the local day, so the later age comparison measures from
            // the start of today rather than from the current moment.
            var stepData = new FreezeTimeStepData
            {
                StepName = StepName,
                CurrentDate = DateTime.Today
            };

            // With no case view, null rows or zero rows, the step reports insufficient data and
            // leaves both timestamps unset.
            if (log.CaseView?.Rows == null || log.CaseView.Rows.Count == 0)
            {
                stepData.HasSufficientData = false;
                stepData.InsufficientDataReason = "No cases found in the event log.";
                return Task.FromResult<AutoConfigStepData>(stepData);
            }

            // Get timestamp range
            var timeColumnName = log.EventTable.TimeColumnName;
            DateTime? minTimestamp = null;
            DateTime? maxTimestamp = null;

            // Every event of every case is visited once, and cases whose event array is null are
            // skipped.
            foreach (var caseRow in log.CaseView.Rows)
            {
                var events = caseRow.Events;
                if (events == null)
                    continue;

                foreach (var eventRow in events)
                {
                    var time = eventRow.GetValue(timeColumnName);
                    // Values that are not DateTime, including null or text, are ignored rather
                    // than parsed, so a time column stored as strings yields no timestamps.
                    if (time is DateTime timestamp)
                    {
                        if (minTimestamp == null || timestamp < minTimestamp)
                            minTimestamp = timestamp;
                        if (maxTimestamp == null || timestamp > maxTimestamp)
                            maxTimestamp = timestamp;
                    }
                }
            }

            // Both values are set together on the first valid timestamp, so either one being null
            // means no event had a DateTime value.
            if (minTimestamp == null || maxTimestamp == null)
            {
                stepData.HasSufficientData = false;
                stepData.InsufficientDataReason = "No valid timestamps found in the event log.";
                return Task.FromResult<AutoConfigStepData>(stepData);
            }

            stepData.MinTimestamp = minTimestamp.Value;
            stepData.MaxTimestamp = maxTimestamp.Value;

            _logger.LogInformation("Loaded timestamp range: {Min} to {Max}",
                stepData.MinTimestamp, stepData.MaxTimestamp);

            return Task.FromResult<AutoConfigStepData>(stepData);
        }

        public Task<AutoConfigRecommendation> GetAiRecommendationAsync(
            AutoConfigStepData stepData,
            Guid tenantId,
            CancellationToken cancellationToken)
        {
            // A step data object of any other type makes this cast throw InvalidCastException.
            var data = (FreezeTimeStepData)stepData;

            var recommendation = new AutoConfigRecommendation
            {
                StepName = StepName
            };

            // MaxTimestamp keeps its time of day, so the span can be fractional. An event at 22:00
            // thirty-one days before today gives 30 days 2 hours, which exceeds the threshold and
            // is reported as 30 days because the int cast truncates. A latest event after today
            // gives a negative span and takes the current branch.
            var daysSinceLatestEvent = data.CurrentDate - data.MaxTimestamp;

            // If data is more than 30 days old, recommend freezing
            if (daysSinceLatestEvent > HistoricalDataThreshold)
            {
                recommendation.IsEnabled = true;
                recommendation.Reasoning = $"Data appears to be historical (latest event: {data.MaxTimestamp:yyyy-MM-dd}, {(int)daysSinceLatestEvent.TotalDays} days ago). " +
                    $"Freezing analysis to the end of the data period ensures consistent analysis results.";
                // The freeze date drops the time of day, so analysis is frozen at the start of the
                // last event's day.
                recommendation.Settings = new FreezeTimeSettings
                {
                    IsEnabled = true,
                    FreezeDate = data.MaxTimestamp.Date
                };

                _logger.LogInformation("Recommending freeze time to {Date} (data is {Days} days old)",
                    data.MaxTimestamp.Date, (int)daysSinceLatestEvent.TotalDays);
            }
            else
            {
                recommendation.IsEnabled = false;
                recommendation.Reasoning = $"Data is current (latest event: {data.MaxTimestamp:yyyy-MM-dd}). " +
                    $"No need to freeze the analysis date.";
                // The disabled branch still fills FreezeDate with today, but ApplyAsync ignores it
                // because IsEnabled is false.
                recommendation.Settings = new FreezeTimeSettings
                {
                    IsEnabled = false,
                    FreezeDate = data.CurrentDate
                };

                _logger.LogInformation("Data is current, not freezing time");
            }

            return Task.FromResult(recommendation);
        }

        public Task ApplyAsync(ValdetorEnrichment enrichment, AutoConfigRecommendation recommendation, ValdetorApplicationState appState)
        {
            // Two gates must both pass: the recommendation flag and the flag inside
            // FreezeTimeSettings. A Settings object of any other type also skips.
            if (!recommendation.IsEnabled || recommendation.Settings is not FreezeTimeSettings settings)
            {
                _logger.LogInformation("Freeze Time: Feature disabled, skipping");
                return Task.CompletedTask;
            }

            if (!settings.IsEnabled)
            {
                _logger.LogInformation("Freeze Time: Not enabled by AI, skipping");
                return Task.CompletedTask;
            }

            // Create FreezeLogTime operator
            var freezeOp = new FreezeLogTime
            {
                FreezeTime = settings.FreezeDate
            };

            // Find or create "Time Settings" notebook
            var notebook = enrichment.FindNotebook("Time Settings");
            // A newly created notebook gets the block at its head and is then registered with the
            // enrichment.
            if (notebook == null)
            {
                notebook = new ValdetorEnrichmentNotebook
                {
                    EnrichmentNotebookId = Guid.NewGuid(),
                    Name = "Time Settings",
                    Enrichment = enrichment,
                    EngineGenerated = false,
                    DateCreated = DateTime.Now
                };

                var block = new EnrichmentBlock(freezeOp)
                {
                    Title = $"Freeze Time to {settings.FreezeDate:yyyy-MM-dd}",
                    Description = recommendation.Reasoning,
                    DateCreated = DateTime.UtcNow
                };
                notebook.AddFirst(block);
                enrichment.AddNotebook(notebook);
            }
            else
            {
                // Check if FreezeLogTime already exists - if so, update it
                var existingBlock = notebook.Blocks?.FirstOrDefault(b => b.Operator is FreezeLogTime);
                // Only the first FreezeLogTime block is replaced in place, keeping its position
                // and original DateCreated. When Blocks is null, the search yields null and the
                // else branch adds a new block at the front.
                if (existingBlock != null)
                {
                    existingBlock.Operator = freezeOp;
                    existingBlock.Title = $"Freeze Time to {settings.FreezeDate:yyyy-MM-dd}";
                    existingBlock.Description = recommendation.Reasoning;
                }
                else
                {
                    var block = new EnrichmentBlock(freezeOp)
                    {
                        Title = $"Freeze Time to {settings.FreezeDate:yyyy-MM-dd}",
                        Description = recommendation.Reasoning,
                        DateCreated = DateTime.UtcNow
                    };
                    notebook.AddFirst(block);
                }
            }

            // The notebook is saved whether it was created, updated in place or extended with a
            // new block.
            appState.SaveDatasetNotebook(notebook);

            _logger.LogInformation("Freeze Time applied: {Date}", settings.FreezeDate);

            return Task.CompletedTask;
        }
    }
}
