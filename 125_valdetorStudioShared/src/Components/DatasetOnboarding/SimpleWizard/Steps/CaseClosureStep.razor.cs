/*
 * Drives one wizard step that lets the user choose which activities mark a case as completed, and
 * stores that choice as an OperatorCaseCompleted block in the dataset's enrichment. On first
 * render it loads the event log and the candidate ending activities, through CaseClosureAutoConfig
 * when that service is registered and otherwise by counting each case's end activity. It then
 * reads any existing block from the "Engine Controlled" notebook or the older "Case Closure"
 * notebook, accepting OperatorCaseCompleted or OperatorCaseClosed filters. The user edits the
 * SelectedActivities set directly or lets the wizard agent's JSON answer pre-select it. SaveAsync
 * turns the set into activity filters and persists the notebook, and ExistingNotebook,
 * ExistingBlock and IsNew carry state between loading, saving and disabling.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.FilterAndCalculator.Filter.Logical;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Shared.Services.AutoConfig;
using valdetor.Studio.Shared.Services.AutoConfig.Steps;
using valdetor.Studio.TenantCache;
using System.Text.Json;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard.Steps
{
    /// <summary>
    /// Step component for configuring Case Completion (milestone-based) enrichment.
    /// Allows user to select which activities mark case completion as a milestone (no CaseCompleted attribute).
    /// Also handles backward compatibility with legacy OperatorCaseClosed configurations.
    /// </summary>
    public partial class CaseClosureStep : ComponentBase, IWizardStep
    {
        #region Cascading Parameters

        /// <summary>
        /// Used only to persist a notebook, in SaveAsync after building or updating the block and
        /// in DisableFeature after removing it.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        #endregion

        #region Parameters

        /// <summary>
        /// Source of the notebooks searched by LoadExistingConfiguration and extended by SaveAsync;
        /// a null value makes LoadDataAsync report a load error and LoadExistingConfiguration
        /// return early.
        /// </summary>
        [Parameter]
        public required ValdetorEnrichment Enrichment { get; set; }

        /// <summary>
        /// Guid.Empty is rejected first in LoadDataAsync with the "No dataset selected." error,
        /// before any dataset lookup.
        /// </summary>
        [Parameter]
        public Guid DatasetId { get; set; }

        /// <summary>
        /// Shared with the surrounding wizard: IsConfigured and HasWarning are set here after
        /// loading or saving, with HasWarning true when no activity is selected; every write is
        /// guarded against null.
        /// </summary>
        [Parameter]
        public WizardStepInfo StepInfo { get; set; } = null!;

        /// <summary>
        /// Raised after a successful save and after disabling, in both cases once the notebook has
        /// been persisted.
        /// </summary>
        [Parameter]
        public EventCallback OnSaved { get; set; }

        /// <summary>
        /// Together with AgentPrompt decides IsAgentAvailable; only ExecuteStepAsync is called on
        /// it, from LoadAiSuggestionsAsync.
        /// </summary>
        [Parameter]
        public valdetor.SemanticKernel.Enrichment.DatasetWizardAgent.DatasetWizardAgent Agent { get; set; }

        /// <summary>
        /// Sent as is to the agent; a null or empty prompt turns all AI paths off even when Agent
        /// is set.
        /// </summary>
        [Parameter]
        public string AgentPrompt { get; set; }

        #endregion

        #region Injected Services

        [Inject]
        public required valdetor.Shared.Services.MessageService MessageService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public required ILogger<CaseClosureStep> Logger { get; set; }

        [Inject]
        public required DatasetService DatasetService { get; set; }

        /// <summary>
        /// Used to resolve CaseClosureAutoConfig optionally; GetService returns null when it is not
        /// registered, which switches loading to the manual count.
        /// </summary>
        [Inject]
        public required IServiceProvider ServiceProvider { get; set; }

        #endregion

        #region UI State

        /// <summary>
        /// Starts true and is cleared in the finally block of the first render, whether loading
        /// succeeded or not.
        /// </summary>
        private bool Loading { get; set; } = true;
        private bool IsLoadingAiSuggestion { get; set; } = false;
        private string AiReasoning { get; set; } = null;
        private string AiStatusMessage { get; set; } = null;
        /// <summary>
        /// Set alongside AiStatusMessage whenever the agent call, its JSON, or its suggestion list
        /// gives nothing usable, so the message can be shown as a failure.
        /// </summary>
        private bool AiCallFailed { get; set; } = false;
        /// <summary>
        /// Also set on the early exits, when no agent or no activity is available;
        /// EnableFeatureAsync checks it so the agent is asked at most once per instance from that
        /// path.
        /// </summary>
        private bool AiCallCompleted { get; set; } = false;
        private string AiTechnicalDetails { get; set; } = null;
        /// <summary>
        /// Computed on every read, so changing Agent or AgentPrompt parameters takes effect without
        /// further state changes.
        /// </summary>
        private bool IsAgentAvailable => Agent != null && !string.IsNullOrEmpty(AgentPrompt);

        #endregion

        #region Feature State

        /// <summary>
        /// Whether Case Completion is enabled (has CaseCompleted filters)
        /// </summary>
        public bool IsEnabled { get; set; } = false;

        /// <summary>
        /// Whether Case Completion has been configured
        /// </summary>
        public bool IsConfigured { get; private set; } = false;

        /// <summary>
        /// Whether data loading failed
        /// </summary>
        private bool HasLoadError { get; set; } = false;

        /// <summary>
        /// Error message to display if load fails
        /// </summary>
        private string LoadErrorMessage { get; set; }

        #endregion

        #region Data State

        /// <summary>
        /// Null until LoadDataAsync succeeds; SaveAsync refuses to save while it or its EventTable
        /// is null.
        /// </summary>
        private SuperLog EventLog { get; set; }
        /// <summary>
        /// Set only when CaseClosureAutoConfig returned CaseClosureStepData; stays null on the
        /// manual path.
        /// </summary>
        private CaseClosureStepData StepData { get; set; }
        /// <summary>
        /// Candidate activities shown to the user; LoadAiSuggestionsAsync mutates the IsSuggested,
        /// AiConfidence and AiReason fields of these objects in place.
        /// </summary>
        private List<EndingActivityInfo> EndingActivities { get; set; } = new();
        /// <summary>
        /// Uses the default string comparer, so names differ by case and duplicates from several
        /// filters collapse into one entry.
        /// </summary>
        private HashSet<string> SelectedActivities { get; set; } = new();
        /// <summary>
        /// Denominator for the percentages on the manual path; 0 until data loads.
        /// </summary>
        private int TotalCaseCount { get; set; } = 0;

        #endregion

        #region Existing Configuration

        /// <summary>
        /// Notebook the current block lives in, which may be the legacy "Case Closure" notebook;
        /// the update path in SaveAsync writes into it.
        /// </summary>
        private ValdetorEnrichmentNotebook ExistingNotebook { get; set; }
        /// <summary>
        /// Block whose Operator SaveAsync replaces; null when no block was found, after disabling,
        /// or before the first save.
        /// </summary>
        private EnrichmentBlock ExistingBlock { get; set; }
        /// <summary>
        /// True sends SaveAsync down the create path against the "Engine Controlled" notebook;
        /// false makes it reuse ExistingNotebook.
        /// </summary>
        private bool IsNew { get; set; } = true;

        #endregion

        #region Validation and Changes

        /// <summary>
        /// Whether the step has valid data (at least one activity selected)
        /// </summary>
        public bool HasValidData
        {
            // Depends only on the selection, not on IsEnabled or on whether the names still exist
            // among EndingActivities.
            get
            {
                // Valid if having at least one activity selected
                return SelectedActivities.Any();
            }
        }

        /// <summary>
        /// Whether there are unsaved changes
        /// </summary>
        public bool HasChanges { get; private set; } = false;

        #endregion

        #region Lifecycle Methods

        /// <summary>
        /// Loading is delayed to the first render so the component can show its loading state
        /// first; later renders do nothing here.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // LoadDataAsync catches its own errors and only flags HasLoadError, so the
                    // existing configuration below is still read even when the event log failed to
                    // load.
                    await LoadDataAsync();
                    LoadExistingConfiguration();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Error initializing Case Completion step");
                    HasLoadError = true;
                    LoadErrorMessage = $"Failed to initialize: {ex.Message}";
                }
                finally
                {
                    Loading = false;
                    // InvokeAsync returns to the renderer's context, since this runs after awaits
                    // and must trigger a re-render to drop the loading state.
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        /// <summary>
        /// Turning the feature on marks changes, optionally asks the agent for a pre-selection,
        /// then saves immediately, so the block exists even with an empty selection.
        /// </summary>
        private async Task EnableFeatureAsync()
        {
            try
            {
                IsEnabled = true;
                HasChanges = true;
                // Renders the enabled state before the possibly slow agent call starts.
                await InvokeAsync(StateHasChanged);

                // Call AI when enabled if we have activities and agent is available
                if (IsAgentAvailable && EndingActivities.Any() && !AiCallCompleted)
                {
                    await LoadAiSuggestionsAsync();
                }
                // Saves whatever selection exists after the AI step; if AI was skipped or failed,
                // that may be the empty set, which yields an operator with no filters.
                await SaveAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error enabling Case Completion feature");
                MessageService.ShowError($"Error enabling feature: {ex.Message}");
            }
        }

        /// <summary>
        /// Drives a confirmation dialog; ShowDisableConfirmation only opens it and DisableFeature
        /// closes it in its finally block.
        /// </summary>
        private bool ShowDisableDialog { get; set; } = false;

        private void ShowDisableConfirmation()
        {
            ShowDisableDialog = true;
        }

        /// <summary>
        /// Clears the feature flags first so the UI reflects the disabled state even if persisting
        /// the notebook throws, which is only logged.
        /// </summary>
        private async Task DisableFeature()
        {
            try
            {
                IsEnabled = false;
                IsConfigured = false;
                HasChanges = false;

                // Remove the block from notebook if it exists
                if (ExistingBlock != null && ExistingNotebook != null)
                {
                    // Removal happens only when both the block and its notebook are known; a
                    // legacy notebook found without a block is left untouched and IsNew keeps its
                    // current value.
                    ExistingNotebook.Blocks?.Remove(ExistingBlock);
                    ApplicationState.SaveDatasetNotebook(ExistingNotebook);
                    ExistingBlock = null;
                    // Resetting IsNew makes a later enable create a new block in the "Engine
                    // Controlled" notebook rather than update the removed one.
                    IsNew = true;
                }

                // OnSaved is awaited even when there was no block to remove.
                await OnSaved.InvokeAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error disabling Case Completion feature");
            }
            finally
            {
                ShowDisableDialog = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        #endregion

        #region Data Loading

        /// <summary>
        /// Each guard below stops at the first missing input, sets HasLoadError with a user message
        /// and returns, leaving EndingActivities empty; exceptions are caught the same way, so
        /// callers never see a throw.
        /// </summary>
        private async Task LoadDataAsync()
        {
            try
            {
                if (DatasetId == Guid.Empty)
                {
                    Logger.LogWarning("DatasetId is empty, cannot load Case Completion data");
                    HasLoadError = true;
                    LoadErrorMessage = "No dataset selected.";
                    return;
                }

                var dataset = DatasetService.GetDataset(DatasetId);
                if (dataset == null)
                {
                    Logger.LogWarning("Dataset not found: {DatasetId}", DatasetId);
                    HasLoadError = true;
                    LoadErrorMessage = "Dataset not found.";
                    return;
                }

                // Goes through the tenant cache, so the same log instance may be shared with other
                // components that load this dataset.
                EventLog = await ValdetorCache.GetOrLoadLogAsync(dataset);
                if (EventLog == null)
                {
                    Logger.LogWarning("Failed to load event log for dataset: {DatasetId}", DatasetId);
                    HasLoadError = true;
                    LoadErrorMessage = "Failed to load event log.";
                    return;
                }

                // A log with no case rows is treated as an error because there would be no end
                // activities to offer.
                if (EventLog.CaseView?.Rows == null || EventLog.CaseView.Rows.Count == 0)
                {
                    Logger.LogWarning("No cases in event log for dataset: {DatasetId}", DatasetId);
                    HasLoadError = true;
                    LoadErrorMessage = "No cases found in the event log.";
                    return;
                }

                if (Enrichment == null)
                {
                    Logger.LogWarning("Enrichment is null, cannot load Case Completion data");
                    HasLoadError = true;
                    LoadErrorMessage = "Enrichment configuration not available.";
                    return;
                }

                // The auto-config service is optional; when it is not registered the step still
                // works with plain counts and no StepData.
                var atoConfig = ServiceProvider.GetService<CaseClosureAutoConfig>();
                if (atoConfig == null)
                {
                    Logger.LogWarning("CaseClosureAutoConfig service not registered - loading activities manually");
                    await LoadEndingActivitiesManuallyAsync();
                    return;
                }

                // The service gets the log and the enrichment and must return CaseClosureStepData;
                // null and other types are both reported as load errors.
                var config = await atoConfig.LoadDataAsync(EventLog, Enrichment);
                if (config == null)
                {
                    Logger.LogWarning("AutoConfigService returned null data");
                    HasLoadError = true;
                    LoadErrorMessage = "Failed to analyze activities.";
                    return;
                }

                if (config is not CaseClosureStepData typedData)
                {
                    Logger.LogError("AutoConfigService returned unexpected type: {Type}", config.GetType().Name);
                    HasLoadError = true;
                    LoadErrorMessage = "Unexpected data format from auto-configuration.";
                    return;
                }

                StepData = typedData;
                TotalCaseCount = StepData.TotalCaseCount;
                // A null activity list becomes empty so later Any() and foreach calls need no null
                // check.
                EndingActivities = StepData.EndingActivities ?? new List<EndingActivityInfo>();

                // Insufficient data is logged only; the activities returned are still offered.
                if (!StepData.HasSufficientData)
                {
                    Logger.LogInformation("Insufficient data for Case Completion: {Reason}", StepData.InsufficientDataReason);
                }

                Logger.LogInformation("Loaded Case Completion data: {ActivityCount} activities, {CaseCount} cases",
                    EndingActivities.Count, TotalCaseCount);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error loading case completion data for dataset: {DatasetId}", DatasetId);
                HasLoadError = true;
                LoadErrorMessage = $"Error loading data: {ex.Message}";
            }
        }

        /// <summary>
        /// Load AI suggestions for completion activities using the Dataset Wizard Agent.
        /// </summary>
        private async Task LoadAiSuggestionsAsync()
        {
            // Clear previous status
            AiStatusMessage = null;
            AiCallFailed = false;
            AiCallCompleted = false;
            AiReasoning = null;

            // Each exit path sets AiCallCompleted and a status message so the UI can explain why
            // nothing was suggested.
            if (!IsAgentAvailable)
            {
                Logger.LogDebug("Skipping AI suggestions: Agent not available");
                AiStatusMessage = "AI features are not available. Activities must be selected manually.";
                AiCallCompleted = true;
                return;
            }

            if (EndingActivities == null || !EndingActivities.Any())
            {
                Logger.LogDebug("Skipping AI suggestions: No activities available");
                AiStatusMessage = "No activities available to analyze.";
                AiCallCompleted = true;
                return;
            }

            try
            {
                IsLoadingAiSuggestion = true;
                await InvokeAsync(StateHasChanged);

                // The agent reports transport or model failure through Success and ErrorMessage
                // rather than throwing; thrown exceptions fall to the general catch below.
                var result = await Agent.ExecuteStepAsync(AgentPrompt);

                if (!result.Success)
                {
                    Logger.LogWarning("AI suggestion call failed for case closure: {Error} | Technical: {TechnicalDetails}",
                        result.ErrorMessage, result.TechnicalDetails ?? "(none)");
                    AiStatusMessage = result.ErrorMessage ?? "AI analysis failed. Please select activities manually.";
                    AiTechnicalDetails = result.TechnicalDetails;
                    AiCallFailed = true;
                    AiCallCompleted = true;
                    return;
                }

                // Invalid JSON throws JsonException, handled by its own catch with a fixed
                // message.
                var jsonDoc = JsonDocument.Parse(result.JsonResponse);
                var root = jsonDoc.RootElement;

                // Check success flag
                if (root.TryGetProperty("success", out var successProp) && !successProp.GetBoolean())
                {
                    var reason = root.TryGetProperty("reason", out var reasonProp) ? reasonProp.GetString() : "AI could not identify completion activities.";
                    Logger.LogInformation("AI returned success=false: {Reason}", reason);
                    AiStatusMessage = reason ?? "AI analysis completed but found no clear completion activities.";
                    AiCallFailed = true;
                    AiCallCompleted = true;
                    return;
                }

                // Get reasoning
                if (root.TryGetProperty("reasoning", out var reasoningProp))
                {
                    AiReasoning = reasoningProp.GetString();
                }

                // Get completion activities
                var suggestedActivities = new List<string>();
                // "completionActivities" must be an array of strings; EnumerateArray or GetString
                // on another kind throws into the general catch, and null or empty names are
                // skipped.
                if (root.TryGetProperty("completionActivities", out var activitiesProp))
                {
                    foreach (var activityElement in activitiesProp.EnumerateArray())
                    {
                        var activityName = activityElement.GetString();
                        if (!string.IsNullOrEmpty(activityName))
                        {
                            suggestedActivities.Add(activityName);
                        }
                    }
                }

                if (suggestedActivities.Any())
                {
                    // Mark suggested activities and add to selection
                    var suggestedSet = new HashSet<string>(suggestedActivities, StringComparer.Ordinal);
                    // Every activity is reset or marked, so marks from an earlier call never carry
                    // over.
                    foreach (var activity in EndingActivities)
                    {
                        if (activity.Name != null && suggestedSet.Contains(activity.Name))
                        {
                            activity.IsSuggested = true;
                            // The confidence is a fixed value, not read from the response.
                            activity.AiConfidence = 80; // Default confidence for suggestions
                            activity.AiReason = "AI identified as completion activity";
                        }
                        else
                        {
                            activity.IsSuggested = false;
                            activity.AiConfidence = null;
                            activity.AiReason = null;
                        }
                    }

                    // Add suggested activities to SelectedActivities (they will be saved)
                    SelectedActivities.Clear();
                    foreach (var activity in EndingActivities.Where(a => a.IsSuggested))
                    {
                        if (!string.IsNullOrEmpty(activity.Name))
                        {
                            SelectedActivities.Add(activity.Name);
                        }
                    }

                    Logger.LogInformation("AI suggested {Count} completion activities", suggestedActivities.Count);
                    AiStatusMessage = $"AI suggested {suggestedActivities.Count} completion activities.";
                    AiCallCompleted = true;
                }
                else
                {
                    Logger.LogInformation("AI returned no suggestions for case completion");
                    // With no suggestions the agent's reasoning, if any, is shown in place of the
                    // generic message.
                    AiStatusMessage = AiReasoning ?? "AI analysis completed but found no clear completion activities. Please select activities manually.";
                    AiCallFailed = true;
                    AiCallCompleted = true;
                }
            }
            catch (JsonException jsonEx)
            {
                Logger.LogError(jsonEx, "Error parsing AI JSON response for case completion");
                AiStatusMessage = "AI returned an invalid response. Please select activities manually.";
                AiCallFailed = true;
                AiCallCompleted = true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error loading AI suggestions for case completion");
                AiStatusMessage = $"AI analysis failed: {ex.Message}";
                AiCallFailed = true;
                AiCallCompleted = true;
            }
            finally
            {
                // Runs on every path after the try began, so the spinner never stays on after a
                // failure.
                IsLoadingAiSuggestion = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Only blocks are read here; nothing is migrated. The "Engine Controlled" notebook wins,
        /// and there a match requires a block with either operator type.
        /// </summary>
        private void LoadExistingConfiguration()
        {
            try
            {
                if (Enrichment == null)
                {
                    Logger.LogDebug("Enrichment is null, skipping existing configuration load");
                    return;
                }

                // First check Engine Controlled notebook for OperatorCaseCompleted (new approach)
                var engineControlledNotebook = Enrichment.FindNotebook("Engine Controlled");
                if (engineControlledNotebook != null)
                {
                    var completedBlock = engineControlledNotebook.Blocks?
                        .FirstOrDefault(b => b.Operator is OperatorCaseCompleted || b.Operator is OperatorCaseClosed);

                    if (completedBlock != null)
                    {
                        ExistingNotebook = engineControlledNotebook;
                        ExistingBlock = completedBlock;
                        IsNew = false;
                        IsEnabled = true;
                        IsConfigured = true;
                        // Cleared so the loaded configuration replaces anything chosen before
                        // loading finished; the helpers below only add.
                        SelectedActivities.Clear();

                        // Load from OperatorCaseCompleted (new approach)
                        if (completedBlock.Operator is OperatorCaseCompleted completedOp)
                        {
                            LoadSelectedActivitiesFromCompletedOperator(completedOp);
                        }
                        // Backward compatibility: also load from OperatorCaseClosed
                        else if (completedBlock.Operator is OperatorCaseClosed closureOp)
                        {
                            LoadSelectedActivitiesFromClosedOperator(closureOp);
                        }

                        // Update step info
                        if (StepInfo != null)
                        {
                            StepInfo.IsConfigured = true;
                            StepInfo.HasWarning = !SelectedActivities.Any();
                        }

                        Logger.LogDebug("Loaded Case Completion from Engine Controlled notebook");
                        return;
                    }
                }

                // Fall back to Case Closure notebook for backward compatibility
                var caseClosureNotebook = Enrichment.FindNotebook("Case Closure");
                if (caseClosureNotebook != null)
                {
                    // Unlike the branch above, finding the legacy notebook alone marks the step
                    // enabled and configured, even without a matching block; SaveAsync then adds a
                    // block to this notebook.
                    ExistingNotebook = caseClosureNotebook;
                    IsNew = false;
                    IsEnabled = true;
                    IsConfigured = true;

                    // Either operator type is accepted here too; on the next save the block keeps
                    // its place in this notebook and only its Operator becomes an
                    // OperatorCaseCompleted.
                    var closureBlock = caseClosureNotebook.Blocks?
                        .FirstOrDefault(b => b.Operator is OperatorCaseClosed || b.Operator is OperatorCaseCompleted);

                    if (closureBlock != null)
                    {
                        ExistingBlock = closureBlock;
                        SelectedActivities.Clear();

                        if (closureBlock.Operator is OperatorCaseCompleted completedOp)
                        {
                            LoadSelectedActivitiesFromCompletedOperator(completedOp);
                        }
                        else if (closureBlock.Operator is OperatorCaseClosed closureOp)
                        {
                            LoadSelectedActivitiesFromClosedOperator(closureOp);
                        }
                    }

                    // Update step info
                    if (StepInfo != null)
                    {
                        StepInfo.IsConfigured = true;
                        StepInfo.HasWarning = !SelectedActivities.Any();
                    }

                    Logger.LogDebug("Loaded Case Completion from legacy notebook (will migrate on save)");
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a broken configuration leaves the step showing
                // whatever flags were set before the throw.
                Logger.LogError(ex, "Error loading existing Case Completion configuration");
            }
        }

        /// <summary>
        /// Load ending activities directly from EventLog when auto-config service is not available.
        /// This can happen if the service registration is missing or fails.
        /// </summary>
        private async Task LoadEndingActivitiesManuallyAsync()
        {
            try
            {
                // Guarded again because this is reached from LoadDataAsync, which already checked
                // rows, but reads EventLog directly.
                if (EventLog?.CaseView?.Rows == null || EventLog.CaseView.Rows.Count == 0)
                {
                    Logger.LogWarning("No cases found when loading activities manually");
                    return;
                }

                TotalCaseCount = EventLog.CaseView.Rows.Count;

                // Count ending activities per case
                var endingActivityCounts = EventLog.CaseView.Rows
                    .Cast<SuperCaseRow>()
                    .Select(caseRow => caseRow["~calc~EndActivity"] as string)
                    .Where(activity => !string.IsNullOrEmpty(activity))
                    .GroupBy(activity => activity)
                    .ToDictionary(g => g.Key, g => g.Count());

                // Build the activity info list with percentages
                EndingActivities = endingActivityCounts
                    .Select(kvp => new EndingActivityInfo
                    {
                        Name = kvp.Key,
                        CaseCount = kvp.Value,
                        Percentage = TotalCaseCount > 0 ? (kvp.Value * 100.0 / TotalCaseCount) : 0
                    })
                    .OrderByDescending(a => a.CaseCount)
                    .ToList();

                Logger.LogInformation("Loaded {Count} ending activities manually for {TotalCases} cases",
                    EndingActivities.Count, TotalCaseCount);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error loading activities manually");
                HasLoadError = true;
                LoadErrorMessage = "Failed to analyze activities.";
            }

            // The method does no real awaiting; this keeps it async so LoadDataAsync can await it
            // like the service path.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Load selected activities from OperatorCaseCompleted configuration
        /// </summary>
        private void LoadSelectedActivitiesFromCompletedOperator(OperatorCaseCompleted ops)
        {
            try
            {
                if (ops?.FilterList?.List == null)
                    return;

                // Adds to SelectedActivities without clearing; the caller is expected to clear
                // first.
                foreach (var filter in ops.FilterList.List)
                {
                    // Check for FilterOr (multiple activities)
                    if (filter is FilterOr orFilter && orFilter.FilterList != null)
                    {
                        foreach (var subFilter in orFilter.FilterList)
                        {
                            if (subFilter is FilterActivityMoreThan moreThanFilter &&
                                !string.IsNullOrEmpty(moreThanFilter.ActivityValue))
                            {
                                SelectedActivities.Add(moreThanFilter.ActivityValue);
                            }
                        }
                    }
                    // Check for single activity filter
                    else if (filter is FilterActivityMoreThan singleFilter &&
                             !string.IsNullOrEmpty(singleFilter.ActivityValue))
                    {
                        SelectedActivities.Add(singleFilter.ActivityValue);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error loading selected activities from OperatorCaseCompleted");
            }
        }

        /// <summary>
        /// Load selected activities from legacy OperatorCaseClosed configuration (backward compatibility).
        /// Only loads activities with Ends With filter (excludes Not Ends With activities).
        /// </summary>
        private void LoadSelectedActivitiesFromClosedOperator(OperatorCaseClosed ops)
        {
            try
            {
                if (ops?.FilterList?.List == null)
                    return;

                foreach (var filter in ops.FilterList.List)
                {
                    // Check for FilterOr containing FilterEndsWith
                    if (filter is FilterOr orFilter && orFilter.FilterList != null)
                    {
                        foreach (var subFilter in orFilter.FilterList)
                        {
                            if (subFilter is FilterEndsWith endsWithFilter &&
                                endsWithFilter.ColumnValues != null)
                            {
                                // One FilterEndsWith can carry several activity names in
                                // ColumnValues; each non-empty one is selected.
                                foreach (var colVal in endsWithFilter.ColumnValues)
                                {
                                    if (!string.IsNullOrEmpty(colVal))
                                    {
                                        SelectedActivities.Add(colVal);
                                    }
                                }
                            }
                        }
                    }
                    // Check for single FilterEndsWith
                    else if (filter is FilterEndsWith singleEndsWith && singleEndsWith.ColumnValues != null)
                    {
                        foreach (var colVal in singleEndsWith.ColumnValues)
                        {
                            if (!string.IsNullOrEmpty(colVal))
                            {
                                SelectedActivities.Add(colVal);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error loading selected activities from legacy OperatorCaseClosed");
            }
        }

        #endregion

        #region User Interaction

        /// <summary>
        /// Edits only the in-memory set; nothing is saved until SaveAsync runs, and HasChanges
        /// records the pending edit.
        /// </summary>
        private void ToggleActivity(string activityName)
        {
            try
            {
                if (string.IsNullOrEmpty(activityName))
                    return;

                if (SelectedActivities.Contains(activityName))
                {
                    SelectedActivities.Remove(activityName);
                }
                else
                {
                    SelectedActivities.Add(activityName);
                }

                HasChanges = true;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error toggling activity: {ActivityName}", activityName);
            }
        }

        /// <summary>
        /// Adds every listed activity to the current selection; names selected earlier but no
        /// longer listed stay selected.
        /// </summary>
        private void SelectAll()
        {
            try
            {
                foreach (var activity in EndingActivities)
                {
                    if (!string.IsNullOrEmpty(activity.Name))
                    {
                        SelectedActivities.Add(activity.Name);
                    }
                }

                HasChanges = true;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error selecting all activities");
            }
        }

        /// <summary>
        /// Leaves the step with no selection, which HasValidData reports as invalid and a save
        /// records as a warning.
        /// </summary>
        private void SelectNone()
        {
            try
            {
                SelectedActivities.Clear();
                HasChanges = true;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error clearing activity selection");
            }
        }

        /// <summary>
        /// Replaces the selection with the activities the last AI call marked; with no earlier AI
        /// call this clears the selection.
        /// </summary>
        private void SelectSuggested()
        {
            try
            {
                SelectedActivities.Clear();
                foreach (var activity in EndingActivities.Where(a => a.IsSuggested))
                {
                    if (!string.IsNullOrEmpty(activity.Name))
                    {
                        SelectedActivities.Add(activity.Name);
                    }
                }
                HasChanges = true;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error selecting suggested activities");
            }
        }

        #endregion

        #region Save Operations

        /// <summary>
        /// Save the Case Completion configuration to the enrichment using OperatorCaseCompleted
        /// Uses Engine Controlled notebook for proper engine integration (milestone approach)
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            // Returns false without saving when the feature is off, on a missing event log, on a
            // missing notebook in update mode, or on any exception, which is also shown to the
            // user.
            try
            {
                if (!IsEnabled)
                {
                    return false;
                }

                if (EventLog?.EventTable == null)
                {
                    Logger.LogError("Cannot save Case Completion: EventLog or EventTable is null");
                    MessageService.ShowError("Cannot save: Event log not available");
                    return false;
                }

                // ====================================================================
                // Build filter list for selected completion activities using OperatorCaseCompleted
                // This is the milestone approach - it does NOT add CaseCompleted attribute
                // It adds an End activity milestone with KeepSelected = true
                // ====================================================================

                OperatorCaseCompleted operatorCaseCompleted = new OperatorCaseCompleted();

                // A single activity becomes one FilterActivityMoreThan with MoreThanCount 0,
                // matching cases where that activity occurs more than zero times; with no
                // selection the operator keeps an empty filter list.
                if (SelectedActivities.Count == 1)
                {
                    // Single activity - use simple filter
                    var filter = new FilterActivityMoreThan
                    {
                        ActivityValue = SelectedActivities.First(),
                        MoreThanCount = 0,
                        KeepSelected = true
                    };
                    operatorCaseCompleted.FilterList.Add(filter);
                }
                else if (SelectedActivities.Count > 1)
                {
                    // Multiple activities - use FilterOr
                    var orFilter = new FilterOr();

                    foreach (var activityName in SelectedActivities)
                    {
                        orFilter.FilterList.Add(new FilterActivityMoreThan
                        {
                            ActivityValue = activityName,
                            MoreThanCount = 0,
                            KeepSelected = true
                        });
                    }

                    operatorCaseCompleted.FilterList.Add(orFilter);
                }

                // ====================================================================
                // Build notebook using "Engine Controlled" notebook type (milestone approach)
                // ====================================================================

                ValdetorEnrichmentNotebook notebook;

                // The create path reuses an existing "Engine Controlled" notebook when there is
                // one and only creates it otherwise, so repeated saves after disabling do not add
                // duplicate notebooks.
                if (IsNew)
                {
                    // Create or get existing "Engine Controlled" notebook
                    notebook = Enrichment.FindNotebook("Engine Controlled");

                    if (notebook == null)
                    {
                        notebook = new ValdetorEnrichmentNotebook
                        {
                            EnrichmentNotebookId = Guid.NewGuid(),
                            Name = "Engine Controlled",
                            NotebookType = 1,
                            NotebookOrder = 50,
                            Enrichment = Enrichment,
                            EngineGenerated = false,
                            DateCreated = DateTime.Now
                        };
                        Enrichment.AddNotebook(notebook);
                    }

                    // Create block with OperatorCaseCompleted
                    var block = new EnrichmentBlock(operatorCaseCompleted)
                    {
                        Title = "Case Completion",
                        Description = AiReasoning,
                        DateCreated = DateTime.UtcNow
                    };

                    // The block is appended after any blocks the notebook already holds.
                    notebook.AddLast(block);

                    // Store for potential updates
                    ExistingNotebook = notebook;
                    ExistingBlock = block;
                    // Recording the new block and clearing IsNew makes the next save replace this
                    // block's operator instead of appending another block.
                    IsNew = false;
                }
                else
                {
                    // Update existing configuration
                    if (ExistingNotebook == null)
                    {
                        Logger.LogError("Cannot update Case Completion: ExistingNotebook is null");
                        MessageService.ShowError("Cannot save: Existing configuration not found");
                        return false;
                    }

                    notebook = ExistingNotebook;

                    if (ExistingBlock != null)
                    {
                        // Update existing block with new operator
                        ExistingBlock.Operator = operatorCaseCompleted;
                        ExistingBlock.Title = "Case Completion";
                        // An existing description is kept when there is no AI reasoning to replace
                        // it.
                        if (!string.IsNullOrEmpty(AiReasoning))
                        {
                            ExistingBlock.Description = AiReasoning;
                        }
                    }
                    else
                    {
                        // Create new block
                        var block = new EnrichmentBlock(operatorCaseCompleted)
                        {
                            Title = "Case Completion",
                            Description = AiReasoning,
                            DateCreated = DateTime.UtcNow
                        };
                        // Reached for a legacy "Case Closure" notebook found without a block; the
                        // new block goes into that notebook.
                        notebook.AddLast(block);
                        ExistingBlock = block;
                    }
                }

                // Save the notebook
                ApplicationState.SaveDatasetNotebook(notebook);

                IsConfigured = true;
                HasChanges = false;

                // Update step info
                if (StepInfo != null)
                {
                    StepInfo.IsConfigured = true;
                    // A saved but empty selection is allowed and flagged as a warning rather than
                    // rejected.
                    StepInfo.HasWarning = !SelectedActivities.Any();
                }

                // Raised only after persisting, so listeners see the saved configuration.
                await OnSaved.InvokeAsync();

                Logger.LogInformation("Case Completion saved with {Count} activities (milestone approach)",
                    SelectedActivities.Count);

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error saving Case Completion");
                MessageService.ShowError($"Error saving: {ex.Message}");
                return false;
            }
        }

        #endregion

        #region AI Auto-Configuration

        /// <summary>
        /// Execute AI-powered auto-configuration for case completion.
        /// </summary>
        public async Task<AutoConfigureResult> AutoConfigureWithAiAsync()
        {
            // Lets the wizard run this step unattended; without an agent the result reports
            // NotSupported instead of failure.
            if (!IsAgentAvailable)
            {
                return new AutoConfigureResult
                {
                    NotSupported = true,
                    Summary = "AI not available"
                };
            }

            // If already configured, return current state
            if (IsConfigured)
            {
                var currentCount = SelectedActivities.Any() ? SelectedActivities.Count : 0;
                return new AutoConfigureResult
                {
                    Success = true,
                    Summary = currentCount > 0 ? $"{currentCount} completion milestone(s)" : "Already configured (no milestones selected)",
                    Reasoning = "This step was previously configured."
                };
            }

            // Load data if not already loaded
            if (!EndingActivities.Any() && EventLog == null)
            {
                await LoadDataAsync();
            }

            // Load AI suggestions
            await LoadAiSuggestionsAsync();

            // Enable and save the configuration
            IsEnabled = true;
            HasChanges = true;

            // Save the configuration
            await SaveAsync();

            var selectedCount = SelectedActivities.Any() ? SelectedActivities.Count : 0;
            var milestoneDescription = selectedCount > 0
                ? $"{selectedCount} completion milestone(s)"
                : "No milestones identified";

            // Reasoning is null when the agent gave none or the call failed.
            return new AutoConfigureResult
            {
                Success = true,
                Summary = milestoneDescription,
                Reasoning = AiReasoning
            };
        }

        #endregion
    }
}
