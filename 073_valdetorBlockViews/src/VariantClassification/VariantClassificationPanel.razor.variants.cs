/*
 * Keeps the variant list, the user's good/bad marks, the activity rules, the built model and its
 * conformance result in step, and exposes the actions that change them. Each action first changes
 * a source (UserSelections, RequiredActivities, ForbiddenActivities, CurrentModel,
 * ClassificationResult or FitnessThreshold), then calls UpdateDisplayVariants to recreate
 * DisplayVariants from AllVariants, then UpdateFilteredList to derive FilteredVariantsList from
 * the filter flags. That order matters because the filtered list holds the display items
 * themselves, so it goes stale whenever the display list is rebuilt. Most actions end with
 * NotifyStateChanged so a parent can refresh its preview. Model building and conformance checks
 * run on the thread pool and hand list updates back to the component's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Engine.Discovery;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Model.Super;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Events;
using Color = System.Drawing.Color;

namespace valdetor.BlockViews.VariantClassification;

public partial class VariantClassificationPanel
{
    // Computed properties for UI use

    /// <summary>
    /// Current fitness threshold for conformance checking.
    /// </summary>
    public double CurrentFitnessThreshold => FitnessThreshold;

    /// <summary>
    /// Get display variants for UI binding (backward compatibility).
    /// </summary>
    public List<VariantDisplayInfo> GetDisplayVariants()
    {
        // IsConforming is true only for Fits, so Conflict, Fails and NotChecked all map to false;
        // CaseCount falls back to 0 when the variant is null.
        return DisplayVariants.Select(dv => new VariantDisplayInfo
        {
            Variant = dv.Variant,
            CaseCount = dv.Variant?.Count ?? 0,
            IsSelected = dv.IsInModel,
            IsMarkedBad = dv.IsBad,
            FitnessScore = dv.FitnessScore,
            IsConforming = dv.ConformanceResult == VariantConformanceResult.Fits
        }).ToList();
    }

    /// <summary>
    /// Select a variant to include in the model.
    /// </summary>
    public void SelectVariant(int variantIndex)
    {
        // The index refers to DisplayVariants, which follows AllVariants order and includes rows
        // hidden by filters. An out-of-range index is ignored without error.
        if (variantIndex < 0 || variantIndex >= DisplayVariants.Count) return;

        var displayItem = DisplayVariants[variantIndex];
        var variantKey = displayItem.Variant?.Variant;
        if (variantKey == null) return;

        // Unlike SetVariantSelection, this leaves CurrentModel and ClassificationResult in place
        // and sends no notification. The rebuild re-applies any existing result to the new mark.
        UserSelections[variantKey] = VariantUserSelection.MarkedGood;
        UpdateDisplayVariants();
        UpdateFilteredList();
    }

    /// <summary>
    /// Deselect a variant (remove from model).
    /// </summary>
    public void DeselectVariant(int variantIndex)
    {
        if (variantIndex < 0 || variantIndex >= DisplayVariants.Count) return;

        var displayItem = DisplayVariants[variantIndex];
        var variantKey = displayItem.Variant?.Variant;
        if (variantKey == null) return;

        // Removing the entry returns the variant to VariantUserSelection.None on the next rebuild.
        UserSelections.Remove(variantKey);
        UpdateDisplayVariants();
        UpdateFilteredList();
    }

    /// <summary>
    /// Mark a variant as bad (known anomaly).
    /// </summary>
    public void MarkVariantBad(int variantIndex)
    {
        if (variantIndex < 0 || variantIndex >= DisplayVariants.Count) return;

        var displayItem = DisplayVariants[variantIndex];
        var variantKey = displayItem.Variant?.Variant;
        if (variantKey == null) return;

        UserSelections[variantKey] = VariantUserSelection.MarkedBad;
        UpdateDisplayVariants();
        UpdateFilteredList();
    }

    /// <summary>
    /// Clear all user selections.
    /// </summary>
    public void ClearSelections()
    {
        UserSelections.Clear();
        UpdateDisplayVariants();
        UpdateFilteredList();
    }

    /// <summary>
    /// Build model and check conformance in one operation (long-running, suitable for background task).
    /// </summary>
    public async Task BuildAndCheckConformanceAsync()
    {
        // No catch here: an exception from building or checking reaches the caller, after the
        // finally block has reset the flag and notified the parent.
        ClassificationRunning = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // Build model (expensive)
            await Task.Run(() => BuildModelInternal());

            // Check conformance if model was built (expensive)
            if (CurrentModel != null && !string.IsNullOrEmpty(CurrentModel.BpmnXml))
            {
                // Renders once between the two steps so the new model shows while conformance is
                // still running.
                await InvokeAsync(StateHasChanged);
                await Task.Run(() => RunConformanceInternal());
            }
        }
        finally
        {
            ClassificationRunning = false;
            await NotifyStateChanged();
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Recreates every display item from AllVariants, so any per-item state must be carried over
    /// explicitly. Notes and note expansion are saved by variant key first and reapplied below.
    /// Selections come from UserSelections and scores from ClassificationResult.
    /// </summary>
    private void UpdateDisplayVariants()
    {
        // Preserve existing notes and their expansion state
        var previousNotes = DisplayVariants
            .Where(v => !string.IsNullOrEmpty(v.Note) || v.IsNoteExpanded)
            .ToDictionary(v => v.Variant.Variant ?? "", v => (v.Note, v.IsNoteExpanded));

        DisplayVariants.Clear();

        foreach (var variant in AllVariants)
        {
            var item = new VariantDisplayItem
            {
                Variant = variant
            };

            // Restore user selection if exists
            var variantKey = variant.Variant ?? "";
            if (this.UserSelections.TryGetValue(variantKey, out var selection))
            {
                item.UserSelection = selection;
            }
            else
            {
                item.UserSelection = VariantUserSelection.None;
            }

            // Set conformance result if we have classification results
            if (ClassificationResult is { IsSuccess: true })
            {
                // Linear search per variant. A variant with no matching classification keeps the
                // item's default conformance value and no score.
                var classification = ClassificationResult.Classifications
                    .FirstOrDefault(c => c.Variant == variantKey);

                if (classification != null)
                {
                    item.FitnessScore = classification.FitnessScore;
                    // With threshold 0.95, a score of 0.97 fits and 0.90 fails. A variant the user
                    // marked bad but that fits becomes Conflict instead of Fits.
                    var fits = classification.FitnessScore >= FitnessThreshold;

                    if (item.UserSelection == VariantUserSelection.MarkedBad && fits)
                    {
                        item.ConformanceResult = VariantConformanceResult.Conflict;
                    }
                    else if (fits)
                    {
                        item.ConformanceResult = VariantConformanceResult.Fits;
                    }
                    else
                    {
                        item.ConformanceResult = VariantConformanceResult.Fails;
                    }
                }
            }
            else
            {
                item.ConformanceResult = VariantConformanceResult.NotChecked;
            }

            // Only items that had a non-empty note or an expanded note field were saved, so others
            // start collapsed and empty.
            if (previousNotes.TryGetValue(variantKey, out var prev))
            {
                item.Note = prev.Note;
                item.IsNoteExpanded = prev.IsNoteExpanded;
            }

            DisplayVariants.Add(item);
        }

        // Runs last so a rule violation can override a Fits or Conflict result computed above.
        ApplyActivityRules();
    }

    private void UpdateFilteredList()
    {
        var filtered = DisplayVariants.AsEnumerable();

        // A row is kept if it belongs to any enabled category. With every flag off, only variants
        // marked bad remain, through the final check. Conflicts are governed by ShowConflicts, not
        // ShowFails.
        filtered = filtered.Where(v =>
        {
            if (ShowInModel && v.IsInModel) return true;
            if (ShowFits && v.ConformanceResult == VariantConformanceResult.Fits && !v.IsInModel) return true;
            if (ShowFails && v.ConformanceResult == VariantConformanceResult.Fails) return true;
            if (ShowConflicts && v.HasConflict) return true;
            if (ShowUnclassified && v.IsUnclassified) return true;
            // Always show bad variants that user explicitly disabled
            if (v.UserSelection == VariantUserSelection.MarkedBad) return true;
            return false;
        });

        FilteredVariantsList = filtered.ToList();
    }

    // Activity rule evaluation - sets RuleViolation on each variant item
    private void ApplyActivityRules()
    {
        // With no rules, violations are cleared. Conformance results need no reset because the
        // items were just recreated.
        if (RequiredActivities.Count == 0 && ForbiddenActivities.Count == 0)
        {
            foreach (var item in DisplayVariants)
                item.RuleViolation = null;
            return;
        }

        foreach (var item in DisplayVariants)
        {
            // Activities come from the sample case's full string, so a variant without one has no
            // activities and violates every required rule.
            var variantActivities = new HashSet<string>(GetVariantActivities(item.Variant));
            var violations = new List<string>();

            foreach (var required in RequiredActivities)
            {
                if (!variantActivities.Contains(required))
                    violations.Add($"Missing required: \"{required}\"");
            }

            foreach (var forbidden in ForbiddenActivities)
            {
                if (variantActivities.Contains(forbidden))
                    violations.Add($"Contains forbidden: \"{forbidden}\"");
            }

            // For required {"A"}, forbidden {"X"} and variant A|B|X, the result is Contains
            // forbidden: "X". Several violations are joined with "; ".
            if (violations.Count > 0)
            {
                item.RuleViolation = string.Join("; ", violations);
                // Mark as failing unless the user marked it as good
                if (item.UserSelection != VariantUserSelection.MarkedGood)
                {
                    // Variants marked good are exempt. All others, including conflicts, become
                    // Fails. The auto-filled note is then carried forward by
                    // UpdateDisplayVariants, so it stays after the rule is removed.
                    item.ConformanceResult = VariantConformanceResult.Fails;
                    // Auto-populate note from rule violation if no existing note
                    if (string.IsNullOrEmpty(item.Note))
                    {
                        item.Note = item.RuleViolation!;
                    }
                }
            }
            else
            {
                item.RuleViolation = null;
            }
        }
    }

    private List<string> GetAllDistinctActivities()
    {
        var activities = new HashSet<string>();
        foreach (var variant in AllVariants)
        {
            foreach (var act in GetVariantActivities(variant))
                activities.Add(act);
        }
        return activities.OrderBy(a => a).ToList();
    }

    /// <summary>
    /// Offers only activities not yet used in either rule set, so one activity cannot be picked
    /// twice.
    /// </summary>
    private List<string> GetAvailableActivitiesForRules()
    {
        var all = GetAllDistinctActivities();
        return all.Where(a => !RequiredActivities.Contains(a) && !ForbiddenActivities.Contains(a)).ToList();
    }

    // Rule CRUD operations
    private async Task AddRequiredActivity(string activity)
    {
        if (string.IsNullOrEmpty(activity)) return;
        // Keeps the two rule sets disjoint: an activity moved to required leaves forbidden.
        ForbiddenActivities.Remove(activity); // Remove from forbidden if exists
        RequiredActivities.Add(activity);
        UpdateDisplayVariants();
        ApplyActivityRules();
        UpdateFilteredList();
        // Rule changes leave the built model and conformance result in place; only the display and
        // the parent's preview are refreshed.
        await NotifyStateChanged();
    }

    private async Task RemoveRequiredActivity(string activity)
    {
        RequiredActivities.Remove(activity);
        UpdateDisplayVariants();
        ApplyActivityRules();
        UpdateFilteredList();
        await NotifyStateChanged();
    }

    private async Task AddForbiddenActivity(string activity)
    {
        if (string.IsNullOrEmpty(activity)) return;
        // The mirror of AddRequiredActivity: an activity moved to forbidden leaves required.
        RequiredActivities.Remove(activity); // Remove from required if exists
        ForbiddenActivities.Add(activity);
        UpdateDisplayVariants();
        ApplyActivityRules();
        UpdateFilteredList();
        await NotifyStateChanged();
    }

    private async Task RemoveForbiddenActivity(string activity)
    {
        ForbiddenActivities.Remove(activity);
        UpdateDisplayVariants();
        ApplyActivityRules();
        UpdateFilteredList();
        await NotifyStateChanged();
    }

    private void SetActivityColors()
    {
        if (CaseView == null) return;

        // Palette colors are assigned by position and cycle by modulo, so the activity just past
        // the palette's length reuses the first color. A color stored in the log's activity info
        // replaces the palette color.
        var activities = CaseView.GetAllActivities().ToList();
        this.ActivityColors = new Dictionary<string, Color>();
        var colorInfo = CaseView.Log?.ActivityInfoList;
        var colorCount = ColorHelper.VisuallyDistinctColors.Length;

        for (int i = 0; i < activities.Count; i++)
        {
            var activity = activities[i];
            var colorIndex = i % colorCount;
            var color = System.Drawing.ColorTranslator.FromHtml(ColorHelper.VisuallyDistinctColors[colorIndex]);

            var info = colorInfo?.FindInfo(activity);
            if (info?.Color != null)
            {
                color = System.Drawing.ColorTranslator.FromHtml(info.Color);
            }

            this.ActivityColors[activity] = color;
        }
    }

    private void BuildVariantLookup()
    {
        this.VariantFullStringLookup.Clear();
        foreach (var variant in AllVariants)
        {
            // Variants without a key or a sample full string get no entry.
            if (variant.Variant != null && variant.SampleCase?.VariantFullString != null)
            {
                this.VariantFullStringLookup[variant.Variant] = variant.SampleCase.VariantFullString;
            }
        }
    }

    private string GetActivityStyle(string activityName)
    {
        if (!ActivityColors.TryGetValue(activityName, out var color))
        {
            // Activities with no assigned color are shown grey with white text.
            return "background-color:#808080; color:#FFFFFF;";
        }

        var bgColor = $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        var textColor = IsDarkBackground(color) ? "#FFFFFF" : "#000000";
        return $"background-color:{bgColor}; color:{textColor};";
    }

    private static bool IsDarkBackground(Color color)
    {
        // Weighted luminance on a 0–255 scale. White gives 255 and takes black text; pure blue
        // gives 255 × 0.114 = 29.07, below 128, so it takes white text.
        var luminance = (color.R * 0.299) + (color.G * 0.587) + (color.B * 0.114);
        return luminance < 128;
    }

    private string[] GetVariantActivities(VariantInfo variant)
    {
        var variantString = variant.SampleCase?.VariantFullString;
        if (string.IsNullOrEmpty(variantString))
        {
            return Array.Empty<string>();
        }

        // Keeps sequence order and repeats, unlike the sets built from this in ApplyActivityRules.
        return variantString.Split('|');
    }

    private static string TruncateActivityName(string name, int maxLength = 25)
    {
        if (string.IsNullOrEmpty(name)) return "";
        // With the default 25, a 30-character name keeps its first 23 characters plus "..", 25 in
        // total.
        if (name.Length > maxLength) return name[..(maxLength - 2)] + "..";
        return name;
    }

    private string GetRowBackgroundClass(VariantDisplayItem item)
    {
        // Checked in priority order, so a conflict outranks the user's mark and the mark outranks
        // the conformance color.
        if (item.HasConflict) return "tw-bg-yellow-50 tw-border-l-4 tw-border-l-yellow-500";
        if (item.UserSelection == VariantUserSelection.MarkedGood) return "tw-bg-blue-50 tw-border-l-4 tw-border-l-blue-500";
        if (item.UserSelection == VariantUserSelection.MarkedBad) return "tw-bg-containerwrapper-alternate tw-border-l-4 tw-border-l-headertext-inactive tw-opacity-60";
        if (item.ConformanceResult == VariantConformanceResult.Fits) return "tw-bg-green-50";
        if (item.ConformanceResult == VariantConformanceResult.Fails) return "tw-bg-red-50";
        return "";
    }

    private async Task SetVariantSelection(VariantDisplayItem item, VariantUserSelection selection)
    {
        var variantKey = item.Variant.Variant ?? "";
        if (selection == VariantUserSelection.None)
        {
            // None is stored as absence, matching DeselectVariant.
            UserSelections.Remove(variantKey);
        }
        else
        {
            UserSelections[variantKey] = selection;
        }
        // Auto-expand note field when marking as Bad
        item.IsNoteExpanded = selection == VariantUserSelection.MarkedBad;

        // Clear stale model/conformance results - user must re-build and re-check
        this.CurrentModel = null;
        // Any mark change drops the model and result, so every row reverts to NotChecked until the
        // model is built and checked again.
        this.ClassificationResult = null;

        UpdateDisplayVariants();
        // Also update the note on the fresh display item after UpdateDisplayVariants()
        if (selection == VariantUserSelection.MarkedBad)
        {
            // The rebuild created new item objects, so the note and expansion are copied from the
            // old item onto its replacement by key.
            var freshItem = DisplayVariants.FirstOrDefault(v => (v.Variant.Variant ?? "") == variantKey);
            if (freshItem != null)
            {
                freshItem.IsNoteExpanded = true;
                freshItem.Note = item.Note;
            }
        }
        UpdateFilteredList();

        await NotifyStateChanged();
    }

    public async Task BuildModelAsync()
    {
        ClassificationRunning = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // Any exception is caught here, so the flag reset and notification below always run.
            // No conformance check follows; see BuildAndCheckConformanceAsync.
            await Task.Run(() => BuildModelInternal());
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error building model");
            MessageService.ShowError("Model building failed: " + ex.Message);
        }

        ClassificationRunning = false;
        // BuildModelInternal rebuilt DisplayVariants but not the filtered list.
        UpdateFilteredList();
        await NotifyStateChanged();
        await InvokeAsync(StateHasChanged);
    }

    private void BuildModelInternal()
    {
        // With no good variants, it returns early and leaves any earlier model and result
        // unchanged.
        if (CaseView == null || SelectedGoodVariants.Count == 0) return;

        CurrentModel = ClassificationService.BuildModel(CaseView, SelectedGoodVariants.ToArray());
        ClassificationResult = null; // Clear old results

        // Runs on a pool thread, so it blocks until the component's dispatcher has rebuilt the
        // display list, where it is safe to mutate.
        InvokeAsync(UpdateDisplayVariants).GetAwaiter().GetResult();
    }

    public async Task RunConformanceAsync()
    {
        ClassificationRunning = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            await Task.Run(() => RunConformanceInternal());
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error running conformance check");
            MessageService.ShowError("Conformance check failed: " + ex.Message);
        }

        ClassificationRunning = false;
        UpdateFilteredList();
        await NotifyStateChanged();
        await InvokeAsync(StateHasChanged);
    }

    private void RunConformanceInternal()
    {
        if (CaseView == null || CurrentModel == null) return;

        // The threshold is passed to the service here and applied again per item when
        // UpdateDisplayVariants compares scores.
        ClassificationResult = ClassificationService.CheckConformance(CaseView, CurrentModel, FitnessThreshold);

        // Both list updates run together on the dispatcher so the filtered list never holds items
        // from the previous rebuild.
        InvokeAsync(() =>
        {
            UpdateDisplayVariants();
            UpdateFilteredList();
        }).GetAwaiter().GetResult();
    }

    private async Task HandleThresholdChanged(ChangeEventArgs e)
    {
        // Parsed with the invariant culture. A value the parser rejects leaves the threshold
        // unchanged.
        if (double.TryParse(e.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var newThreshold))
        {
            // For example, "0,9" is rejected because the style allows no group separators. Without
            // a model, the new value is only stored and applies at the next conformance run.
            FitnessThreshold = newThreshold;

            // Only rerun conformance if we already have a model built
            if (CurrentModel != null && CaseView != null)
            {
                // Called directly on the current context instead of through Task.Run as in
                // RunConformanceAsync.
                RunConformanceInternal();
                UpdateFilteredList();
                await NotifyStateChanged();
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    private void HandleFilterChanged(bool value, string filterType)
    {
        // An unknown filter name changes no flag but still refreshes the list. Filter changes do
        // not notify the parent.
        switch (filterType)
        {
            case "InModel": ShowInModel = value; break;
            case "Fits": ShowFits = value; break;
            case "Fails": ShowFails = value; break;
            case "Conflicts": ShowConflicts = value; break;
            case "Unclassified": ShowUnclassified = value; break;
        }
        UpdateFilteredList();
    }

    private void HandleViewModeChanged(ChangeEventArgs e)
    {
        // An unparsable value leaves the current view mode.
        if (Enum.TryParse<ProcessModelViewMode>(e.Value?.ToString(), out var mode))
        {
            ViewMode = mode;
        }
    }

    /// <summary>
    /// Download the process model as a .bpmn file.
    /// The BPMN file is generated on-demand, so this works regardless of which view mode is active.
    /// </summary>
    private async Task HandleDownloadBpmn()
    {
        if (CurrentModel == null)
        {
            MessageService.ShowError("No model available to download. Please build a model first.");
            return;
        }

        try
        {
            // Switch to BPMN view before downloading
            if (ViewMode != ProcessModelViewMode.Bpmn)
            {
                ViewMode = ProcessModelViewMode.Bpmn;
                await InvokeAsync(StateHasChanged);
            }

            // Returns the model's stored XML, or generates it from the transitions when none is
            // stored.
            var bpmnXml = GetBpmnXml();
            if (string.IsNullOrEmpty(bpmnXml))
            {
                MessageService.ShowError("Unable to generate BPMN file. The model may not have any transitions.");
                return;
            }

            var filename = $"process_model_{DateTime.Now:yyyyMMdd_HHmmss}.bpmn";
            // The JS interop identifier is resolved on the browser page. If the call fails, the
            // catch below reports it.
            await JSRuntime.InvokeVoidAsync("downloadTextFile", filename, bpmnXml, "application/xml");

            Logger.LogInformation("Downloaded BPMN model as {Filename}", filename);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error downloading BPMN model");
            MessageService.ShowError("Error downloading model: " + ex.Message);
        }
    }

    /// <summary>
    /// Reset classification back to initial state
    /// </summary>
    public void ResetClassification()
    {
        // Notes, filter flags and view mode are not reset; notes survive because
        // UpdateDisplayVariants carries them forward. The parent is not notified.
        UserSelections.Clear();
        CurrentModel = null;
        ClassificationResult = null;
        FitnessThreshold = 0.95;
        RequiredActivities.Clear();
        ForbiddenActivities.Clear();
        ActivityRulesExpanded = false;

        UpdateDisplayVariants();
        UpdateFilteredList();
    }

    private async Task NotifyStateChanged()
    {
        if (OnStateChanged.HasDelegate)
        {
            await OnStateChanged.InvokeAsync();
        }
    }

    /// <summary>
    /// Gets the 1-based index of the variant in FilteredVariantsList for display.
    /// </summary>
    private int GetIndex(VariantDisplayItem item)
    {
        // Returns 0 for an item not in the filtered list, since IndexOf gives -1.
        return FilteredVariantsList.IndexOf(item) + 1;
    }

    /// <summary>
    /// Handles clicking on the row number to view cases with this variant.
    /// </summary>
    private void HandleRowNumberClicked(VariantDisplayItem item)
    {
        try
        {
            // Without a session bus or case view, the click does nothing.
            if (item?.Variant == null || SessionBus == null || CaseView == null)
            {
                return;
            }

            // Filter cases by this specific variant
            var filter = new valdetor.Engine.FilterAndCalculator.Filter.Variant.FilterSelectedVariant
            {
                Variant = item.Variant.Variant
            };
            // Narrows the case view to the cases of this one variant, which the published event
            // then shows in a data dialog.
            var filteredCaseView = filter.Filter(CaseView);

            // Publish event to show data dialog with filtered cases
            SessionBus.Publish(new ShowDataDialogEvent { CaseView = filteredCaseView });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error handling row number click");
            MessageService.ShowError("Error showing case data: " + ex.Message);
        }
    }

    /// <summary>
    /// Initialize the AI service through the provided delegate.
    /// </summary>
    private async Task EnsureAiServiceAsync()
    {
        // Success is cached and failure is permanent. Once _aiInitFailed is set, IsAiAvailable
        // stays false and no retry happens for this component's lifetime.
        if (_llmService != null || _aiInitFailed)
            return;

        if (GetLlmServiceAsync == null)
        {
            _aiInitFailed = true;
            return;
        }

        try
        {
            var (llmService, modelId) = await GetLlmServiceAsync();
            _llmService = llmService;
            _llmModelId = modelId;
        }
        catch (Exception ex)
        {
            _aiInitFailed = true;
            Logger.LogWarning(ex, "Failed to initialize AI service for note generation");
        }
    }

    /// <summary>
    /// Generate an AI note for a variant explaining why it deviates from the good variants.
    /// </summary>
    private async Task GenerateNoteAsync(VariantDisplayItem variant)
    {
        // Returns without a message when no service could be obtained.
        await EnsureAiServiceAsync();

        if (_llmService == null || _llmModelId == null)
            return;

        variant.IsGeneratingNote = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // Uses every variant marked good, whatever its conformance. Each is rendered as a path
            // such as A -> B -> C and numbered 1., 2., and so on in the prompt.
            var goodVariants = DisplayVariants
                .Where(v => v.UserSelection == VariantUserSelection.MarkedGood)
                .Select(FormatVariantActivitiesForPrompt)
                .ToList();

            var badVariantPath = FormatVariantActivitiesForPrompt(variant);

            var systemPrompt = "You are a process analyst. In one short sentence (max 20 words), " +
                "state the key difference between the rejected variant and the accepted process. " +
                "Use the exact activity names from the data and wrap each activity name in double quotes. " +
                "Focus on the single most important deviation only. No jargon.";

            var goodList = goodVariants.Count > 0
                ? string.Join("\n", goodVariants.Select((v, i) => $"{i + 1}. {v}"))
                : "(No good variants selected yet)";

            var userPrompt = $"Good variants (accepted process paths):\n{goodList}\n\n" +
                $"Rejected variant:\n{badVariantPath}\n\n" +
                $"State the deviation in one sentence, max 20 words. Use exact activity names in double quotes.";

            // Low temperature and an 80-token cap keep the reply short, matching the one-sentence
            // limit in the prompt.
            var request = new LLMRequest
            {
                ModelId = _llmModelId,
                Messages = new List<LLMMessage>
                {
                    new LLMMessage { Role = LLMMessageRole.System, Content = systemPrompt },
                    new LLMMessage { Role = LLMMessageRole.User, Content = userPrompt }
                },
                Options = new LLMOptions
                {
                    Temperature = 0.3f,
                    MaxTokens = 80,
                }
            };

            var response = await _llmService.SendAsync(request);
            // Replaces any existing note. The parent is not notified, so its preview updates on
            // the next notifying action.
            variant.Note = response.Content.Trim();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error generating AI note for variant");
            MessageService.ShowError("Failed to generate deviation note. Try typing manually.");
        }
        finally
        {
            variant.IsGeneratingNote = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Format variant activities as a readable string, preserving sequence order.
    /// </summary>
    private string FormatVariantActivitiesForPrompt(VariantDisplayItem item)
    {
        // A variant with no sample full string yields an empty path.
        var activities = GetVariantActivities(item.Variant);
        return string.Join(" -> ", activities);
    }

    /// <summary>
    /// Toggle the note field visibility for a variant item.
    /// </summary>
    private void ToggleNoteExpanded(VariantDisplayItem item)
    {
        // A collapsed field with an empty note is not carried over a rebuild, so it stays
        // collapsed afterwards.
        item.IsNoteExpanded = !item.IsNoteExpanded;
    }
}
