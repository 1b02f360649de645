/*
 * Blazor wizard step that lets the user define durations between pairs of process activities and
 * stores them as duration-between-activities blocks in the enrichment's notebooks. After the first
 * render it loads the dataset's event log from the tenant cache to get a sorted list of activity
 * names. It then rebuilds the pair list from existing duration blocks, reading the 'Engine
 * Controlled' notebook first and the 'Performance' notebook as a fallback. Pairs come from manual
 * editing or from the wizard agent's JSON reply; suggested pairs are kept only if both names are
 * in the log, and each gets an observed average duration. SaveAsync replaces every duration block
 * in 'Engine Controlled' with one Case Duration block plus one block per complete pair. The whole
 * UI is built by hand in BuildRenderTree from the component's state fields.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.SemanticKernel.Enrichment.DatasetWizardAgent;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard.Steps
{
    /// <summary>
    /// Wizard step for configuring performance activity pairs.
    /// </summary>
    public class PerformanceStep : ComponentBase, IWizardStep
    {
        #region Parameters

        /// <summary>
        /// Cascaded from an ancestor component. Its SaveDatasetNotebook persists each notebook this
        /// step changes, both when saving and when disabling.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Enrichment whose notebooks are read and edited. FindNotebook looks up the 'Engine
        /// Controlled' and 'Performance' notebooks by name, and AddNotebook registers a newly
        /// created 'Engine Controlled' notebook during the first save.
        /// </summary>
        [Parameter]
        public required ValdetorEnrichment Enrichment { get; set; }

        /// <summary>
        /// Passed to DatasetService.GetDataset to find the dataset whose event log supplies the
        /// activity names. If no dataset is found, the activity list stays empty.
        /// </summary>
        [Parameter]
        public Guid DatasetId { get; set; }

        /// <summary>
        /// Supplies the descriptive text and the list of reasons on the introduction card. Either
        /// may be null, in which case that part renders empty.
        /// </summary>
        [Parameter]
        public WizardStepInfo? StepInfo { get; set; }

        /// <summary>
        /// Raised after a successful save and after disabling, so the parent can react to the
        /// notebook change. It is not raised when SaveAsync returns early without writing.
        /// </summary>
        [Parameter]
        public EventCallback OnSaved { get; set; }

        /// <summary>
        /// Together with AgentPrompt this decides IsAgentAvailable. The prompt is passed unchanged
        /// to ExecuteStepAsync.
        /// </summary>
        [Parameter]
        public DatasetWizardAgent? Agent { get; set; }

        /// <summary>
        /// An empty string counts as absent, so the AI buttons are hidden and automatic suggestions
        /// are skipped.
        /// </summary>
        [Parameter]
        public string? AgentPrompt { get; set; }

        #endregion

        #region Injected Services

        /// <summary>
        /// Used only to show exception messages from enabling and saving to the user; every other
        /// failure in this component is only logged.
        /// </summary>
        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ILogger<PerformanceStep> Logger { get; set; }

        /// <summary>
        /// Resolves DatasetId to a dataset record, which is then handed to ValdetorCache to load
        /// the runtime event log.
        /// </summary>
        [Inject]
        public required DatasetService DatasetService { get; set; }

        /// <summary>
        /// Wrapped by the two Localize helpers. Most visible labels go through it, but the
        /// First/Last option texts and the aria-label values are literal strings.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        #endregion

        #region State

        /// <summary>
        /// Decides which view renders: false shows the introduction card, true shows the
        /// configuration editor. It is set true by enabling, by loading any duration block and by
        /// auto-configure. SaveAsync writes nothing while it is false.
        /// </summary>
        public bool IsEnabled { get; set; } = false;
        /// <summary>
        /// Becomes true after a notebook write, or when existing duration blocks were loaded.
        /// AutoConfigureWithAiAsync checks it so that an existing setup is left alone.
        /// </summary>
        public bool IsConfigured { get; private set; } = false;
        /// <summary>
        /// Starts true so the first render shows a spinner. The finally block in OnAfterRenderAsync
        /// clears it, even if loading throws.
        /// </summary>
        private bool Loading { get; set; } = true;
        /// <summary>
        /// True for the duration of an AI call. While it is set, the render shows an 'analyzing'
        /// spinner in place of the editor.
        /// </summary>
        private bool IsLoadingAiSuggestion { get; set; } = false;
        private string? AiReasoning { get; set; }
        /// <summary>
        /// Reset together with AiErrorMessage at the start of each AI call. The error box renders
        /// only when both are set.
        /// </summary>
        private bool AiCallFailed { get; set; } = false;
        private string? AiErrorMessage { get; set; }
        /// <summary>
        /// IndustrySource and ProcessType are overwritten only when a response contains them. A
        /// later response that omits them keeps the earlier values on screen.
        /// </summary>
        private string? IndustrySource { get; set; }
        private string? ProcessType { get; set; }

        // Floodgate properties
        private bool IsAgentAvailable => Agent != null && !string.IsNullOrEmpty(AgentPrompt);

        // IWizardStep interface
        public bool HasValidData => ActivityPairs.Any(p => !string.IsNullOrEmpty(p.FromActivity) && !string.IsNullOrEmpty(p.ToActivity));
        /// <summary>
        /// Set by every edit, by enabling and by a successful AI load. Only DisableFeature resets
        /// it to false.
        /// </summary>
        public bool HasChanges { get; private set; } = false;

        /// <summary>
        /// Activity names from the event log, sorted with the default string comparer. They feed
        /// both drop-downs and the multi-select modal. AI-suggested pairs are accepted only if both
        /// names appear here.
        /// </summary>
        private List<string> Activities { get; set; } = new();
        /// <summary>
        /// Working list edited by the UI. SaveAsync prunes incomplete entries from it in place
        /// before writing blocks, so the pruned rows also disappear from the editor.
        /// </summary>
        private List<ActivityPairModel> ActivityPairs { get; set; } = new();
        /// <summary>
        /// Controls whether the confirmation dialog is added to the render tree. Confirm, cancel
        /// and close all clear it.
        /// </summary>
        private bool ShowDisableDialog { get; set; } = false;

        // Runtime event log used to calculate actual durations
        private SuperLog? _eventLog;

        // Multi-activity selector state
        private ActivityPairModel? _activitySelectorPair;
        /// <summary>
        /// Which side of _activitySelectorPair the modal edits: true for the source activities,
        /// false for the target activities. The modal is shown whenever _activitySelectorPair is
        /// non-null, independent of this flag.
        /// </summary>
        private bool _activitySelectorIsFrom;

        #endregion

        #region Disable Methods

        /// <summary>
        /// Only opens the dialog. The notebook blocks are removed later, in DisableFeature, when
        /// the user confirms.
        /// </summary>
        private void ShowDisableConfirmation()
        {
            ShowDisableDialog = true;
        }

        /// <summary>
        /// Disable this feature and remove it from the notebook.
        /// </summary>
        private async Task DisableFeature()
        {
            // The flags are reset before the notebooks are touched. If clearing or saving throws,
            // the step still renders in its disabled state.
            try
            {
                IsEnabled = false;
                IsConfigured = false;
                HasChanges = false;

                // Remove blocks from notebook
                foreach (var notebook in new[] { Enrichment.FindNotebook("Performance"), Enrichment.FindNotebook("Engine Controlled") })
                {
                    // Both the Performance and the Engine Controlled notebook are cleared. Every
                    // duration block in them is removed, including Case Duration.
                    if (notebook != null)
                    {
                        // Removes only blocks whose operator is a duration-between-activities
                        // operator. Other blocks in these notebooks stay, and the notebook is
                        // saved with them.
                        ClearPerformanceBlocks(notebook);
                        ApplicationState.SaveDatasetNotebook(notebook);
                    }
                }

                // The parent is notified only after both notebooks are processed. An exception
                // skips this call, but the finally block still closes the dialog.
                await OnSaved.InvokeAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error disabling Performance feature");
            }
            finally
            {
                ShowDisableDialog = false;
                // InvokeAsync runs the re-render through the component's dispatcher, because this
                // code continues after awaited work.
                await InvokeAsync(StateHasChanged);
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Loading is done after the first render, so the Loading spinner is visible while the log
        /// is fetched. Later renders do nothing here.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // The activity list is filled before the stored configuration is read. This
                    // way the drop-downs and the AI name check have names as soon as the editor
                    // shows.
                    await LoadActivitiesAsync();
                    LoadExistingConfiguration();
                }
                catch (Exception ex)
                {
                    // Failures are only logged. The step then shows whatever was loaded before the
                    // exception, and with no activities the drop-downs are empty.
                    Logger.LogError(ex, "Failed to initialize {Component}", nameof(PerformanceStep));
                }
                finally
                {
                    // Always cleared, so the spinner never stays up after a failed load.
                    Loading = false;
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        /// <summary>
        /// Fills Activities and keeps the event log in _eventLog for CalculateActualDurations. If
        /// the dataset is not found it returns without changing either. If the log or its case view
        /// is null, Activities keeps its current contents.
        /// </summary>
        private async Task LoadActivitiesAsync()
        {
            // Get the dataset to obtain the EventLogId
            var dataset = DatasetService.GetDataset(DatasetId);
            if (dataset == null)
            {
                return;
            }

            // Use ValdetorCache to get the runtime event log
            _eventLog = await ValdetorCache.GetOrLoadLogAsync(dataset);

            var activities = _eventLog?.CaseView?.GetAllActivities(false);
            if (activities != null)
            {
                // The names are sorted once here, so every drop-down and the modal list them in
                // the same order.
                Activities = activities.OrderBy(a => a).ToList();
            }
        }

        /// <summary>
        /// Calculate actual average durations between activity pairs and detect reversals.
        /// </summary>
        private void CalculateActualDurations()
        {
            // Without a loaded log nothing is computed, and every pair keeps its previous
            // ActualAverageDuration.
            if (_eventLog?.CaseView == null)
            {
                return;
            }

            foreach (var pair in ActivityPairs)
            {
                // Incomplete pairs are skipped entirely, so their previous reversal flag and
                // display value are not reset.
                if (string.IsNullOrEmpty(pair.FromActivity) || string.IsNullOrEmpty(pair.ToActivity))
                {
                    continue;
                }

                // Reset reversal state
                pair.IsReversed = false;
                pair.ActualAverageDuration = null;

                // Get durations between these activities
                var durations = OperatorDurationBetweenActivities.GetDurations(
                    _eventLog.CaseView,
                    pair.FromActivity,
                    Engine.Types.FirstOrLastEnum.First,
                    pair.ToActivity,
                    Engine.Types.FirstOrLastEnum.Last);

                // The measurement always uses the first occurrence of the source and the last
                // occurrence of the target. The pair's own First/Last settings and its
                // multi-activity lists are not used here. A null or empty result is shown as 'Not
                // observed'.
                if (durations != null && durations.Length > 0)
                {
                    // Calculate average duration
                    var avgTicks = (long)durations.Average(d => d.Ticks);
                    // Ticks are averaged as a double and then truncated to long. For example,
                    // durations of 2h and 4h average to 3h, while 2h and -4h average to -1h.
                    var avgDuration = TimeSpan.FromTicks(avgTicks);

                    // A negative average means the target usually comes before the source. In the
                    // -1h example the pair is flagged as reversed and shows '1h (reversed)'.
                    if (avgDuration < TimeSpan.Zero)
                    {
                        // Negative duration means activities occur in reverse order
                        pair.IsReversed = true;
                        pair.ActualAverageDuration = FormatDuration(avgDuration.Negate()) + " (reversed)";
                    }
                    else
                    {
                        pair.ActualAverageDuration = FormatDuration(avgDuration);
                    }
                }
                else
                {
                    pair.ActualAverageDuration = "Not observed";
                }
            }
        }

        /// <summary>
        /// Format a TimeSpan duration to Oracle-style notation (e.g., "2d 14h", "3h", "45m").
        /// </summary>
        private static string FormatDuration(TimeSpan duration)
        {
            // Each branch prints the largest whole unit followed by the next smaller unit, and
            // drops the second part when it is zero. For 2 days 14 hours 30 minutes, TotalDays is
            // about 2.6, which gives '2d 14h' (minutes are discarded); exactly 3 days gives '3d';
            // 25 hours gives '1d 1h'.
            if (duration.TotalDays >= 1)
            {
                var days = (int)duration.TotalDays;
                var hours = duration.Hours;
                return hours > 0 ? $"{days}d {hours}h" : $"{days}d";
            }

            // Reached only below one day. For example, 90 minutes gives '1h 30m' and 5 hours gives
            // '5h'.
            if (duration.TotalHours >= 1)
            {
                var hours = (int)duration.TotalHours;
                var minutes = duration.Minutes;
                return minutes > 0 ? $"{hours}h {minutes}m" : $"{hours}h";
            }

            // Reached only below one hour. For example, 125 seconds gives '2m 5s'.
            if (duration.TotalMinutes >= 1)
            {
                var minutes = (int)duration.TotalMinutes;
                var seconds = duration.Seconds;
                return seconds > 0 ? $"{minutes}m {seconds}s" : $"{minutes}m";
            }

            // Shows whole seconds only, truncated: 45.9 seconds gives '45s'.
            if (duration.TotalSeconds >= 1)
            {
                return $"{(int)duration.TotalSeconds}s";
            }

            // Anything under one second, including zero, is shown as '<1s'. Callers pass
            // non-negative values because reversed averages are negated first.
            return "<1s";
        }

        /// <summary>
        /// Load existing configuration from notebook if available.
        /// </summary>
        private void LoadExistingConfiguration()
        {
            // Try Engine Controlled first
            var engineControlledNotebook = Enrichment.FindNotebook("Engine Controlled");
            // If the 'Engine Controlled' notebook has any duration block, the 'Performance'
            // notebook is not read at all, so pairs are never merged from both notebooks.
            if (engineControlledNotebook != null && LoadPerformanceBlocksFromNotebook(engineControlledNotebook))
            {
                Logger.LogDebug("Loaded Performance from Engine Controlled notebook");
                return;
            }

            // Fall back to legacy Performance notebook
            var performanceNotebook = Enrichment.FindNotebook("Performance");
            // A later SaveAsync writes the loaded pairs into the 'Engine Controlled' notebook.
            // Saving does not change the 'Performance' notebook itself.
            if (performanceNotebook != null && LoadPerformanceBlocksFromNotebook(performanceNotebook))
            {
                Logger.LogDebug("Loaded Performance from legacy notebook (will migrate on save)");
            }
        }

        /// <summary>
        /// Load Performance duration configuration from a specific notebook.
        /// </summary>
        private bool LoadPerformanceBlocksFromNotebook(ValdetorEnrichmentNotebook notebook)
        {
            // A null, block-less or empty notebook returns false, so the caller falls back to the
            // next notebook.
            if (notebook?.Blocks == null || !notebook.Blocks.Any())
            {
                return false;
            }

            // Becomes true on the first duration block of any kind, including the Case Duration
            // block. A notebook that holds only that block still marks the step enabled and
            // configured, but adds no pairs.
            var foundBlocks = false;

            foreach (var block in notebook.Blocks)
            {
                if (block.Operator is OperatorDurationBetweenActivities durationOperator)
                {
                    foundBlocks = true;
                    IsEnabled = true;
                    IsConfigured = true;

                    // Skip case duration blocks (Start~ -> End~) - they're always added
                    if (durationOperator.FirstActivityName == "~Start~" &&
                        durationOperator.SecondActivityName == "~End~")
                    {
                        continue; // Don't add to pairs - it's always auto-added
                    }

                    // Every other duration block becomes one editable pair. AttributeName carries
                    // the block's output attribute name, so it is kept on the next save.
                    var pair = new ActivityPairModel
                    {
                        FromActivity = durationOperator.FirstActivityName,
                        ToActivity = durationOperator.SecondActivityName,
                        AttributeName = durationOperator.NewAttributeName,
                        UseMultipleActivities = durationOperator.UseMultipleActivities,
                        // Migrate old "AnyActivity" to "First" (source) and "Last" (target), preserve other settings from file
                        FirstActivityFirstOrLast = durationOperator.FirstActivityFirstOrLast == Engine.Types.FirstOrLastEnum.AnyActivity
                            ? Engine.Types.FirstOrLastEnum.First
                            : durationOperator.FirstActivityFirstOrLast,
                        SecondActivityFirstOrLast = durationOperator.SecondActivityFirstOrLast == Engine.Types.FirstOrLastEnum.AnyActivity
                            ? Engine.Types.FirstOrLastEnum.Last
                            : durationOperator.SecondActivityFirstOrLast
                    };

                    // Load multi-activity arrays if present
                    if (durationOperator.UseMultipleActivities)
                    {
                        // The name arrays are copied into new lists, so toggling selections in the
                        // editor does not change the loaded operator's arrays. The single-name
                        // fields above are loaded as well, so a multi pair also has FromActivity
                        // and ToActivity set to whatever was stored.
                        if (durationOperator.FirstActivityNames != null)
                        {
                            pair.FromActivities = durationOperator.FirstActivityNames.ToList();
                        }
                        if (durationOperator.SecondActivityNames != null)
                        {
                            pair.ToActivities = durationOperator.SecondActivityNames.ToList();
                        }
                    }

                    // Pairs are appended without clearing the list first. The list starts empty
                    // because this loading runs only once, after the first render.
                    ActivityPairs.Add(pair);
                }
            }

            return foundBlocks;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Enabling switches the view to the editor at once, fetches AI suggestions when possible,
        /// then tries to save. Without suggested pairs the list is empty, so SaveAsync returns
        /// false and nothing is written until SaveAsync runs again with a complete pair.
        /// </summary>
        private async Task EnableFeatureAsync()
        {
            try
            {
                IsEnabled = true;
                HasChanges = true;
                // Re-renders before the AI call, so the user sees the AI spinner or the editor
                // instead of the introduction card.
                await InvokeAsync(StateHasChanged);

                // Auto-load AI suggestions if agent is available and activities are loaded
                if (IsAgentAvailable && Activities.Any())
                {
                    // Activities must not be empty, because every suggested pair is checked
                    // against it; with no names loaded, every suggestion would be discarded.
                    await LoadAiSuggestionsAsync();
                }

                // Auto-save configuration (case duration will always be tracked)
                await SaveAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error enabling Performance Tracking feature");
                // Shows the raw exception message to the user, in addition to the logged error.
                MessageService.ShowError("Error enabling feature: " + ex.Message);
            }
        }

        /// <summary>
        /// Load activities using AI analysis from the Dataset Wizard Agent.
        /// </summary>
        private async Task LoadAiSuggestionsAsync()
        {
            // Guard for callers such as AutoConfigureWithAiAsync. When the agent is unavailable,
            // all state is left untouched.
            if (!IsAgentAvailable)
            {
                Logger.LogDebug("Skipping AI suggestions: Agent not available");
                return;
            }

            // All AI result fields are reset and the spinner is rendered before the call, so a
            // previous reasoning text or error never shows alongside a new run.
            IsLoadingAiSuggestion = true;
            AiReasoning = null;
            AiCallFailed = false;
            AiErrorMessage = null;
            await InvokeAsync(StateHasChanged);

            try
            {
                // The null-forgiving operators rely on the IsAgentAvailable check above, which
                // requires both a non-null Agent and a non-empty AgentPrompt.
                var result = await Agent!.ExecuteStepAsync(AgentPrompt!);

                // An unsuccessful agent result leaves ActivityPairs and HasChanges as they were;
                // only the error box is shown.
                if (!result.Success)
                {
                    AiCallFailed = true;
                    AiErrorMessage = result.ErrorMessage ?? "AI analysis failed";
                    Logger.LogWarning("AI suggestion failed for performance tracking: {Error} | Technical: {TechnicalDetails}",
                        result.ErrorMessage, result.TechnicalDetails ?? "(none)");
                    return;
                }

                // The response is expected to be a JSON object with the optional fields success,
                // reason, processType, industrySource, reasoning and activityPairs. Malformed JSON
                // raises JsonException, which is handled below. If the root is not an object,
                // TryGetProperty throws InvalidOperationException, which the general handler
                // catches.
                var json = JsonDocument.Parse(result.JsonResponse!).RootElement;

                // Check success field - if false, show error
                if (json.TryGetProperty("success", out var successProp))
                {
                    // A missing success field is treated as success. GetBoolean throws if the
                    // value is not a JSON boolean, which ends in the general catch.
                    if (!successProp.GetBoolean())
                    {
                        // GetString returns null for a JSON null reason; the fallback in the next
                        // assignment covers that case.
                        var reason = json.TryGetProperty("reason", out var reasonProp)
                            ? reasonProp.GetString()
                            : "AI could not identify activity pairs.";

                        AiCallFailed = true;
                        AiErrorMessage = reason ?? "AI analysis completed but could not identify activity pairs.";
                        Logger.LogInformation("AI returned success=false for performance tracking: {Reason}", reason);
                        return;
                    }
                }

                // Populate processType and industrySource from response
                if (json.TryGetProperty("processType", out var processTypeProperty))
                {
                    // Each of these three fields is optional. If a value is not a string or null,
                    // GetString throws and the rest of the response is skipped.
                    ProcessType = processTypeProperty.GetString();
                }

                if (json.TryGetProperty("industrySource", out var industrySourceProperty))
                {
                    IndustrySource = industrySourceProperty.GetString();
                }

                // Extract reasoning
                if (json.TryGetProperty("reasoning", out var reasoningProperty))
                {
                    AiReasoning = reasoningProperty.GetString();
                }

                // Extract activity pairs
                if (json.TryGetProperty("activityPairs", out var pairsProperty) &&
                    pairsProperty.ValueKind == JsonValueKind.Array)
                {
                    // Current pairs, including ones added by hand, are discarded only when the
                    // response has an activityPairs array. Without one, the current list is kept.
                    ActivityPairs.Clear();

                    foreach (var pair in pairsProperty.EnumerateArray())
                    {
                        // Each field of a pair is optional; a missing field becomes null. A
                        // non-string value makes GetString throw, which aborts the loop and goes
                        // to the general handler.
                        var from = pair.TryGetProperty("from", out var fromProp) ? fromProp.GetString() : null;
                        var to = pair.TryGetProperty("to", out var toProp) ? toProp.GetString() : null;
                        var attributeName = pair.TryGetProperty("attributeName", out var attrProp) ? attrProp.GetString() : null;
                        var rationale = pair.TryGetProperty("rationale", out var ratProp) ? ratProp.GetString() : null;
                        var benchmarkTransition = pair.TryGetProperty("benchmarkTransition", out var benchProp) ? benchProp.GetString() : null;

                        // Extract expected duration
                        string? expectedMedian = null;
                        string? expectedBestInClass = null;
                        string? suggestedSla = null;
                        // expectedDuration is a nested object. Its median, bestInClass and
                        // suggestedSla values are free text, stored as they are and not parsed
                        // into TimeSpans.
                        if (pair.TryGetProperty("expectedDuration", out var durationProp))
                        {
                            if (durationProp.TryGetProperty("median", out var medianProp))
                                expectedMedian = medianProp.GetString();
                            if (durationProp.TryGetProperty("bestInClass", out var bestProp))
                                expectedBestInClass = bestProp.GetString();
                            if (durationProp.TryGetProperty("suggestedSla", out var slaProp))
                                suggestedSla = slaProp.GetString();
                        }

                        // Validate that activities exist in the log
                        if (!string.IsNullOrEmpty(from) && !string.IsNullOrEmpty(to) &&
                            Activities.Contains(from) && Activities.Contains(to))
                        {
                            // Pairs that name an activity missing from the log are dropped without
                            // a message. For example, a suggested 'Approve' -> 'Pay' is kept only
                            // if both names are exact, case-sensitive entries of Activities. Kept
                            // pairs get the default First/Last modes and single-activity mode.
                            ActivityPairs.Add(new ActivityPairModel
                            {
                                FromActivity = from,
                                ToActivity = to,
                                AttributeName = attributeName,
                                Rationale = rationale,
                                BenchmarkTransition = benchmarkTransition,
                                ExpectedDurationMedian = expectedMedian,
                                ExpectedDurationBestInClass = expectedBestInClass,
                                SuggestedSla = suggestedSla
                            });
                        }
                    }
                }

                // Marked as changed even if every suggestion was filtered out and the list is now
                // empty.
                HasChanges = true;
                Logger.LogInformation("AI suggested {Count} activity pairs for performance tracking", ActivityPairs.Count);

                // Calculate actual average durations for suggested pairs
                CalculateActualDurations();
            }
            catch (JsonException jsonEx)
            {
                // Parse failures are raised by JsonDocument.Parse before ActivityPairs is touched,
                // so the current pairs survive and the user can keep editing them.
                Logger.LogError(jsonEx, "Error parsing AI JSON response for performance tracking");
                AiCallFailed = true;
                AiErrorMessage = "AI returned an invalid response. You can manually add activity pairs below.";
            }
            catch (Exception ex)
            {
                // Other failures can occur after ActivityPairs was cleared, so the list may then
                // hold only the pairs read before the failure.
                AiCallFailed = true;
                AiErrorMessage = "Error: " + ex.Message;
                Logger.LogError(ex, "Error loading AI suggestions for performance tracking");
            }
            finally
            {
                // Always cleared, so the spinner gives way to the editor whatever the outcome.
                IsLoadingAiSuggestion = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Re-run AI analysis to suggest new activity pairs.
        /// </summary>
        private async Task SuggestWithAiAsync()
        {
            // Does nothing without an agent; the button that calls this is only rendered when the
            // agent is available.
            if (!IsAgentAvailable)
            {
                return;
            }

            // The list is replaced only if the response contains pairs. The save is skipped when
            // the list ends up empty, so an empty answer leaves the notebook blocks as they were.
            await LoadAiSuggestionsAsync();

            // Auto-save if there are activity pairs
            if (ActivityPairs.Any())
            {
                await SaveAsync();
            }
        }

        /// <summary>
        /// Adds a blank pair with First/Last defaults. SaveAsync ignores it until both sides are
        /// chosen, and prunes it on the next save if it is still incomplete.
        /// </summary>
        private void AddActivityPair()
        {
            ActivityPairs.Add(new ActivityPairModel());
            HasChanges = true;
        }

        /// <summary>
        /// Removal is by reference, so it removes the exact model instance the row was rendered
        /// from.
        /// </summary>
        private void RemoveActivityPair(ActivityPairModel pair)
        {
            ActivityPairs.Remove(pair);
            HasChanges = true;
        }

        private void OnActivityChanged(ActivityPairModel pair, string? newValue, bool isFrom)
        {
            // The old generated name is captured before the change. It is null when either side
            // was empty.
            var oldAttributeName = !string.IsNullOrEmpty(pair.FromActivity) && !string.IsNullOrEmpty(pair.ToActivity)
                ? $"{pair.FromActivity} -> {pair.ToActivity}"
                : null;

            if (isFrom)
            {
                pair.FromActivity = newValue;
            }
            else
            {
                pair.ToActivity = newValue;
            }

            // Auto-update Attribute name if it matches the old auto-generated pattern
            if (!string.IsNullOrEmpty(pair.FromActivity) && !string.IsNullOrEmpty(pair.ToActivity))
            {
                // Example: pair 'Order' -> 'Ship' with the name 'Order -> Ship'; choosing
                // 'Invoice' as the source gives 'Invoice -> Ship'. A custom name such as
                // 'Fulfilment time' is left alone. Clearing a side leaves the name unchanged.
                if (string.IsNullOrEmpty(pair.AttributeName) || pair.AttributeName == oldAttributeName)
                {
                    pair.AttributeName = $"{pair.FromActivity} -> {pair.ToActivity}";
                }
            }

            HasChanges = true;
        }

        /// <summary>
        /// Toggle an activity selection in a multi-activity pair.
        /// </summary>
        private void ToggleMultiActivity(ActivityPairModel pair, string activity, bool isFrom, bool isChecked)
        {
            // Edits the pair's own list, so the modal and the column summary show the change on
            // the next render. Checking an activity that is already in the list does nothing,
            // which prevents duplicates.
            var list = isFrom ? pair.FromActivities : pair.ToActivities;
            if (isChecked && !list.Contains(activity))
            {
                list.Add(activity);
            }
            else if (!isChecked)
            {
                list.Remove(activity);
            }
            HasChanges = true;
        }

        /// <summary>
        /// Setting the pair makes BuildRenderTree add the modal; the side flag decides which of the
        /// pair's lists it edits.
        /// </summary>
        private void OpenActivitySelector(ActivityPairModel pair, bool isFrom)
        {
            _activitySelectorPair = pair;
            _activitySelectorIsFrom = isFrom;
        }

        /// <summary>
        /// Clearing the pair removes the modal. Each toggle was already applied to the pair, so
        /// closing has no separate commit step.
        /// </summary>
        private void CloseActivitySelector()
        {
            _activitySelectorPair = null;
        }

        #endregion

        #region IWizardStep Implementation

        /// <summary>
        /// Save performance configuration to notebook.
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            // Pruning changes the working list, so the editor also drops the incomplete rows. A
            // multi pair needs at least one name on each side, and a single pair needs both
            // drop-downs set. A multi pair is judged only by its lists, so filled single
            // selections are ignored while multi mode is on.
            try
            {
                // Remove empty/incomplete pairs before saving (handles both single and multi-activity modes)
                ActivityPairs.RemoveAll(p => p.UseMultipleActivities
                    ? (p.FromActivities.Count == 0 || p.ToActivities.Count == 0)
                    : (string.IsNullOrEmpty(p.FromActivity) || string.IsNullOrEmpty(p.ToActivity)));

                // The Case Duration block is always added, so only save if there are valid pairs
                if (!IsEnabled || !ActivityPairs.Any())
                {
                    // Returning false writes nothing: the Case Duration block is not created
                    // either, the existing notebook blocks stay as they are, and OnSaved is not
                    // raised.
                    return false;
                }

                // Find or create notebook with type "Engine Controlled"
                var notebook = Enrichment.FindNotebook("Engine Controlled");

                // A new notebook is created only when none named 'Engine Controlled' exists. Its
                // fields are set as shown, and it is added to the enrichment before any blocks are
                // appended.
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
                    // After this branch the notebook holds no duration blocks: a new notebook
                    // starts empty, and an existing one is cleared of them below.
                    Enrichment.AddNotebook(notebook);
                }
                else
                {
                    // Remove only Performance-related blocks (keeps other wizard blocks)
                    ClearPerformanceBlocks(notebook);
                }

                // Add case duration block - always tracked for all processes
                // This measures total time from Start~ to End~ (how long cases take overall)
                var caseDurationOperator = new OperatorDurationBetweenActivities
                {
                    FirstActivityName = "~Start~",
                    SecondActivityName = "~End~",
                    NewAttributeName = "CaseDuration"
                };

                // Added first on every save, so it is always the first duration block after any
                // kept non-duration blocks. Its ~Start~/~End~ names are what
                // LoadPerformanceBlocksFromNotebook uses to recognize and skip it.
                var caseDurationBlock = new EnrichmentBlock(caseDurationOperator)
                {
                    Title = "Case Duration",
                    DateCreated = DateTime.UtcNow
                };
                notebook.AddLast(caseDurationBlock);

                // Add blocks for each user-configured activity pair
                foreach (var pair in ActivityPairs)
                {
                    // Each complete pair becomes exactly one block, in list order, using the multi
                    // or the single form according to its UseMultipleActivities flag.
                    if (pair.UseMultipleActivities)
                    {
                        // Multi-activity mode: use array syntax
                        var fromDesc = string.Join(", ", pair.FromActivities);
                        var toDesc = string.Join(", ", pair.ToActivities);
                        // Default name example: sources A and B with target C give 'min(A, B) ->
                        // max(C)'. A custom name that is only whitespace counts as empty.
                        var multiAttrName = !string.IsNullOrWhiteSpace(pair.AttributeName)
                            ? pair.AttributeName
                            : $"min({fromDesc}) -> max({toDesc})";

                        // FirstActivityName and SecondActivityName take the first selected names.
                        // UseMultipleActivities is stored too, so loading restores the full lists
                        // from the arrays.
                        var multiOperator = new OperatorDurationBetweenActivities
                        {
                            UseMultipleActivities = true,
                            FirstActivityNames = pair.FromActivities.ToArray(),
                            SecondActivityNames = pair.ToActivities.ToArray(),
                            // Populate old single fields for backfill safety
                            FirstActivityName = pair.FromActivities.FirstOrDefault(),
                            SecondActivityName = pair.ToActivities.FirstOrDefault(),
                            FirstActivityFirstOrLast = pair.FirstActivityFirstOrLast,
                            SecondActivityFirstOrLast = pair.SecondActivityFirstOrLast,
                            NewAttributeName = multiAttrName
                        };

                        var multiBlock = new EnrichmentBlock(multiOperator)
                        {
                            Title = $"Duration: min({fromDesc}) to max({toDesc})",
                            DateCreated = DateTime.UtcNow
                        };
                        notebook.AddLast(multiBlock);
                    }
                    else
                    {
                        // Single activity mode: existing behavior
                        var durationAttributeName = !string.IsNullOrWhiteSpace(pair.AttributeName)
                            ? pair.AttributeName
                            : $"{pair.FromActivity} -> {pair.ToActivity}";

                        // Without a custom name the attribute is called 'From -> To', the same
                        // pattern OnActivityChanged generates, for example 'Order -> Ship'.
                        var durationOperator = new OperatorDurationBetweenActivities
                        {
                            FirstActivityName = pair.FromActivity,
                            SecondActivityName = pair.ToActivity,
                            FirstActivityFirstOrLast = pair.FirstActivityFirstOrLast,
                            SecondActivityFirstOrLast = pair.SecondActivityFirstOrLast,
                            NewAttributeName = durationAttributeName
                        };

                        var durationBlock = new EnrichmentBlock(durationOperator)
                        {
                            Title = $"Duration: {pair.FromActivity} to {pair.ToActivity}",
                            DateCreated = DateTime.UtcNow
                        };
                        notebook.AddLast(durationBlock);
                    }
                }

                // Persisted once, after all blocks are in place. The 'Performance' notebook is not
                // touched here.
                ApplicationState.SaveDatasetNotebook(notebook);
                IsConfigured = true;

                // OnSaved runs before the log line. An exception from the parent's handler is
                // caught below and reported as a save error, although the notebook has already
                // been persisted.
                await OnSaved.InvokeAsync();
                Logger.LogInformation("Performance settings saved with {Count} activity pairs", ActivityPairs.Count);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error saving Performance settings");
                MessageService.ShowError("Error saving: " + ex.Message);
                // Any failure returns false after showing the message. Blocks may already have
                // been cleared or appended in memory at that point.
                return false;
            }
        }

        /// <summary>
        /// Shared by save and disable. The blocks are collected into a list first, so the removals
        /// don't change the sequence being enumerated. A null Blocks collection means there is
        /// nothing to remove.
        /// </summary>
        private static void ClearPerformanceBlocks(ValdetorEnrichmentNotebook notebook)
        {
            if (notebook.Blocks == null)
            {
                return;
            }

            var performanceBlocks = notebook.Blocks
                .Where(b => b.Operator is OperatorDurationBetweenActivities)
                .ToList();

            foreach (var block in performanceBlocks)
            {
                notebook.Blocks.Remove(block);
            }
        }

        /// <summary>
        /// Auto-configure this step using AI analysis.
        /// Analyzes process and sets perfect performance activity pairs.
        /// Skips if already configured.
        /// </summary>
        public async Task<AutoConfigureResult> AutoConfigureWithAiAsync()
        {
            // Check if agent is available
            if (!IsAgentAvailable)
            {
                // Reported as NotSupported rather than as a failure, and nothing is changed when
                // the agent or the prompt is missing.
                return new AutoConfigureResult
                {
                    NotSupported = true,
                    Summary = "AI not available"
                };
            }

            // Skip if already configured
            if (IsConfigured)
            {
                // Counts only pairs whose single source and target names are both set.
                var pairCount = ActivityPairs.Count(p =>
                    !string.IsNullOrEmpty(p.FromActivity) && !string.IsNullOrEmpty(p.ToActivity));
                var existingSummary = pairCount > 0
                    ? $"{pairCount} duration target(s) set"
                    : "Already configured";

                return new AutoConfigureResult
                {
                    Success = true,
                    Summary = existingSummary,
                    Reasoning = "This step was previously configured."
                };
            }

            // Load activities if not already loaded
            if (!Activities.Any())
            {
                // Needed when auto-configure runs before the first render has loaded the log;
                // without activities, every AI suggestion would be rejected.
                await LoadActivitiesAsync();
            }

            // Load AI suggestions
            await LoadAiSuggestionsAsync();

            // Enable and save
            IsEnabled = true;
            HasChanges = true;
            // The return value of SaveAsync is not checked. If no pair survives the AI step,
            // nothing is written and the summary below reads 'No targets configured', yet Success
            // is still true.
            await SaveAsync();

            var resultCount = ActivityPairs.Count(p =>
                !string.IsNullOrEmpty(p.FromActivity) && !string.IsNullOrEmpty(p.ToActivity));
            var resultSummary = resultCount > 0
                ? $"{resultCount} duration target(s) set"
                : "No targets configured";

            // Reasoning is whatever the AI returned. It is null when the call failed, and also
            // when the reply had no reasoning field.
            return new AutoConfigureResult
            {
                Success = true,
                Summary = resultSummary,
                Reasoning = AiReasoning
            };
        }

        #endregion

        #region Rendering

        private string Localize(string key) => L[key];

        /// <summary>
        /// Formats the localized string with the given values, for example the industry source name
        /// in the benchmark line.
        /// </summary>
        private string Localize(string key, params object[] arguments) => L[key, arguments];

        /// <summary>
        /// Sequence numbers are literal constants so Blazor's diff can match frames between
        /// renders. Helper methods called between OpenRegion and CloseRegion start again at 0 in
        /// their own numbering space.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-space-y-6");

            // The branch order matters: the initial spinner takes precedence over the AI spinner,
            // which takes precedence over both the introduction and the editor.
            if (Loading)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-center tw-py-12");
                builder.OpenComponent<SuperLoadingComponent>(4);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (IsLoadingAiSuggestion)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-py-12");
                builder.OpenComponent<SuperLoadingComponent>(7);
                builder.CloseComponent();
                builder.OpenElement(8, "p");
                builder.AddAttribute(9, "class", "tw-mt-4 tw-text-gray-600");
                builder.AddContent(10, Localize("Wizard.Performance.AnalyzingProcess"));
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (!IsEnabled)
            {
                builder.OpenRegion(11);
                BuildIntroduction(builder);
                builder.CloseRegion();
            }
            else
            {
                builder.OpenRegion(12);
                BuildConfiguration(builder);
                builder.CloseRegion();
            }

            builder.CloseElement();

            // The dialog and the activity modal are rendered as siblings after the root div, so
            // they can appear over either view.
            if (ShowDisableDialog)
            {
                builder.OpenRegion(13);
                BuildDisableDialog(builder);
                builder.CloseRegion();
            }

            // The presence of a selected pair, not a separate flag, decides whether the modal is
            // shown.
            if (_activitySelectorPair != null)
            {
                builder.OpenRegion(14);
                BuildActivitySelector(builder);
                builder.CloseRegion();
            }
        }

        /// <summary>
        /// Explanation card shown while the feature is not enabled.
        /// </summary>
        private void BuildIntroduction(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-bg-gradient-to-br tw-from-amber-50 tw-to-yellow-50 tw-border tw-border-amber-200 tw-rounded-xl tw-p-6");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-start tw-space-x-4");
            builder.AddMarkupContent(4, "<div class=\"tw-flex-shrink-0\"><div class=\"tw-w-12 tw-h-12 tw-bg-amber-100 tw-rounded-xl tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-6 tw-h-6 tw-text-amber-600\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M13 10V3L4 14h7v7l9-11h-7z\"></path></svg></div></div>");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex-1");

            builder.OpenElement(7, "h3");
            builder.AddAttribute(8, "class", "tw-text-lg tw-font-semibold tw-text-gray-900 tw-mb-2");
            builder.AddContent(9, Localize("Wizard.Performance.WhatIsTitle"));
            builder.CloseElement();

            builder.OpenElement(10, "p");
            builder.AddAttribute(11, "class", "tw-text-gray-700 tw-mb-4");
            // WhatIsThis comes from StepInfo and may be null, which renders nothing.
            builder.AddContent(12, StepInfo?.WhatIsThis);
            builder.CloseElement();

            builder.OpenElement(13, "h4");
            builder.AddAttribute(14, "class", "tw-text-sm tw-font-semibold tw-text-gray-900 tw-mb-2");
            builder.AddContent(15, Localize("Wizard.WhyUseIt"));
            builder.CloseElement();

            builder.OpenElement(16, "ul");
            builder.AddAttribute(17, "class", "tw-space-y-1 tw-mb-6");
            // Each reason reuses sequence numbers 18 to 21. Blazor allows repeated sequence
            // numbers inside loops and matches the items by position.
            if (StepInfo?.WhyUseIt != null)
            {
                foreach (string reason in StepInfo.WhyUseIt)
                {
                    builder.OpenElement(18, "li");
                    builder.AddAttribute(19, "class", "tw-flex tw-items-center tw-text-sm tw-text-gray-700");
                    builder.AddMarkupContent(20, "<svg class=\"tw-w-4 tw-h-4 tw-text-green-500 tw-mr-2 tw-flex-shrink-0\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M16.707 5.293a1 1 0 010 1.414l-8 8a1 1 0 01-1.414 0l-4-4a1 1 0 011.414-1.414L8 12.586l7.293-7.293a1 1 0 011.414 0z\" clip-rule=\"evenodd\"></path></svg>");
                    builder.AddContent(21, reason);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.OpenElement(22, "button");
            // Runs EnableFeatureAsync, which switches to the configuration view and may start the
            // AI analysis.
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnableFeatureAsync));
            builder.AddAttribute(24, "class", "tw-px-6 tw-py-3 tw-bg-primary tw-text-white tw-rounded-lg tw-font-medium tw-shadow-sm hover:tw-bg-primary/90 tw-transition-colors tw-flex tw-items-center tw-space-x-2");
            builder.AddMarkupContent(25, "<svg class=\"tw-w-5 tw-h-5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M13 10V3L4 14h7v7l9-11h-7z\"></path></svg>");
            builder.OpenElement(26, "span");
            builder.AddContent(27, Localize("Wizard.Performance.Enable"));
            builder.CloseElement();
            // The hint is shown only when the agent can actually be called.
            if (IsAgentAvailable)
            {
                builder.OpenElement(28, "span");
                builder.AddAttribute(29, "class", "tw-text-xs tw-opacity-80");
                builder.AddContent(30, Localize("Wizard.Performance.AiWillSuggest"));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Configuration view shown while the feature is enabled.
        /// </summary>
        private void BuildConfiguration(RenderTreeBuilder builder)
        {
            // Header with disable button
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-between tw-mb-6");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.AddMarkupContent(4, "<div class=\"tw-w-10 tw-h-10 tw-bg-amber-100 tw-rounded-lg tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-5 tw-h-5 tw-text-amber-600\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M13 10V3L4 14h7v7l9-11h-7z\"></path></svg></div>");
            builder.OpenElement(5, "div");
            builder.OpenElement(6, "h3");
            builder.AddAttribute(7, "class", "tw-text-lg tw-font-semibold tw-text-gray-900");
            builder.AddContent(8, Localize("Wizard.Performance.ConfigTitle"));
            builder.CloseElement();
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "tw-text-sm tw-text-gray-500");
            builder.AddContent(11, Localize("Wizard.Performance.ConfigDescription"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-flex tw-items-center tw-space-x-2");
            builder.OpenElement(14, "button");
            // Opens the confirmation dialog; nothing is removed until the user confirms.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDisableConfirmation));
            builder.AddAttribute(16, "class", "tw-px-4 tw-py-2 tw-text-sm tw-font-medium tw-text-red-600 tw-border tw-border-red-300 tw-rounded-lg tw-bg-red-50 hover:tw-bg-red-100 hover:tw-border-red-400 tw-transition-colors");
            builder.AddMarkupContent(17, "<svg class=\"tw-w-4 tw-h-4 tw-inline tw-mr-1 tw--mt-0.5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M18.364 18.364A9 9 0 005.636 5.636m12.728 12.728A9 9 0 015.636 5.636m12.728 12.728L5.636 5.636\"></path></svg>");
            builder.AddContent(18, Localize("Wizard.Common.Disable"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // AI analysis card
            if (!string.IsNullOrEmpty(AiReasoning))
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "tw-bg-gradient-to-br tw-from-purple-50 tw-to-indigo-50 tw-border tw-border-purple-200 tw-rounded-xl tw-p-6");
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "tw-flex tw-items-start tw-space-x-4");
                builder.AddMarkupContent(23, "<div class=\"tw-flex-shrink-0\"><div class=\"tw-w-12 tw-h-12 tw-bg-purple-100 tw-rounded-xl tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-6 tw-h-6 tw-text-purple-600\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9.663 17h4.673M12 3v1m6.364 1.636l-.707.707M21 12h-1M4 12H3m3.343-5.657l-.707-.707m2.828 9.9a5 5 0 117.072 0l-.548.547A3.374 3.374 0 0014 18.469V19a2 2 0 11-4 0v-.531c0-.895-.356-1.754-.988-2.386l-.548-.547z\"></path></svg></div></div>");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "tw-flex-1");
                builder.OpenElement(26, "h3");
                builder.AddAttribute(27, "class", "tw-text-lg tw-font-semibold tw-text-gray-900 tw-mb-2");
                builder.AddContent(28, Localize("Wizard.Performance.AiAnalysisTitle"));
                builder.CloseElement();
                // The benchmark source line needs IndustrySource. ProcessType is added in brackets
                // only when both are present.
                if (!string.IsNullOrEmpty(IndustrySource))
                {
                    builder.OpenElement(29, "p");
                    builder.AddAttribute(30, "class", "tw-text-xs tw-text-purple-500 tw-mb-2");
                    builder.AddContent(31, Localize("Wizard.Performance.IndustryBenchmarksFrom", IndustrySource));
                    if (!string.IsNullOrEmpty(ProcessType))
                    {
                        builder.OpenElement(32, "span");
                        builder.AddContent(33, " (");
                        builder.AddContent(34, ProcessType);
                        builder.AddContent(35, ")");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.OpenElement(36, "p");
                builder.AddAttribute(37, "class", "tw-text-gray-700");
                builder.AddContent(38, AiReasoning);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // AI error
            if (AiCallFailed && !string.IsNullOrEmpty(AiErrorMessage))
            {
                // Shown only when a call failed with a message; manual editing stays available
                // below it.
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "tw-bg-red-50 tw-border tw-border-red-200 tw-rounded-lg tw-p-4");
                builder.OpenElement(41, "p");
                builder.AddAttribute(42, "class", "tw-text-sm tw-text-red-700");
                builder.AddContent(43, AiErrorMessage);
                builder.CloseElement();
                builder.OpenElement(44, "p");
                builder.AddAttribute(45, "class", "tw-text-sm tw-text-gray-600 tw-mt-2");
                builder.AddContent(46, Localize("Wizard.Performance.ManuallyAddPairs"));
                builder.CloseElement();
                builder.CloseElement();
            }

            // Activity pairs card
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "tw-bg-white tw-border tw-border-gray-200 tw-rounded-lg tw-p-6");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "tw-flex tw-items-center tw-justify-between tw-mb-4");
            builder.OpenElement(51, "div");
            builder.OpenElement(52, "h3");
            builder.AddAttribute(53, "class", "tw-text-lg tw-font-medium tw-text-gray-900");
            builder.AddContent(54, Localize("Wizard.Performance.ActivityDuration"));
            builder.CloseElement();
            builder.OpenElement(55, "p");
            builder.AddAttribute(56, "class", "tw-text-sm tw-text-gray-500");
            builder.AddContent(57, Localize("Wizard.Performance.ActivityDurationDescription"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "tw-flex tw-items-center tw-space-x-2");
            if (IsAgentAvailable)
            {
                builder.OpenElement(60, "button");
                // Re-runs the suggestions through SuggestWithAiAsync, which can replace the
                // current pairs and save straight away.
                builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SuggestWithAiAsync));
                builder.AddAttribute(62, "class", "tw-inline-flex tw-items-center tw-px-3 tw-py-1.5 tw-text-sm tw-font-medium tw-text-purple-600 tw-bg-purple-50 tw-border tw-border-purple-200 tw-rounded-lg hover:tw-bg-purple-100 tw-transition-colors");
                builder.AddMarkupContent(63, "<svg class=\"tw-w-4 tw-h-4 tw-mr-1\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9.663 17h4.673M12 3v1m6.364 1.636l-.707.707M21 12h-1M4 12H3m3.343-5.657l-.707-.707m2.828 9.9a5 5 0 117.072 0l-.548.547A3.374 3.374 0 0014 18.469V19a2 2 0 11-4 0v-.531c0-.895-.356-1.754-.988-2.386l-.548-.547z\"></path></svg>");
                builder.AddContent(64, Localize("Wizard.Performance.SuggestWithAi"));
                builder.CloseElement();
            }
            builder.OpenElement(65, "button");
            builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddActivityPair));
            builder.AddAttribute(67, "class", "tw-inline-flex tw-items-center tw-px-3 tw-py-1.5 tw-text-sm tw-font-medium tw-text-primary tw-bg-primary/10 tw-rounded-lg hover:tw-bg-primary/20");
            builder.AddMarkupContent(68, "<svg class=\"tw-w-4 tw-h-4 tw-mr-1\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M12 4v16m8-8H4\"></path></svg>");
            builder.AddContent(69, Localize("Wizard.Performance.AddPair"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (ActivityPairs.Any())
            {
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "tw-space-y-3");
                foreach (var pair in ActivityPairs)
                {
                    // Each row is wrapped in a region, so BuildActivityPair can number its frames
                    // from 0 independently of this method.
                    builder.OpenRegion(72);
                    BuildActivityPair(builder, pair);
                    builder.CloseRegion();
                }
                builder.CloseElement();
            }
            else
            {
                // Empty-state placeholder; SaveAsync also refuses to write anything while the list
                // is empty.
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "tw-text-center tw-py-8 tw-text-gray-400 tw-text-sm tw-bg-gray-50 tw-rounded-lg tw-border tw-border-dashed tw-border-gray-300");
                builder.AddMarkupContent(75, "<svg class=\"tw-w-12 tw-h-12 tw-mx-auto tw-mb-3 tw-text-gray-300\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"1.5\" d=\"M13 10V3L4 14h7v7l9-11h-7z\"></path></svg>");
                builder.OpenElement(76, "p");
                builder.AddAttribute(77, "class", "tw-font-medium tw-text-gray-500");
                builder.AddContent(78, Localize("Wizard.Performance.NoPairsConfigured"));
                builder.CloseElement();
                builder.OpenElement(79, "p");
                builder.AddAttribute(80, "class", "tw-mt-1");
                builder.AddContent(81, Localize("Wizard.Performance.NoPairsHint"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Case duration info
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "tw-bg-blue-50 tw-border tw-border-blue-200 tw-rounded-lg tw-p-4");
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "tw-flex tw-items-start tw-space-x-3");
            builder.AddMarkupContent(86, "<svg class=\"tw-w-5 tw-h-5 tw-text-blue-500 tw-flex-shrink-0 tw-mt-0.5\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M18 10a8 8 0 11-16 0 8 8 0 0116 0zm-7-4a1 1 0 11-2 0 1 1 0 012 0zM9 9a1 1 0 000 2v3a1 1 0 001 1h1a1 1 0 100-2v-3a1 1 0 00-1-1H9z\" clip-rule=\"evenodd\"></path></svg>");
            builder.OpenElement(87, "div");
            builder.OpenElement(88, "p");
            builder.AddAttribute(89, "class", "tw-text-sm tw-text-blue-800 tw-font-medium");
            builder.AddContent(90, Localize("Wizard.Performance.CaseDurationAlwaysTracked"));
            builder.CloseElement();
            builder.OpenElement(91, "p");
            builder.AddAttribute(92, "class", "tw-text-sm tw-text-blue-700 tw-mt-1");
            builder.AddContent(93, Localize("Wizard.Performance.CaseDurationDescription"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Editor row for a single activity pair.
        /// </summary>
        private void BuildActivityPair(RenderTreeBuilder builder, ActivityPairModel pair)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-p-4 tw-bg-gray-50 tw-rounded-lg tw-border tw-border-gray-200");

            // Multi-activity toggle and remove button
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-mb-2");
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-space-x-2 tw-text-xs tw-text-gray-500 tw-cursor-pointer");
            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "type", "checkbox");
            builder.AddAttribute(8, "class", "tw-rounded tw-border-gray-300 tw-text-primary");
            builder.AddAttribute(9, "aria-label", "Use multiple activities");
            // Two-way binding equivalent to @bind on a checkbox. The value is formatted for the
            // checked attribute, the change writes UseMultipleActivities, and
            // SetUpdatesAttributeName tells the renderer which attribute the event updates.
            builder.AddAttribute(10, "checked", BindConverter.FormatValue(pair.UseMultipleActivities));
            // Switching modes keeps both the single names and the lists, so switching back
            // restores the earlier selection.
            builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => pair.UseMultipleActivities = value, pair.UseMultipleActivities));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.OpenElement(12, "span");
            builder.AddContent(13, Localize("Wizard.Performance.MultipleActivities"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(14, "button");
            // The lambda captures this row's model, so the matching pair is removed.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveActivityPair(pair)));
            builder.AddAttribute(16, "class", "tw-p-2 tw-text-gray-400 hover:tw-text-danger tw-rounded hover:tw-bg-red-50 tw-transition-colors");
            builder.AddAttribute(17, "aria-label", "Remove activity pair");
            builder.AddMarkupContent(18, "<svg class=\"tw-w-5 tw-h-5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M6 18L18 6M6 6l12 12\"></path></svg>");
            builder.CloseElement();
            builder.CloseElement();

            // Activity selection
            if (pair.UseMultipleActivities)
            {
                // Multi mode shows two summary columns whose Select buttons open the shared modal;
                // single mode shows two drop-downs.
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "tw-grid tw-grid-cols-2 tw-gap-3");
                builder.OpenRegion(21);
                BuildMultiActivityColumn(builder, pair, true);
                builder.CloseRegion();
                builder.OpenRegion(22);
                BuildMultiActivityColumn(builder, pair, false);
                builder.CloseRegion();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "tw-flex tw-items-center tw-space-x-3");
                builder.OpenRegion(25);
                BuildActivitySelect(builder, pair, true);
                builder.CloseRegion();
                builder.AddMarkupContent(26, "<svg class=\"tw-w-5 tw-h-5 tw-text-gray-400 tw-flex-shrink-0\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M14 5l7 7m0 0l-7 7m7-7H3\"></path></svg>");
                builder.OpenRegion(27);
                BuildActivitySelect(builder, pair, false);
                builder.CloseRegion();
                builder.CloseElement();
            }

            // First/last occurrence selection
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "tw-flex tw-space-x-3 tw-mt-2");
            builder.OpenRegion(30);
            // The setter lambdas write straight into the pair model. SaveAsync uses these modes,
            // but the observed-duration calculation does not.
            BuildFirstOrLastSelect(builder, "Wizard.Performance.SourceSelection", "Source activity selection mode",
                pair.FirstActivityFirstOrLast, value => pair.FirstActivityFirstOrLast = value);
            builder.CloseRegion();
            builder.OpenRegion(31);
            BuildFirstOrLastSelect(builder, "Wizard.Performance.TargetSelection", "Target activity selection mode",
                pair.SecondActivityFirstOrLast, value => pair.SecondActivityFirstOrLast = value);
            builder.CloseRegion();
            builder.CloseElement();

            // Attribute name
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "tw-mt-2");
            builder.OpenElement(34, "label");
            builder.AddAttribute(35, "class", "tw-text-xs tw-text-gray-500 tw-block tw-mb-1");
            builder.AddContent(36, Localize("Wizard.Performance.AttributeName"));
            builder.CloseElement();
            builder.OpenElement(37, "input");
            builder.AddAttribute(38, "type", "text");
            builder.AddAttribute(39, "placeholder", Localize("Wizard.Performance.AttributeNamePlaceholder"));
            builder.AddAttribute(40, "class", "tw-w-full tw-bg-white tw-border tw-border-gray-200 tw-rounded tw-px-3 tw-py-2 tw-text-sm");
            builder.AddAttribute(41, "aria-label", "Attribute name for this performance pair");
            builder.AddAttribute(42, "value", BindConverter.FormatValue(pair.AttributeName));
            // Bound to AttributeName on change. An empty or whitespace value makes SaveAsync fall
            // back to the generated name.
            builder.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => pair.AttributeName = value, pair.AttributeName));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Benchmark and actual durations
            if (!string.IsNullOrEmpty(pair.ExpectedDurationMedian))
            {
                // The benchmark grid appears only for pairs that have an industry median, which
                // only AI suggestions fill in. Pairs added by hand or loaded from a notebook show
                // no benchmark and no observed average.
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "tw-mt-3 tw-grid tw-grid-cols-3 tw-gap-2 tw-text-xs");

                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "tw-bg-blue-50 tw-p-2 tw-rounded tw-border tw-border-blue-100");
                builder.OpenElement(48, "span");
                builder.AddAttribute(49, "class", "tw-text-blue-600 tw-font-medium tw-block");
                builder.AddContent(50, Localize("Wizard.Performance.IndustryMedian"));
                builder.CloseElement();
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "tw-text-blue-800 tw-mt-0.5");
                builder.AddContent(53, pair.ExpectedDurationMedian);
                builder.CloseElement();
                builder.CloseElement();

                if (!string.IsNullOrEmpty(pair.ExpectedDurationBestInClass))
                {
                    builder.OpenElement(54, "div");
                    builder.AddAttribute(55, "class", "tw-bg-green-50 tw-p-2 tw-rounded tw-border tw-border-green-100");
                    builder.OpenElement(56, "span");
                    builder.AddAttribute(57, "class", "tw-text-green-600 tw-font-medium tw-block");
                    builder.AddContent(58, Localize("Wizard.Performance.BestInClass"));
                    builder.CloseElement();
                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "tw-text-green-800 tw-mt-0.5");
                    builder.AddContent(61, pair.ExpectedDurationBestInClass);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // ActualAverageDuration can also be 'Not observed' when the log has no matching
                // durations; that text then appears in the same box.
                if (!string.IsNullOrEmpty(pair.ActualAverageDuration))
                {
                    // Reversed pairs get red styling and a hint to swap the source and the target.
                    if (pair.IsReversed)
                    {
                        builder.OpenElement(62, "div");
                        builder.AddAttribute(63, "class", "tw-bg-red-50 tw-p-2 tw-rounded tw-border tw-border-red-200");
                        builder.OpenElement(64, "span");
                        builder.AddAttribute(65, "class", "tw-text-red-600 tw-font-medium tw-block");
                        builder.AddContent(66, Localize("Wizard.Performance.AvgDuration"));
                        builder.CloseElement();
                        builder.OpenElement(67, "div");
                        builder.AddAttribute(68, "class", "tw-text-red-800 tw-mt-0.5");
                        builder.AddContent(69, pair.ActualAverageDuration);
                        builder.CloseElement();
                        builder.OpenElement(70, "div");
                        builder.AddAttribute(71, "class", "tw-text-red-500 tw-text-[10px] tw-mt-1");
                        builder.AddContent(72, Localize("Wizard.Performance.ConsiderSwapping"));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(73, "div");
                        builder.AddAttribute(74, "class", "tw-bg-amber-50 tw-p-2 tw-rounded tw-border tw-border-amber-100");
                        builder.OpenElement(75, "span");
                        builder.AddAttribute(76, "class", "tw-text-amber-600 tw-font-medium tw-block");
                        builder.AddContent(77, Localize("Wizard.Performance.AvgDuration"));
                        builder.CloseElement();
                        builder.OpenElement(78, "div");
                        builder.AddAttribute(79, "class", "tw-text-amber-800 tw-mt-0.5");
                        builder.AddContent(80, pair.ActualAverageDuration);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }

                builder.CloseElement();
            }

            // AI rationale
            if (!string.IsNullOrEmpty(pair.Rationale))
            {
                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "tw-mt-2 tw-text-xs tw-text-purple-600 tw-bg-purple-50 tw-px-3 tw-py-1.5 tw-rounded");
                builder.OpenElement(83, "span");
                builder.AddAttribute(84, "class", "tw-font-medium");
                builder.AddContent(85, Localize("Wizard.Performance.AiRationale"));
                builder.AddContent(86, ":");
                builder.CloseElement();
                builder.AddContent(87, " ");
                builder.AddContent(88, pair.Rationale);
                // Shown only when the AI mapped the pair to a benchmark transition, formatted into
                // the localized 'mapped to' text.
                if (!string.IsNullOrEmpty(pair.BenchmarkTransition))
                {
                    builder.OpenElement(89, "span");
                    builder.AddAttribute(90, "class", "tw-text-purple-500");
                    builder.AddContent(91, " (");
                    builder.AddContent(92, Localize("Wizard.Performance.MappedTo", pair.BenchmarkTransition));
                    builder.AddContent(93, ")");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Summary of the selected activities on one side of a multi-activity pair.
        /// </summary>
        private void BuildMultiActivityColumn(RenderTreeBuilder builder, ActivityPairModel pair, bool isFrom)
        {
            // Reads the pair's own list, so the summary reflects the toggles made in the modal.
            var selected = isFrom ? pair.FromActivities : pair.ToActivities;

            builder.OpenElement(0, "div");
            builder.OpenElement(1, "label");
            builder.AddAttribute(2, "class", "tw-text-xs tw-font-medium tw-text-gray-600 tw-block tw-mb-1");
            builder.AddContent(3, Localize(isFrom ? "Wizard.Performance.EarliestOf" : "Wizard.Performance.LatestOf"));
            builder.CloseElement();
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-bg-white tw-border tw-border-gray-200 tw-rounded tw-px-3 tw-py-2 tw-min-h-[2.5rem] tw-flex tw-items-center tw-justify-between");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "tw-text-sm tw-text-gray-700");
            if (selected.Any())
            {
                // Names are listed in the order they were checked or stored, for example 'Pay,
                // Ship'.
                builder.AddContent(8, string.Join(", ", selected));
            }
            else
            {
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "tw-text-gray-400");
                builder.AddContent(11, Localize("Wizard.Performance.NoActivitiesSelected"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(12, "button");
            // Captures both the pair and the side, which OpenActivitySelector stores for the
            // modal.
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenActivitySelector(pair, isFrom)));
            builder.AddAttribute(14, "class", "tw-ml-2 tw-text-xs tw-font-medium tw-text-primary tw-bg-primary/10 tw-px-2 tw-py-1 tw-rounded hover:tw-bg-primary/20 tw-transition-colors tw-flex-shrink-0");
            builder.AddAttribute(15, "aria-label", isFrom ? "Select source activities" : "Select target activities");
            builder.AddContent(16, Localize("Wizard.Performance.Select"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Drop-down for one side of a single-activity pair.
        /// </summary>
        private void BuildActivitySelect(RenderTreeBuilder builder, ActivityPairModel pair, bool isFrom)
        {
            builder.OpenElement(0, "select");
            // The value is set as a plain attribute rather than through a binder. Changes go
            // through OnActivityChanged, which also keeps the attribute name in step.
            builder.AddAttribute(1, "value", isFrom ? pair.FromActivity : pair.ToActivity);
            // Choosing the placeholder option gives an empty string, which leaves the pair
            // incomplete, so SaveAsync drops it.
            builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnActivityChanged(pair, e.Value?.ToString(), isFrom)));
            builder.AddAttribute(3, "class", "tw-flex-1 tw-bg-white tw-border tw-border-gray-200 tw-rounded tw-px-3 tw-py-2 tw-text-sm");
            builder.OpenElement(4, "option");
            builder.AddAttribute(5, "value");
            builder.AddContent(6, Localize(isFrom ? "Wizard.Performance.SelectStartActivity" : "Wizard.Performance.SelectEndActivity"));
            builder.CloseElement();
            // The options come from Activities, so a stored name that is not in the log has no
            // matching option.
            foreach (var activity in Activities)
            {
                builder.OpenElement(7, "option");
                builder.AddAttribute(8, "value", activity);
                builder.AddContent(9, activity);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Drop-down choosing the first or last occurrence of an activity.
        /// </summary>
        private void BuildFirstOrLastSelect(RenderTreeBuilder builder, string labelKey, string ariaLabel,
            Engine.Types.FirstOrLastEnum value, Action<Engine.Types.FirstOrLastEnum> setValue)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex-1");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "tw-text-xs tw-text-gray-500 tw-block tw-mb-1");
            builder.AddContent(4, Localize(labelKey));
            builder.CloseElement();
            builder.OpenElement(5, "select");
            builder.AddAttribute(6, "class", "tw-w-full tw-bg-white tw-border tw-border-gray-200 tw-rounded tw-px-3 tw-py-2 tw-text-sm");
            builder.AddAttribute(7, "aria-label", ariaLabel);
            builder.AddAttribute(8, "value", BindConverter.FormatValue(value));
            // CreateBinder converts the selected option value back to the enum and passes it to
            // setValue. Only First and Last are offered.
            builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(10, "option");
            builder.AddAttribute(11, "value", (object)Engine.Types.FirstOrLastEnum.First);
            builder.AddContent(12, "First");
            builder.CloseElement();
            builder.OpenElement(13, "option");
            builder.AddAttribute(14, "value", (object)Engine.Types.FirstOrLastEnum.Last);
            builder.AddContent(15, "Last");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Confirm runs DisableFeature, which closes the dialog in its finally block. Cancel and
        /// close only hide it.
        /// </summary>
        private void BuildDisableDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperConfirmationDialog>(0);
            builder.AddComponentParameter(1, "Title", Localize("Wizard.Performance.DisableTitle"));
            builder.AddComponentParameter(2, "Text", Localize("Wizard.Performance.DisableConfirmation"));
            builder.AddComponentParameter(3, "IsDialogShown", ShowDisableDialog);
            builder.AddComponentParameter(4, "Width", "30%");
            builder.AddComponentParameter(5, "YesText", Localize("Wizard.Common.Disable"));
            builder.AddComponentParameter(6, "NoText", Localize("Action.Cancel"));
            builder.AddComponentParameter(7, "OnConfirmClick", EventCallback.Factory.Create(this, DisableFeature));
            builder.AddComponentParameter(8, "OnCloseDialog", EventCallback.Factory.Create(this, () => { ShowDisableDialog = false; }));
            builder.AddComponentParameter(9, "OnCancelClick", EventCallback.Factory.Create(this, () => { ShowDisableDialog = false; }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Modal for choosing several activities for a multi-activity pair.
        /// </summary>
        private void BuildActivitySelector(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-fixed tw-inset-0 tw-bg-black/50 tw-z-50 tw-flex tw-items-center tw-justify-center");
            // Clicking the dimmed backdrop closes the modal.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseActivitySelector));
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-bg-white tw-rounded-lg tw-shadow-xl tw-w-96 tw-max-h-[80vh] tw-flex tw-flex-col");
            // Stops clicks inside the panel from bubbling up to the backdrop, which would
            // otherwise close the modal on every checkbox click.
            builder.AddEventStopPropagationAttribute(5, "onclick", true);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-p-4 tw-border-b tw-border-gray-200");
            builder.OpenElement(8, "h3");
            builder.AddAttribute(9, "class", "tw-text-sm tw-font-medium tw-text-gray-900");
            builder.AddContent(10, Localize(_activitySelectorIsFrom
                ? "Wizard.Performance.SelectSourceActivities"
                : "Wizard.Performance.SelectTargetActivities"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-p-4 tw-overflow-y-auto tw-flex-1");
            foreach (var activity in Activities)
            {
                // The pair reference is non-null here, because BuildRenderTree calls this method
                // only when _activitySelectorPair is set.
                var isSelected = _activitySelectorIsFrom
                    ? _activitySelectorPair!.FromActivities.Contains(activity)
                    : _activitySelectorPair!.ToActivities.Contains(activity);

                builder.OpenElement(13, "label");
                builder.AddAttribute(14, "class", "tw-flex tw-items-center tw-space-x-3 tw-py-1.5 tw-cursor-pointer hover:tw-bg-gray-50 tw-rounded tw-px-2");
                builder.OpenElement(15, "input");
                builder.AddAttribute(16, "type", "checkbox");
                builder.AddAttribute(17, "checked", isSelected);
                // The checkbox change value is read as a boolean; a null value is treated as
                // unchecked.
                builder.AddAttribute(18, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => ToggleMultiActivity(_activitySelectorPair!, activity, _activitySelectorIsFrom, (bool)(e.Value ?? false))));
                builder.AddAttribute(19, "class", "tw-rounded tw-border-gray-300 tw-text-primary");
                builder.CloseElement();
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "tw-text-sm");
                builder.AddContent(22, activity);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "tw-p-4 tw-border-t tw-border-gray-200 tw-flex tw-justify-end");
            builder.OpenElement(25, "button");
            // Closing keeps every toggle already made, since each one was applied when it
            // happened.
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseActivitySelector));
            builder.AddAttribute(27, "class", "tw-px-4 tw-py-2 tw-text-sm tw-font-medium tw-text-white tw-bg-primary tw-rounded-lg hover:tw-bg-primary/90 tw-transition-colors");
            builder.AddContent(28, Localize("Action.Close"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Mutable editor model for one row. Only the activity names, the selection modes, the
        /// multi-mode lists and the attribute name end up in notebook blocks; the other fields are
        /// display data.
        /// </summary>
        private class ActivityPairModel
        {
            public string? FromActivity { get; set; }
            public string? ToActivity { get; set; }
            public string? AttributeName { get; set; }
            /// <summary>
            /// The defaults match the AnyActivity migration on load: first occurrence of the
            /// source, last occurrence of the target.
            /// </summary>
            public Engine.Types.FirstOrLastEnum FirstActivityFirstOrLast { get; set; } = Engine.Types.FirstOrLastEnum.First;
            public Engine.Types.FirstOrLastEnum SecondActivityFirstOrLast { get; set; } = Engine.Types.FirstOrLastEnum.Last;

            // Multi-activity support
            public bool UseMultipleActivities { get; set; } = false;
            /// <summary>
            /// Used only when UseMultipleActivities is true. The lists supply the earliest-of
            /// source set and the latest-of target set in the block title and in the default
            /// attribute name.
            /// </summary>
            public List<string> FromActivities { get; set; } = new();
            public List<string> ToActivities { get; set; } = new();

            // AI-suggested fields (not persisted to block, used for display only)
            public string? Rationale { get; set; }
            /// <summary>
            /// Free-text benchmark values copied from the AI response; they are shown only for the
            /// pair they came with.
            /// </summary>
            public string? ExpectedDurationMedian { get; set; }
            public string? ExpectedDurationBestInClass { get; set; }
            public string? SuggestedSla { get; set; }

            // Benchmark-aligned activity name (populated by AI when user activities are mapped)
            public string? BenchmarkTransition { get; set; }

            // Actual calculated data (populated after AI suggestions loaded)
            public string? ActualAverageDuration { get; set; }
            /// <summary>
            /// Set by CalculateActualDurations when the observed average is negative; it switches
            /// the average to red styling.
            /// </summary>
            public bool IsReversed { get; set; }
        }

        #endregion
    }
}
