using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.ComponentBus;
using valdetor.Engine.Discovery;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using ProcessModel = valdetor.Engine.Discovery.Common.ProcessModel;

namespace valdetor.BlockViews.VariantClassification;

public partial class VariantClassificationPanel : ComponentBase
{
    [Parameter]
    public SuperCaseView CaseView { get; set; } = null!;

    [Parameter]
    public OperatorVariantClassification? InitialOperator { get; set; }

    /// <summary>
    /// Callback invoked when the classification state changes (variants selected/deselected, model built).
    /// This allows parent components to update their preview state.
    /// </summary>
    [Parameter]
    public EventCallback OnStateChanged { get; set; }

    [Parameter]
    public Guid? TenantId { get; set; }

    [Inject]
    public required ILogger<VariantClassificationPanel> Logger { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public ISessionBus? SessionBus { get; set; }

    [Inject]
    public required IJSRuntime JSRuntime { get; set; }

    /// <summary>
    /// Optional: when provided, used to check availability and initialize AI note generation.
    /// Returns (ILLMService, ModelId) tuple. When not provided, AI generation is not available.
    /// </summary>
    [Parameter]
    public Func<Task<(ILLMService service, string modelId)>>? GetLlmServiceAsync { get; set; }

    private ILLMService? _llmService;
    private string? _llmModelId;
    private bool _aiInitFailed;

    /// <summary>
    /// Indicates whether AI-powered note generation is available.
    /// Both the initializer delegate must be provided and initialization must not have failed.
    /// </summary>
    private bool IsAiAvailable => GetLlmServiceAsync != null && !_aiInitFailed;

    /// <summary>
    /// Show action buttons (Build Model, Run Conformance) in the component.
    /// Set to false when the parent provides its own buttons to avoid duplication.
    /// </summary>
    [Parameter]
    public bool ShowActionButtons { get; set; } = true;

    /// <summary>
    /// Set only after a successful run, so a failed Initialize is retried on the next parameter
    /// set. OnParametersSetAsync starts Initialize only while this is false.
    /// </summary>
    private bool Initialized { get; set; }
    private bool PreparingVariants { get; set; }
    private bool ShowActivityNames { get; set; } = true;
    private string ActiveTab { get; set; } = "variants"; // variants | model

    // Variant data
    private VariantInfo[] AllVariants { get; set; } = Array.Empty<VariantInfo>();
    /// <summary>
    /// Rebuilt in full from AllVariants by UpdateDisplayVariants. Items are replaced, so a
    /// reference held across that call points at a stale item.
    /// </summary>
    private List<VariantDisplayItem> DisplayVariants { get; set; } = new();
    /// <summary>
    /// The subset of DisplayVariants that the markup renders. Every change to selections, results,
    /// rules or filters must be followed by UpdateFilteredList, or the list shows old items.
    /// </summary>
    private List<VariantDisplayItem> FilteredVariantsList { get; set; } = new();

    // User selections keyed by variant string
    private Dictionary<string, VariantUserSelection> UserSelections { get; set; } = new();

    // Filter states - all visible by default
    private bool ShowInModel { get; set; } = true;
    private bool ShowFits { get; set; } = true;
    private bool ShowFails { get; set; } = true;
    private bool ShowUnclassified { get; set; } = true;
    private bool ShowConflicts { get; set; } = true;

    // Activity colors for display
    private Dictionary<string, System.Drawing.Color> ActivityColors { get; set; } = new();

    // Variant lookup from activity sequence to full string
    private Dictionary<string, string> VariantFullStringLookup { get; set; } = new();

    // Computed counts
    private int InModelCount => DisplayVariants.Count(v => v.IsInModel);
    /// <summary>
    /// Variants in the model are counted under In Model, not under Fits, so the two counts never
    /// overlap.
    /// </summary>
    private int FitsCount => DisplayVariants.Count(v => v.ConformanceResult == VariantConformanceResult.Fits && !v.IsInModel);
    /// <summary>
    /// Conflicts are counted with the failures, so ConflictCount is a subset of FailsCount.
    /// </summary>
    private int FailsCount => DisplayVariants.Count(v => v.ConformanceResult == VariantConformanceResult.Fails || v.HasConflict);
    private int UnclassifiedCount => DisplayVariants.Count(v => v.IsUnclassified);
    private int ConflictCount => DisplayVariants.Count(v => v.HasConflict);

    /// <summary>
    /// Case counts sum VariantInfo.Count for the same predicates as the variant counts above. For
    /// example, two in-model variants with 120 and 30 cases show [150].
    /// </summary>
    private int InModelCaseCount => DisplayVariants.Where(v => v.IsInModel).Sum(v => v.Variant.Count);
    private int FitsCaseCount => DisplayVariants.Where(v => v.ConformanceResult == VariantConformanceResult.Fits && !v.IsInModel).Sum(v => v.Variant.Count);
    private int FailsCaseCount => DisplayVariants.Where(v => v.ConformanceResult == VariantConformanceResult.Fails || v.HasConflict).Sum(v => v.Variant.Count);
    private int UnclassifiedCaseCount => DisplayVariants.Where(v => v.IsUnclassified).Sum(v => v.Variant.Count);

    // Selected good variants (all MarkedGood regardless of conformance)
    private HashSet<string> SelectedGoodVariants =>
        UserSelections.Where(kvp => kvp.Value == VariantUserSelection.MarkedGood).Select(kvp => kvp.Key).ToHashSet();

    // Model building state
    private bool ClassificationRunning { get; set; }
    private ProcessModel? CurrentModel { get; set; }
    private bool ModelBuilt => CurrentModel != null;

    // Conformance check result
    private VariantClassificationResult? ClassificationResult { get; set; }

    // View mode for model
    private ProcessModelViewMode ViewMode { get; set; } = ProcessModelViewMode.Bpmn;

    // Fitness threshold
    private double FitnessThreshold { get; set; } = 0.95;

    // Service
    private VariantClassificationService ClassificationService { get; } = new();

    // Activity rules
    private HashSet<string> RequiredActivities { get; set; } = new();
    private HashSet<string> ForbiddenActivities { get; set; } = new();
    private bool ActivityRulesExpanded { get; set; }

    /// <summary>
    /// Blazor calls this on every parameter update. The Initialized guard keeps the expensive
    /// variant scan to one successful run.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (CaseView != null && !Initialized)
        {
            await Initialize();
        }
    }

    private async Task Initialize()
    {
        try
        {
            // Renders the loading message before the background scan starts.
            PreparingVariants = true;
            await InvokeAsync(StateHasChanged);

            // Captured in a local so the Task.Run closure reads one fixed value, even if the
            // parameter changes while the scan runs.
            var caseView = CaseView;

            // Expensive: computes all variants
            AllVariants = await Task.Run(() => ClassificationService.GetAllVariants(caseView));

            // Load colors
            SetActivityColors();

            // Build variant full string lookup for notes display
            BuildVariantLookup();

            // Load saved settings
            if (InitialOperator != null)
            {
                // Must run after AllVariants and the lookups exist, because RestoreModel runs a
                // conformance check against CaseView. It must also run before
                // UpdateDisplayVariants, so the restored selections and results are applied.
                LoadSettingsFromOperator(InitialOperator);
            }

            // Build display list
            UpdateDisplayVariants();
            // Notes are restored onto DisplayVariants, so only now that the display list is
            // built; UpdateDisplayVariants carries over only notes already present on items.
            if (InitialOperator != null)
            {
                RestoreVariantNotes(InitialOperator);
            }
            UpdateFilteredList();

            PreparingVariants = false;
            Initialized = true;
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error initializing VariantClassificationPanel");
            MessageService.ShowError("Error initializing: " + ex.Message);
            // Initialized stays false, so the loading view remains and the next parameter set
            // tries again.
            PreparingVariants = false;
        }
    }

    /// <summary>
    /// Get the configured operator with all current settings
    /// </summary>
    public OperatorVariantClassification? GetConfiguredOperator()
    {
        // Returns null unless a conformance run succeeded. GetCurrentState is the variant that
        // also works without results.
        if (ClassificationResult == null || !ClassificationResult.IsSuccess)
            return null;

        // A conflicting variant is counted only as bad. Here IsGood excludes conflicts, and IsBad
        // includes them.
        var goodVariants = DisplayVariants
            .Where(v => v.IsGood && !v.HasConflict)
            .Select(v => v.Variant.Variant ?? "")
            .ToArray();

        var badVariants = DisplayVariants
            .Where(v => v.IsBad || v.HasConflict)
            .Select(v => v.Variant.Variant ?? "")
            .ToArray();

        // Persist user selections for restoring state
        var overriddenGood = UserSelections
            .Where(kvp => kvp.Value == VariantUserSelection.MarkedGood)
            .Select(kvp => kvp.Key)
            .ToArray();

        // Persist filter states
        var filterStatesDict = new Dictionary<string, bool>
        {
            [nameof(ShowInModel)] = ShowInModel,
            [nameof(ShowFits)] = ShowFits,
            [nameof(ShowFails)] = ShowFails,
            [nameof(ShowUnclassified)] = ShowUnclassified,
            [nameof(ShowConflicts)] = ShowConflicts,
        };

        // Selections are stored twice: as OverriddenGoodVariants, which RestoreModel rebuilds
        // from, and as the full JSON map, which RestoreUserSelections reads.
        return new OperatorVariantClassification
        {
            GoodVariants = goodVariants,
            BadVariants = badVariants,
            OverriddenGoodVariants = overriddenGood,
            FitnessThreshold = FitnessThreshold,
            ModelTransitions = CurrentModel?.Transitions ?? new HashSet<string>(),
            BpmnXml = GetBpmnXml(),
            ModelSource = ModelBuilt ? ModelSourceEnum.BuiltFromVariants : ModelSourceEnum.None,
            UserVariantSelectionsJson = JsonSerializer.Serialize(
                UserSelections.ToDictionary(kvp => kvp.Key, kvp => (int)kvp.Value)),
            ViewMode = ViewMode.ToString(),
            ActiveTab = ActiveTab,
            FilterStatesJson = JsonSerializer.Serialize(filterStatesDict),
            VariantNotesJson = DisplayVariants.Where(v => !string.IsNullOrEmpty(v.Note))
                .ToDictionary(v => v.Variant.Variant ?? "", v => v.Note!) is { Count: > 0 } notes
                ? JsonSerializer.Serialize(notes)
                : null,
            RequiredActivitiesJson = RequiredActivities.Count > 0
                ? JsonSerializer.Serialize(RequiredActivities)
                : null,
            ForbiddenActivitiesJson = ForbiddenActivities.Count > 0
                ? JsonSerializer.Serialize(ForbiddenActivities)
                : null,
        };
    }

    /// <summary>
    /// Check if we have valid results to preview
    /// </summary>
    public bool HasValidResults => ClassificationResult is { IsSuccess: true };

    /// <summary>
    /// Check if user has made any selections or changes that preview should reflect
    /// </summary>
    public bool HasAnyUserState =>
        UserSelections.Count > 0 ||
        DisplayVariants.Any(v => !string.IsNullOrEmpty(v.Note)) ||
        RequiredActivities.Count > 0 ||
        ForbiddenActivities.Count > 0;

    /// <summary>
    /// Get the current state for preview, even if model hasn't been built yet.
    /// Returns a temporary configured operator showing user selections, or null if nothing to show.
    /// </summary>
    public OperatorVariantClassification? GetCurrentState()
    {
        // Show preview if user has made any selections OR there are valid conformance results
        if (!HasAnyUserState && !HasValidResults)
            return null;

        // Unlike GetConfiguredOperator, this sends null instead of an empty array when nothing is
        // marked good.
        var overriddenGood = UserSelections
            .Where(kvp => kvp.Value == VariantUserSelection.MarkedGood)
            .Select(kvp => kvp.Key)
            .ToArray();

        // Persist filter states
        var filterStatesDict = new Dictionary<string, bool>
        {
            [nameof(ShowInModel)] = ShowInModel,
            [nameof(ShowFits)] = ShowFits,
            [nameof(ShowFails)] = ShowFails,
            [nameof(ShowUnclassified)] = ShowUnclassified,
            [nameof(ShowConflicts)] = ShowConflicts,
        };

        // Good and bad lists stay null until a successful conformance run, so a preview cannot
        // show classifications that were never computed.
        var goodVariants = ClassificationResult is { IsSuccess: true }
            ? DisplayVariants
                .Where(v => v.IsGood && !v.HasConflict)
                .Select(v => v.Variant.Variant ?? "")
                .ToArray()
            : null;

        var badVariants = ClassificationResult is { IsSuccess: true }
            ? DisplayVariants
                .Where(v => v.IsBad || v.HasConflict)
                .Select(v => v.Variant.Variant ?? "")
                .ToArray()
            : null;

        return new OperatorVariantClassification
        {
            GoodVariants = goodVariants,
            BadVariants = badVariants,
            OverriddenGoodVariants = overriddenGood.Length > 0 ? overriddenGood : null,
            FitnessThreshold = FitnessThreshold,
            ModelTransitions = CurrentModel?.Transitions ?? new HashSet<string>(),
            BpmnXml = GetBpmnXml(),
            ModelSource = ModelBuilt ? ModelSourceEnum.BuiltFromVariants : ModelSourceEnum.None,
            UserVariantSelectionsJson = JsonSerializer.Serialize(
                UserSelections.ToDictionary(kvp => kvp.Key, kvp => (int)kvp.Value)),
            ViewMode = ViewMode.ToString(),
            ActiveTab = ActiveTab,
            FilterStatesJson = JsonSerializer.Serialize(filterStatesDict),
            VariantNotesJson = DisplayVariants.Where(v => !string.IsNullOrEmpty(v.Note))
                .ToDictionary(v => v.Variant.Variant ?? "", v => v.Note!) is { Count: > 0 } notes
                ? JsonSerializer.Serialize(notes)
                : null,
            RequiredActivitiesJson = RequiredActivities.Count > 0
                ? JsonSerializer.Serialize(RequiredActivities)
                : null,
            ForbiddenActivitiesJson = ForbiddenActivities.Count > 0
                ? JsonSerializer.Serialize(ForbiddenActivities)
                : null,
        };
    }

    /// <summary>
    /// Number of variants marked as good
    /// </summary>
    public int SelectedGoodVariantsCount => SelectedGoodVariants.Count;

    /// <summary>
    /// Check if model has been built
    /// </summary>
    public bool IsModelBuilt => ModelBuilt;

    /// <summary>
    /// Check if work is in progress
    /// </summary>
    public bool IsClassificationRunning => ClassificationRunning;

    /// <summary>
    /// Get BPMN XML from current model
    /// </summary>
    public string? GetBpmnXml()
    {
        // The stored XML wins. Otherwise XML is generated on each call from transitions, and null
        // is returned when the model has no transitions.
        if (CurrentModel == null) return null;

        // If BPMN XML was already generated, return it
        if (!string.IsNullOrEmpty(CurrentModel.BpmnXml))
            return CurrentModel.BpmnXml;

        // Otherwise, generate BPMN XML from transitions
        if (CurrentModel.Transitions != null && CurrentModel.Transitions.Count > 0)
        {
            return valdetor.Engine.Discovery.Bpmn.BpmnModelGenerator.GenerateBpmnXml(
                CurrentModel.Transitions,
                "Discovered Model",
                valdetor.Engine.Discovery.Bpmn.BPMNDiagramOrientation.LeftToRight);
        }

        return null;
    }

    /// <summary>
    /// Get transitions from current model
    /// </summary>
    public HashSet<string>? GetModelTransitions() => CurrentModel?.Transitions;

    /// <summary>
    /// RestoreUserSelections must come first, because RestoreModelFromTransitions counts the
    /// MarkedGood entries for VariantCount. FitnessThreshold must be set before RestoreModel, which
    /// checks conformance against it.
    /// </summary>
    private void LoadSettingsFromOperator(OperatorVariantClassification ops)
    {
        // 1. Restore user variant selections (new JSON format with backward compat fallback)
        RestoreUserSelections(ops);

        // 2. Restore fitness threshold
        FitnessThreshold = ops.FitnessThreshold;

        // 3. Restore filter states
        RestoreFilterStates(ops);

        // 4. Restore view mode and active tab
        RestoreViewSettings(ops);

        // 5. Restore or rebuild model
        RestoreModel(ops);

        // 6. Restore activity rules (the variant notes are restored once the display list
        // exists, after UpdateDisplayVariants)
        RestoreActivityRules(ops);
    }

    /// <summary>
    /// A missing or unreadable JSON map falls back to the OverriddenGoodVariants list, which
    /// restores only MarkedGood entries.
    /// </summary>
    private void RestoreUserSelections(OperatorVariantClassification ops)
    {
        if (!string.IsNullOrEmpty(ops.UserVariantSelectionsJson))
        {
            try
            {
                var selections = JsonSerializer.Deserialize<Dictionary<string, int>>(ops.UserVariantSelectionsJson);
                if (selections != null)
                {
                    UserSelections.Clear();
                    foreach (var kvp in selections)
                    {
                        // Integer values are cast to the enum without a range check, matching the
                        // (int) cast used when saving.
                        UserSelections[kvp.Key] = (VariantUserSelection)kvp.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to deserialize user variant selections JSON, migrating from legacy OverriddenGoodVariants format");
                LoadLegacyUserSelections(ops);
            }
        }
        else
        {
            LoadLegacyUserSelections(ops);
        }
    }

    private void LoadLegacyUserSelections(OperatorVariantClassification ops)
    {
        if (ops.OverriddenGoodVariants != null)
        {
            foreach (var variant in ops.OverriddenGoodVariants)
            {
                UserSelections[variant] = VariantUserSelection.MarkedGood;
            }
        }
    }

    /// <summary>
    /// Keys are the property names written by nameof when saving. A missing key keeps the current
    /// default of true.
    /// </summary>
    private void RestoreFilterStates(OperatorVariantClassification ops)
    {
        if (string.IsNullOrEmpty(ops.FilterStatesJson))
        {
            return;
        }

        try
        {
            var filterStates = JsonSerializer.Deserialize<Dictionary<string, bool>>(ops.FilterStatesJson);
            if (filterStates != null)
            {
                if (filterStates.TryGetValue(nameof(ShowInModel), out var showInModel)) ShowInModel = showInModel;
                if (filterStates.TryGetValue(nameof(ShowFits), out var showFits)) ShowFits = showFits;
                if (filterStates.TryGetValue(nameof(ShowFails), out var showFails)) ShowFails = showFails;
                if (filterStates.TryGetValue(nameof(ShowUnclassified), out var showUnclassified)) ShowUnclassified = showUnclassified;
                if (filterStates.TryGetValue(nameof(ShowConflicts), out var showConflicts)) ShowConflicts = showConflicts;
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to deserialize filter states JSON");
        }
    }

    private void RestoreViewSettings(OperatorVariantClassification ops)
    {
        // Unknown or empty values leave the default view mode in place.
        if (!string.IsNullOrEmpty(ops.ViewMode) && Enum.TryParse<ProcessModelViewMode>(ops.ViewMode, out var viewMode))
        {
            ViewMode = viewMode;
        }

        if (!string.IsNullOrEmpty(ops.ActiveTab))
        {
            ActiveTab = ops.ActiveTab;
        }
    }

    private void RestoreVariantNotes(OperatorVariantClassification ops)
    {
        // 6. Restore variant notes
        if (string.IsNullOrEmpty(ops.VariantNotesJson))
        {
            return;
        }

        try
        {
            var notes = JsonSerializer.Deserialize<Dictionary<string, string>>(ops.VariantNotesJson);
            if (notes == null)
            {
                return;
            }

            // Only variants present in DisplayVariants receive notes. Notes keyed by a variant
            // that no longer exists are dropped.
            foreach (var item in DisplayVariants)
            {
                var key = item.Variant.Variant ?? "";
                if (notes.TryGetValue(key, out var note))
                {
                    item.Note = note;
                    // The note opens only for variants marked bad that have text. Other notes stay
                    // collapsed.
                    item.IsNoteExpanded = item.UserSelection == VariantUserSelection.MarkedBad && !string.IsNullOrEmpty(note);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to deserialize variant notes JSON");
        }
    }

    private void RestoreActivityRules(OperatorVariantClassification ops)
    {
        // 7. Restore activity rules
        RequiredActivities.Clear();
        ForbiddenActivities.Clear();

        if (!string.IsNullOrEmpty(ops.RequiredActivitiesJson))
        {
            try
            {
                var activities = JsonSerializer.Deserialize<HashSet<string>>(ops.RequiredActivitiesJson);
                if (activities != null)
                {
                    RequiredActivities = activities;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to deserialize required activities JSON");
            }
        }

        if (!string.IsNullOrEmpty(ops.ForbiddenActivitiesJson))
        {
            try
            {
                var activities = JsonSerializer.Deserialize<HashSet<string>>(ops.ForbiddenActivitiesJson);
                if (activities != null)
                {
                    ForbiddenActivities = activities;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to deserialize forbidden activities JSON");
            }
        }

        // Auto-expand if user previously defined rules
        if (RequiredActivities.Count > 0 || ForbiddenActivities.Count > 0)
        {
            ActivityRulesExpanded = true;
        }
    }

    /// <summary>
    /// When good variants were saved, the model is rebuilt from them. Saved transitions are used
    /// only when no good variants were saved.
    /// </summary>
    private void RestoreModel(OperatorVariantClassification ops)
    {
        // If user variant selections exist, rebuild the model from them to ensure
        // it's in sync with the selected variants
        if (CaseView != null && ops.OverriddenGoodVariants is { Length: > 0 })
        {
            RebuildModelFromVariants(ops);
        }
        // Restore model if transitions are available but no user selections to rebuild from
        else if (ops.ModelTransitions is { Count: > 0 })
        {
            RestoreModelFromTransitions(ops);
        }
    }

    private void RestoreModelFromTransitions(OperatorVariantClassification ops)
    {
        // Only transitions are restored here. No BpmnXml or ProcessTree is rebuilt, so GetBpmnXml
        // generates XML from the transitions. The model tab then shows the "not generated"
        // message.
        CurrentModel = new ProcessModel
        {
            Transitions = ops.ModelTransitions,
            VariantCount = UserSelections.Count(kvp => kvp.Value == VariantUserSelection.MarkedGood),
            Activities = ExtractActivitiesFromTransitions(ops.ModelTransitions)
        };

        // Recheck conformance with restored model
        if (CaseView != null)
        {
            ClassificationResult = ClassificationService.CheckConformance(CaseView, CurrentModel, FitnessThreshold);
        }
    }

    private void RebuildModelFromVariants(OperatorVariantClassification ops)
    {
        if (CaseView == null || ops.OverriddenGoodVariants == null) return;

        CurrentModel = ClassificationService.BuildModel(CaseView, ops.OverriddenGoodVariants);

        // Recheck conformance
        ClassificationResult = ClassificationService.CheckConformance(CaseView, CurrentModel, FitnessThreshold);
    }

    /// <summary>
    /// Transitions are encoded as "from|to", with ~Start and ~End as markers. For example,
    /// "~Start|A" and "A|B" yield [A, B]. Entries that do not split into exactly two parts are
    /// skipped.
    /// </summary>
    private List<string> ExtractActivitiesFromTransitions(HashSet<string> transitions)
    {
        var activities = new HashSet<string>();
        foreach (var trans in transitions)
        {
            var parts = trans.Split('|');
            if (parts.Length == 2)
            {
                if (parts[0] != "~Start") activities.Add(parts[0]);
                if (parts[1] != "~End") activities.Add(parts[1]);
            }
        }
        return activities.OrderBy(a => a).ToList();
    }

    /// <summary>
    /// Flattened view of a display item, returned by GetDisplayVariants.
    /// </summary>
    public class VariantDisplayInfo
    {
        public required VariantInfo Variant { get; set; }
        public int CaseCount { get; set; }
        public bool IsSelected { get; set; }
        public bool IsMarkedBad { get; set; }
        public double? FitnessScore { get; set; }
        public bool? IsConforming { get; set; }
    }
}
