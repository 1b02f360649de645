/*
 * Sets up remaining-time prediction for an enrichment through a three-step Blazor wizard. On first
 * render it loads the dataset's cached log and inspects it with RemainingTimePredictionHelper: it
 * looks for an existing case-closed column, closing-activity candidates, possible status columns
 * and usable case attributes. It then finds or creates the "Remaining Time Prediction" notebook
 * and restores earlier feature choices from that notebook's ML block. Users choose how case
 * closure is detected, pick numeric and categorical features, and review a data-sufficiency
 * estimate that is recomputed when the closure choice changes. On submit it writes a case-closed
 * block when one is needed, then an ML prediction block, and saves the notebook through the
 * application state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter.Case;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Studio.Blazor.NaturalLanguageComponents.Selector;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.RemainingTimePrediction;

/// <summary>
/// Wizard for configuring Remaining Time Prediction operators.
/// Guides users through case closure detection and feature selection.
/// </summary>
public partial class RemainingTimePredictionWizard : ComponentBase
{
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Parameter]
    public required ValdetorEnrichment Enrichment { get; set; }

    [Parameter]
    public required EventCallback OnClose { get; set; }

    [Parameter]
    public required EventCallback OnSave { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required ILogger<RemainingTimePredictionWizard> Logger { get; set; }

    [Inject]
    public required DatasetService DatasetService { get; set; }

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Starts true so the first render shows the loading state; it is cleared only after both the
    /// log load and the notebook setup have succeeded.
    /// </summary>
    private bool Loading { get; set; } = true;
    private bool Saving { get; set; }
    private bool IsNew { get; set; }
    /// <summary>
    /// Stays null until InitializeNotebook runs, and HandleOnSubmit checks for that before saving.
    /// </summary>
    private ValdetorEnrichmentNotebook Notebook { get; set; }
    /// <summary>
    /// Kept so saving replaces the operator of an existing block instead of appending a duplicate
    /// block.
    /// </summary>
    private EnrichmentBlock ExistingCaseClosedBlock { get; set; }
    private EnrichmentBlock ExistingPredictionBlock { get; set; }

    // Wizard step
    private int CurrentStep { get; set; } = 1;

    // Log cache
    private SuperLog Log { get; set; }

    // Step 1: Case Status Detection
    private bool HasExistingCaseClosed { get; set; }
    private List<string> DetectedClosingActivities { get; set; } = new();
    private List<string> PotentialStatusColumns { get; set; } = new();
    /// <summary>
    /// Copies of the counts in DataSufficiency, refreshed by UpdateDataSufficiency.
    /// </summary>
    private int CompletedCaseCount { get; set; }
    private int RunningCaseCount { get; set; }
    private string SelectedClosingActivity { get; set; }
    private bool UseStatusColumn { get; set; }
    private string SelectedStatusColumn { get; set; }
    private string SelectedStatusValue { get; set; }
    private IEnumerable<SelectorValue> StatusColumnValues { get; set; } = Enumerable.Empty<SelectorValue>();

    // Step 2: Feature Selection
    private List<CaseAttributeInfo> AvailableNumericAttributes { get; set; } = new();
    private List<CaseAttributeInfo> AvailableCategoricalAttributes { get; set; } = new();
    private List<string> SelectedNumericAttributes { get; set; } = new();
    private List<string> SelectedCategoricalAttributes { get; set; } = new();

    // Step 3: Review
    private DataSufficiencyResult DataSufficiency { get; set; } = new();

    /// <summary>
    /// Loading runs after the first render, not during initialization, so the page can appear
    /// first; changes made here do not re-render on their own, hence the explicit StateHasChanged.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                await LoadDataAsync();
                // Must run after LoadDataAsync: that call pre-selects recommended attributes, and
                // LoadSettingsFromOperator here then overwrites them with the settings saved on an
                // existing ML block.
                InitializeNotebook();
                Loading = false;
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex.Message);
            }
        }
    }

    private async Task LoadDataAsync()
    {
        // Generate the log to analyze
        Log = await GenerateLogAsync();

        // Without a log, every step field keeps its default and DataSufficiency stays a fresh
        // empty result, but the notebook is still initialized.
        if (Log == null)
        {
            return;
        }

        // Check for existing case closed
        HasExistingCaseClosed = RemainingTimePredictionHelper.HasCaseClosedColumn(Log);

        // Detect potential closing activities
        DetectedClosingActivities = RemainingTimePredictionHelper.DetectClosedActivityCandidates(Log);
        if (DetectedClosingActivities.Any())
        {
            // Picking the first candidate lets step 1 pass CanProceed straight away whenever at
            // least one candidate exists.
            SelectedClosingActivity = DetectedClosingActivities.First();
        }

        // Find potential status columns
        PotentialStatusColumns = RemainingTimePredictionHelper.FindPotentialStatusColumns(Log);

        // Get available case attributes for ML features
        var caseAttributes = RemainingTimePredictionHelper.GetAvailableCaseAttributes(Log);
        AvailableNumericAttributes = caseAttributes.Where(a => a.IsNumeric).ToList();
        // An attribute flagged as both numeric and categorical goes only into the numeric list.
        AvailableCategoricalAttributes = caseAttributes.Where(a => a.IsCategorical && !a.IsNumeric).ToList();

        // Pre-select recommended attributes
        AutoSelectAttributes();

        // Update data sufficiency estimate
        UpdateDataSufficiency();

        Logger.LogInformation("Wizard loaded: {CompletedCases} completed cases, {RunningCases} running cases, {ClosingActivities} closing activities detected",
            DataSufficiency.CompletedCaseCount, DataSufficiency.RunningCaseCount, DetectedClosingActivities.Count);
    }

    private async Task<SuperLog> GenerateLogAsync()
    {
        var dataset = DatasetService.GetDatasetFromEnrichment(Enrichment.EnrichmentId);
        if (dataset == null)
        {
            Logger.LogError("No dataset found for enrichment {EnrichmentId}", Enrichment.EnrichmentId);
            return null;
        }

        return await ValdetorCache.GetOrLoadLogAsync(dataset);
    }

    private void InitializeNotebook()
    {
        // The notebook is found by name, and a new one is given the same name, so reopening the
        // wizard finds it again.
        var existing = Enrichment.FindNotebook("Remaining Time Prediction");

        if (existing == null)
        {
            IsNew = true;
            Notebook = new ValdetorEnrichmentNotebook
            {
                EnrichmentNotebookId = Guid.NewGuid(),
                Name = "Remaining Time Prediction",
                Enrichment = Enrichment,
                EngineGenerated = false,
                DateCreated = DateTime.Now
            };
        }
        else
        {
            Notebook = existing;

            // Find existing blocks
            if (Notebook.Blocks != null)
            {
                // Only the first block of each operator type is tracked; any later blocks of the
                // same type are left untouched.
                ExistingCaseClosedBlock = Notebook.Blocks
                    .FirstOrDefault(b => b.Operator is OperatorCaseClosed);

                ExistingPredictionBlock = Notebook.Blocks
                    .FirstOrDefault(b => b.Operator is OperatorPredictedRemainingTimeML);

                // Load existing configuration from prediction block
                if (ExistingPredictionBlock?.Operator is OperatorPredictedRemainingTimeML ops)
                {
                    LoadSettingsFromOperator(ops);
                }
            }
        }
    }

    private void LoadSettingsFromOperator(OperatorPredictedRemainingTimeML ops)
    {
        if (ops.NumericCaseAttributes != null)
        {
            // ToList makes a separate list, so toggles in the wizard do not change the stored
            // operator's lists before saving.
            SelectedNumericAttributes = ops.NumericCaseAttributes.ToList();
        }

        if (ops.CategoricalCaseAttributes != null)
        {
            SelectedCategoricalAttributes = ops.CategoricalCaseAttributes.ToList();
        }
    }

    private void UpdateDataSufficiency()
    {
        if (Log == null) return;

        string closingActivity = null;
        // The closing activity is passed only when the log has no case-closed column of its own. A
        // status-column choice is never passed, so it changes the estimate only by having cleared
        // the activity.
        if (!HasExistingCaseClosed && !string.IsNullOrEmpty(SelectedClosingActivity))
        {
            closingActivity = SelectedClosingActivity;
        }

        // The threshold of 10 matches MinCompletedCases set on the ML operator in
        // CreateMLPredictionBlock.
        DataSufficiency = RemainingTimePredictionHelper.EstimateDataSufficiency(Log, 10, closingActivity);
        CompletedCaseCount = DataSufficiency.CompletedCaseCount;
        RunningCaseCount = DataSufficiency.RunningCaseCount;
    }

    private void GoToStep(int step)
    {
        // Going back to any step is allowed, but going forward only by one and without checking
        // CanProceed. For example, from step 1, GoToStep(3) is ignored while GoToStep(2) succeeds.
        if (step >= 1 && step <= 3 && step <= CurrentStep + 1)
        {
            CurrentStep = step;
        }
    }

    private void NextStep()
    {
        // At step 3 nothing happens, because the final action is submitting rather than advancing.
        if (CanProceed() && CurrentStep < 3)
        {
            CurrentStep++;
        }
    }

    private void PreviousStep()
    {
        if (CurrentStep > 1)
        {
            CurrentStep--;
        }
    }

    private bool CanProceed()
    {
        // Step 1 passes when the log already marks closed cases, when an activity is chosen, or
        // when both a status column and a non-empty value are chosen. Step 3 passes only when the
        // estimate reports enough data.
        return CurrentStep switch
        {
            1 => HasExistingCaseClosed ||
                 !string.IsNullOrEmpty(SelectedClosingActivity) ||
                 (UseStatusColumn && !string.IsNullOrEmpty(SelectedStatusColumn) && !string.IsNullOrEmpty(SelectedStatusValue)),
            2 => true, // Feature selection is optional
            3 => DataSufficiency.IsSufficient,
            _ => false
        };
    }

    private void SelectClosingActivity(string activity)
    {
        SelectedClosingActivity = activity;
        // Choosing an activity clears the status-column choice, so only one closure method is
        // active at a time; SelectStatusColumn does the reverse.
        UseStatusColumn = false;
        SelectedStatusColumn = null;
        SelectedStatusValue = null;
        UpdateDataSufficiency();
        StateHasChanged();
    }

    private void SelectStatusColumn(string column)
    {
        UseStatusColumn = true;
        SelectedStatusColumn = column;
        SelectedClosingActivity = null;

        // Get distinct values for this column to help user select
        if (Log != null)
        {
            var distinctValues = GetDistinctColumnValues(Log, column);
            // The placeholder carries an empty value, so choosing it leaves step 1 blocked on the
            // status-column path.
            var selectorValues = new List<SelectorValue>
            {
                new SelectorValue { DisplayValue = "(Select Value)", Value = "" }
            };
            selectorValues.AddRange(distinctValues.Select(v => new SelectorValue { DisplayValue = v, Value = v }));
            StatusColumnValues = selectorValues;

            // Default to first completed-like value if available
            var completedValue = distinctValues.FirstOrDefault(v =>
                v.Contains("complete", StringComparison.OrdinalIgnoreCase) ||
                v.Contains("closed", StringComparison.OrdinalIgnoreCase) ||
                v.Contains("done", StringComparison.OrdinalIgnoreCase));
            SelectedStatusValue = completedValue ?? distinctValues.FirstOrDefault() ?? "";
        }

        UpdateDataSufficiency();
        StateHasChanged();
    }

    /// <summary>
    /// Gets distinct values for a case column by scanning all cases.
    /// </summary>
    private static List<string> GetDistinctColumnValues(SuperLog log, string columnName)
    {
        // The HashSet removes duplicate values, null cells are skipped, and the result is sorted
        // for display.
        var values = new HashSet<string>();

        foreach (var row in log.CaseView.Rows)
        {
            var value = row.GetValue(columnName);
            if (value != null)
            {
                values.Add(value.ToString() ?? "");
            }
        }

        return values.OrderBy(v => v).ToList();
    }

    private SelectorValue GetSelectedStatusValue()
    {
        // When nothing matches, it falls back to the first entry, which is the placeholder once a
        // column has been chosen; before any column is chosen the list is empty and a new
        // placeholder is returned.
        var value = StatusColumnValues.FirstOrDefault(v => v.Value?.Equals(SelectedStatusValue) == true);
        if (value == null)
        {
            value = StatusColumnValues.FirstOrDefault();
            if (value == null)
            {
                value = new SelectorValue { DisplayValue = "(Select Value)", Value = "" };
            }
        }
        return value;
    }

    private void HandleStatusValueChanged(SelectorValue value)
    {
        // A null selection or the placeholder produces a null or empty value, which keeps
        // CanProceed false on the status-column path.
        SelectedStatusValue = value?.Value?.ToString();
        UpdateDataSufficiency();
        StateHasChanged();
    }

    private void AutoSelectAttributes()
    {
        // Pre-select recommended attributes
        SelectedNumericAttributes.Clear();
        SelectedCategoricalAttributes.Clear();

        foreach (var attr in AvailableNumericAttributes.Where(a => a.IsRecommended))
        {
            SelectedNumericAttributes.Add(attr.ColumnName);
        }

        foreach (var attr in AvailableCategoricalAttributes.Where(a => a.IsRecommended))
        {
            SelectedCategoricalAttributes.Add(attr.ColumnName);
        }

        StateHasChanged();
    }

    private void ToggleNumericAttribute(string columnName)
    {
        // Each call flips membership, so clicking twice restores the earlier state.
        if (SelectedNumericAttributes.Contains(columnName))
        {
            SelectedNumericAttributes.Remove(columnName);
        }
        else
        {
            SelectedNumericAttributes.Add(columnName);
        }
        StateHasChanged();
    }

    private void ToggleCategoricalAttribute(string columnName)
    {
        if (SelectedCategoricalAttributes.Contains(columnName))
        {
            SelectedCategoricalAttributes.Remove(columnName);
        }
        else
        {
            SelectedCategoricalAttributes.Add(columnName);
        }
        StateHasChanged();
    }

    private async Task HandleOnClose()
    {
        await OnClose.InvokeAsync();
    }

    private async Task HandleOnSubmit()
    {
        // The notebook is null when loading failed before InitializeNotebook; in that case the
        // wizard closes without saving.
        if (Notebook == null)
        {
            await OnClose.InvokeAsync();
            return;
        }

        Saving = true;
        // The short delay yields so the Saving state can render before the save work runs.
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);

        try
        {
            // Create or update Case Closed block if needed
            if (!HasExistingCaseClosed)
            {
                if (!string.IsNullOrEmpty(SelectedClosingActivity) || UseStatusColumn)
                {
                    CreateCaseClosedBlock();
                }
            }

            // Create or update ML prediction block
            CreateMLPredictionBlock();

            // Save notebook
            if (IsNew)
            {
                // Only a new notebook is added to the enrichment; an existing one already belongs
                // to it.
                Enrichment.AddNotebook(Notebook);
            }

            ApplicationState.SaveDatasetNotebook(Notebook);

            MessageService.ShowSuccess("Remaining time prediction configured successfully");

            Saving = false;
            await InvokeAsync(StateHasChanged);
            await OnSave.InvokeAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error creating prediction blocks");
            MessageService.ShowError("Error saving: " + ex.Message);
            Saving = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Creates or updates the Case Closed detection block.
    /// </summary>
    private void CreateCaseClosedBlock()
    {
        if (Notebook == null || Log == null) return;

        var closedOperator = new OperatorCaseClosed();

        // Add filter based on detected method
        if (!string.IsNullOrEmpty(SelectedClosingActivity))
        {
            // Use FilterEndsWith for activity-based closure
            var filter = new FilterEndsWith
            {
                ColumnName = Log.EventTable.ActivityColumnName,
                ColumnValues = new[] { SelectedClosingActivity }
            };
            // The filter is built from the log's activity column and the chosen activity.
            closedOperator.FilterList.Add(filter);
        }
        else if (UseStatusColumn && !string.IsNullOrEmpty(SelectedStatusColumn))
        {
            // Use case attribute filter for status column
            var filter = new FilterCaseAttribute
            {
                CaseColumnName = SelectedStatusColumn,
                CaseValue = SelectedStatusValue ?? "",
                KeepSelected = true
            };
            closedOperator.FilterList.Add(filter);
        }

        // Replacing the operator keeps the existing block's place in the notebook; only a
        // first-time block is appended at the end.
        if (ExistingCaseClosedBlock != null)
        {
            ExistingCaseClosedBlock.Operator = closedOperator;
            ExistingCaseClosedBlock.Title = "Case Closure";
        }
        else
        {
            var block = new EnrichmentBlock(closedOperator)
            {
                Title = "Case Closure",
                DateCreated = DateTime.UtcNow
            };
            Notebook.AddLast(block);
        }
    }

    /// <summary>
    /// Creates or updates the ML prediction block.
    /// </summary>
    private void CreateMLPredictionBlock()
    {
        if (Notebook == null) return;

        // The operator reads completion from the "~CaseClosed" attribute with the value "True". A
        // whole new operator is built each time, so an existing block's other settings are reset
        // to the values below, and the selection lists are copied so later toggles do not alter
        // it.
        var mlOperator = new OperatorPredictedRemainingTimeML
        {
            CompletedIndicatorAttribute = "~CaseClosed",
            CompletedIndicatorValue = "True",
            NumericCaseAttributes = SelectedNumericAttributes.ToList(),
            CategoricalCaseAttributes = SelectedCategoricalAttributes.ToList(),
            IncludeTimeSinceFirstOccurrence = true,
            IncludeBigrams = false,
            MinCompletedCases = 10,
            MinTrainingSamples = 100,
            NumberOfTrees = 100
        };

        if (ExistingPredictionBlock != null)
        {
            ExistingPredictionBlock.Operator = mlOperator;
            ExistingPredictionBlock.Title = "Remaining Time Prediction (ML)";
        }
        else
        {
            var block = new EnrichmentBlock(mlOperator)
            {
                Title = "Remaining Time Prediction (ML)",
                DateCreated = DateTime.UtcNow
            };
            Notebook.AddLast(block);
        }
    }

    /// <summary>
    /// Titles are looked up through the localizer; any step number outside 1 to 3 yields an empty
    /// title.
    /// </summary>
    private string GetStepTitle(int step) => step switch
    {
        1 => L["Wizard.RemainingTime.StepCaseStatus"],
        2 => L["Wizard.RemainingTime.StepFeatures"],
        3 => L["Wizard.RemainingTime.StepReview"],
        _ => ""
    };
}
