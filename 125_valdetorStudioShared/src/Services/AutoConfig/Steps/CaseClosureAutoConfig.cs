/*
 * Proposes and applies a case-completion rule for an event log through three calls that pass their
 * data along as arguments and share only the logger. LoadDataAsync counts cases by their
 * calculated ending activity and returns a CaseClosureStepData sorted by count.
 * GetAiRecommendationAsync casts its input back to that type, sends the counts to WizardLlm and
 * turns the suggested activity names into CaseClosureSettings. ApplyAsync builds an
 * OperatorCaseCompleted from those names, puts it in a notebook named "Case Closure" and saves
 * that notebook through the application state.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;
using valdetor.Engine.FilterAndCalculator.Filter.Logical;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Shared.Services.WizardLlm;

namespace valdetor.Studio.Shared.Services.AutoConfig.Steps
{
    /// <summary>
    /// Auto-Config step for Case Closure / Completion configuration.
    /// Identifies which activities indicate a case is complete and generates the OperatorCaseCompleted block.
    /// </summary>
    public class CaseClosureAutoConfig : IAutoConfigStep
    {
        /// <summary>
        /// Only state the instance keeps; each method otherwise works from the objects passed to
        /// it.
        /// </summary>
        private readonly ILogger<CaseClosureAutoConfig> _logger;

        /// <inheritdoc />
        public string StepName => "Case Closure";

        /// <inheritdoc />
        public int Order => 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="CaseClosureAutoConfig"/> class.
        /// </summary>
        /// <param name="logger">Logger instance.</param>
        public CaseClosureAutoConfig(ILogger<CaseClosureAutoConfig> logger)
        {
            _logger = logger;
        }

        /// <inheritdoc />
        public Task<AutoConfigStepData> LoadDataAsync(SuperLog log, ValdetorEnrichment enrichment)
        {
            // Step name and activity column are set before any checks, so even an
            // insufficient-data result carries them.
            var stepData = new CaseClosureStepData
            {
                StepName = StepName,
                ActivityColumnName = log.EventTable.ActivityColumnName
            };

            // A null case view, null rows or an empty table all end the step here before any
            // counting, so TotalCaseCount is not set on this path.
            if (log.CaseView?.Rows == null || log.CaseView.Rows.Count == 0)
            {
                stepData.HasSufficientData = false;
                stepData.InsufficientDataReason = "No cases found in the event log.";
                return Task.FromResult<AutoConfigStepData>(stepData);
            }

            // The total includes cases whose ending activity is null or empty, so percentages can
            // sum to less than 100; for example, 30 of 120 cases ending in one activity gives it
            // 25.0.
            stepData.TotalCaseCount = log.CaseView.Rows.Count;

            // Group by the ending activity (calculated)
            var endingActivityGroups = log.CaseView.Rows
                .Cast<SuperCaseRow>()
                .Select(caseRow => caseRow["~calc~EndActivity"] as string)
                .Where(activity => !string.IsNullOrEmpty(activity))
                .GroupBy(activity => activity)
                .ToDictionary(g => g.Key, g => g.Count());

            // Calculate statistics for each ending activity
            stepData.EndingActivities = endingActivityGroups
                .Select(kvp => new EndingActivityInfo
                {
                    Name = kvp.Key,
                    CaseCount = kvp.Value,
                    Percentage = stepData.TotalCaseCount > 0
                        ? (kvp.Value * 100.0 / stepData.TotalCaseCount)
                        : 0
                })
                .OrderByDescending(a => a.CaseCount)
                .ToList();

            // Reached when every case has a null or empty calculated end activity; a non-string
            // value also drops out because the as-cast yields null.
            if (stepData.EndingActivities.Count == 0)
            {
                stepData.HasSufficientData = false;
                stepData.InsufficientDataReason = "No activities found in the event log.";
            }

            _logger.LogInformation(
                "Loaded {Count} ending activities for {TotalCases} cases",
                stepData.EndingActivities.Count,
                stepData.TotalCaseCount);

            return Task.FromResult<AutoConfigStepData>(stepData);
        }

        /// <inheritdoc />
        public async Task<AutoConfigRecommendation> GetAiRecommendationAsync(
            AutoConfigStepData stepData,
            Guid tenantId,
            CancellationToken cancellationToken = default)
        {
            // The cast throws if given step data from another step, and because it sits outside
            // the try, that exception reaches the caller instead of becoming an error
            // recommendation.
            var data = (CaseClosureStepData)stepData;
            var recommendation = new AutoConfigRecommendation
            {
                StepName = StepName
            };

            // Any exception from the conversion or the LLM call, including cancellation, is caught
            // below and reported through Success and ErrorMessage rather than thrown.
            try
            {
                // Convert our ending activity data to WizardLlm format
                var endingActivityData = data.EndingActivities
                    .Select(a => new EndingActivityData
                    {
                        Name = a.Name,
                        CaseCount = a.CaseCount,
                        Percentage = a.Percentage
                    })
                    .ToList();

                // Call WizardLlm to get AI suggestions
                var result = await WizardLlm.WizardLlm.SuggestCaseClosureActivitiesAsync(
                    endingActivityData,
                    data.TotalCaseCount,
                    tenantId,
                    cancellationToken);

                // Only a successful result with at least one suggested activity enables the
                // feature; the suggested names become the selected list in the order returned.
                if (result.Success && result.Suggestion?.SuggestedActivities != null &&
                    result.Suggestion.SuggestedActivities.Count > 0)
                {
                    recommendation.IsEnabled = true;
                    recommendation.Reasoning = result.Suggestion.Reasoning;
                    recommendation.Settings = new CaseClosureSettings
                    {
                        SelectedActivities = result.Suggestion.SuggestedActivities
                            .Select(a => a.ActivityName)
                            .ToList()
                    };

                    _logger.LogInformation(
                        "AI suggested {Count} completion activities: {Activities}",
                        result.Suggestion.SuggestedActivities.Count,
                        string.Join(", ", result.Suggestion.SuggestedActivities.Select(a => a.ActivityName)));
                }
                else
                {
                    // No suggestions or AI failed - disable the feature
                    recommendation.IsEnabled = false;
                    // The result's error message is used when present; the fixed text appears only
                    // when it is null.
                    recommendation.Reasoning = result.ErrorMessage ??
                        "No clear case completion activities were identified.";
                    // Empty settings are still attached, so ApplyAsync sees a CaseClosureSettings
                    // object but returns early because IsEnabled is false.
                    recommendation.Settings = new CaseClosureSettings();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting AI recommendation for case completion");
                // IsEnabled, Reasoning and Settings keep whatever defaults the recommendation was
                // created with.
                recommendation.Success = false;
                recommendation.ErrorMessage = ex.Message;
            }

            return recommendation;
        }

        /// <inheritdoc />
        public Task ApplyAsync(ValdetorEnrichment enrichment, AutoConfigRecommendation recommendation, ValdetorApplicationState appState)
        {
            // Skips when disabled or when Settings is null or of another type; the pattern also
            // binds settings for the code below.
            if (!recommendation.IsEnabled || recommendation.Settings is not CaseClosureSettings settings)
            {
                _logger.LogInformation("Case Completion: Feature disabled, skipping");
                return Task.CompletedTask;
            }

            // Guards the empty list so no operator with no activity filter is built.
            if (settings.SelectedActivities.Count == 0)
            {
                _logger.LogInformation("Case Completion: No activities selected, skipping");
                return Task.CompletedTask;
            }

            // Create the operator
            var caseCompletedOperator = new OperatorCaseCompleted();

            // Build the filter - any of the selected activities indicates case completion
            if (settings.SelectedActivities.Count == 1)
            {
                // A single activity is added directly without an OR wrapper; count 0 with
                // KeepSelected true is the same shape used for each activity in the multi-activity
                // branch.
                var filter = new FilterActivityMoreThan
                {
                    ActivityValue = settings.SelectedActivities.First(),
                    MoreThanCount = 0,
                    KeepSelected = true
                };
                caseCompletedOperator.FilterList.Add(filter);
            }
            else
            {
                // Multiple activities - any milestone (OR)
                var orFilter = new FilterOr();
                // For example, two selected activities produce one FilterOr holding two activity
                // filters, and that FilterOr is the operator's only top-level filter.
                foreach (var activity in settings.SelectedActivities)
                {
                    orFilter.FilterList.Add(new FilterActivityMoreThan
                    {
                        ActivityValue = activity,
                        MoreThanCount = 0,
                        KeepSelected = true
                    });
                }
                caseCompletedOperator.FilterList.Add(orFilter);
            }

            // Find or create the "Case Closure" notebook
            var notebook = enrichment.FindNotebook("Case Closure");
            // The lookup uses the same fixed name a new notebook receives below, so a repeated run
            // finds the notebook created earlier.
            if (notebook == null)
            {
                notebook = new ValdetorEnrichmentNotebook
                {
                    EnrichmentNotebookId = Guid.NewGuid(),
                    Name = "Case Closure",
                    Enrichment = enrichment,
                    EngineGenerated = false,
                    DateCreated = DateTime.Now
                };

                var block = new EnrichmentBlock(caseCompletedOperator)
                {
                    Title = "Case Completion",
                    Description = recommendation.Reasoning,
                    DateCreated = DateTime.UtcNow
                };

                // The block is placed first in the new notebook, and the notebook is registered
                // with the enrichment before it is saved.
                notebook.AddFirst(block);
                enrichment.AddNotebook(notebook);
            }
            else
            {
                // Find existing case closure block and replace its operator
                var existingClosure = notebook.Blocks?
                    .FirstOrDefault(b => b.Operator is OperatorCaseCompleted ||
                                        b.Operator is OperatorCaseClosed);

                if (existingClosure != null)
                {
                    // Replacing the operator in place keeps the block's position and creation
                    // date, and turns an OperatorCaseClosed block into a completion block.
                    existingClosure.Operator = caseCompletedOperator;
                    existingClosure.Title = "Case Completion";
                    existingClosure.Description = recommendation.Reasoning;
                }
                else
                {
                    // No existing closure block - add at beginning
                    var block = new EnrichmentBlock(caseCompletedOperator)
                    {
                        Title = "Case Completion",
                        Description = recommendation.Reasoning,
                        DateCreated = DateTime.UtcNow
                    };
                    notebook.AddFirst(block);
                }
            }

            // Saved on every path that reaches here, whether the notebook was new, had a block
            // replaced or gained a block.
            appState.SaveDatasetNotebook(notebook);

            _logger.LogInformation(
                "Case Completion applied with {Count} activities (milestone approach)",
                settings.SelectedActivities.Count);

            return Task.CompletedTask;
        }
    }
}
