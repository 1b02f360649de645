/*
 * Lets the user give each activity in a dataset a cost and an estimated duration in minutes, then
 * stores them as enrichment operators in the "Engine Controlled" notebook. On first render it
 * reads the activity names from the cached event log, then overlays any values already stored in
 * an OperatorSetActivityInformation block. The values can come from manual input or from the
 * wizard agent's JSON reply, which gives minutes and a role tier that are turned into a cost.
 * SaveAsync writes an activity information block plus a case cost block, saves the notebook and
 * copies the same values into the in-memory log's activity info list. The Existing* fields and
 * IsNew decide whether a save creates new blocks or replaces the operators of blocks already in
 * the notebook.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Enrichment.Operators.Activity;
using valdetor.Engine.Enrichment.Operators.Case.Math;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.SemanticKernel.Enrichment.DatasetWizardAgent;
using valdetor.Studio.Shared.Services.WizardLlm;
using valdetor.Studio.Shared.Services.AutoConfig.Steps;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard.Steps
{
    /// <summary>
    /// The public members (IsEnabled, IsConfigured, HasValidData, HasChanges, SaveAsync,
    /// AutoConfigureWithAiAsync) are what the wizard host reads and calls through IWizardStep;
    /// everything else is internal state for this component's own rendering.
    /// </summary>
    public class ActivityCostsStep : ComponentBase, IWizardStep
    {
        /// <summary>
        /// SVG path data shared by the two cost icons; it is concatenated into raw markup in
        /// BuildIntroduction and in the BuildConfiguration header.
        /// </summary>
        private const string CostIconPath = "M12 8c-1.657 0-3 .895-3 2s1.343 2 3 2 3 .895 3 2-1.343 2-3 2m0-8c1.11 0 2.08.402 2.599 1M12 8V7m0 1v8m0 0v1m0-1c-1.11 0-2.08-.402-2.599-1M21 12a9 9 0 11-18 0 9 9 0 0118 0z";

        /// <summary>
        /// Used only to persist the notebook after blocks are added, replaced or removed.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }
        /// <summary>
        /// The enrichment searched for the "Engine Controlled" notebook, and the one a new notebook
        /// is added to when none exists yet.
        /// </summary>
        [Parameter]
        public required ValdetorEnrichment Enrichment { get; set; }
        /// <summary>
        /// Key for the dataset lookup and the metadata update; Guid.Empty skips the in-memory log
        /// update in SaveAsync.
        /// </summary>
        [Parameter]
        public Guid DatasetId { get; set; }
        [Parameter]
        public WizardStepInfo StepInfo { get; set; }
        [Parameter]
        public EventCallback OnSaved { get; set; }
        [Parameter]
        public DatasetWizardAgent Agent { get; set; }
        /// <summary>
        /// The agent is only used when this prompt is non-empty as well; see IsAgentAvailable.
        /// </summary>
        [Parameter]
        public string AgentPrompt { get; set; }
        [Inject]
        public required valdetor.Shared.Services.MessageService MessageService { get; set; }
        [Inject]
        public required ILogger<ActivityCostsStep> Logger { get; set; }
        [Inject]
        public required valdetor.Studio.Shared.Services.DatasetService DatasetService { get; set; }
        [Inject]
        public required valdetor.DatabaseRepository.ValdetorDbService DbService { get; set; }
        [Inject]
        public required Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }
        
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Judged from the loaded event log's stored activity info, not from the editable rows, so
        /// it reflects what was saved earlier rather than unsaved edits; false while the log is not
        /// loaded.
        /// </summary>
        public bool IsConfigured => EventLog?.ActivityInfoList?.GetList().Any(a => a.EstimatedCost.HasValue || a.EstimatedTime.HasValue) == true;
        /// <summary>
        /// Only cost counts here: rows with a time but zero cost do not make the data valid.
        /// </summary>
        public bool HasValidData => Activities.Any(a => a.Cost > 0);
        /// <summary>
        /// Set by edits, enabling and AI results; cleared only by a successful SaveAsync or by
        /// DisableFeature.
        /// </summary>
        public bool HasChanges { get; private set; }
        /// <summary>
        /// The cached event log for the dataset; null when the dataset or log could not be loaded,
        /// which also leaves Activities empty.
        /// </summary>
        private SuperLog EventLog { get; set; }
        /// <summary>
        /// Starts true so the first render shows the spinner; OnAfterRenderAsync clears it after
        /// loading.
        /// </summary>
        private bool Loading { get; set; } = true;
        private bool IsLoadingAiSuggestion { get; set; }
        private string AiReasoning { get; set; }
        private bool AiCallFailed { get; set; }
        private string AiErrorMessage { get; set; }
        private bool ShowDisableDialog { get; set; }
        /// <summary>
        /// One editable row per activity name; filled once by LoadActivitiesAsync and then changed
        /// in place by loading, input and AI results.
        /// </summary>
        private List<ActivityCostInfo> Activities { get; set; } = new List<ActivityCostInfo>();
        private bool IsAgentAvailable => Agent != null && !string.IsNullOrEmpty(AgentPrompt);
        /// <summary>
        /// True until a stored activity information block is found or created; it selects the
        /// create branch in SaveAsync, and DisableFeature sets it back.
        /// </summary>
        private bool IsNew { get; set; } = true;
        /// <summary>
        /// The notebook holding this step's blocks, kept so later saves and DisableFeature act on
        /// the same notebook.
        /// </summary>
        private ValdetorEnrichmentNotebook ExistingNotebook { get; set; }
        /// <summary>
        /// The block whose operator is replaced on each save, so saves do not append duplicate
        /// activity information blocks.
        /// </summary>
        private EnrichmentBlock ExistingBlock { get; set; }
        /// <summary>
        /// Tracked separately because a notebook can hold the activity information block without a
        /// case cost block; SaveAsync then appends one.
        /// </summary>
        private EnrichmentBlock ExistingCaseCostBlock { get; set; }

        /// <summary>
        /// Sum over all rows, zeros included, shown as the grid total.
        /// </summary>
        private decimal TotalCost => Activities.Sum(a => a.Cost);
        /// <summary>
        /// The averages divide by every row, including rows still at 0, so two rows of 10 and 0
        /// average 5; the Any guards avoid Average throwing on an empty list.
        /// </summary>
        private decimal AverageCost => Activities.Any() ? Activities.Average(a => a.Cost) : 0;
        private decimal AverageTime => Activities.Any() ? Activities.Average(a => a.EstimatedTime) : 0;

        /// <summary>
        /// Loading runs after the first render so the spinner is already on screen while the log is
        /// fetched.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Must finish before LoadExistingConfiguration, which only fills in values for
                // rows that already exist; stored entries for names not in the list are dropped.
                await LoadActivitiesAsync();
                LoadExistingConfiguration();
                Loading = false;
                // Marshals the re-render through the renderer's dispatcher because this runs after
                // awaited work outside the normal event flow.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Switches the step on, fills rows from the agent when possible, then saves straight away
        /// so the notebook blocks exist even when no AI values came back.
        /// </summary>
        private async Task EnableFeatureAsync()
        {
            try
            {
                IsEnabled = true;
                HasChanges = true;

                // Renders the configuration view before the possibly slow AI call, which then
                // shows its own loading state.
                await InvokeAsync(StateHasChanged);

                // Load AI suggestions automatically
                if (IsAgentAvailable && Activities.Any())
                {
                    await LoadAiSuggestionsAsync();
                }

                // Saves after the AI step whatever its outcome; an AI failure leaves the rows at
                // their previous values, and zero values are written as missing.
                await SaveAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error enabling Activity Costs feature");
                MessageService.ShowError("Error enabling feature: " + ex.Message);
            }
        }

        private void ShowDisableConfirmation()
        {
            // Only opens the dialog; the actual removal runs in DisableFeature when the user
            // confirms.
            ShowDisableDialog = true;
        }

        /// <summary>
        /// Removes this step's blocks from the notebook and saves it, but leaves the row values and
        /// the in-memory log's activity info as they are.
        /// </summary>
        private async Task DisableFeature()
        {
            try
            {
                IsEnabled = false;
                HasChanges = false;

                // Remove operator blocks from notebook
                if (ExistingNotebook != null)
                {
                    if (ExistingBlock != null)
                    {
                        // Blocks may be null on the notebook, in which case nothing is removed but
                        // the tracked reference is still dropped.
                        ExistingNotebook.Blocks?.Remove(ExistingBlock);
                        ExistingBlock = null;
                    }

                    if (ExistingCaseCostBlock != null)
                    {
                        ExistingNotebook.Blocks?.Remove(ExistingCaseCostBlock);
                        ExistingCaseCostBlock = null;
                    }

                    ApplicationState.SaveDatasetNotebook(ExistingNotebook);
                    // Makes the next SaveAsync take the create path, finding the notebook by name
                    // again and appending fresh blocks.
                    IsNew = true;
                }

                // Clear AI state
                AiReasoning = null;
                AiCallFailed = false;
                AiErrorMessage = null;

                // Lets the host refresh, the same as after a save.
                await OnSaved.InvokeAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error disabling Activity Costs feature");
            }
            finally
            {
                // In finally so the dialog closes even if removal or saving threw.
                ShowDisableDialog = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Appends rows rather than replacing them, so calling it on a non-empty list would
        /// duplicate names; AutoConfigureWithAiAsync only calls it when the list is empty.
        /// </summary>
        private async Task LoadActivitiesAsync()
        {
            try
            {
                var dataset = DatasetService.GetDataset(DatasetId);
                // Each early return leaves Activities empty, which the configuration view shows as
                // the no-activities message.
                if (dataset == null)
                    return;

                EventLog = await valdetor.Studio.TenantCache.ValdetorCache.GetOrLoadLogAsync(dataset);

                if (EventLog?.CaseView == null)
                    return;

                // The false argument is passed through to the case view as shown; the names
                // returned become the row keys matched later by exact name on load and by
                // case-insensitive name for AI results.
                var activities = EventLog.CaseView.GetAllActivities(false);
                if (activities == null)
                    return;

                // Sorted so the grid order is stable across loads; every row starts at zero cost
                // and time until stored or AI values overwrite it.
                foreach (var activity in activities.OrderBy(a => a))
                {
                    Activities.Add(new ActivityCostInfo
                    {
                        Name = activity,
                        Cost = 0,
                        EstimatedTime = 0
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error loading activities for cost assignment");
            }
        }

        /// <summary>
        /// Looks for an OperatorSetActivityInformation block in the "Engine Controlled" notebook;
        /// finding one marks the step enabled and not new and copies its entries into the matching
        /// rows.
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

                var notebook = Enrichment.FindNotebook("Engine Controlled");
                if (notebook != null)
                {
                    // Only the first matching block is used; any further ones in the notebook are
                    // neither read nor updated.
                    var block = notebook.Blocks?.FirstOrDefault(b => b.Operator is OperatorSetActivityInformation);
                    if (block?.Operator is OperatorSetActivityInformation setActivityOperator)
                    {
                        ExistingNotebook = notebook;
                        ExistingBlock = block;
                        // Looked up only when an activity information block exists, so a lone case
                        // cost block is not adopted and a later save appends a new one.
                        ExistingCaseCostBlock = notebook.Blocks?.FirstOrDefault(b => b.Operator is OperatorCaseCost);
                        IsNew = false;
                        IsEnabled = true;

                        foreach (var entry in setActivityOperator.Entries)
                        {
                            var activity = Activities.FirstOrDefault(a => a.Name == entry.ActivityName);
                            if (activity != null)
                            {
                                // A stored null cost reads back as 0, which the grid shows as
                                // unset and SaveAsync writes back as null.
                                activity.Cost = (decimal)(entry.EstimatedCost ?? 0);
                                // Stored as ticks, edited as minutes: 9,000,000,000 ticks is 15
                                // minutes, and a fractional result such as 1.5 minutes is kept as
                                // a decimal.
                                activity.EstimatedTime = entry.EstimatedTimeTicks.HasValue
                                    ? (decimal)TimeSpan.FromTicks(entry.EstimatedTimeTicks.Value).TotalMinutes
                                    : 0;
                            }
                        }

                        Logger.LogDebug(
                            "Loaded activity costs from enrichment operator with {Count} entries",
                            setActivityOperator.Entries.Count);
                        // Returns before the legacy path, so the legacy loader only runs when no
                        // activity information block was found.
                        return;
                    }
                }

                // Legacy fallback: no activity information block in the Engine Controlled notebook.
                LoadLegacyCostAndTime();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error loading existing Activity Costs configuration");
            }
        }

        private void LoadLegacyCostAndTime()
        {
        }

        /// <summary>
        /// Sets every row to the same cost and re-renders; time values are not touched.
        /// </summary>
        private void ApplyDefaultCost(decimal cost)
        {
            foreach (var activity in Activities)
            {
                activity.Cost = cost;
            }
            HasChanges = true;
            StateHasChanged();
        }

        /// <summary>
        /// Parsing uses the invariant culture. Unparsable input is ignored and the old value kept.
        /// Negative numbers are accepted here, even though the input has a min of 0.
        /// </summary>
        private void SetActivityCost(ActivityCostInfo activity, ChangeEventArgs e)
        {
            // With NumberStyles.Number and the invariant culture, "12.50" parses as 12.5 while
            // "12,50" parses as 1250, because the comma is read as a thousands separator.
            if (decimal.TryParse(e.Value?.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var cost))
            {
                activity.Cost = cost;
                HasChanges = true;
            }
        }

        /// <summary>
        /// Same parsing rules as SetActivityCost; the value is in minutes, matching the conversions
        /// in loading and saving.
        /// </summary>
        private void SetActivityTime(ActivityCostInfo activity, ChangeEventArgs e)
        {
            if (decimal.TryParse(e.Value?.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var time))
            {
                activity.EstimatedTime = time;
                HasChanges = true;
            }
        }

        /// <summary>
        /// Asks the agent for per-activity minutes and role tiers and writes them into the rows;
        /// every failure is recorded in AiCallFailed and AiErrorMessage rather than thrown.
        /// </summary>
        private async Task LoadAiSuggestionsAsync()
        {
            if (!IsAgentAvailable)
            {
                Logger.LogDebug("Skipping AI suggestions: Agent not available");
                return;
            }

            // Clears the previous outcome first so a stale reasoning or error panel is not shown
            // next to new results.
            IsLoadingAiSuggestion = true;
            AiReasoning = null;
            AiCallFailed = false;
            AiErrorMessage = null;
            // Renders the analysing view, which replaces the whole step body while the call runs.
            await InvokeAsync(StateHasChanged);

            try
            {
                var result = await Agent.ExecuteStepAsync(AgentPrompt);

                if (!result.Success)
                {
                    AiCallFailed = true;
                    AiErrorMessage = result.ErrorMessage ?? "AI analysis failed";
                    Logger.LogWarning("AI suggestion failed for activity costs: {Error} | Technical: {TechnicalDetails}", result.ErrorMessage, result.TechnicalDetails ?? "(none)");
                    // An early return inside the try still runs the finally, which clears the
                    // loading flag and re-renders.
                    return;
                }

                // Parse AI JSON response: expected format {"assignments": [{"activityName": "...", "estimatedTimeMinutes": N, "roleTier": "Executive|Manager|Specialist|FrontLine"}], "reasoning": "..."}
                var doc = JsonDocument.Parse(result.JsonResponse);
                var root = doc.RootElement;

                // Check for explicit failure from AI
                if (root.TryGetProperty("success", out var successProp) && !successProp.GetBoolean())
                {
                    // A missing "reason" uses the fixed text, while a JSON null reason falls
                    // through to the second fallback below.
                    var reason = root.TryGetProperty("reason", out var reasonProp)
                        ? reasonProp.GetString()
                        : "AI could not determine activity costs.";

                    AiCallFailed = true;
                    AiErrorMessage = reason ?? "AI analysis completed but could not estimate costs.";
                    Logger.LogInformation("AI returned success=false for activity costs: {Reason}", reason);
                    return;
                }

                if (root.TryGetProperty("reasoning", out var reasoningProp))
                {
                    AiReasoning = reasoningProp.GetString();
                }

                // The AI estimates processing minutes; the cost is derived from the role tier's hourly rate.
                if (root.TryGetProperty("assignments", out var assignmentsProp) &&
                    assignmentsProp.ValueKind == JsonValueKind.Array)
                {
                    // Rows are updated one by one, so if a later item throws, earlier rows keep
                    // their new values while the step is reported as failed.
                    foreach (var item in assignmentsProp.EnumerateArray())
                    {
                        if (item.TryGetProperty("activityName", out var nameProp))
                        {
                            var activityName = nameProp.GetString();
                            if (string.IsNullOrEmpty(activityName))
                                continue;

                            // Matching is case-insensitive, so "approve order" fills the row
                            // "Approve Order"; names with no row are skipped silently.
                            var activityRow = Activities.FirstOrDefault(a =>
                                a.Name.Equals(activityName, StringComparison.OrdinalIgnoreCase));
                            if (activityRow == null)
                                continue;

                            // Stays 0 when the item has no "estimatedTimeMinutes", which makes the
                            // cost computed below 0 while the row's time keeps its previous value.
                            decimal estimatedMinutes = 0m;

                            if (item.TryGetProperty("estimatedTimeMinutes", out var timeProp))
                            {
                                // GetDecimal throws if the property is not a JSON number, for
                                // example a quoted "30", ending the loop through the general
                                // catch.
                                estimatedMinutes = timeProp.GetDecimal();

                                // Clamp implausible values to a single-activity ceiling.
                                if (estimatedMinutes > 8 * 60) // 480 minutes = 8 hours
                                {
                                    Logger.LogWarning(
                                        "AI returned implausible processing time {Minutes} min for activity '{Activity}'; clamping to 480",
                                        estimatedMinutes, activityName);
                                    estimatedMinutes = 480m;
                                }

                                activityRow.EstimatedTime = estimatedMinutes;
                            }

                            // Resolve role tier from the AI output; default to Specialist if it
                            // is missing or unknown.
                            RoleTier tier = RoleTier.Specialist;
                            // Tier text is parsed against the RoleTier enum names ignoring case,
                            // so "manager" is accepted; a non-string value takes the else branch.
                            if (item.TryGetProperty("roleTier", out var roleTierProp) &&
                                roleTierProp.ValueKind == System.Text.Json.JsonValueKind.String)
                            {
                                var tierText = roleTierProp.GetString();
                                if (!Enum.TryParse<RoleTier>(tierText, ignoreCase: true, out tier))
                                {
                                    Logger.LogWarning(
                                        "AI returned unknown roleTier '{Tier}' for activity '{Activity}'; defaulting to Specialist",
                                        tierText, activityName);
                                    // Enum.TryParse sets tier to the default value when it fails,
                                    // so Specialist has to be assigned again here.
                                    tier = RoleTier.Specialist;
                                }
                            }
                            else
                            {
                                Logger.LogWarning(
                                    "AI did not return roleTier for activity '{Activity}'; defaulting to Specialist",
                                    activityName);
                            }

                            // Apply role-based cost: cost = minutes/60 * hourlyRate(tier).
                            var hourlyRate = RoleTierRates.HourlyRate(tier);
                            // For example 30 minutes at an hourly rate of 60 gives 0.5 × 60 =
                            // 30.00; Math.Round with two places uses banker's rounding, so 12.345
                            // becomes 12.34.
                            activityRow.Cost = Math.Round((estimatedMinutes / 60m) * hourlyRate, 2);
                            Logger.LogInformation(
                                "Activity '{Activity}': tier={Tier} ({Rate:C}/hr) x {Minutes} min => {Cost:C}",
                                activityName, tier, hourlyRate, estimatedMinutes, activityRow.Cost);
                        }
                    }
                }

                // Reached only when the reply did not report failure, even if no assignment
                // matched a row.
                IsEnabled = true;
                HasChanges = true;
                // Logs the total row count, not the number of rows the AI actually changed.
                Logger.LogInformation("AI suggested costs for {Count} activities", Activities.Count);
            }
            catch (JsonException ex)
            {
                Logger.LogError(ex, "Error parsing AI JSON response for activity costs");
                AiCallFailed = true;
                // A malformed reply keeps rows already changed, and this message points the user
                // to manual entry.
                AiErrorMessage = "AI returned an invalid response. You can manually enter costs below.";
            }
            catch (Exception ex)
            {
                AiCallFailed = true;
                AiErrorMessage = "Error: " + ex.Message;
                Logger.LogError(ex, "Error loading AI suggestions for activity costs");
            }
            finally
            {
                // Runs on every path, including the early returns above, so the analysing view
                // always ends.
                IsLoadingAiSuggestion = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Returns false when the step is disabled, when an update has no notebook to write to, or
        /// when anything throws; true only after the notebook has been saved and OnSaved raised.
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            try
            {
                if (!IsEnabled)
                    return false;

                // Build new operator with current data
                var setActivityOperator = new OperatorSetActivityInformation();
                foreach (var activity in Activities)
                {
                    // Zero values are stored as null: a row with cost 0 and time 15 gives
                    // EstimatedCost null and 15 minutes of ticks.
                    setActivityOperator.Entries.Add(new ActivityInfoEntry
                    {
                        ActivityName = activity.Name,
                        EstimatedCost = activity.Cost > 0 ? (double?)activity.Cost : null,
                        EstimatedTimeTicks = activity.EstimatedTime > 0
                            ? TimeSpan.FromMinutes((double)activity.EstimatedTime).Ticks
                            : null
                    });
                }

                // Resolve notebook: reuse existing one's notebook, or get-or-create "Engine Controlled"
                ValdetorEnrichmentNotebook notebook;
                // In the create branch an existing "Engine Controlled" notebook is reused, so
                // after DisableFeature the blocks go back into the same notebook.
                if (IsNew)
                {
                    notebook = Enrichment.FindNotebook("Engine Controlled");
                    if (notebook == null)
                    {
                        // Fields of a newly created notebook; the type, order and flag values are
                        // passed through as given.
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

                    var block = new EnrichmentBlock(setActivityOperator)
                    {
                        Title = "Activity Information",
                        DateCreated = DateTime.UtcNow
                    };
                    // Blocks are appended at the end of the notebook rather than placed by
                    // position.
                    notebook.AddLast(block);
                    ExistingNotebook = notebook;
                    ExistingBlock = block;
                    // From here on, saves take the update branch and reuse this block.
                    IsNew = false;
                }
                else
                {
                    // The update branch relies on LoadExistingConfiguration or an earlier save
                    // having set ExistingNotebook.
                    if (ExistingNotebook == null)
                    {
                        Logger.LogError("Cannot update Activity Information: ExistingNotebook is null");
                        MessageService.ShowError("Cannot save: Existing configuration not found");
                        return false;
                    }
                    notebook = ExistingNotebook;
                    if (ExistingBlock != null)
                    {
                        // Replacing only the operator keeps the block's place in the notebook and
                        // its creation date.
                        ExistingBlock.Operator = setActivityOperator;
                        ExistingBlock.Title = "Activity Information";
                    }
                    else
                    {
                        var block = new EnrichmentBlock(setActivityOperator)
                        {
                            Title = "Activity Information",
                            DateCreated = DateTime.UtcNow
                        };
                        notebook.AddLast(block);
                        ExistingBlock = block;
                    }
                }

                // Add/update "Case Cost" operator so costs are summed per case in the engine
                var caseCostOperator = new OperatorCaseCost
                {
                    NewAttributeName = "Case Cost"
                };

                // Replaces an existing case cost block's operator rather than adding a second one.
                if (ExistingCaseCostBlock != null)
                {
                    ExistingCaseCostBlock.Operator = caseCostOperator;
                }
                else
                {
                    var caseCostBlock = new EnrichmentBlock(caseCostOperator)
                    {
                        Title = "Case Cost",
                        DateCreated = DateTime.UtcNow
                    };
                    notebook.AddLast(caseCostBlock);
                    ExistingCaseCostBlock = caseCostBlock;
                }

                // The notebook is saved before the in-memory log is touched, so a failure below
                // still leaves the operators stored.
                ApplicationState.SaveDatasetNotebook(notebook);

                // Update the SuperLog in memory if available
                if (DatasetId != Guid.Empty && EventLog != null)
                {
                    // Mirrors the saved values into the cached log so IsConfigured and other views
                    // see them without reprocessing the dataset.
                    var info = EventLog.ActivityInfoList;

                    foreach (var activity in Activities)
                    {
                        // Existing entries are updated in place, and missing ones are added, with
                        // the same zero-to-null rule as the operator entries.
                        var existing = info.FindInfo(activity.Name);
                        if (existing != null)
                        {
                            existing.EstimatedCost = activity.Cost > 0 ? (double?)activity.Cost : null;
                            existing.EstimatedTime = activity.EstimatedTime > 0 ? TimeSpan.FromMinutes((double)activity.EstimatedTime) : null;
                        }
                        else
                        {
                            info.AddInfo(new SuperActivityInfo
                            {
                                ActivityName = activity.Name,
                                EstimatedCost = activity.Cost > 0 ? (double?)activity.Cost : null,
                                EstimatedTime = activity.EstimatedTime > 0 ? TimeSpan.FromMinutes((double)activity.EstimatedTime) : null
                            });
                        }
                    }

                    // Fast path: metadata-only update
                    if (await valdetor.Studio.TenantCache.ValdetorCache.UpdateDatasetMetadataAsync(DatasetId, EventLog))
                    {
                        Logger.LogInformation("ActivityCostsStep: Fast metadata update succeeded for dataset {DatasetId}", DatasetId);
                    }
                    else
                    {
                        Logger.LogWarning("ActivityCostsStep: Fast metadata update failed for dataset {DatasetId}", DatasetId);
                    }
                }

                // Cleared only after both stores are written; any exception above leaves
                // HasChanges set.
                HasChanges = false;
                await OnSaved.InvokeAsync();
                Logger.LogInformation("Activity costs saved as enrichment operator for {Count} activities", Activities.Count);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error saving activity costs");
                MessageService.ShowError("Error saving: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Used by the wizard's automatic setup: reports NotSupported without an agent, summarises
        /// an already-configured step without calling the AI, and otherwise runs the AI and saves.
        /// </summary>
        public async Task<AutoConfigureResult> AutoConfigureWithAiAsync()
        {
            if (!IsAgentAvailable)
            {
                return new AutoConfigureResult
                {
                    NotSupported = true,
                    Summary = "AI not available"
                };
            }

            // If already configured
            if (IsConfigured)
            {
                // The summary divides the cost sum by the count, so costs 10 and 30 give "2
                // activities with costs (avg $20.00)"; the count check guards against dividing by
                // zero.
                var configuredCount = Activities.Count(a => a.Cost > 0);
                var configuredAvg = Activities.Where(a => a.Cost > 0).Sum(a => a.Cost);
                var summary = configuredCount > 0
                    ? $"{configuredCount} activities with costs (avg ${configuredAvg / configuredCount:F2})"
                    : "Already configured";
                return new AutoConfigureResult
                {
                    Success = true,
                    Summary = summary,
                    Reasoning = "This step was previously configured."
                };
            }

            // Covers the case where this runs before the first render has loaded the rows.
            if (!Activities.Any())
            {
                await LoadActivitiesAsync();
            }

            // Any AI failure is recorded on the component but does not stop the save below.
            await LoadAiSuggestionsAsync();

            IsEnabled = true;
            HasChanges = true;
            // The boolean from SaveAsync is not checked, so Success below is reported even if the
            // save failed.
            await SaveAsync();

            // Rows left at cost 0, for example after an AI failure, make the summary read "No
            // costs configured".
            var count = Activities.Count(a => a.Cost > 0);
            var avgCost = Activities.Where(a => a.Cost > 0).Sum(a => a.Cost);

            return new AutoConfigureResult
            {
                Success = true,
                Summary = count > 0
                    ? $"{count} activities with costs (avg ${avgCost / count:F2})"
                    : "No costs configured",
                Reasoning = AiReasoning
            };
        }

        /// <summary>
        /// Shows one body at a time in priority order: initial loading, then AI analysis, then the
        /// introduction while disabled, otherwise the configuration view.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position so the renderer can diff frames; a
            // number reused inside a loop, as in the grid rows, identifies the same position on
            // each pass.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-space-y-6");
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
                builder.OpenElement(9, "p");
                builder.AddAttribute(10, "class", "tw-mt-4 tw-text-gray-600");
                builder.AddContent(11, L["Wizard.ActivityCosts.AiAnalyzing"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (!IsEnabled)
            {
                BuildIntroduction(builder);
            }
            else
            {
                BuildConfiguration(builder);
            }
            builder.CloseElement();

            // The dialog is added after the outer div closes, so it sits beside the step content
            // rather than inside it.
            if (ShowDisableDialog)
            {
                BuildDisableDialog(builder);
            }
        }

        /// <summary>
        /// Shown while disabled; its button calls EnableFeatureAsync, which turns the step on and
        /// saves.
        /// </summary>
        private void BuildIntroduction(RenderTreeBuilder builder)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-bg-gradient-to-br tw-from-emerald-50 tw-to-teal-50 tw-border tw-border-emerald-200 tw-rounded-xl tw-p-6");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-flex tw-items-start tw-space-x-4");
            builder.AddMarkupContent(16, "<div class=\"tw-flex-shrink-0\"><div class=\"tw-w-12 tw-h-12 tw-bg-emerald-100 tw-rounded-xl tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-6 tw-h-6 tw-text-emerald-600\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"" + CostIconPath + "\"></path></svg></div></div>");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-flex-1");

            builder.OpenElement(19, "h3");
            builder.AddAttribute(20, "class", "tw-text-lg tw-font-semibold tw-text-gray-900 tw-mb-2");
            builder.AddContent(21, L["Wizard.ActivityCosts.WhatIsThis"].Value);
            builder.CloseElement();

            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "tw-text-gray-700 tw-mb-4");
            // The explanation text and the reasons below come from StepInfo and are skipped when
            // it or its list is null.
            builder.AddContent(25, StepInfo?.WhatIsThis);
            builder.CloseElement();

            builder.OpenElement(27, "h4");
            builder.AddAttribute(28, "class", "tw-text-sm tw-font-semibold tw-text-gray-900 tw-mb-2");
            builder.AddContent(29, L["Wizard.Common.WhyUseIt"].Value);
            builder.CloseElement();

            builder.OpenElement(31, "ul");
            builder.AddAttribute(32, "class", "tw-space-y-1 tw-mb-6");
            if (StepInfo?.WhyUseIt != null)
            {
                foreach (var reason in StepInfo.WhyUseIt)
                {
                    builder.OpenElement(33, "li");
                    builder.AddAttribute(34, "class", "tw-flex tw-items-center tw-text-sm tw-text-gray-700");
                    builder.AddMarkupContent(35, "<svg class=\"tw-w-4 tw-h-4 tw-text-green-500 tw-mr-2 tw-flex-shrink-0\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M16.707 5.293a1 1 0 010 1.414l-8 8a1 1 0 01-1.414 0l-4-4a1 1 0 011.414-1.414L8 12.586l7.293-7.293a1 1 0 011.414 0z\" clip-rule=\"evenodd\"></path></svg>");
                    builder.AddContent(36, reason);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnableFeatureAsync));
            builder.AddAttribute(40, "class", "tw-px-6 tw-py-3 tw-bg-primary tw-text-white tw-rounded-lg tw-font-medium tw-shadow-sm hover:tw-bg-primary/90 tw-transition-colors tw-flex tw-items-center tw-space-x-2");
            builder.AddMarkupContent(41, "<svg class=\"tw-w-5 tw-h-5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M13 10V3L4 14h7v7l9-11h-7z\"></path></svg>");
            builder.OpenElement(42, "span");
            builder.AddContent(43, L["Wizard.ActivityCosts.Enable"].Value);
            builder.CloseElement();
            // The AI hint is shown only when both the agent and the prompt are present, matching
            // the condition EnableFeatureAsync checks.
            if (IsAgentAvailable)
            {
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "tw-text-xs tw-opacity-80");
                builder.AddContent(46, L["Wizard.ActivityCosts.AiWillEstimate"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the enabled view: header with the disable button, optional AI reasoning and error
        /// panels, the editable grid, and a summary preview.
        /// </summary>
        private void BuildConfiguration(RenderTreeBuilder builder)
        {
            // Header with disable button
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "tw-flex tw-items-center tw-justify-between tw-mb-6");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.AddMarkupContent(51, "<div class=\"tw-w-10 tw-h-10 tw-bg-emerald-100 tw-rounded-lg tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-5 tw-h-5 tw-text-emerald-600\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"" + CostIconPath + "\"></path></svg></div>");
            builder.OpenElement(52, "div");
            builder.OpenElement(53, "h3");
            builder.AddAttribute(54, "class", "tw-text-lg tw-font-semibold tw-text-gray-900");
            builder.AddContent(55, L["Wizard.ActivityCosts.Configuration"].Value);
            builder.CloseElement();
            builder.OpenElement(57, "p");
            builder.AddAttribute(58, "class", "tw-text-sm tw-text-gray-500");
            builder.AddContent(59, L["Wizard.ActivityCosts.ConfigurationDescription"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(61, "button");
            // Opens the confirmation dialog rather than disabling straight away.
            builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDisableConfirmation));
            builder.AddAttribute(63, "class", "tw-px-4 tw-py-2 tw-text-sm tw-font-medium tw-text-red-600 tw-border tw-border-red-300 tw-rounded-lg tw-bg-red-50 hover:tw-bg-red-100 hover:tw-border-red-400 tw-transition-colors");
            builder.AddMarkupContent(64, "<svg class=\"tw-w-4 tw-h-4 tw-inline tw-mr-1 tw--mt-0.5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M18.364 18.364A9 9 0 005.636 5.636m12.728 12.728A9 9 0 015.636 5.636m12.728 12.728L5.636 5.636\"></path></svg> ");
            builder.AddContent(65, L["Wizard.Common.Disable"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // AI reasoning
            if (!string.IsNullOrEmpty(AiReasoning))
            {
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "tw-bg-gradient-to-br tw-from-purple-50 tw-to-indigo-50 tw-border tw-border-purple-200 tw-rounded-xl tw-p-6");
                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "tw-flex tw-items-start tw-space-x-4");
                builder.AddMarkupContent(70, "<div class=\"tw-flex-shrink-0\"><div class=\"tw-w-12 tw-h-12 tw-bg-purple-100 tw-rounded-xl tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-6 tw-h-6 tw-text-purple-600\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9.663 17h4.673M12 3v1m6.364 1.636l-.707.707M21 12h-1M4 12H3m3.343-5.657l-.707-.707m2.828 9.9a5 5 0 117.072 0l-.548.547A3.374 3.374 0 0014 18.469V19a2 2 0 11-4 0v-.531c0-.895-.356-1.754-.988-2.386l-.548-.547z\"></path></svg></div></div>");
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "tw-flex-1");
                builder.OpenElement(73, "h3");
                builder.AddAttribute(74, "class", "tw-text-lg tw-font-semibold tw-text-gray-900 tw-mb-2");
                builder.AddContent(75, L["Wizard.ActivityCosts.AiCostAnalysis"].Value);
                builder.CloseElement();
                builder.OpenElement(77, "p");
                builder.AddAttribute(78, "class", "tw-text-gray-700");
                builder.AddContent(79, AiReasoning);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // AI error
            if (AiCallFailed && !string.IsNullOrEmpty(AiErrorMessage))
            {
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "tw-bg-red-50 tw-border tw-border-red-200 tw-rounded-lg tw-p-4");
                builder.OpenElement(82, "p");
                builder.AddAttribute(83, "class", "tw-text-sm tw-text-red-700");
                builder.AddContent(84, AiErrorMessage);
                builder.CloseElement();
                builder.OpenElement(86, "p");
                builder.AddAttribute(87, "class", "tw-text-sm tw-text-gray-600 tw-mt-2");
                builder.AddContent(88, L["Wizard.ActivityCosts.ManualEntryHint"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Activity cost grid
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "tw-bg-white tw-border tw-border-gray-200 tw-rounded-lg tw-p-6");
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "tw-flex tw-items-center tw-justify-between tw-mb-4");
            builder.OpenElement(93, "h3");
            builder.AddAttribute(94, "class", "tw-text-lg tw-font-medium tw-text-gray-900");
            builder.AddContent(95, L["Wizard.ActivityCosts.ActivityCosts"].Value);
            builder.CloseElement();
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "tw-text-sm tw-text-gray-500");
            builder.AddContent(99, L["Wizard.ActivityCosts.Total"].Value);
            builder.AddContent(100, ": ");
            builder.OpenElement(101, "span");
            builder.AddAttribute(102, "class", "tw-font-medium");
            // "C2" formats with the current culture's currency symbol, while the AI summary text
            // uses a literal dollar sign.
            builder.AddContent(103, TotalCost.ToString("C2"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "tw-border tw-border-gray-200 tw-rounded-lg tw-overflow-hidden");
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "tw-grid tw-grid-cols-12 tw-gap-4 tw-px-4 tw-py-3 tw-bg-gray-50 tw-border-b tw-border-gray-200 tw-text-sm tw-font-medium tw-text-gray-600");
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "tw-col-span-6");
            builder.AddContent(111, L["Wizard.ActivityCosts.ColumnActivity"].Value);
            builder.CloseElement();
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "tw-col-span-3 tw-text-right");
            builder.AddContent(115, L["Wizard.ActivityCosts.ColumnCost"].Value);
            builder.CloseElement();
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "tw-col-span-3 tw-text-right");
            builder.AddContent(119, L["Wizard.ActivityCosts.ColumnEstTime"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "tw-max-h-64 tw-overflow-y-auto");
            // The lambdas below capture the foreach variable, which C# scopes per iteration, so
            // each input edits its own row.
            foreach (var activity in Activities)
            {
                builder.OpenElement(123, "div");
                builder.AddAttribute(124, "class", "tw-grid tw-grid-cols-12 tw-gap-4 tw-px-4 tw-py-3 tw-border-b tw-border-gray-100 last:tw-border-0 tw-items-center hover:tw-bg-gray-50");
                builder.OpenElement(125, "div");
                builder.AddAttribute(126, "class", "tw-col-span-6 tw-font-medium tw-text-sm tw-truncate");
                builder.AddAttribute(127, "title", activity.Name);
                builder.AddContent(128, activity.Name);
                builder.CloseElement();

                builder.OpenElement(130, "div");
                builder.AddAttribute(131, "class", "tw-col-span-3");
                builder.OpenElement(132, "input");
                builder.AddAttribute(133, "type", "number");
                // The input shows the current decimal; edits arrive through onchange, which fires
                // when the value is committed rather than on every keystroke.
                builder.AddAttribute(134, "value", activity.Cost);
                builder.AddAttribute(135, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetActivityCost(activity, e)));
                // The min attribute only guides the browser control; SetActivityCost parses
                // whatever value arrives.
                builder.AddAttribute(136, "min", "0");
                builder.AddAttribute(137, "step", "0.01");
                builder.AddAttribute(138, "class", "tw-w-full tw-bg-gray-50 tw-border tw-border-gray-200 tw-rounded tw-px-3 tw-py-1.5 tw-text-sm tw-text-right");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(140, "div");
                builder.AddAttribute(141, "class", "tw-col-span-3");
                builder.OpenElement(142, "input");
                builder.AddAttribute(143, "type", "number");
                // Time is in minutes, with no step attribute, so the browser's default step
                // applies.
                builder.AddAttribute(144, "value", activity.EstimatedTime);
                builder.AddAttribute(145, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetActivityTime(activity, e)));
                builder.AddAttribute(146, "min", "0");
                builder.AddAttribute(147, "class", "tw-w-full tw-bg-gray-50 tw-border tw-border-gray-200 tw-rounded tw-px-3 tw-py-1.5 tw-text-sm tw-text-right");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Shown under the empty grid when loading found no activities.
            if (!Activities.Any())
            {
                builder.OpenElement(148, "div");
                builder.AddAttribute(149, "class", "tw-text-center tw-py-8 tw-text-gray-400");
                builder.OpenElement(150, "p");
                builder.AddContent(151, L["Wizard.Common.NoActivitiesInDataset"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Cost analysis preview
            if (Activities.Any())
            {
                builder.OpenElement(152, "div");
                builder.AddAttribute(153, "class", "tw-bg-blue-50 tw-border tw-border-blue-200 tw-rounded-lg tw-p-4");
                builder.OpenElement(154, "h4");
                builder.AddAttribute(155, "class", "tw-text-sm tw-font-medium tw-text-blue-800 tw-mb-2");
                builder.AddContent(156, L["Wizard.ActivityCosts.CostAnalysisPreview"].Value);
                builder.CloseElement();
                builder.OpenElement(158, "div");
                builder.AddAttribute(159, "class", "tw-grid tw-grid-cols-3 tw-gap-4 tw-text-sm");

                builder.OpenElement(160, "div");
                builder.OpenElement(161, "div");
                builder.AddAttribute(162, "class", "tw-text-blue-600");
                builder.AddContent(163, L["Wizard.ActivityCosts.AverageCost"].Value);
                builder.CloseElement();
                builder.OpenElement(165, "div");
                builder.AddAttribute(166, "class", "tw-font-semibold tw-text-blue-900");
                builder.AddContent(167, AverageCost.ToString("C2"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(169, "div");
                builder.OpenElement(170, "div");
                builder.AddAttribute(171, "class", "tw-text-blue-600");
                builder.AddContent(172, L["Wizard.ActivityCosts.AverageTime"].Value);
                builder.CloseElement();
                builder.OpenElement(174, "div");
                builder.AddAttribute(175, "class", "tw-font-semibold tw-text-blue-900");
                // "N0" rounds the average to whole minutes for display only.
                builder.AddContent(176, AverageTime.ToString("N0"));
                builder.AddContent(177, " ");
                builder.AddContent(178, L["Wizard.ActivityCosts.MinutesAbbrev"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(180, "div");
                builder.OpenElement(181, "div");
                builder.AddAttribute(182, "class", "tw-text-blue-600");
                builder.AddContent(183, L["Wizard.ActivityCosts.ActivitiesConfigured"].Value);
                builder.CloseElement();
                builder.OpenElement(185, "div");
                builder.AddAttribute(186, "class", "tw-font-semibold tw-text-blue-900");
                // The localised template gets the number of rows with a cost and the total row
                // count, for example 3 and 8.
                builder.AddContent(187, L["Wizard.Common.CountOfTotal", Activities.Count(a => a.Cost > 0), Activities.Count].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Confirm runs DisableFeature, which closes the dialog in its finally; close and cancel
        /// only clear the flag.
        /// </summary>
        private void BuildDisableDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperConfirmationDialog>(188);
            builder.AddComponentParameter(189, "Title", L["Wizard.ActivityCosts.DisableTitle"].Value);
            builder.AddComponentParameter(190, "Text", L["Wizard.ActivityCosts.DisableConfirmation"].Value);
            builder.AddComponentParameter(191, "IsDialogShown", ShowDisableDialog);
            builder.AddComponentParameter(192, "Width", "30%");
            builder.AddComponentParameter(193, "YesText", L["Wizard.Common.Disable"].Value);
            builder.AddComponentParameter(194, "NoText", L["Action.Cancel"].Value);
            builder.AddComponentParameter(195, "OnConfirmClick", EventCallback.Factory.Create(this, DisableFeature));
            builder.AddComponentParameter(196, "OnCloseDialog", EventCallback.Factory.Create(this, () => { ShowDisableDialog = false; }));
            builder.AddComponentParameter(197, "OnCancelClick", EventCallback.Factory.Create(this, () => { ShowDisableDialog = false; }));
            builder.CloseComponent();
        }

        /// <summary>
        /// One grid row: Cost is a currency amount and EstimatedTime is in minutes, converted to
        /// ticks or TimeSpan only when saving.
        /// </summary>
        private class ActivityCostInfo
        {
            /// <summary>
            /// The key used to match stored entries exactly and AI assignments case-insensitively.
            /// </summary>
            public required string Name { get; set; }
            public decimal Cost { get; set; }
            public decimal EstimatedTime { get; set; }
        }
    }
}
