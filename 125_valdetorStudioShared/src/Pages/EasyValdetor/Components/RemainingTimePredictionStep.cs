/*
 * Runs one Blazor wizard step that configures a machine-learning remaining-time operator for the
 * selected dataset and stores it in a notebook of that dataset's enrichment. When the dataset id
 * changes, the component checks the case-closure dependency, loads the enrichment and the cached
 * event log, splits the log's case attributes into numeric and categorical lists, estimates data
 * sufficiency, and then finds or creates the notebook to seed the selections. The Next button goes
 * through HandleSaveOrSkip. That method either skips or builds the operator, writes it into the
 * notebook, saves the notebook through the application state and marks the step completed in the
 * configuration. The UI is built by hand in BuildRenderTree, which picks one of five content
 * states from the fields set during loading.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using jalleTia;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Studio.Shared.Pages.EasyValdetor.Models;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using SuperLoadingComponent = valdetor.Super.Components.Status.SuperLoadingComponent;

namespace valdetor.Studio.Shared.Pages.EasyValdetor.Components;

/// <summary>
/// Holds all state in private properties that the lifecycle and the event handlers change before
/// triggering a rerender. The markup is written directly against RenderTreeBuilder rather than in
/// Razor.
/// </summary>
public class RemainingTimePredictionStep : ComponentBase
{
    #region Injected Services

    /// <summary>
    /// Supplies every visible string; indexer calls that pass extra arguments fill those arguments
    /// into the localized format string.
    /// </summary>
    [Inject]
    private IStringLocalizer<SharedResources> L { get; set; } = null!;

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required DatasetService DatasetService { get; set; }

    [Inject]
    public required EasyValdetorService EasyValdetorService { get; set; }

    [Inject]
    public required ILogger<RemainingTimePredictionStep> Logger { get; set; }

    #endregion

    #region Parameters

    /// <summary>
    /// Can be null, in which case HandleSave still updates the configuration but does not call
    /// SaveDatasetNotebook.
    /// </summary>
    [CascadingParameter]
    public ValdetorApplicationState? ApplicationState { get; set; }

    /// <summary>
    /// The selected dataset
    /// </summary>
    [Parameter]
    public TblDataset? Dataset { get; set; }

    /// <summary>
    /// The EasyValdetor configuration
    /// </summary>
    [Parameter]
    public EasyValdetorConfiguration? Configuration { get; set; }

    /// <summary>
    /// Event callback when the step is completed
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnComplete { get; set; }

    /// <summary>
    /// Event callback to skip to the next step
    /// </summary>
    [Parameter]
    public EventCallback OnSkip { get; set; }

    /// <summary>
    /// Event callback to go back to the previous step
    /// </summary>
    [Parameter]
    public EventCallback OnBack { get; set; }

    #endregion

    #region Private Properties

    /// <summary>
    /// Starts true, but the Dataset null branch is checked first in RenderStepContent, so the
    /// spinner only appears once a dataset is set and loading is under way.
    /// </summary>
    private bool Loading { get; set; } = true;
    /// <summary>
    /// Passed to the wrapper as IsLoading while HandleSave runs.
    /// </summary>
    private bool Saving { get; set; }

    // Column selection
    private List<CaseAttributeInfo> AvailableNumericAttributes { get; set; } = new();
    /// <summary>
    /// Excludes anything marked numeric, so each attribute from the helper lands in at most one of
    /// the two available lists.
    /// </summary>
    private List<CaseAttributeInfo> AvailableCategoricalAttributes { get; set; } = new();
    /// <summary>
    /// Holds column names rather than attribute objects; these names go into the operator and the
    /// configuration on save.
    /// </summary>
    private List<string> SelectedNumericAttributes { get; set; } = new();
    private List<string> SelectedCategoricalAttributes { get; set; } = new();

    // Data sufficiency
    private DataSufficiencyResult DataSufficiency { get; set; } = new DataSufficiencyResult();

    // Tracks the last dataset ID we loaded data for
    private Guid? _lastDatasetId = null;

    // Enrichment state
    private bool DependencySatisfied { get; set; } = false;
    /// <summary>
    /// True when InitializeNotebook had to create the notebook, which tells HandleSave to attach it
    /// to the enrichment.
    /// </summary>
    private bool IsNew { get; set; } = false;
    /// <summary>
    /// Stays null when the dataset has no pipeline or the pipeline's enrichment cannot be loaded,
    /// which switches the render to the no-pipeline message.
    /// </summary>
    private ValdetorEnrichment? Enrichment { get; set; }
    private ValdetorEnrichmentNotebook? Notebook { get; set; }
    /// <summary>
    /// The first block in the notebook whose operator is the remaining-time ML type. HandleSave
    /// replaces its operator in place instead of appending a second block.
    /// </summary>
    private EnrichmentBlock? ExistingBlock { get; set; }
    /// <summary>
    /// Read by CheckDependency before it is reassigned, so during a load it still holds the log
    /// from the previous load, or null on the first one.
    /// </summary>
    private SuperLog? EventLog { get; set; }

    #endregion

    #region Lifecycle

    /// <summary>
    /// Runs on every parameter update, including when a parent rerenders and passes a new
    /// TblDataset object for the same dataset. Comparing ids avoids reloading in that case. For
    /// example, id A followed by a fresh object with id A keeps the user's checkbox choices, while
    /// a switch to id B reloads everything.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Check if the dataset ID actually changed, not just if the reference changed
        if (Dataset?.DatasetId != _lastDatasetId)
        {
            // Recorded before loading, so a failed load for an id is not retried until a different
            // id arrives. Clearing the dataset sets it to null without loading anything.
            _lastDatasetId = Dataset?.DatasetId;

            if (Dataset != null)
            {
                // LoadDataAsync catches its own exceptions, so the Loading flag is reset
                // afterwards even when the load fails.
                Loading = true;
                await LoadDataAsync();
                Loading = false;
            }
        }
    }

    /// <summary>
    /// Works through the load in stages and returns early at the first one that fails. When it
    /// returns early, the later fields keep the values they had before, and InitializeNotebook does
    /// not run.
    /// </summary>
    private async Task LoadDataAsync()
    {
        try
        {
            // First, check whether the dependencies are satisfied
            CheckDependency();

            // Only load additional data if dependency is satisfied
            if (!DependencySatisfied)
                return;

            // Load the enrichment
            Enrichment = LoadEnrichmentFromDataset();
            // The render shows the no-pipeline message in this case, because Enrichment is null
            // and the dependency was satisfied.
            if (Enrichment == null)
            {
                Logger.LogWarning("No enrichment found for dataset {DatasetId}", Dataset?.DatasetId);
                return;
            }

            // Load the event log
            EventLog = await LoadEventLogAsync();
            // Reached with Enrichment already set, so the render falls through to the full content
            // using the attribute lists and sufficiency values left from before.
            if (EventLog == null)
            {
                Logger.LogWarning("Could not load event log for dataset {DatasetId}", Dataset?.DatasetId);
                return;
            }

            // Get available case attributes
            var caseAttributes = RemainingTimePredictionHelper.GetAvailableCaseAttributes(EventLog);
            // An attribute flagged both numeric and categorical appears only in the numeric list,
            // because the categorical filter excludes numeric attributes.
            AvailableNumericAttributes = caseAttributes.Where(a => a.IsNumeric).ToList();
            AvailableCategoricalAttributes = caseAttributes.Where(a => a.IsCategorical && !a.IsNumeric).ToList();

            // Calculate data sufficiency for remaining time prediction
            DataSufficiency = RemainingTimePredictionHelper.EstimateDataSufficiency(EventLog);

            // Must come after the available lists are filled, because AutoSelectAttributes picks
            // its defaults from them.
            InitializeNotebook();

            Logger.LogInformation("Remaining Time step loaded: {CompletedCases} completed cases, {RunningCases} running cases",
                DataSufficiency.CompletedCaseCount, DataSufficiency.RunningCaseCount);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading remaining time prediction data");
            // Passes the exception message into the localized error text, then lets
            // OnParametersSetAsync finish normally.
            MessageService.ShowError(L["EasyValdetor.Common.ErrorLoadingData", ex.Message]);
        }
    }

    #endregion

    #region Enrichment Methods

    /// <summary>
    /// Decides whether the step is usable. When a configuration exists, the service is asked about
    /// the "remainingTimePrediction" step. Otherwise the presence of the case-closed column in
    /// EventLog decides. A false result is then retried against the column whenever a log is
    /// available. A true answer from either source is kept, so the column check can only turn false
    /// into true.
    /// </summary>
    private void CheckDependency()
    {
        if (Configuration != null)
        {
            // The step key string must match the one the service uses to look up this step's
            // dependencies.
            DependencySatisfied = EasyValdetorService.AreDependenciesSatisfied(Configuration, "remainingTimePrediction");
        }
        else
        {
            // If no configuration, check the CaseClosed column directly from event log
            DependencySatisfied = EventLog != null && RemainingTimePredictionHelper.HasCaseClosedColumn(EventLog);
        }

        // Additional check: ensure CaseClosed column exists
        if (!DependencySatisfied && EventLog != null)
        {
            // Check if CaseClosed column exists (case closure already configured)
            DependencySatisfied = RemainingTimePredictionHelper.HasCaseClosedColumn(EventLog);
        }
    }

    /// <summary>
    /// Goes from the dataset to its pipeline, then loads the enrichment by the pipeline's
    /// EnrichmentId. It returns null when there is no dataset or no pipeline.
    /// </summary>
    private ValdetorEnrichment? LoadEnrichmentFromDataset()
    {
        if (Dataset == null)
            return null;

        var pipeline = DbService.Database.DatasetPipelines.GetPipelineFromDataset(Dataset.DatasetId);
        if (pipeline == null)
            return null;

        var pipelineIO = new DatasetPipelineIO(DbService.Database);
        return pipelineIO.LoadEnrichment(pipeline.EnrichmentId);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Loads the event log using ValdetorCache - the standard way to load datasets.
    /// This ensures the log is properly cached per-tenant for future use.
    /// </summary>
    private async Task<SuperLog?> LoadEventLogAsync()
    {
        if (Dataset == null)
            return null;

        // Goes through the shared per-tenant cache, so later steps that ask for the same dataset
        // can reuse the loaded log.
        return await ValdetorCache.GetOrLoadLogAsync(Dataset);
    }

    /// <summary>
    /// Looks up the notebook by its exact name, which must match the name used when creating one
    /// below. A new notebook exists only in memory until HandleSave attaches it. The selection
    /// lists are not cleared here. For an existing notebook without a matching operator, they keep
    /// whatever they held, and auto-selection runs only if both are empty.
    /// </summary>
    private void InitializeNotebook()
    {
        if (Enrichment == null)
            return;

        // Uses the same literal that the new notebook is given below, so a saved notebook is found
        // again on the next visit.
        var notebook = Enrichment.FindNotebook("Remaining Time Prediction");

        if (notebook == null)
        {
            // Marks the notebook as created here, so HandleSave calls AddNotebook exactly for this
            // case.
            IsNew = true;
            ExistingBlock = null;
            Notebook = new ValdetorEnrichmentNotebook
            {
                EnrichmentNotebookId = Guid.NewGuid(),
                Name = "Remaining Time Prediction",
                Enrichment = Enrichment,
                EngineGenerated = false,
                DateCreated = DateTime.Now
            };

            // Pre-select recommended attributes
            AutoSelectAttributes();
            // Returns early because AutoSelectAttributes has already filled the selections, making
            // the empty check below unnecessary for new notebooks.
            return;
        }
        else
        {
            IsNew = false;
            ExistingBlock = null;
            Notebook = notebook;

            // Find existing block
            if (Notebook.Blocks != null)
            {
                // Only the first matching block is edited. Any further blocks of the same operator
                // type are left untouched.
                ExistingBlock = Notebook.Blocks.FirstOrDefault(b => b.Operator is OperatorPredictedRemainingTimeML);

                // Load settings from existing operator
                if (ExistingBlock?.Operator is OperatorPredictedRemainingTimeML existingOps)
                {
                    // Restores the previously saved selections so that reopening the step shows
                    // what was configured.
                    LoadSettingsFromOperator(existingOps);
                }
            }
        }

        // If no columns were loaded from operator (e.g., it was empty), auto-select recommended ones
        if (!SelectedNumericAttributes.Any() && !SelectedCategoricalAttributes.Any())
        {
            AutoSelectAttributes();
        }
    }

    /// <summary>
    /// Copies the operator's lists with ToList, so checkbox toggles do not change the stored
    /// operator until it is saved. A null list leaves the current selection as it was.
    /// </summary>
    private void LoadSettingsFromOperator(OperatorPredictedRemainingTimeML ops)
    {
        if (ops.NumericCaseAttributes != null)
        {
            SelectedNumericAttributes = ops.NumericCaseAttributes.ToList();
        }
        if (ops.CategoricalCaseAttributes != null)
        {
            SelectedCategoricalAttributes = ops.CategoricalCaseAttributes.ToList();
        }
    }

    /// <summary>
    /// Clears both selections and refills them from attributes flagged IsRecommended. IsLikelyId
    /// does not affect this choice; it only changes how a numeric row is drawn. It is also bound to
    /// the Auto Select button, so clicking it discards manual choices in both panels.
    /// </summary>
    private void AutoSelectAttributes()
    {
        SelectedNumericAttributes.Clear();
        SelectedCategoricalAttributes.Clear();

        // Auto-select recommended numeric attributes
        foreach (var attr in AvailableNumericAttributes.Where(a => a.IsRecommended))
        {
            SelectedNumericAttributes.Add(attr.ColumnName);
        }

        // Auto-select recommended categorical attributes
        foreach (var attr in AvailableCategoricalAttributes.Where(a => a.IsRecommended))
        {
            SelectedCategoricalAttributes.Add(attr.ColumnName);
        }

        // Needed when the button triggers this method outside the normal event flow, and harmless
        // when it is called during loading.
        StateHasChanged();
    }

    /// <summary>
    /// Adds a column only when it is absent, so the list never holds the same name twice.
    /// </summary>
    private void ToggleNumericAttribute(string columnName)
    {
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

    /// <summary>
    /// Works like the numeric toggle, but on the categorical selection list.
    /// </summary>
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

    /// <summary>
    /// Chooses between skipping and saving based on the loaded state. For example, with the
    /// dependency met but sufficiency failing, the button still reads Save and Continue, because
    /// nextText only checks the dependency, yet OnSkip is raised and nothing is saved.
    /// </summary>
    private async Task HandleSaveOrSkip()
    {
        // If dependency not satisfied OR data insufficient, skip without saving
        if (!DependencySatisfied || !DataSufficiency.IsSufficient)
        {
            await OnSkip.InvokeAsync();
        }
        else
        {
            await HandleSave();
        }
    }

    /// <summary>
    /// Builds a fresh operator from the current selections and writes it into the notebook. It
    /// saves the notebook, records the step in the configuration, then reports completion. On any
    /// exception it shows an error, clears Saving and leaves the user on the step without raising
    /// OnComplete.
    /// </summary>
    private async Task HandleSave()
    {
        // Without a notebook or an enrichment there is nothing to write into, so the parent is
        // told the step did not succeed.
        if (Notebook == null || Enrichment == null)
        {
            await OnComplete.InvokeAsync(false);
            return;
        }

        Saving = true;
        // Renders the busy state before the awaited saves begin, so the wrapper can show its
        // loading indicator.
        await InvokeAsync(StateHasChanged);

        try
        {
            // Completed cases are those whose "~CaseClosed" value is "True". The remaining
            // settings are fixed values, not user choices. ToList gives the operator its own
            // copies, so toggles after saving do not alter it.
            var ops = new OperatorPredictedRemainingTimeML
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

            // Replacing the operator keeps the block's position in the notebook. Without an
            // existing block, a new one is appended at the end.
            if (ExistingBlock != null)
            {
                ExistingBlock.Operator = ops;
                ExistingBlock.Title = "Remaining Time Prediction (ML)";
            }
            else
            {
                var block = new EnrichmentBlock(ops)
                {
                    Title = "Remaining Time Prediction (ML)",
                    DateCreated = DateTime.UtcNow
                };
                Notebook.AddLast(block);
            }

            // Attaches the notebook only when it was created in InitializeNotebook. An existing
            // notebook is already part of the enrichment.
            if (IsNew)
            {
                Enrichment.AddNotebook(Notebook);
            }

            // Persists the notebook with its new or updated block.
            ApplicationState?.SaveDatasetNotebook(Notebook);

            // Update EasyValdetor configuration step status
            if (Configuration != null && Dataset != null)
            {
                // Marks the step done and records which notebook and which columns were used, so
                // the configuration reflects the saved operator.
                Configuration.Steps.RemainingTimePrediction.Status = "completed";
                Configuration.Steps.RemainingTimePrediction.CompletedDate = DateTime.UtcNow;
                Configuration.Steps.RemainingTimePrediction.NotebookId = Notebook.EnrichmentNotebookId;
                Configuration.Steps.RemainingTimePrediction.NumericAttributes = SelectedNumericAttributes;
                Configuration.Steps.RemainingTimePrediction.CategoricalAttributes = SelectedCategoricalAttributes;

                // Saved under the dataset's ProjectId.
                await EasyValdetorService.SaveConfigurationAsync(Dataset.ProjectId, Configuration);
            }

            MessageService.ShowSuccess(L["EasyValdetor.RemainingTime.SaveSuccess"]);

            // Cleared and rerendered before OnComplete, so the spinner is gone if the parent keeps
            // this step visible.
            Saving = false;
            await InvokeAsync(StateHasChanged);
            await OnComplete.InvokeAsync(true);
        }
        catch (Exception ex)
        {
            // Logs the error and shows a message, and does not raise OnComplete, so the wizard
            // stays on this step.
            Logger.LogError(ex, "Error saving remaining time prediction configuration");
            MessageService.ShowError(L["EasyValdetor.Common.ErrorSaving", ex.Message]);
            Saving = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    #endregion

    #region Rendering

    /// <summary>
    /// The sequence numbers are fixed literals, so the renderer can match elements between renders.
    /// The button text depends only on whether the dependency is satisfied.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        string nextText = DependencySatisfied
            ? L["EasyValdetor.Common.SaveAndContinue"]
            : L["EasyValdetor.RemainingTime.SkipToContinue"];

        builder.OpenComponent<WizardStepWrapper>(0);
        builder.AddComponentParameter(1, "Title", (string)L["EasyValdetor.RemainingTime.Title"]);
        builder.AddComponentParameter(2, "Subtitle", (string)L["EasyValdetor.RemainingTime.Subtitle"]);
        builder.AddComponentParameter(3, "WhyItMatters", (string)L["EasyValdetor.RemainingTime.WhyItMatters"]);
        builder.AddComponentParameter(4, "ShowBack", true);
        builder.AddComponentParameter(5, "ShowSkip", true);
        builder.AddComponentParameter(6, "ShowNext", true);
        builder.AddComponentParameter(7, "NextButtonText", nextText);
        builder.AddComponentParameter(8, "IsLoading", Saving);
        // Back and Skip forward straight to the parent's callbacks, while Next is routed through
        // HandleSaveOrSkip.
        builder.AddComponentParameter(9, "OnBack", EventCallback.Factory.Create(this, OnBack));
        builder.AddComponentParameter(10, "OnSkip", EventCallback.Factory.Create(this, OnSkip));
        builder.AddComponentParameter(11, "OnNext", EventCallback.Factory.Create(this, new Func<Task>(HandleSaveOrSkip)));
        // Passes RenderStepContent as the wrapper's body, so the body is rebuilt each time the
        // wrapper renders it.
        builder.AddAttribute(12, "ChildContent", (RenderFragment)RenderStepContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Checks the states in a fixed order: no dataset, loading, dependency missing, no enrichment,
    /// then the full form. Each state hides the ones after it, so a missing dependency is reported
    /// even if the enrichment is also missing.
    /// </summary>
    private void RenderStepContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "tw-space-y-6");

        if (Dataset == null)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-text-center tw-py-12");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-text-bodytext");
            builder.AddMarkupContent(19, "<i class=\"fas fa-exclamation-triangle tw-text-4xl tw-mb-4\"></i>");
            builder.OpenElement(20, "p");
            builder.AddContent(21, (string)L["EasyValdetor.Common.SelectDatasetFirst"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Loading)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-flex tw-items-center tw-justify-center tw-py-12");
            builder.OpenComponent<SuperLoadingComponent>(24);
            builder.AddComponentParameter(25, "Text", (string)L["EasyValdetor.RemainingTime.LoadingSettings"]);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (!DependencySatisfied)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-bg-yellow-50 tw-border tw-border-yellow-200 tw-rounded-lg tw-p-6 tw-text-center");
            builder.AddMarkupContent(28, "<i class=\"fas fa-lock tw-text-yellow-500 tw-text-4xl tw-mb-4\"></i>");
            builder.OpenElement(29, "h3");
            builder.AddAttribute(30, "class", "tw-text-lg tw-font-semibold tw-text-yellow-800 tw-mb-2");
            builder.AddContent(31, (string)L["EasyValdetor.RemainingTime.CaseClosureRequired"]);
            builder.CloseElement();
            builder.OpenElement(33, "p");
            builder.AddAttribute(34, "class", "tw-text-yellow-700 tw-mb-4");
            builder.AddContent(35, (string)L["EasyValdetor.RemainingTime.CaseClosureRequiredDescription"]);
            builder.CloseElement();
            builder.OpenElement(37, "p");
            builder.AddAttribute(38, "class", "tw-text-sm tw-text-yellow-600");
            builder.AddContent(39, (string)L["EasyValdetor.RemainingTime.CaseClosureRequiredHint"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Enrichment == null)
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "tw-text-center tw-py-12");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "tw-text-bodytext");
            builder.AddMarkupContent(44, "<i class=\"fas fa-exclamation-triangle tw-text-4xl tw-mb-4 tw-text-yellow-500\"></i>");
            builder.OpenElement(45, "p");
            builder.AddContent(46, (string)L["EasyValdetor.Common.NoEnrichmentPipeline"]);
            builder.CloseElement();
            builder.OpenElement(48, "p");
            builder.AddAttribute(49, "class", "tw-text-sm tw-mt-2");
            builder.AddContent(50, (string)L["EasyValdetor.RemainingTime.EnsureEnriched"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            RenderDataSufficiency(builder);
            RenderAttributeSelection(builder);
            RenderSelectionSummary(builder);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Colors the panel green or red from IsSufficient. When the data is insufficient, it adds a
    /// message filled with the minimum required and the completed count, for example 30 and 4.
    /// </summary>
    private void RenderDataSufficiency(RenderTreeBuilder builder)
    {
        bool sufficient = DataSufficiency.IsSufficient;

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "tw-border tw-rounded-lg tw-p-4 " + (sufficient ? "tw-border-green-200 tw-bg-green-50" : "tw-border-red-200 tw-bg-red-50"));

        builder.OpenElement(53, "h3");
        builder.AddAttribute(54, "class", "tw-font-medium tw-mb-2 " + (sufficient ? "tw-text-green-800" : "tw-text-red-800"));
        builder.OpenElement(55, "i");
        builder.AddAttribute(56, "class", (sufficient ? "fas fa-check-circle tw-text-green-500" : "fas fa-exclamation-circle tw-text-red-500") + " tw-mr-2");
        builder.CloseElement();
        builder.AddMarkupContent(57, " ");
        builder.AddContent(58, (string)L["EasyValdetor.RemainingTime.TrainingDataCheck"]);
        builder.CloseElement();

        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "tw-grid tw-grid-cols-3 tw-gap-4 tw-text-center tw-mt-3");

        builder.OpenElement(62, "div");
        builder.OpenElement(63, "p");
        builder.AddAttribute(64, "class", "tw-text-2xl tw-font-bold tw-text-headertext");
        // The "N0" format adds group separators and drops decimals, so 12345 shows as 12,345 under
        // an en-US culture.
        builder.AddContent(65, DataSufficiency.TotalCaseCount.ToString("N0"));
        builder.CloseElement();
        builder.OpenElement(67, "p");
        builder.AddAttribute(68, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(69, (string)L["EasyValdetor.CaseClosure.TotalCases"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(71, "div");
        builder.OpenElement(72, "p");
        builder.AddAttribute(73, "class", "tw-text-2xl tw-font-bold tw-text-green-600");
        builder.AddContent(74, DataSufficiency.CompletedCaseCount.ToString("N0"));
        builder.CloseElement();
        builder.OpenElement(76, "p");
        builder.AddAttribute(77, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(78, (string)L["EasyValdetor.RemainingTime.CompletedTraining"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(80, "div");
        builder.OpenElement(81, "p");
        builder.AddAttribute(82, "class", "tw-text-2xl tw-font-bold tw-text-blue-600");
        builder.AddContent(83, DataSufficiency.RunningCaseCount.ToString("N0"));
        builder.CloseElement();
        builder.OpenElement(85, "p");
        builder.AddAttribute(86, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(87, (string)L["EasyValdetor.RemainingTime.RunningPrediction"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        if (!sufficient)
        {
            builder.OpenElement(88, "p");
            builder.AddAttribute(89, "class", "tw-text-sm tw-text-red-600 tw-mt-3");
            builder.AddContent(90, (string)L["EasyValdetor.RemainingTime.InsufficientData", DataSufficiency.MinimumRequired, DataSufficiency.CompletedCaseCount]);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the two side-by-side attribute panels. Only the numeric panel has the Auto Select
    /// button, but clicking it resets both selections.
    /// </summary>
    private void RenderAttributeSelection(RenderTreeBuilder builder)
    {
        builder.OpenElement(91, "div");
        builder.AddAttribute(92, "class", "tw-flex tw-w-full tw-space-x-6");

        // Numeric attributes
        builder.OpenElement(93, "div");
        builder.AddAttribute(94, "class", "tw-flex-1 tw-border tw-rounded-lg tw-p-4");
        builder.OpenElement(95, "div");
        builder.AddAttribute(96, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3");
        builder.OpenElement(97, "div");
        builder.OpenElement(98, "h3");
        builder.AddAttribute(99, "class", "tw-font-medium tw-text-headertext");
        builder.AddContent(100, (string)L["EasyValdetor.RemainingTime.NumericAttributes"]);
        builder.CloseElement();
        builder.OpenElement(102, "p");
        builder.AddAttribute(103, "class", "tw-text-xs tw-text-bodytext tw-mt-1");
        builder.AddContent(104, (string)L["EasyValdetor.RemainingTime.NumericAttributesDescription"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(106, "button");
        builder.AddAttribute(107, "class", "tw-text-xs tw-text-primary hover:tw-text-primary-hover tw-underline");
        // Wraps the parameterless AutoSelectAttributes as a mouse-event callback.
        builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AutoSelectAttributes));
        builder.AddContent(109, (string)L["EasyValdetor.RemainingTime.AutoSelect"]);
        builder.CloseElement();
        builder.CloseElement();

        if (AvailableNumericAttributes.Any())
        {
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "tw-space-y-2 tw-max-h-48 tw-overflow-y-auto");
            foreach (var attr in AvailableNumericAttributes)
            {
                builder.OpenElement(112, "label");
                // Dims rows flagged as likely identifiers, even when they are selected.
                builder.AddAttribute(113, "class", "tw-flex tw-items-center tw-cursor-pointer tw-p-2 tw-rounded hover:tw-bg-gray-50 " + (attr.IsLikelyId ? "tw-opacity-50" : ""));
                builder.OpenElement(114, "input");
                builder.AddAttribute(115, "type", "checkbox");
                // The checked state is read from the selection list on every render, so the
                // checkbox always reflects the list rather than the browser's own state.
                builder.AddAttribute(116, "checked", SelectedNumericAttributes.Contains(attr.ColumnName));
                // The foreach variable is new on each iteration, so each lambda toggles the column
                // of its own row.
                builder.AddAttribute(117, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleNumericAttribute(attr.ColumnName)));
                builder.AddAttribute(118, "class", "tw-h-4 tw-w-4 tw-rounded tw-border-gray-300 tw-text-primary focus:tw-ring-primary tw-mr-3");
                builder.CloseElement();
                builder.OpenElement(120, "span");
                builder.AddAttribute(121, "class", "tw-flex-1 tw-text-sm");
                builder.AddContent(122, attr.DisplayName);
                builder.CloseElement();
                // Hides the recommended tag on likely-ID rows, even though AutoSelectAttributes
                // may still select them.
                if (attr.IsRecommended && !attr.IsLikelyId)
                {
                    builder.OpenElement(123, "span");
                    builder.AddAttribute(124, "class", "tw-text-xs tw-text-green-500 tw-ml-2");
                    builder.AddContent(125, "(");
                    builder.AddContent(126, (string)L["EasyValdetor.RemainingTime.Recommended"]);
                    builder.AddContent(127, ")");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(128, "p");
            builder.AddAttribute(129, "class", "tw-text-sm tw-text-gray-400 tw-italic");
            builder.AddContent(130, (string)L["EasyValdetor.RemainingTime.NoNumericAttributes"]);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Categorical attributes
        builder.OpenElement(132, "div");
        builder.AddAttribute(133, "class", "tw-flex-1 tw-border tw-rounded-lg tw-p-4");
        builder.OpenElement(134, "div");
        builder.AddAttribute(135, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3");
        builder.OpenElement(136, "div");
        builder.OpenElement(137, "h3");
        builder.AddAttribute(138, "class", "tw-font-medium tw-text-headertext");
        builder.AddContent(139, (string)L["EasyValdetor.RemainingTime.CategoricalAttributes"]);
        builder.CloseElement();
        builder.OpenElement(141, "p");
        builder.AddAttribute(142, "class", "tw-text-xs tw-text-bodytext tw-mt-1");
        builder.AddContent(143, (string)L["EasyValdetor.RemainingTime.CategoricalAttributesDescription"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        if (AvailableCategoricalAttributes.Any())
        {
            builder.OpenElement(144, "div");
            builder.AddAttribute(145, "class", "tw-space-y-2 tw-max-h-48 tw-overflow-y-auto");
            foreach (var attr in AvailableCategoricalAttributes)
            {
                builder.OpenElement(146, "label");
                builder.AddAttribute(147, "class", "tw-flex tw-items-center tw-cursor-pointer tw-p-2 tw-rounded hover:tw-bg-gray-50");
                builder.OpenElement(148, "input");
                builder.AddAttribute(149, "type", "checkbox");
                builder.AddAttribute(150, "checked", SelectedCategoricalAttributes.Contains(attr.ColumnName));
                builder.AddAttribute(151, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleCategoricalAttribute(attr.ColumnName)));
                builder.AddAttribute(152, "class", "tw-h-4 tw-w-4 tw-rounded tw-border-gray-300 tw-text-primary focus:tw-ring-primary tw-mr-3");
                builder.CloseElement();
                builder.OpenElement(154, "span");
                builder.AddAttribute(155, "class", "tw-flex-1 tw-text-sm");
                builder.AddContent(156, attr.DisplayName);
                builder.CloseElement();
                builder.OpenElement(158, "span");
                builder.AddAttribute(159, "class", "tw-text-xs tw-text-gray-400 tw-ml-2");
                builder.AddContent(160, "(");
                // Casting to object picks the object overload of AddContent, which renders the
                // count as text.
                builder.AddContent(161, (object)attr.DistinctValueCount);
                builder.AddContent(162, " values)");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(163, "p");
            builder.AddAttribute(164, "class", "tw-text-sm tw-text-gray-400 tw-italic");
            builder.AddContent(165, (string)L["EasyValdetor.RemainingTime.NoCategoricalAttributes"]);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Shows how many columns are selected in each list, then a fixed description of the output
    /// columns that does not depend on the selection.
    /// </summary>
    private void RenderSelectionSummary(RenderTreeBuilder builder)
    {
        builder.OpenElement(166, "div");
        builder.AddAttribute(167, "class", "tw-bg-gray-50 tw-rounded-lg tw-p-4");
        builder.OpenElement(168, "h3");
        builder.AddAttribute(169, "class", "tw-font-medium tw-mb-2 tw-text-headertext");
        builder.AddContent(170, (string)L["EasyValdetor.RemainingTime.SelectionSummary"]);
        builder.CloseElement();
        builder.OpenElement(172, "p");
        builder.AddAttribute(173, "class", "tw-text-sm");
        builder.AddContent(174, (string)L["EasyValdetor.RemainingTime.NumericSelected", SelectedNumericAttributes.Count]);
        builder.AddMarkupContent(175, " | ");
        builder.AddContent(176, (string)L["EasyValdetor.RemainingTime.CategoricalSelected", SelectedCategoricalAttributes.Count]);
        builder.CloseElement();
        builder.OpenElement(178, "p");
        builder.AddAttribute(179, "class", "tw-text-xs tw-text-bodytext tw-mt-1");
        builder.AddContent(180, (string)L["EasyValdetor.RemainingTime.AutoIncludeNote"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(181, "div");
        builder.AddAttribute(182, "class", "tw-border tw-rounded-lg tw-p-4 tw-border-blue-200 tw-bg-blue-50");
        builder.OpenElement(183, "h3");
        builder.AddAttribute(184, "class", "tw-font-medium tw-mb-2 tw-text-blue-800");
        builder.AddContent(185, (string)L["EasyValdetor.RemainingTime.NewColumnsCreated"]);
        builder.CloseElement();
        builder.OpenElement(187, "ul");
        builder.AddAttribute(188, "class", "tw-text-sm tw-text-blue-700 tw-space-y-1");
        builder.OpenElement(189, "li");
        // Written as raw markup, and safe to do so only because the string is a constant with no
        // user data.
        builder.AddMarkupContent(190, "<code class=\"tw-bg-blue-100 tw-px-1 tw-rounded\">~PredictedRemainingTime</code> - ");
        builder.AddContent(191, (string)L["EasyValdetor.RemainingTime.PredictedRemainingDuration"]);
        builder.CloseElement();
        builder.OpenElement(193, "li");
        builder.AddMarkupContent(194, "<code class=\"tw-bg-blue-100 tw-px-1 tw-rounded\">~PredictionConfidence</code> - ");
        builder.AddContent(195, (string)L["EasyValdetor.RemainingTime.ModelConfidenceScore"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    #endregion
}
