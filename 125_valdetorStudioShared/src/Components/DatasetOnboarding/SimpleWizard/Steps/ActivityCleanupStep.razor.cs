/*
 * Backs a dataset-onboarding wizard step where the user picks activities to drop from an event
 * log, renames activities, and collapses consecutive repeats of an activity, optionally prefilled
 * by an AI agent. On first render it collects the distinct activity names from the dataset's event
 * log. It then marks whatever remove, rename and stutter blocks already sit in the enrichment's
 * "Engine Controlled" notebook. AI replies are parsed into the same three lists the user edits by
 * hand, so AI and manual choices share state. SaveAsync rebuilds the notebook's cleanup blocks
 * from those lists and hands the notebook to the application state, and disabling strips those
 * blocks again.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard.Steps;

public partial class ActivityCleanupStep : ComponentBase, IWizardStep
{
    /// <summary>
    /// Receives the notebook through SaveDatasetNotebook after each save and after a disable that
    /// finds a notebook.
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    /// <summary>
    /// LoadExistingConfiguration tolerates this being null, but SaveAsync calls it directly, and so
    /// does DisableFeature when no notebook was loaded at start.
    /// </summary>
    [Parameter]
    public required ValdetorEnrichment Enrichment { get; set; }

    [Parameter]
    public Guid DatasetId { get; set; }

    /// <summary>
    /// Optional; when set, its IsConfigured flag is mirrored after a save or after existing
    /// configuration is found.
    /// </summary>
    [Parameter]
    public WizardStepInfo StepInfo { get; set; }

    /// <summary>
    /// Raised after a successful save and after a disable.
    /// </summary>
    [Parameter]
    public EventCallback OnSaved { get; set; }

    [Parameter]
    public SemanticKernel.Enrichment.DatasetWizardAgent.DatasetWizardAgent Agent { get; set; }

    [Parameter]
    public string AgentPrompt { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required ILogger<ActivityCleanupStep> Logger { get; set; }

    [Inject]
    public required DatasetService DatasetService { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Starts true so the first render shows the loading state; cleared in the first-render finally
    /// whether or not loading failed.
    /// </summary>
    private bool Loading { get; set; } = true;
    private bool IsLoadingAiSuggestion { get; set; }
    private string AiReasoning { get; set; }
    private string AiStatusMessage { get; set; }
    private bool AiCallFailed { get; set; }
    /// <summary>
    /// Set on every exit path of LoadAiSuggestionsAsync, including skips; EnableFeatureAsync checks
    /// it so the agent is not called again once a result exists.
    /// </summary>
    private bool AiCallCompleted { get; set; }
    /// <summary>
    /// Null until an AI run; then filled from the reply or synthesised by
    /// EnsureSectionAnalysisExists.
    /// </summary>
    private SectionAnalysis RemoveAnalysis { get; set; }
    private SectionAnalysis RenameAnalysis { get; set; }
    private SectionAnalysis StutterAnalysis { get; set; }

    /// <summary>
    /// AI paths need both an agent and a non-empty prompt; with either missing,
    /// LoadAiSuggestionsAsync only sets a status message and AutoConfigureWithAiAsync reports
    /// NotSupported.
    /// </summary>
    private bool IsAgentAvailable => Agent != null && !string.IsNullOrEmpty(AgentPrompt);

    /// <summary>
    /// While this is false, SaveAsync writes nothing and returns false.
    /// </summary>
    public bool IsEnabled { get; set; } = false;
    public bool IsConfigured { get; private set; } = false;

    // Error state
    private bool HasLoadError { get; set; }
    private string LoadErrorMessage { get; set; }

    private SuperLog EventLog { get; set; }
    /// <summary>
    /// Set only when LoadExistingConfiguration finds cleanup blocks; a first save in this session
    /// does not set it.
    /// </summary>
    private ValdetorEnrichmentNotebook ExistingNotebook { get; set; }

    // Activity cleanup configuration
    private List<string> AllActivities { get; set; } = new();
    /// <summary>
    /// One entry per distinct activity, built by LoadDataAsync; selections are toggled in place
    /// rather than entries being added or removed.
    /// </summary>
    private List<ActivityCleanupItem> ActivitiesToRemove { get; set; } = new();
    /// <summary>
    /// Free-form list: rows can be blank or half-filled while edited, and only rows with both names
    /// set are saved or counted.
    /// </summary>
    private List<ActivityRenameItem> ActivityRenames { get; set; } = new();
    private List<ActivityStutterItem> StutterRemovals { get; set; } = new();

    /// <summary>
    /// False once existing cleanup blocks were loaded, set back to true when a disable strips them.
    /// </summary>
    private bool IsNew { get; set; } = true;

    public bool HasValidData => HasAnyConfiguration;

    public bool HasChanges { get; private set; } = false;

    /// <summary>
    /// Uses the same rename filter as SaveAsync, so a rename row with either side blank does not
    /// count as configuration.
    /// </summary>
    private bool HasAnyConfiguration =>
        ActivitiesToRemove.Any(a => a.IsSelected) ||
        ActivityRenames.Any(r => !string.IsNullOrEmpty(r.FromActivity) && !string.IsNullOrEmpty(r.ToActivity)) ||
        StutterRemovals.Any(s => s.IsSelected);

    private bool ShowDisableDialog { get; set; } = false;

    /// <summary>
    /// Loads only on the first render, so the page first draws with Loading true. LoadDataAsync
    /// must run before LoadExistingConfiguration because the latter marks entries in the lists the
    /// former builds. LoadDataAsync reports its own failures through HasLoadError without throwing,
    /// so LoadExistingConfiguration still runs; on empty lists it can restore rename rows but no
    /// remove or stutter selections.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                await LoadDataAsync();
                LoadExistingConfiguration();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error initializing Activity Cleanup step");
                HasLoadError = true;
                LoadErrorMessage = $"Failed to initialize: {ex.Message}";
            }
            finally
            {
                Loading = false;
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    /// <summary>
    /// Turns the step on, fetches AI suggestions at most once, then saves straight away.
    /// LoadAiSuggestionsAsync catches its own errors, so a failed AI call still ends in a save of
    /// whatever selections exist.
    /// </summary>
    private async Task EnableFeatureAsync()
    {
        try
        {
            IsEnabled = true;
            HasChanges = true;
            // Re-renders before the agent call so the enabled state is visible while it runs.
            await InvokeAsync(StateHasChanged);

            // Auto-trigger AI analysis
            if (IsAgentAvailable && AllActivities.Any() && !AiCallCompleted)
            {
                await LoadAiSuggestionsAsync();
            }

            await SaveAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error enabling Activity Cleanup feature");
            MessageService.ShowError($"Error enabling feature: {ex.Message}");
        }
    }

    private void ShowDisableConfirmation()
    {
        ShowDisableDialog = true;
    }

    /// <summary>
    /// Flags are cleared before the notebook is touched, so a throw during the notebook update
    /// still leaves the step disabled; the catch only logs, and the finally always closes the
    /// dialog. The notebook lookup falls back to FindNotebook because ExistingNotebook is only set
    /// when configuration was loaded at start.
    /// </summary>
    private async Task DisableFeature()
    {
        try
        {
            IsEnabled = false;
            IsConfigured = false;
            HasChanges = false;

            // Clear the cleanup blocks from the notebook if it exists
            var notebook = ExistingNotebook ?? Enrichment.FindNotebook("Engine Controlled");
            if (notebook != null)
            {
                ClearActivityCleanupBlocks(notebook);
                ApplicationState.SaveDatasetNotebook(notebook);
                IsNew = true;
            }

            // Clear all selections
            foreach (var activity in ActivitiesToRemove)
            {
                activity.IsSelected = false;
            }
            // Rename rows are dropped entirely, while remove and stutter entries stay in the lists
            // with their AI flags and only lose their selection.
            ActivityRenames.Clear();
            foreach (var stutter in StutterRemovals)
            {
                stutter.IsSelected = false;
            }

            await OnSaved.InvokeAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error disabling Activity Cleanup feature");
        }
        finally
        {
            ShowDisableDialog = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Every failure path sets HasLoadError and a message and returns normally instead of throwing,
    /// leaving AllActivities and the item lists as they were, which is empty on first load.
    /// </summary>
    private async Task LoadDataAsync()
    {
        try
        {
            // Validate DatasetId
            if (DatasetId == Guid.Empty)
            {
                Logger.LogWarning("DatasetId is empty, cannot load Activity Cleanup data");
                HasLoadError = true;
                LoadErrorMessage = "No dataset selected.";
                return;
            }

            // Load dataset info
            var dataset = DatasetService.GetDataset(DatasetId);
            if (dataset == null)
            {
                Logger.LogWarning("Dataset not found: {DatasetId}", DatasetId);
                HasLoadError = true;
                LoadErrorMessage = "Dataset not found.";
                return;
            }

            // Get event log from cache
            EventLog = await ValdetorCache.GetOrLoadLogAsync(dataset);
            if (EventLog == null)
            {
                Logger.LogWarning("Failed to load event log for dataset: {DatasetId}", DatasetId);
                HasLoadError = true;
                LoadErrorMessage = "Failed to load event log.";
                return;
            }

            // Extract unique activities
            if (EventLog.CaseView?.Rows == null || EventLog.CaseView.Rows.Count == 0)
            {
                Logger.LogWarning("No cases in event log for dataset: {DatasetId}", DatasetId);
                HasLoadError = true;
                LoadErrorMessage = "No cases found in the event log.";
                return;
            }

            // The default comparer removes exact duplicates only, so "Approve" and "approve"
            // become two entries. Events with null or empty activity are skipped, as are cases
            // whose Events is null.
            var activitySet = new HashSet<string>();

            foreach (var c in EventLog.CaseView.Rows)
            {
                var events = c.Events;
                if (events != null)
                {
                    foreach (var eventRow in events)
                    {
                        if (!string.IsNullOrEmpty(eventRow.Activity))
                        {
                            activitySet.Add(eventRow.Activity);
                        }
                    }
                }
            }

            // Sorted once here; both item lists are built from this order, so they show activities
            // alphabetically and in step with each other.
            AllActivities = activitySet.OrderBy(a => a).ToList();

            // Rebuilding these lists discards any earlier selections, which is why existing
            // configuration is applied only after this load.
            ActivitiesToRemove = AllActivities.Select(a => new ActivityCleanupItem { ActivityName = a }).ToList();
            StutterRemovals = AllActivities.Select(a => new ActivityStutterItem { ActivityName = a }).ToList();

            Logger.LogInformation("Loaded Activity Cleanup data: {ActivityCount} activities",
                AllActivities.Count);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading activity cleanup data for dataset: {DatasetId}", DatasetId);
            HasLoadError = true;
            LoadErrorMessage = $"Error loading data: {ex.Message}";
        }
    }

    /// <summary>
    /// Asks the agent for a JSON cleanup proposal and merges it into the three lists. Every exit
    /// path sets AiCallCompleted, and every path without suggestions also sets AiCallFailed with
    /// its message in AiStatusMessage. Only the analysis and status fields are reset at the start;
    /// selection and AI flags on existing list items are left as they are.
    /// </summary>
    private async Task LoadAiSuggestionsAsync()
    {
        // Reset state
        AiStatusMessage = null;
        AiCallFailed = false;
        AiCallCompleted = false;
        AiReasoning = null;
        RemoveAnalysis = null;
        RenameAnalysis = null;
        StutterAnalysis = null;

        if (!IsAgentAvailable)
        {
            Logger.LogDebug("Skipping AI suggestions: Agent not available");
            AiStatusMessage = "AI features are not available. Configure cleanup manually.";
            AiCallCompleted = true;
            return;
        }

        if (!AllActivities.Any())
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

            // No cancellation token is passed, so the call runs until the agent returns.
            var result = await Agent.ExecuteStepAsync(AgentPrompt, CancellationToken.None);

            if (!result.Success)
            {
                Logger.LogWarning("AI suggestion call failed for activity cleanup: {Error} | Technical: {TechnicalDetails}",
                    result.ErrorMessage, result.TechnicalDetails ?? "(none)");
                // Falls back to a generic message when the agent result carries none; a failed
                // result never reaches the JSON parser.
                AiStatusMessage = result.ErrorMessage ?? "AI analysis failed. Please configure cleanup manually.";
                AiCallFailed = true;
                AiCallCompleted = true;
                return;
            }

            // Invalid JSON throws JsonException and lands in the dedicated catch below. Other
            // shape problems, such as a non-boolean success or a list that is not an array, throw
            // InvalidOperationException and land in the general catch, after any items handled
            // earlier were already applied.
            var document = JsonDocument.Parse(result.JsonResponse);
            var root = document.RootElement;

            // Check if AI returned success=false (e.g., no activities matched)
            if (root.TryGetProperty("success", out var successProp) && !successProp.GetBoolean())
            {
                // Reached only on an explicit false; a missing success property counts as success.
                // A JSON null reason makes GetString return null, so the fallback on the next line
                // applies.
                var reason = root.TryGetProperty("reason", out var reasonProp) ? reasonProp.GetString() : "AI could not analyze activities.";
                Logger.LogInformation("AI returned success=false: {Reason}", reason);
                AiStatusMessage = reason ?? "AI analysis completed but found no cleanup recommendations.";
                AiCallFailed = true;
                AiCallCompleted = true;
                return;
            }

            // Extract reasoning
            if (root.TryGetProperty("reasoning", out var reasoning))
            {
                AiReasoning = reasoning.GetString();
            }

            // Apply activities to remove
            if (root.TryGetProperty("removeActivities", out var removeActivities))
            {
                foreach (var item in removeActivities.EnumerateArray())
                {
                    var activityName = item.TryGetProperty("activity", out var a) ? a.GetString() : null;
                    var rationale = item.TryGetProperty("rationale", out var r) ? r.GetString() : null;

                    if (!string.IsNullOrEmpty(activityName))
                    {
                        // AI names are matched case-insensitively, so "send email" from the agent
                        // selects the "Send Email" entry; names with no match among the loaded
                        // activities are ignored.
                        var match = ActivitiesToRemove.FirstOrDefault(a =>
                            string.Equals(a.ActivityName, activityName, StringComparison.OrdinalIgnoreCase));
                        if (match != null)
                        {
                            match.IsAiSuggested = true;
                            match.AiRationale = rationale;
                            match.IsSelected = true;
                        }
                    }
                }
            }

            // Apply activities to rename
            if (root.TryGetProperty("renameActivities", out var renameActivities))
            {
                foreach (var item in renameActivities.EnumerateArray())
                {
                    var from = item.TryGetProperty("from", out var f) ? f.GetString() : null;
                    var to = item.TryGetProperty("to", out var t) ? t.GetString() : null;
                    var rationale = item.TryGetProperty("rationale", out var r) ? r.GetString() : null;

                    // Each valid pair is appended as a new row, with no lookup against existing
                    // rows or loaded activities.
                    if (!string.IsNullOrEmpty(from) && !string.IsNullOrEmpty(to))
                    {
                        // Add new rename entry
                        ActivityRenames.Add(new ActivityRenameItem
                        {
                            FromActivity = from,
                            ToActivity = to,
                            AiRationale = rationale,
                            IsAiSuggested = true
                        });
                    }
                }
            }

            // Apply activities to remove stutters (can be integer or string percentages)
            if (root.TryGetProperty("stutterActivities", out var stutterActivities))
            {
                foreach (var item in stutterActivities.EnumerateArray())
                {
                    var activityName = item.TryGetProperty("activity", out var a) ? a.GetString() : null;

                    // Handle stutterPercent as either integer or string
                    int stutterPercent = 0;
                    // A missing stutterPercent, or a value of another JSON kind, leaves the
                    // percentage at 0.
                    if (item.TryGetProperty("stutterPercent", out var percentProp))
                    {
                        if (percentProp.ValueKind == JsonValueKind.Number)
                        {
                            // A whole number such as 12 is taken as is; 12.7 fails TryGetInt32 and
                            // the cast truncates it to 12.
                            stutterPercent = percentProp.TryGetInt32(out var wholePercent) ? wholePercent : (int)percentProp.GetDouble();
                        }
                        else if (percentProp.ValueKind == JsonValueKind.String)
                        {
                            // Parse string like "12%" or "12"
                            var percentText = percentProp.GetString()?.Replace("%", "").Trim();
                            // "12%" becomes "12" and parses to 12; text such as "abc" fails, and
                            // TryParse leaves 0 in stutterPercent.
                            int.TryParse(percentText, out stutterPercent);
                        }
                    }

                    var rationale = item.TryGetProperty("rationale", out var r) ? r.GetString() : null;

                    if (!string.IsNullOrEmpty(activityName))
                    {
                        var match = StutterRemovals.FirstOrDefault(s =>
                            string.Equals(s.ActivityName, activityName, StringComparison.OrdinalIgnoreCase));
                        if (match != null)
                        {
                            match.IsAiSuggested = true;
                            match.AiRationale = rationale;
                            // The percentage is kept only on the item; SaveAsync builds the
                            // stutter operator without it.
                            match.StutterPercentage = stutterPercent;
                            match.IsSelected = true;
                        }
                    }
                }
            }

            // Extract section analyses
            RemoveAnalysis = ParseSectionAnalysis(root, "removeAnalysis");
            RenameAnalysis = ParseSectionAnalysis(root, "renameAnalysis");
            StutterAnalysis = ParseSectionAnalysis(root, "stutterAnalysis");

            // Pre-populate analysis if AI didn't return it
            EnsureSectionAnalysisExists();

            // Check if we found anything
            var suggestedCount = ActivitiesToRemove.Count(a => a.IsAiSuggested) +
                                 ActivityRenames.Count(r => r.IsAiSuggested) +
                                 StutterRemovals.Count(s => s.IsAiSuggested);

            // Counts AI flags across all three lists, so 2 removals, 1 rename and no stutters give
            // "AI suggested 3 cleanup actions."
            if (suggestedCount > 0)
            {
                AiStatusMessage = $"AI suggested {suggestedCount} cleanup actions.";
                AiCallCompleted = true;
            }
            else
            {
                // A reply with no suggestions is also reported through AiCallFailed, using the
                // agent's reasoning as the message when it gave one.
                AiStatusMessage = AiReasoning ?? "AI analysis completed but found no cleanup needed.";
                AiCallFailed = true;
                AiCallCompleted = true;
            }
        }
        catch (JsonException jsonEx)
        {
            Logger.LogError(jsonEx, "Error parsing AI JSON response for activity cleanup");
            AiStatusMessage = "AI returned an invalid response. Please configure cleanup manually.";
            AiCallFailed = true;
            AiCallCompleted = true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading AI suggestions for activity cleanup");
            AiStatusMessage = $"AI analysis failed: {ex.Message}";
            AiCallFailed = true;
            AiCallCompleted = true;
        }
        finally
        {
            // Always cleared so the spinner stops on every path, including parse failures.
            IsLoadingAiSuggestion = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Restores the step from cleanup blocks already in the "Engine Controlled" notebook, marking
    /// matching entries and recreating rename rows. Any error is logged and swallowed, keeping
    /// whatever was restored before it.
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
            if (notebook == null)
            {
                return;
            }

            var hasConfiguration = false;

            // Load OperatorRemoveActivities
            var removeOp = notebook.Blocks?.FirstOrDefault(b => b.Operator is OperatorRemoveActivities)?.Operator as OperatorRemoveActivities;
            // Only the first remove block is read. Its names are matched case-sensitively, unlike
            // AI names, and names not among the loaded activities are skipped. A non-null list
            // counts as configuration even when it is empty or nothing matched.
            if (removeOp?.RemoveActivities != null)
            {
                foreach (var activityName in removeOp.RemoveActivities)
                {
                    var existing = ActivitiesToRemove.FirstOrDefault(a =>
                        string.Equals(a.ActivityName, activityName, StringComparison.Ordinal));
                    if (existing != null)
                    {
                        existing.IsSelected = true;
                    }
                }
                hasConfiguration = true;
            }

            // Load OperatorRenameActivity blocks
            var renameBlocks = notebook.Blocks?.Where(b => b.Operator is OperatorRenameActivity).ToList();
            // Each rename block becomes one row that is not flagged as AI-suggested, so AI counts
            // and synthesised analyses ignore it.
            if (renameBlocks != null)
            {
                foreach (var block in renameBlocks)
                {
                    if (block.Operator is OperatorRenameActivity renameOp)
                    {
                        ActivityRenames.Add(new ActivityRenameItem
                        {
                            FromActivity = renameOp.ActivityName,
                            ToActivity = renameOp.NewActivityName
                        });
                        hasConfiguration = true;
                    }
                }
            }

            // Load OperatorActivityStutterRemoval blocks
            var stutterBlocks = notebook.Blocks?.Where(b => b.Operator is OperatorActivityStutterRemoval).ToList();
            if (stutterBlocks != null)
            {
                foreach (var block in stutterBlocks)
                {
                    var stutterOp = block.Operator as OperatorActivityStutterRemoval;
                    // A stutter block with a name counts as configuration even when that activity
                    // no longer appears in the loaded log.
                    if (stutterOp != null && !string.IsNullOrEmpty(stutterOp.ActivityName))
                    {
                        var existing = StutterRemovals.FirstOrDefault(s =>
                            string.Equals(s.ActivityName, stutterOp.ActivityName, StringComparison.Ordinal));
                        if (existing != null)
                        {
                            existing.IsSelected = true;
                        }
                        hasConfiguration = true;
                    }
                }
            }

            // Any found block enables the step and marks it configured, which makes
            // AutoConfigureWithAiAsync return the existing summary instead of calling the agent.
            if (hasConfiguration)
            {
                ExistingNotebook = notebook;
                IsNew = false;
                IsEnabled = true;
                IsConfigured = true;

                if (StepInfo != null)
                {
                    StepInfo.IsConfigured = true;
                }

                Logger.LogDebug("Loaded existing Activity Cleanup configuration");
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading existing Activity Cleanup configuration");
        }
    }

    /// <summary>
    /// Every edit helper marks HasChanges and re-renders; none of them saves, so edits reach the
    /// notebook only through SaveAsync.
    /// </summary>
    private void ToggleRemoveActivity(ActivityCleanupItem item)
    {
        item.IsSelected = !item.IsSelected;
        HasChanges = true;
        StateHasChanged();
    }

    private void SelectAllRemove()
    {
        foreach (var item in ActivitiesToRemove)
        {
            item.IsSelected = true;
        }
        HasChanges = true;
        StateHasChanged();
    }

    private void SelectNoneRemove()
    {
        foreach (var item in ActivitiesToRemove)
        {
            item.IsSelected = false;
        }
        HasChanges = true;
        StateHasChanged();
    }

    /// <summary>
    /// Makes selection equal the AI flags: suggested entries are selected and all others are
    /// cleared, including manual picks.
    /// </summary>
    private void SelectSuggestedRemove()
    {
        foreach (var item in ActivitiesToRemove)
        {
            item.IsSelected = item.IsAiSuggested;
        }
        HasChanges = true;
        StateHasChanged();
    }

    /// <summary>
    /// Adds a blank row; saving and HasAnyConfiguration ignore it until both names are filled.
    /// </summary>
    private void AddRenameEntry()
    {
        ActivityRenames.Add(new ActivityRenameItem());
        HasChanges = true;
        StateHasChanged();
    }

    private void RemoveRenameEntry(ActivityRenameItem item)
    {
        ActivityRenames.Remove(item);
        HasChanges = true;
        StateHasChanged();
    }

    private void ToggleStutterActivity(ActivityStutterItem item)
    {
        item.IsSelected = !item.IsSelected;
        HasChanges = true;
        StateHasChanged();
    }

    private void SelectAllStutter()
    {
        foreach (var item in StutterRemovals)
        {
            item.IsSelected = true;
        }
        HasChanges = true;
        StateHasChanged();
    }

    private void SelectNoneStutter()
    {
        foreach (var item in StutterRemovals)
        {
            item.IsSelected = false;
        }
        HasChanges = true;
        StateHasChanged();
    }

    private void SelectSuggestedStutter()
    {
        foreach (var item in StutterRemovals)
        {
            item.IsSelected = item.IsAiSuggested;
        }
        HasChanges = true;
        StateHasChanged();
    }

    /// <summary>
    /// Rebuilds the cleanup blocks from the current selections. An existing notebook has its old
    /// remove, rename and stutter blocks stripped first, so saving twice replaces them rather than
    /// duplicating them. Returns false when disabled or on any error; errors are logged and also
    /// shown to the user.
    /// </summary>
    public async Task<bool> SaveAsync()
    {
        try
        {
            if (!IsEnabled)
            {
                return false;
            }

            // Looked up fresh on each save rather than taken from ExistingNotebook.
            var notebook = Enrichment.FindNotebook("Engine Controlled");
            if (notebook == null)
            {
                // Created only when no notebook of this name exists, and added to the enrichment
                // before any blocks are appended.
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
            else
            {
                ClearActivityCleanupBlocks(notebook);
            }

            // All selected removals go into one block, while renames and stutters get one block
            // each. For example, 2 removals, 1 rename and 3 stutters give 1 + 1 + 3 = 5 blocks,
            // appended in that order after the notebook's other blocks.
            var activitiesToRemove = ActivitiesToRemove
                .Where(a => a.IsSelected)
                .Select(a => a.ActivityName)
                .ToArray();

            // No remove block is written when nothing is selected.
            if (activitiesToRemove.Length > 0)
            {
                var removeOp = new OperatorRemoveActivities
                {
                    RemoveActivities = activitiesToRemove
                };
                notebook.AddLast(new EnrichmentBlock(removeOp)
                {
                    Title = "Remove Activities",
                    DateCreated = DateTime.UtcNow
                });
            }

            foreach (var rename in ActivityRenames.Where(r =>
                !string.IsNullOrEmpty(r.FromActivity) && !string.IsNullOrEmpty(r.ToActivity)))
            {
                var renameOp = new OperatorRenameActivity
                {
                    ActivityName = rename.FromActivity,
                    NewActivityName = rename.ToActivity
                };
                notebook.AddLast(new EnrichmentBlock(renameOp)
                {
                    Title = $"Rename: {rename.FromActivity} -> {rename.ToActivity}",
                    DateCreated = DateTime.UtcNow
                });
            }

            foreach (var stutter in StutterRemovals.Where(s => s.IsSelected))
            {
                // Every stutter block uses MustFollowDirectly = true and a count column named from
                // the activity, so "Approve" gives "~ApproveCount".
                var stutterOp = new OperatorActivityStutterRemoval
                {
                    ActivityName = stutter.ActivityName,
                    MustFollowDirectly = true,
                    CountColumnName = $"~{stutter.ActivityName}Count"
                };
                notebook.AddLast(new EnrichmentBlock(stutterOp)
                {
                    Title = $"Stutter Removal: {stutter.ActivityName}",
                    DateCreated = DateTime.UtcNow
                });
            }

            // Handed to the application state only after all blocks are in place.
            ApplicationState.SaveDatasetNotebook(notebook);

            // Set only after the notebook save returns, so a throw there leaves HasChanges true
            // and IsConfigured unchanged.
            IsConfigured = true;
            HasChanges = false;

            if (StepInfo != null)
            {
                StepInfo.IsConfigured = true;
            }

            // OnSaved fires before the log line; if a handler throws, the catch reports a save
            // error and returns false although the notebook was already passed on.
            await OnSaved.InvokeAsync();

            Logger.LogInformation("Activity Cleanup saved: {RemoveCount} removed, {RenameCount} renamed, {StutterCount} stutters",
                activitiesToRemove.Length, ActivityRenames.Count(r => !string.IsNullOrEmpty(r.FromActivity) && !string.IsNullOrEmpty(r.ToActivity)),
                StutterRemovals.Count(s => s.IsSelected));

            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error saving Activity Cleanup");
            MessageService.ShowError($"Error saving: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Removes every block whose operator is one of the three cleanup kinds, wherever it sits;
    /// other blocks are untouched. Matches are copied to a list first, so the block collection is
    /// not modified while it is enumerated.
    /// </summary>
    private void ClearActivityCleanupBlocks(ValdetorEnrichmentNotebook notebook)
    {
        if (notebook.Blocks == null) return;

        var blocksToRemove = notebook.Blocks
            .Where(b => b.Operator is OperatorRemoveActivities
                     || b.Operator is OperatorRenameActivity
                     || b.Operator is OperatorActivityStutterRemoval)
            .ToList();

        foreach (var block in blocksToRemove)
        {
            notebook.Remove(block);
        }
    }

    /// <summary>
    /// Parse a section analysis from the AI JSON response
    /// </summary>
    private static SectionAnalysis ParseSectionAnalysis(JsonElement root, string propertyName)
    {
        // Returns null when the section is absent, which lets EnsureSectionAnalysisExists fill it
        // in. A present but non-boolean "found" makes GetBoolean throw, and the caller's general
        // catch turns that into a failed AI call.
        if (!root.TryGetProperty(propertyName, out var analysis))
        {
            return null;
        }

        var result = new SectionAnalysis();

        if (analysis.TryGetProperty("found", out var found))
        {
            result.Found = found.GetBoolean();
        }

        if (analysis.TryGetProperty("count", out var count))
        {
            // A count that is not a 32-bit integer, such as 2.5, becomes 0.
            result.Count = count.TryGetInt32(out var countValue) ? countValue : 0;
        }

        if (analysis.TryGetProperty("summary", out var summary))
        {
            result.Summary = summary.GetString();
        }

        if (analysis.TryGetProperty("methodology", out var methodology))
        {
            result.Methodology = methodology.GetString();
        }

        return result;
    }

    /// <summary>
    /// Ensure section analysis exists - pre-populate if AI didn't return it
    /// </summary>
    private void EnsureSectionAnalysisExists()
    {
        // Counts only AI-flagged items, so manual selections never show in the synthesised
        // summaries.
        var removeCount = ActivitiesToRemove.Count(a => a.IsAiSuggested);
        var renameCount = ActivityRenames.Count(r => r.IsAiSuggested);
        var stutterCount = StutterRemovals.Count(s => s.IsAiSuggested);

        // Pre-populate remove section analysis if AI didn't return it
        if (RemoveAnalysis == null)
        {
            // Fills only sections the reply left out. For example, removeCount 1 gives "Found 1
            // noise activity for removal" and 3 gives "Found 3 noise activities for removal".
            RemoveAnalysis = new SectionAnalysis
            {
                Found = removeCount > 0,
                Count = removeCount,
                Summary = removeCount > 0
                    ? $"Found {removeCount} noise {(removeCount == 1 ? "activity" : "activities")} for removal"
                    : "No noise activities detected - all activities appear to be legitimate process steps",
                Methodology = $"Analyzed {AllActivities.Count} activities by name patterns (Send, Log, Notification, System, Auto) and frequency distribution."
            };
        }

        // Pre-populate rename section analysis if AI didn't return it
        if (RenameAnalysis == null)
        {
            RenameAnalysis = new SectionAnalysis
            {
                Found = renameCount > 0,
                Count = renameCount,
                Summary = renameCount > 0
                    ? $"Found {renameCount} {(renameCount == 1 ? "activity" : "activities")} to rename for consistency"
                    : "Activity naming is consistent - no renames needed",
                Methodology = $"Compared all {AllActivities.Count} activity names for case variations, typos, and similar names representing the same action."
            };
        }

        // Pre-populate stutter section analysis if AI didn't return it
        if (StutterAnalysis == null)
        {
            StutterAnalysis = new SectionAnalysis
            {
                Found = stutterCount > 0,
                Count = stutterCount,
                Summary = stutterCount > 0
                    ? $"Found {stutterCount} {(stutterCount == 1 ? "activity" : "activities")} with consecutive duplicate patterns"
                    : "No consecutive duplicate patterns detected",
                Methodology = "Analyzed sample cases for activities appearing 2+ times consecutively. This pattern often indicates system logging duplicates."
            };
        }
    }

    /// <summary>
    /// Runs the step without user input. It reports NotSupported without an agent, and returns a
    /// summary of the current selections when the step is already configured. Otherwise it loads
    /// data if needed, then always calls LoadAiSuggestionsAsync, even when AiCallCompleted is set,
    /// and then enables and saves. The returned summary comes from the selection state after
    /// saving, not from SaveAsync's return value.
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

        // For already-configured steps: quick return
        if (IsConfigured)
        {
            // For example, 3 selected removals and 1 complete rename give "3 removed, 1 renamed";
            // with nothing selected the summary is "Already configured".
            var existingRemove = ActivitiesToRemove.Count(a => a.IsSelected);
            var existingRename = ActivityRenames.Count(r => !string.IsNullOrEmpty(r.FromActivity) && !string.IsNullOrEmpty(r.ToActivity));
            var existingStutter = StutterRemovals.Count(s => s.IsSelected);

            var parts = new List<string>();
            if (existingRemove > 0) parts.Add($"{existingRemove} removed");
            if (existingRename > 0) parts.Add($"{existingRename} renamed");
            if (existingStutter > 0) parts.Add($"{existingStutter} stutter");

            var existingSummary = parts.Count > 0
                ? string.Join(", ", parts)
                : "Already configured";

            return new AutoConfigureResult
            {
                Success = true,
                Summary = existingSummary,
                Reasoning = "This step was previously configured."
            };
        }

        // Ensure data is loaded
        if (!AllActivities.Any() && EventLog == null)
        {
            // Runs only when the activity list is empty and no event log is held, so a log that
            // loaded with no activities is not read again.
            await LoadDataAsync();
        }

        // Load AI suggestions
        await LoadAiSuggestionsAsync();

        // Enable and save
        IsEnabled = true;
        HasChanges = true;
        // Saves even when the AI call failed or found nothing; an empty selection then leaves the
        // notebook with no cleanup blocks.
        await SaveAsync();

        // Count what was configured
        var removeCount = ActivitiesToRemove.Count(a => a.IsSelected);
        var renameCount = ActivityRenames.Count(r => !string.IsNullOrEmpty(r.FromActivity) && !string.IsNullOrEmpty(r.ToActivity));
        var stutterCount = StutterRemovals.Count(s => s.IsSelected);

        // For example, 2 removals and 1 stutter give "Removed 2 activities, Stutter removal for 1
        // activities"; nothing selected gives "No cleanup needed".
        var configParts = new List<string>();
        if (removeCount > 0) configParts.Add($"Removed {removeCount} activities");
        if (renameCount > 0) configParts.Add($"Renamed {renameCount} activities");
        if (stutterCount > 0) configParts.Add($"Stutter removal for {stutterCount} activities");

        var summary = configParts.Count > 0
            ? string.Join(", ", configParts)
            : "No cleanup needed";

        return new AutoConfigureResult
        {
            Success = true,
            Summary = summary,
            Reasoning = AiReasoning
        };
    }

    /// <summary>
    /// Selection state for one distinct activity, created by LoadDataAsync.
    /// </summary>
    private class ActivityCleanupItem
    {
        public required string ActivityName { get; set; }
        public bool IsSelected { get; set; } = false;
        public string AiRationale { get; set; }
        public bool IsAiSuggested { get; set; } = false;
    }

    /// <summary>
    /// Rename row whose names are free text and need not match any loaded activity.
    /// </summary>
    private class ActivityRenameItem
    {
        public string FromActivity { get; set; }
        public string ToActivity { get; set; }
        public string AiRationale { get; set; }
        public bool IsAiSuggested { get; set; } = false;
    }

    /// <summary>
    /// Stutter choice for one distinct activity; StutterPercentage is set only from AI replies.
    /// </summary>
    private class ActivityStutterItem
    {
        public required string ActivityName { get; set; }
        public bool IsSelected { get; set; } = false;
        public string AiRationale { get; set; }
        public int StutterPercentage { get; set; }
        public bool IsAiSuggested { get; set; } = false;
    }

    /// <summary>
    /// Summary of one cleanup section, either parsed from the AI reply or synthesised locally.
    /// </summary>
    private class SectionAnalysis
    {
        public bool Found { get; set; }
        public int Count { get; set; }
        public string Summary { get; set; }
        public string Methodology { get; set; }
    }
}
