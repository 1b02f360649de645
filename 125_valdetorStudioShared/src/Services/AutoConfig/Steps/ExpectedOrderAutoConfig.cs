/*
 * Builds an expected activity order for an event log in three stages. LoadDataAsync reads the
 * activity names from the case view and counts each case's path, keeping the ten most frequent.
 * GetAiRecommendationAsync passes both to the WizardLlm order suggester and reconciles its answer
 * with the dataset's activities. ApplyAsync writes the result as an expected-order operator block
 * into a notebook named "Expected Order". Data moves between the stages only through the returned
 * ExpectedOrderStepData and AutoConfigRecommendation objects, and the class keeps no state besides
 * its logger.
 */
using valdetor.Engine.Enrichment;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Shared.Services.WizardLlm;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services.AutoConfig.Steps
{
    public class ExpectedOrderAutoConfig : IAutoConfigStep
    {
        private readonly ILogger<ExpectedOrderAutoConfig> _logger;

        public string StepName => "Expected Order";

        public int Order => 4;

        public ExpectedOrderAutoConfig(ILogger<ExpectedOrderAutoConfig> logger)
        {
            _logger = logger;
        }

        public Task<AutoConfigStepData> LoadDataAsync(SuperLog log, valdetor.Engine.EnrichmentAPI.ValdetorEnrichment enrichment)
        {
            var result = new ExpectedOrderStepData
            {
                StepName = StepName
            };

            // Get activities from the log
            var activities = log.CaseView?.GetAllActivities(false);

            // A null CaseView also lands here, through the null-conditional call. The early return
            // leaves Activities and CommonSequences at whatever defaults ExpectedOrderStepData
            // gives them.
            if (activities == null || activities.Length == 0)
            {
                result.HasSufficientData = false;
                result.InsufficientDataReason = "No activities found in the event log.";
                return Task.FromResult<AutoConfigStepData>(result);
            }

            // Store unique activities in alphabetical order (default)
            result.Activities = activities.OrderBy(a => a).ToList();

            // Extract common sequences (whole case paths)
            var sequenceCounts = new Dictionary<string, int>();
            // Every event row below is read through this column name to get its activity label.
            var activityColumnName = log.EventTable.ActivityColumnName;

            // Count sequences from cases
            if (log.CaseView?.Rows != null)
            {
                foreach (var caseRow in log.CaseView.Rows)
                {
                    var eventRows = caseRow.Events;
                    // Cases without events add nothing to the counts.
                    if (eventRows == null || eventRows.Length == 0)
                        continue;

                    var caseActivities = new List<string>();
                    foreach (var eventRow in eventRows)
                    {
                        var activityValue = eventRow.GetValue(activityColumnName)?.ToString();
                        if (!string.IsNullOrEmpty(activityValue))
                        {
                            // Avoid consecutive duplicates in the sequence
                            if (caseActivities.Count == 0 || caseActivities.Last() != activityValue)
                            {
                                caseActivities.Add(activityValue);
                            }
                        }
                    }

                    // Count the full sequence of the case
                    if (caseActivities.Count > 1)
                    {
                        // Cases reduced to a single activity were skipped above, so only real
                        // transitions are counted. The joined string serves as the dictionary key
                        // and is split back on the same separator when the top ten are built. For
                        // example, events Submit, Submit, Approve become the key "Submit ->
                        // Approve".
                        var sequence = string.Join(" -> ", caseActivities);
                        // Identical paths from different cases share one key, so the value is the
                        // number of cases that followed that exact path.
                        if (sequenceCounts.ContainsKey(sequence))
                        {
                            sequenceCounts[sequence]++;
                        }
                        else
                        {
                            sequenceCounts[sequence] = 1;
                        }
                    }
                }
            }

            // Convert to list and sort by frequency, take top 10
            result.CommonSequences = sequenceCounts
                .OrderByDescending(kvp => kvp.Value)
                .Take(10)
                .Select(kvp => new ActivitySequence
                {
                    Activities = kvp.Key.Split(" -> ").ToList(),
                    Frequency = kvp.Value
                })
                .ToList();

            _logger.LogInformation("Loaded {ActivityCount} activities and {SequenceCount} common sequences",
                result.Activities.Count, result.CommonSequences.Count);

            return Task.FromResult<AutoConfigStepData>(result);
        }

        public async Task<AutoConfigRecommendation> GetAiRecommendationAsync(
            AutoConfigStepData stepData,
            Guid tenantId,
            CancellationToken cancellationToken)
        {
            // The cast sits outside the try block, so data from another step type throws to the
            // caller instead of producing a failed recommendation.
            var data = (ExpectedOrderStepData)stepData;
            var recommendation = new AutoConfigRecommendation
            {
                StepName = StepName
            };

            // Any exception from the LLM call or the reconciliation below is caught and turned
            // into Success = false with the exception message, so the caller gets a recommendation
            // object either way.
            try
            {
                // Convert data to the format expected by WizardLlm
                var sequences = data.CommonSequences.Select(s => new CommonSequenceData
                {
                    Activities = s.Activities,
                    Frequency = s.Frequency
                }).ToList();

                // Use the dedicated WizardLlm method for expected order suggestion
                var wizardSuggestion = await WizardLlm.WizardLlm.SuggestExpectedOrderAsync(
                    data.Activities,
                    sequences,
                    tenantId,
                    cancellationToken);

                // An empty or missing answer is not treated as an error. The step stays enabled
                // with the dataset's activities sorted alphabetically.
                if (wizardSuggestion == null || wizardSuggestion.OrderedActivities == null || wizardSuggestion.OrderedActivities.Count == 0)
                {
                    // Fall back to default alphabetical order
                    recommendation.IsEnabled = true;
                    recommendation.Reasoning = "Using alphabetical order as default.";
                    recommendation.Settings = new ExpectedOrderSettings
                    {
                        OrderedActivities = data.Activities.OrderBy(a => a).ToList()
                    };
                    return recommendation;
                }

                var suggestedOrder = wizardSuggestion.OrderedActivities;

                // Ensure all activities from the dataset are included
                var suggestedSet = new HashSet<string>(suggestedOrder, StringComparer.Ordinal);
                // The model's order is the base of the result, and dataset activities are then
                // merged into it.
                var orderedActivities = new List<string>(suggestedOrder);

                // Add any activities not in the suggestion at the end
                foreach (var activity in data.Activities)
                {
                    // Activities the model left out are appended in data.Activities order, which
                    // is alphabetical after LoadDataAsync.
                    if (!suggestedSet.Contains(activity))
                    {
                        orderedActivities.Add(activity);
                    }
                }

                // Filter out any activities not in the dataset
                var datasetSet = new HashSet<string>(data.Activities, StringComparer.Ordinal);
                // Names the model invented are dropped, using ordinal comparison so "approve" and
                // "Approve" count as different. For example, dataset [A, B, C] with suggestion [C,
                // X, A] becomes [C, X, A, B] after appending and [C, A, B] after filtering.
                orderedActivities = orderedActivities.Where(a => datasetSet.Contains(a)).ToList();

                recommendation.IsEnabled = true;
                recommendation.Reasoning = wizardSuggestion.Reasoning;
                recommendation.Settings = new ExpectedOrderSettings
                {
                    OrderedActivities = orderedActivities
                };

                _logger.LogInformation("AI suggested order for {Count} activities", orderedActivities.Count);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting AI recommendation for expected order");
                // IsEnabled and Settings are not set on this path.
                recommendation.Success = false;
                recommendation.ErrorMessage = ex.Message;
            }

            return recommendation;
        }

        public Task ApplyAsync(
            valdetor.Engine.EnrichmentAPI.ValdetorEnrichment enrichment,
            AutoConfigRecommendation recommendation,
            ValdetorApplicationState appState)
        {
            // Both checks must pass: the recommendation must be enabled and carry
            // ExpectedOrderSettings, which is bound to settings here. Otherwise nothing is
            // written.
            if (!recommendation.IsEnabled || recommendation.Settings is not ExpectedOrderSettings settings)
            {
                _logger.LogInformation("Expected Order: Feature disabled, skipping");
                return Task.CompletedTask;
            }

            // An empty order writes nothing, so an existing Expected Order notebook is left
            // exactly as it was.
            if (settings.OrderedActivities.Count == 0)
            {
                _logger.LogInformation("Expected Order: No activities to order, skipping");
                return Task.CompletedTask;
            }

            // Find existing Expected Order notebook or create new one
            var notebook = enrichment.FindNotebook("Expected Order");
            // The flag is taken before a new notebook is assigned below. Later steps use it to
            // skip the block lookup and to register only notebooks created here.
            var isNew = notebook == null;

            if (notebook == null)
            {
                notebook = new valdetor.Engine.EnrichmentAPI.ValdetorEnrichmentNotebook
                {
                    EnrichmentNotebookId = Guid.NewGuid(),
                    Name = "Expected Order",
                    Enrichment = enrichment,
                    EngineGenerated = false,
                    DateCreated = DateTime.Now
                };
            }

            // Create the expected order operator
            var orderOperator = new OperatorDefineExpectedOrder
            {
                ExpectedActivityOrder = settings.OrderedActivities.ToArray()
            };

            // Check if notebook already has an expected order block
            var existingBlock = isNew ? null : notebook.Blocks?.FirstOrDefault(b => b.Operator is OperatorDefineExpectedOrder);

            // When the step runs again, the operator and description are replaced in the existing
            // block, which keeps its position, instead of adding a second expected-order block.
            if (existingBlock != null)
            {
                // Update existing block
                existingBlock.Operator = orderOperator;
                existingBlock.Description = recommendation.Reasoning;
            }
            else
            {
                // Create new block with AddFirst (so it executes first)
                var block = new valdetor.Engine.EnrichmentAPI.EnrichmentBlock(orderOperator)
                {
                    Title = "Define Expected Order",
                    Description = recommendation.Reasoning,
                    DateCreated = DateTime.UtcNow
                };
                // A fresh notebook always gets this block. An existing notebook gets it only when
                // it had no OperatorDefineExpectedOrder block.
                notebook.AddFirst(block);
            }

            if (isNew)
            {
                // Existing notebooks were found through the enrichment, so only the newly created
                // one is added to it.
                enrichment.AddNotebook(notebook);
            }

            // The notebook is saved in both cases, so edits to an existing block are persisted as
            // well as new notebooks.
            appState.SaveDatasetNotebook(notebook);

            _logger.LogInformation("Expected Order applied with {Count} activities", settings.OrderedActivities.Count);

            return Task.CompletedTask;
        }
    }
}
