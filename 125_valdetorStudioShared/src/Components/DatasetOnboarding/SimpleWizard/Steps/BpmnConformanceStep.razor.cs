/*
 * Runs a BPMN conformance check for one dataset inside an onboarding wizard. It loads the
 * dataset's event log, accepts an uploaded BPMN XML file, converts it to a Petri net for summary
 * counts, and asks VariantClassificationService to score each trace variant against the model. On
 * first render it loads the log and then restores any OperatorBpmnConformance block already stored
 * in the "Engine Controlled" notebook; if the log loaded, this re-runs the check. Uploads, the
 * threshold slider and the filter checkboxes all change shared component state (UploadedBpmnXml,
 * ConformanceResult, DisplayVariants, HasChanges), and BuildRenderTree picks one view from
 * IsLoading, IsCalculating and whether XML is present. SaveAsync writes a single conformance block
 * back to the notebook, replacing earlier ones, and the disable dialog removes those blocks and
 * clears the uploaded model.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository.Models;
using valdetor.BlockViews.VariantClassification;
using valdetor.Engine.Discovery.Bpmn;
using valdetor.Engine.Discovery.PetriNet;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Models;
using valdetor.Studio.Shared.Resources;
using ValdetorApplicationState = valdetor.Studio.Shared.ValdetorApplicationState;
using DatasetService = valdetor.Studio.Shared.Services.DatasetService;
using System.Drawing;
using System.Globalization;
using valdetor.Studio.Helpers;
using valdetor.Shared.Components.VariantList;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard.Steps;

/// <summary>
/// Wizard step for BPMN Conformance checking.
/// Allows users to upload a BPMN 2.0 model and analyzes event log traces against it.
/// </summary>
public class BpmnConformanceStep : ComponentBase, IWizardStep
{
    /// <summary>
    /// Cascading application state; SaveAsync and DisableFeature persist the edited notebook
    /// through its SaveDatasetNotebook method.
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    /// <summary>
    /// The enrichment containing the notebooks and operators.
    /// </summary>
    [Parameter]
    public required ValdetorEnrichment Enrichment { get; set; }

    /// <summary>
    /// Guid.Empty is treated as no selection: LoadDataAsync stops with an error before calling
    /// DatasetService.
    /// </summary>
    [Parameter]
    public Guid DatasetId { get; set; }

    /// <summary>
    /// Step information.
    /// </summary>
    [Parameter]
    public WizardStepInfo? StepInfo { get; set; }

    /// <summary>
    /// Callback when the step is saved.
    /// </summary>
    [Parameter]
    public EventCallback OnSaved { get; set; }

    /// <summary>
    /// Only SaveAsync uses this, to show a save error; every other failure is shown through
    /// ErrorMessage in the rendered banner.
    /// </summary>
    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required ILogger<BpmnConformanceStep> Logger { get; set; }

    /// <summary>
    /// Resolves DatasetId to the dataset record whose event log is then loaded.
    /// </summary>
    [Inject]
    public required DatasetService DatasetService { get; set; }

    /// <summary>
    /// Localizer for every user-facing label in the render methods; some keys take format
    /// arguments, such as the file name or the place and transition counts.
    /// </summary>
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Shows the spinner view while true; OnAfterRenderAsync sets it false in its finally block
    /// once loading ends, whatever the outcome.
    /// </summary>
    protected bool IsLoading { get; set; } = false;
    /// <summary>
    /// When set, the error banner is rendered above whichever view is current, so an error can
    /// appear together with the upload prompt or the model view. HandleFileSelected and RemoveFile
    /// reset it.
    /// </summary>
    protected bool HasError { get; set; }
    protected string? ErrorMessage { get; set; }
    /// <summary>
    /// Set by restoring an existing block or by a successful upload; SaveAsync writes nothing while
    /// it is false.
    /// </summary>
    public bool IsEnabled { get; set; } = false;
    /// <summary>
    /// True once a conformance block exists in the notebook, either restored at load or written by
    /// SaveAsync; it switches the save button text between save and update.
    /// </summary>
    public bool IsConfigured { get; private set; } = false;

    public bool HasValidData
    {
        // Needs both uploaded XML and a successful classification result; a model whose check
        // failed or has not run yet does not count as valid data.
        get => !string.IsNullOrEmpty(UploadedBpmnXml) && (ConformanceResult?.IsSuccess ?? false);
    }
    /// <summary>
    /// Marks unsaved edits: uploads, threshold changes and RemoveFile set it, and SaveAsync clears
    /// it. The save button is disabled while it is false.
    /// </summary>
    public bool HasChanges { get; private set; } = false;

    /// <summary>
    /// Shown in the model header and saved as the operator's ModelName; it falls back to "BPMN
    /// Model" when a restored block has no name.
    /// </summary>
    private string? UploadedFileName { get; set; }
    /// <summary>
    /// Full XML text of the current model. Whether it is present decides between the upload prompt
    /// and the model view, and it is passed unchanged to the conformance service.
    /// </summary>
    private string? UploadedBpmnXml { get; set; }
    /// <summary>
    /// Drives the progress view; RunConformanceCheckAsync sets it while working and clears it in
    /// its finally block.
    /// </summary>
    private bool IsCalculating { get; set; } = false;
    /// <summary>
    /// Progress text that RunConformanceCheckAsync updates between its stages.
    /// </summary>
    private string CalculationStatus { get; set; } = "";

    // Results
    private VariantClassificationResult? ConformanceResult { get; set; }
    /// <summary>
    /// One row per classified variant, in the order the service returned them, with conformance
    /// flags that HandleThresholdChange recomputes in place.
    /// </summary>
    private List<BpmnVariantDisplayItem> DisplayVariants { get; set; } = new();
    /// <summary>
    /// Variants with a fitness score at or above this value count as conforming. It defaults to 0.8
    /// and is overwritten by a restored configuration or by the slider.
    /// </summary>
    private double FitnessThreshold { get; set; } = 0.8;
    /// <summary>
    /// Filter toggles bound to the checkboxes in the results panel; they affect only
    /// FilteredVariants, not the summary counts.
    /// </summary>
    private bool ShowConforming { get; set; } = true;
    private bool ShowNonConforming { get; set; } = true;
    /// <summary>
    /// Summary counts from the Petri net built in RunConformanceCheckAsync; they are shown in the
    /// model header and reset to zero by RemoveFile.
    /// </summary>
    private int BpmnActivityCount { get; set; }
    private int PetriNetPlaceCount { get; set; }
    private int PetriNetTransitionCount { get; set; }

    // Event log data
    private SuperLog? EventLog { get; set; }
    /// <summary>
    /// True only after LoadDataAsync passes every check; LoadExistingConfiguration re-runs the
    /// check automatically only when this is set.
    /// </summary>
    private bool DataLoaded { get; set; } = false;

    // Activity color mapping
    private Dictionary<string, Color> ActivityColors { get; set; } = new();

    // Disable confirmation
    private bool ShowDisableDialog { get; set; } = false;

    /// <summary>
    /// Keeps a variant unless its category is switched off: a conforming row needs ShowConforming
    /// and a non-conforming row needs ShowNonConforming. With both boxes cleared the list is empty;
    /// with both ticked every row passes.
    /// </summary>
    private IEnumerable<BpmnVariantDisplayItem> FilteredVariants =>
        DisplayVariants.Where(v => (ShowConforming || !v.IsConforming) && (ShowNonConforming || v.IsConforming));

    /// <summary>
    /// These counts are recomputed from DisplayVariants on each access, so they follow threshold
    /// changes without separate bookkeeping. The case counts sum CaseCount per side; for example,
    /// conforming variants of 30 and 15 cases give 45.
    /// </summary>
    private int ConformingVariantCount => DisplayVariants.Where(v => v.IsConforming).Count();
    private int NonConformingVariantCount => DisplayVariants.Where(v => !v.IsConforming).Count();
    private int ConformingCaseCount => DisplayVariants.Where(v => v.IsConforming).Sum(v => v.CaseCount);
    private int NonConformingCaseCount => DisplayVariants.Where(v => !v.IsConforming).Sum(v => v.CaseCount);

    /// <summary>
    /// Three bands: at or above FitnessThreshold, from 0.5 up to the threshold, and below 0.5 (see
    /// GetConformanceLevel).
    /// </summary>
    private enum ConformanceLevel { Conforming, Borderline, NonConforming }

    /// <summary>
    /// Wraps one VariantClassificationItem with a row number and the threshold-dependent flags.
    /// IsConforming and Level are settable so a threshold change can update rows without re-running
    /// the check; the remaining values read through to the wrapped item.
    /// </summary>
    private class BpmnVariantDisplayItem
    {
        public int RowNumber { get; set; }
        public required VariantClassificationItem Variant { get; set; }
        public double FitnessScore { get; set; }
        public bool IsConforming { get; set; }
        public ConformanceLevel Level { get; set; }
        public int CaseCount => Variant.CaseCount;
        public double Percentage => Variant.Percentage;
        public string VariantSequence => Variant.VariantFullString;
    }

    /// <summary>
    /// Loading runs after the first render rather than during initialization. Data is loaded before
    /// configuration because the automatic re-check in LoadExistingConfiguration needs EventLog and
    /// DataLoaded. Either way, the finally block ends the loading state and requests a re-render
    /// through InvokeAsync.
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
                // Only exceptions that escape both loaders reach this point; each loader catches
                // its own, so this is a last-resort banner.
                Logger.LogError(ex, "Error initializing BPMN Conformance step");
                HasError = true;
                ErrorMessage = $"Failed to initialize: {ex.Message}";
            }
            finally
            {
                IsLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    /// <summary>
    /// Walks a chain of guards: an empty id, a missing dataset, a missing log, and a log with no
    /// case rows each set HasError with a message and return early, leaving DataLoaded false.
    /// Activity colours are built only when all guards pass. Exceptions are caught here and turned
    /// into an error message instead of reaching the caller.
    /// </summary>
    private async Task LoadDataAsync()
    {
        try
        {
            if (DatasetId == Guid.Empty)
            {
                Logger.LogWarning("DatasetId is empty, cannot load BPMN Conformance data");
                HasError = true;
                ErrorMessage = "No dataset selected.";
                return;
            }

            var dataset = DatasetService.GetDataset(DatasetId);
            if (dataset == null)
            {
                Logger.LogWarning("Dataset not found: {DatasetId}", DatasetId);
                HasError = true;
                ErrorMessage = "Dataset not found.";
                return;
            }

            // Fetches the event log for the dataset through the static TenantCache.ValdetorCache;
            // a null result is treated as a load failure.
            EventLog = await TenantCache.ValdetorCache.GetOrLoadLogAsync(dataset);
            if (EventLog == null)
            {
                Logger.LogWarning("Failed to load event log for dataset: {DatasetId}", DatasetId);
                HasError = true;
                ErrorMessage = "Failed to load event log.";
                return;
            }

            // A log with a missing or empty case view is rejected, because conformance is computed
            // over CaseView rows.
            if (EventLog.CaseView?.Rows == null || EventLog.CaseView.Rows.Count == 0)
            {
                Logger.LogWarning("No cases in event log for dataset: {DatasetId}", DatasetId);
                HasError = true;
                ErrorMessage = "No cases found in the event log.";
                return;
            }

            DataLoaded = true;
            // Colours depend on the loaded CaseView, so they are built only after every guard has
            // passed.
            InitializeActivityColors();
            Logger.LogInformation("Loaded BPMN Conformance data: {CaseCount} cases", EventLog.CaseView.Rows.Count);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading BPMN Conformance data for dataset: {DatasetId}", DatasetId);
            HasError = true;
            ErrorMessage = $"Error loading data: {ex.Message}";
        }
    }

    /// <summary>
    /// Restores a saved configuration from the first block in the "Engine Controlled" notebook
    /// whose operator is OperatorBpmnConformance; if there is no notebook or no such block, the
    /// step stays unconfigured. HasChanges stays false, so a restored model starts with the save
    /// button disabled. Errors are logged but not shown.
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

            // The notebook name is a literal that must match the one SaveAsync creates and
            // DisableFeature looks up.
            var notebook = Enrichment.FindNotebook("Engine Controlled");
            if (notebook == null)
                return;

            var bc = notebook.Blocks?.FirstOrDefault(b => b.Operator is OperatorBpmnConformance)?.Operator
                     as OperatorBpmnConformance;

            if (bc != null)
            {
                UploadedBpmnXml = bc.BpmnXml;
                UploadedFileName = bc.ModelName ?? "BPMN Model";
                // Restored before the automatic check below runs, because RunConformanceCheckAsync
                // classifies variants with the current FitnessThreshold.
                FitnessThreshold = bc.FitnessThreshold;
                IsEnabled = true;
                IsConfigured = true;
                // Also marks the passed-in StepInfo as configured, when one was supplied.
                if (StepInfo != null) StepInfo.IsConfigured = true;

                // Auto-check conformance
                if (DataLoaded && !string.IsNullOrEmpty(UploadedBpmnXml))
                    RunConformanceCheckAsync();

                Logger.LogDebug("Loaded existing BPMN Conformance configuration: {FileName}", UploadedFileName);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading existing BPMN Conformance configuration");
        }
    }

    #region Activity Colors

    /// <summary>
    /// Gives every activity in the case view a colour. By default palette entries are used in
    /// order, wrapping with a modulo, so with a 20-colour palette the 21st activity (i = 20) reuses
    /// index 0. A non-empty colour stored in the log's activity info overrides the palette entry.
    /// </summary>
    private void InitializeActivityColors()
    {
        if (EventLog?.CaseView == null) return;

        // Cleared first so a repeated call leaves no entries for activities that are no longer in
        // the log.
        ActivityColors.Clear();

        var activities = EventLog.CaseView.GetAllActivities(false).ToList();
        var palette = ColorHelper.VisuallyDistinctColors;
        for (var i = 0; i < activities.Count; i++)
        {
            var activity = activities[i];
            var colorIndex = i % palette.Length;
            var color = ColorTranslator.FromHtml(palette[colorIndex]);
            var activityInfo = EventLog.CaseView.Log?.ActivityInfoList?.FindInfo(activity);
            if (activityInfo != null && !string.IsNullOrEmpty(activityInfo.Color))
            {
                color = ColorTranslator.FromHtml(activityInfo.Color);
            }
            ActivityColors[activity] = color;
        }
    }

    /// <summary>
    /// Returns the activity's DisplayName from the log's activity info when one is set and
    /// non-empty, otherwise the raw activity name. It is passed to VariantListDisplay as a lookup
    /// delegate.
    /// </summary>
    private string GetActivityDisplayName(string activityName)
    {
        if (EventLog?.CaseView?.Log != null)
        {
            var activityInfo = EventLog.CaseView.Log.ActivityInfoList?.FindInfo(activityName);
            if (activityInfo != null && !string.IsNullOrEmpty(activityInfo.DisplayName))
            {
                return activityInfo.DisplayName;
            }
        }
        return activityName;
    }

    #endregion

    #region VariantListDisplay Helpers

    /// <summary>
    /// Maps every display row, ignoring the filter toggles, into the item type VariantListDisplay
    /// expects; Tag keeps a reference back to the source row.
    /// </summary>
    private List<VariantListItem> GetVariantListItems()
    {
        return DisplayVariants.Select(v => new VariantListItem
        {
            RowNumber = v.RowNumber,
            IsConforming = v.IsConforming,
            CaseCount = v.CaseCount,
            Percentage = v.Percentage,
            FitnessScore = v.FitnessScore,
            Activities = ParseVariantActivities(v.VariantSequence),
            ConformanceLevel = ConvertToVariantConformanceLevel(v.Level),
            Tag = v
        }).ToList();
    }

    /// <summary>
    /// Same mapping as GetVariantListItems, but over FilteredVariants. The results view passes this
    /// to the list, so toggling a checkbox rebuilds the items on the next render.
    /// </summary>
    private List<VariantListItem> GetFilteredVariantListItems()
    {
        var filtered = FilteredVariants;
        return filtered.Select(v => new VariantListItem
        {
            RowNumber = v.RowNumber,
            IsConforming = v.IsConforming,
            CaseCount = v.CaseCount,
            Percentage = v.Percentage,
            FitnessScore = v.FitnessScore,
            Activities = ParseVariantActivities(v.VariantSequence),
            ConformanceLevel = ConvertToVariantConformanceLevel(v.Level),
            Tag = v
        }).ToList();
    }

    /// <summary>
    /// Splits a variant string on '|' and drops empty pieces, so "A|B||C" yields A, B and C; null
    /// or empty input yields an empty array.
    /// </summary>
    private static string[] ParseVariantActivities(string variant)
    {
        if (string.IsNullOrEmpty(variant))
            return Array.Empty<string>();
        return variant.Split('|', StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Translates the private band enum to the list component's enum; any value outside the three
    /// defined members maps to Unknown.
    /// </summary>
    private static VariantConformanceLevel ConvertToVariantConformanceLevel(ConformanceLevel level)
    {
        return level switch
        {
            ConformanceLevel.Conforming => VariantConformanceLevel.Conforming,
            ConformanceLevel.Borderline => VariantConformanceLevel.Borderline,
            ConformanceLevel.NonConforming => VariantConformanceLevel.NonConforming,
            _ => VariantConformanceLevel.Unknown
        };
    }

    #endregion

    #region File Upload

    /// <summary>
    /// Validates and reads an uploaded model, then starts a conformance check. The checks run in
    /// order: extension .bpmn or .xml, size at most 10 MB, non-blank content, and '&lt;' as the
    /// first non-whitespace character. Any failure sets the error banner and returns without
    /// touching the current model, so a rejected file leaves the previous upload in place. A null
    /// file does nothing beyond clearing the error.
    /// </summary>
    private async Task HandleFileSelected(InputFileChangeEventArgs e)
    {
        try
        {
            // The banner from an earlier failure is cleared before the new file is inspected.
            HasError = false;
            ErrorMessage = null;

            var file = e.File;
            if (file != null)
            {
                // The extension is lower-cased before comparison, so MODEL.BPMN is accepted.
                var extension = Path.GetExtension(file.Name).ToLowerInvariant();
                if (extension != ".bpmn" && extension != ".xml")
                {
                    HasError = true;
                    ErrorMessage = "Please upload a valid BPMN file (.bpmn or .xml)";
                    return;
                }

                // 10 * 1024 * 1024 = 10,485,760 bytes. The same value is passed to OpenReadStream
                // so that the stream's own size limit, which is lower by default, does not reject
                // files this check allows.
                const long maxSize = 10 * 1024 * 1024;
                if (file.Size > maxSize)
                {
                    HasError = true;
                    ErrorMessage = "File size exceeds 10MB limit.";
                    return;
                }

                // Both the stream and the reader are disposed when the method leaves this block.
                using var stream = file.OpenReadStream(maxSize);
                using var reader = new StreamReader(stream);
                var content = await reader.ReadToEndAsync();

                if (string.IsNullOrWhiteSpace(content))
                {
                    HasError = true;
                    ErrorMessage = "File is empty.";
                    return;
                }

                // Only a quick check of the first character; the text is not parsed as XML here,
                // so malformed BPMN surfaces later as a conversion or service failure.
                if (!content.TrimStart().StartsWith("<?xml") && !content.TrimStart().StartsWith("<"))
                {
                    HasError = true;
                    ErrorMessage = "File does not appear to be valid XML.";
                    return;
                }

                // The model is accepted only after every check passes; enabling the step and
                // marking changes means SaveAsync will write it.
                UploadedBpmnXml = content;
                UploadedFileName = file.Name;
                HasChanges = true;
                IsEnabled = true;

                Logger.LogInformation("BPMN file '{FileName}' uploaded ({Size} bytes)", file.Name, file.Size);

                // Runs the check right away; its own handlers report failures, and this method's
                // finally block re-renders afterwards.
                await RunConformanceCheckAsync();
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to handle file selection in {Component}", nameof(BpmnConformanceStep));
            HasError = true;
            ErrorMessage = $"Error reading file: {ex.Message}";
        }
        finally
        {
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Converts the model, records the Petri net sizes, then asks the classification service to
    /// score variants and builds DisplayVariants from the result. Without XML or a case view it
    /// returns silently and changes nothing. A failed conversion clears old results so rows from a
    /// previous model are not shown under the new file. The finally block clears IsCalculating even
    /// after the early return inside the try.
    /// </summary>
    private async Task RunConformanceCheckAsync()
    {
        if (string.IsNullOrEmpty(UploadedBpmnXml) || EventLog?.CaseView == null)
            return;

        try
        {
            IsCalculating = true;
            CalculationStatus = "Converting BPMN to Petri Net...";
            await InvokeAsync(StateHasChanged);
            // The short delay yields after requesting a render, so the status text can reach the
            // screen before the synchronous conversion below blocks the thread.
            await Task.Delay(50);

            // Convert BPMN to Petri Net
            var converter = new BpmnToPetriNetConverter();
            // A null result means the BPMN could not be converted; only the first part of the
            // returned tuple is used here.
            var result = converter.Convert(UploadedBpmnXml);
            if (result == null)
            {
                ConformanceResult = null;
                DisplayVariants.Clear();
                HasError = true;
                ErrorMessage = "Failed to convert BPMN to Petri Net. Please check the BPMN format.";
                return;
            }

            var (petriNet, _, _) = result.Value;
            PetriNetPlaceCount = petriNet.Places.Count;
            PetriNetTransitionCount = petriNet.Transitions.Count;
            // Counts only transitions with a non-empty label, so unlabelled transitions are left
            // out. For example, 12 transitions of which 9 are labelled give 9 activities, while
            // PetriNetTransitionCount shows 12.
            BpmnActivityCount = petriNet.Transitions.Count(t => !string.IsNullOrEmpty(t.Label));
            CalculationStatus = $"Loading variants ({EventLog.CaseView.Rows.Count} cases)...";
            await InvokeAsync(StateHasChanged);
            await Task.Delay(50);

            CalculationStatus = "Running token replay...";
            await InvokeAsync(StateHasChanged);

            var service = new VariantClassificationService();
            // The service receives the XML and the threshold, not the Petri net built above; that
            // net only feeds the header counts.
            ConformanceResult = service.CheckBpmnConformance(EventLog.CaseView, UploadedBpmnXml, FitnessThreshold);

            if (ConformanceResult.IsSuccess)
            {
                // Row numbers follow the service's order, starting at 1. Conformance is decided
                // here by comparing each FitnessScore with the current threshold: with 0.8, a
                // score of 0.83 is conforming and 0.79 is not.
                DisplayVariants = ConformanceResult.Classifications.Select((c, index) => new BpmnVariantDisplayItem
                {
                    RowNumber = index + 1,
                    Variant = c,
                    FitnessScore = c.FitnessScore,
                    IsConforming = c.FitnessScore >= FitnessThreshold,
                    Level = GetConformanceLevel(c.FitnessScore)
                }).ToList();

                Logger.LogInformation("BPMN Conformance check completed: {Conforming}/{Total} variants conforming",
                    ConformingVariantCount, DisplayVariants.Count);
            }
            else
            {
                HasError = true;
                // Falls back to a generic message when the service supplies none.
                ErrorMessage = ConformanceResult.ErrorMessage ?? "Conformance check failed.";
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error running BPMN conformance check");
            HasError = true;
            ErrorMessage = $"Conformance check failed: {ex.Message}";
        }
        finally
        {
            IsCalculating = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Bands a score against the current threshold and a fixed 0.5 floor: with threshold 0.8, 0.85
    /// is Conforming, 0.6 is Borderline and 0.4 is NonConforming. At the slider minimum of 0.5,
    /// every score at or above 0.5 is Conforming, so no row is Borderline.
    /// </summary>
    private ConformanceLevel GetConformanceLevel(double fitness)
    {
        if (fitness >= FitnessThreshold) return ConformanceLevel.Conforming;
        if (fitness >= 0.5) return ConformanceLevel.Borderline;
        return ConformanceLevel.NonConforming;
    }

    /// <summary>
    /// Clears the model, results and Petri net counts locally and marks the step as changed; it
    /// does not touch the stored notebook or IsEnabled. With no XML left, SaveAsync returns false
    /// until a new file is uploaded.
    /// </summary>
    private void RemoveFile()
    {
        UploadedFileName = null;
        UploadedBpmnXml = null;
        ConformanceResult = null;
        DisplayVariants.Clear();
        HasChanges = true;
        HasError = false;
        ErrorMessage = null;
        BpmnActivityCount = 0;
        PetriNetPlaceCount = 0;
        PetriNetTransitionCount = 0;
        StateHasChanged();
    }

    /// <summary>
    /// Handles the slider's change event. The value is parsed with the invariant culture because
    /// the range input reports decimals with a dot, e.g. "0.85"; input that cannot be parsed is
    /// ignored. Existing rows are reclassified in place without re-running the conformance service,
    /// so fitness scores stay the same and only the flags and bands move.
    /// </summary>
    private async Task HandleThresholdChange(ChangeEventArgs e)
    {
        if (double.TryParse(e.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var threshold))
        {
            FitnessThreshold = threshold;
            HasChanges = true;
            // Changes the existing row objects, so FilteredVariants and the counts pick up the new
            // flags on the next render.
            foreach (var v in DisplayVariants)
            {
                v.IsConforming = v.FitnessScore >= FitnessThreshold;
                v.Level = GetConformanceLevel(v.FitnessScore);
            }
            await InvokeAsync(StateHasChanged);
        }
    }

    #endregion

    #region Enable/Disable

    /// <summary>
    /// Only opens the confirmation overlay; nothing else changes until the user confirms.
    /// </summary>
    private void ShowDisableConfirmation() => ShowDisableDialog = true;

    /// <summary>
    /// Turns the feature off. It clears the step flags, removes every conformance block from the
    /// "Engine Controlled" notebook and saves it, then clears the local model through RemoveFile
    /// and notifies the parent through OnSaved. Errors are only logged, and the dialog closes in
    /// the finally block whether or not the save succeeded.
    /// </summary>
    private async Task DisableFeature()
    {
        try
        {
            IsEnabled = false;
            IsConfigured = false;
            HasChanges = false;

            // The notebook may not exist; in that case only local state is cleared.
            var notebook = Enrichment.FindNotebook("Engine Controlled");
            if (notebook != null)
            {
                ClearBpmnConformanceBlocks(notebook);
                ApplicationState.SaveDatasetNotebook(notebook);
            }

            // Runs after the notebook is saved, so the stored configuration is removed before the
            // local state is cleared.
            RemoveFile();
            await OnSaved.InvokeAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error disabling BPMN Conformance feature");
        }
        finally
        {
            ShowDisableDialog = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    #endregion

    #region Public API

    /// <summary>
    /// Persists the current model as a single OperatorBpmnConformance block and returns false
    /// without writing when the step is disabled or no XML is loaded. It creates the "Engine
    /// Controlled" notebook if missing; otherwise it first removes earlier conformance blocks so
    /// repeated saves do not stack duplicates. On success it marks the step configured, clears
    /// HasChanges, raises OnSaved and returns true. Any exception is shown through MessageService
    /// and returns false.
    /// </summary>
    public async Task<bool> SaveAsync()
    {
        try
        {
            if (!IsEnabled || string.IsNullOrEmpty(UploadedBpmnXml))
                return false;

            var notebook = Enrichment.FindNotebook("Engine Controlled");
            if (notebook == null)
            {
                // The name must match the literal used by the lookups in this class, or later
                // loads and saves would not find this notebook.
                notebook = new ValdetorEnrichmentNotebook
                {
                    EnrichmentNotebookId = Guid.NewGuid(),
                    Name = "Engine Controlled",
                    NotebookType = 1,
                    NotebookOrder = 50m,
                    Enrichment = Enrichment,
                    EngineGenerated = false,
                    DateCreated = DateTime.Now
                };
                Enrichment.AddNotebook(notebook);
            }
            else
            {
                ClearBpmnConformanceBlocks(notebook);
            }

            // Stores the XML text itself together with the threshold and file name, which is
            // exactly what LoadExistingConfiguration reads back.
            var op = new OperatorBpmnConformance
            {
                BpmnXml = UploadedBpmnXml,
                FitnessThreshold = FitnessThreshold,
                ModelName = UploadedFileName
            };

            // Appended at the end of the notebook's blocks; the description embeds the uploaded
            // file name.
            notebook.AddLast(new EnrichmentBlock(op)
            {
                Title = "BPMN Conformance",
                Description = "Conformance checking against " + UploadedFileName,
                DateCreated = DateTime.UtcNow
            });

            ApplicationState.SaveDatasetNotebook(notebook);

            // StepInfo is optional; when present, it is marked configured alongside the
            // component's own flag.
            IsConfigured = true;
            HasChanges = false;
            if (StepInfo != null) StepInfo.IsConfigured = true;

            // The parent is notified only after the notebook has been saved and the flags updated.
            await OnSaved.InvokeAsync();
            Logger.LogInformation("BPMN Conformance saved: {FileName}, threshold={Threshold}",
                UploadedFileName, FitnessThreshold);
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error saving BPMN Conformance configuration");
            MessageService.ShowError($"Error saving: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Removes every block whose operator is OperatorBpmnConformance. The matches are copied to a
    /// list first so that the notebook's block collection is not changed while it is being
    /// enumerated; a null block list does nothing.
    /// </summary>
    private void ClearBpmnConformanceBlocks(ValdetorEnrichmentNotebook notebook)
    {
        if (notebook.Blocks == null) return;
        var toRemove = notebook.Blocks
            .Where(b => b.Operator is OperatorBpmnConformance)
            .ToList();
        foreach (var block in toRemove)
            notebook.Remove(block);
    }

    /// <summary>
    /// Reports that automatic configuration is not supported, because the user has to supply a
    /// model file.
    /// </summary>
    public Task<AutoConfigureResult> AutoConfigureWithAiAsync()
        => Task.FromResult(new AutoConfigureResult { NotSupported = true, Summary = "BPMN Conformance requires manual file upload" });

    #endregion

    #region Rendering

    /// <summary>
    /// Composes the step: the error banner when HasError is set, then exactly one of the loading,
    /// calculating, upload-prompt or model views, and finally the disable dialog on top when
    /// requested. The model view adds the results only when the last check succeeded. Sequence
    /// numbers here and in the helper methods are fixed literals that Blazor's diff uses to match
    /// frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-space-y-6");

        if (HasError)
        {
            RenderError(builder);
        }

        if (IsLoading)
        {
            RenderLoading(builder);
        }
        else if (IsCalculating)
        {
            RenderCalculating(builder);
        }
        else if (string.IsNullOrEmpty(UploadedBpmnXml))
        {
            RenderUploadPrompt(builder);
        }
        else
        {
            RenderUploadedModel(builder);
            // A failed or missing result still shows the model header, so the user can change or
            // remove the file.
            if (ConformanceResult?.IsSuccess ?? false)
            {
                RenderResults(builder, ConformanceResult);
            }
        }

        if (ShowDisableDialog)
        {
            RenderDisableDialog(builder);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders ErrorMessage through AddContent, which emits it as text rather than markup.
    /// </summary>
    private void RenderError(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-p-4 tw-rounded-lg tw-bg-danger/10 tw-border tw-border-danger/30 tw-text-danger");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-space-x-2");
        builder.AddMarkupContent(6, "<i class=\"fas fa-exclamation-circle\"></i> ");
        builder.OpenElement(7, "span");
        builder.AddContent(8, ErrorMessage);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderLoading(RenderTreeBuilder builder)
    {
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "tw-flex tw-items-center tw-justify-center tw-py-12");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "tw-flex tw-flex-col tw-items-center tw-space-y-4");
        builder.AddMarkupContent(13, "<div class=\"tw-animate-spin tw-w-8 tw-h-8 tw-border-4 tw-border-primary tw-border-t-transparent tw-rounded-full\"></div> ");
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "tw-text-bodytext");
        builder.AddContent(16, L["Common.Loading"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the file name when known and the current CalculationStatus set by
    /// RunConformanceCheckAsync.
    /// </summary>
    private void RenderCalculating(RenderTreeBuilder builder)
    {
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "tw-p-6 tw-rounded-lg tw-border-2 tw-border-primary/30 tw-bg-primary/5");

        if (!string.IsNullOrEmpty(UploadedFileName))
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-flex tw-items-center tw-space-x-4 tw-mb-6");
            builder.AddMarkupContent(21, "<div class=\"tw-w-10 tw-h-10 tw-rounded-full tw-bg-success/20 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-file-code tw-text-success\"></i></div> ");
            builder.OpenElement(22, "div");
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "tw-font-semibold tw-text-headertext");
            builder.AddContent(25, L["Wizard.BpmnConformance.BpmnModel", UploadedFileName ?? ""].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "tw-flex tw-flex-col tw-items-center tw-space-y-6 tw-py-8");
        builder.AddMarkupContent(28, "<div class=\"tw-animate-spin tw-w-12 tw-h-12 tw-border-4 tw-border-primary tw-border-t-transparent tw-rounded-full\"></div> ");
        builder.OpenElement(29, "p");
        builder.AddAttribute(30, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
        builder.AddContent(31, L["Wizard.BpmnConformance.AnalyzingConformance"].Value);
        builder.CloseElement();
        builder.OpenElement(33, "p");
        builder.AddAttribute(34, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(35, CalculationStatus);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The drop zone is a label wrapping a hidden InputFile, so clicking anywhere on it opens the
    /// file picker. Accept only filters the picker; HandleFileSelected still checks the extension
    /// itself.
    /// </summary>
    private void RenderUploadPrompt(RenderTreeBuilder builder)
    {
        builder.OpenElement(36, "label");
        builder.AddAttribute(37, "class", "tw-block tw-cursor-pointer");
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "tw-p-8 tw-rounded-lg tw-border-2 tw-border-dashed tw-border-primary/40 tw-bg-primary/5 tw-text-center hover:tw-border-primary hover:tw-bg-primary/10 tw-transition-colors");
        builder.AddMarkupContent(40, "<div class=\"tw-text-primary tw-mb-3\"><i class=\"fas fa-cloud-upload-alt tw-text-5xl\"></i></div> ");
        builder.OpenElement(41, "p");
        builder.AddAttribute(42, "class", "tw-text-headertext tw-font-semibold tw-mb-1");
        builder.AddContent(43, L["Wizard.BpmnConformance.UploadBpmnFile"].Value);
        builder.CloseElement();
        builder.OpenElement(45, "p");
        builder.AddAttribute(46, "class", "tw-text-sm tw-text-bodytext tw-mb-3");
        builder.AddContent(47, L["Wizard.BpmnConformance.UploadDescription"].Value);
        builder.CloseElement();
        builder.OpenElement(49, "p");
        builder.AddAttribute(50, "class", "tw-text-xs tw-text-headertext-inactive");
        builder.AddContent(51, L["Wizard.BpmnConformance.SupportedFormats"].Value);
        builder.CloseElement();
        builder.OpenComponent<InputFile>(53);
        builder.AddComponentParameter(54, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFileSelected));
        builder.AddComponentParameter(55, "Accept", ".bpmn,.xml");
        builder.AddComponentParameter(56, "class", "tw-hidden");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "tw-p-4 tw-rounded-lg tw-bg-containerwrapper-alternate tw-border tw-border-containerwrapper");
        builder.OpenElement(59, "h4");
        builder.AddAttribute(60, "class", "tw-font-semibold tw-text-headertext tw-mb-2");
        builder.AddContent(61, L["Wizard.BpmnConformance.WhatIsThis"].Value);
        builder.CloseElement();
        builder.OpenElement(63, "p");
        builder.AddAttribute(64, "class", "tw-text-sm tw-text-bodytext tw-mb-3");
        builder.AddContent(65, L["Wizard.BpmnConformance.WhatIsThisDescription"].Value);
        builder.CloseElement();
        builder.OpenElement(67, "ul");
        builder.AddAttribute(68, "class", "tw-space-y-2 tw-text-sm tw-text-bodytext");

        builder.OpenElement(69, "li");
        builder.AddAttribute(70, "class", "tw-flex tw-items-start tw-space-x-2");
        builder.AddMarkupContent(71, "<i class=\"fas fa-check tw-text-success tw-mt-0.5\"></i> ");
        builder.OpenElement(72, "span");
        builder.AddContent(73, L["Wizard.BpmnConformance.IdentifyConforming"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(75, "li");
        builder.AddAttribute(76, "class", "tw-flex tw-items-start tw-space-x-2");
        builder.AddMarkupContent(77, "<i class=\"fas fa-exclamation-triangle tw-text-warning tw-mt-0.5\"></i> ");
        builder.OpenElement(78, "span");
        builder.AddContent(79, L["Wizard.BpmnConformance.IdentifyDeviations"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(81, "li");
        builder.AddAttribute(82, "class", "tw-flex tw-items-start tw-space-x-2");
        builder.AddMarkupContent(83, "<i class=\"fas fa-times tw-text-danger tw-mt-0.5\"></i> ");
        builder.OpenElement(84, "span");
        builder.AddContent(85, L["Wizard.BpmnConformance.IdentifyWrongOrder"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.OpenElement(87, "p");
        builder.AddAttribute(88, "class", "tw-text-sm tw-text-bodytext tw-mt-3");
        builder.AddContent(89, L["Wizard.BpmnConformance.PetriNetDescription"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Model header with the activity and Petri net counts, plus three actions. A label around a
    /// hidden InputFile replaces the model through the same upload handler, one button calls
    /// RemoveFile, and another opens the disable confirmation.
    /// </summary>
    private void RenderUploadedModel(RenderTreeBuilder builder)
    {
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-success/40 tw-bg-success/5");
        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "class", "tw-flex tw-items-center tw-justify-between");

        builder.OpenElement(94, "div");
        builder.AddAttribute(95, "class", "tw-flex tw-items-center tw-space-x-4");
        builder.AddMarkupContent(96, "<div class=\"tw-w-10 tw-h-10 tw-rounded-full tw-bg-success/20 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-file-code tw-text-success\"></i></div> ");
        builder.OpenElement(97, "div");
        builder.OpenElement(98, "p");
        builder.AddAttribute(99, "class", "tw-font-semibold tw-text-headertext");
        builder.AddContent(100, L["Wizard.BpmnConformance.BpmnModel", UploadedFileName ?? ""].Value);
        builder.CloseElement();
        builder.OpenElement(102, "p");
        builder.AddAttribute(103, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(104, L["Wizard.BpmnConformance.Activities"].Value);
        builder.AddContent(105, ": ");
        // Shows the labelled-transition count computed in RunConformanceCheckAsync; it stays 0
        // until a check has converted the model.
        builder.AddContent(106, BpmnActivityCount);
        builder.AddMarkupContent(107, " | ");
        builder.AddContent(108, L["Wizard.BpmnConformance.PetriNet"].Value);
        builder.AddContent(109, ": ");
        // The localized format receives the place and transition counts as arguments.
        builder.AddContent(110, L["Wizard.BpmnConformance.PlacesAndTransitions", PetriNetPlaceCount, PetriNetTransitionCount].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(112, "div");
        builder.AddAttribute(113, "class", "tw-flex tw-items-center tw-space-x-2");
        builder.OpenElement(114, "label");
        builder.AddAttribute(115, "class", "tw-cursor-pointer tw-px-3 tw-py-1.5 tw-rounded tw-text-sm tw-text-primary tw-border tw-border-primary/30 hover:tw-bg-primary/10 tw-transition-colors");
        builder.AddContent(116, L["Wizard.BpmnConformance.Change"].Value);
        builder.OpenComponent<InputFile>(118);
        builder.AddComponentParameter(119, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFileSelected));
        builder.AddComponentParameter(120, "Accept", ".bpmn,.xml");
        builder.AddComponentParameter(121, "class", "tw-hidden");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(123, "button");
        builder.AddAttribute(124, "type", "button");
        // Removes the model locally only; the stored block stays until the next save or disable.
        builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveFile));
        builder.AddAttribute(126, "class", "tw-p-2 tw-rounded tw-text-danger hover:tw-bg-danger/10 tw-transition-colors");
        builder.AddMarkupContent(127, "<i class=\"fas fa-times\"></i>");
        builder.CloseElement();

        builder.OpenElement(129, "button");
        // Opens the confirmation instead of disabling at once.
        builder.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDisableConfirmation));
        builder.AddAttribute(131, "class", "tw-px-4 tw-py-2 tw-text-sm tw-font-medium tw-text-red-600 tw-border tw-border-red-300 tw-rounded-lg tw-bg-red-50 hover:tw-bg-red-100 hover:tw-border-red-400 tw-transition-colors");
        builder.AddMarkupContent(132, "<svg class=\"tw-w-4 tw-h-4 tw-inline tw-mr-1 tw--mt-0.5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M18.364 18.364A9 9 0 005.636 5.636m12.728 12.728A9 9 0 015.636 5.636m12.728 12.728L5.636 5.636\"></path></svg> ");
        builder.AddContent(133, L["Wizard.Common.Disable"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the results of a successful check: the conforming and non-conforming summary cards,
    /// the save bar, the filter checkboxes with the threshold slider, and the filtered variant
    /// list.
    /// </summary>
    private void RenderResults(RenderTreeBuilder builder, VariantClassificationResult result)
    {
        // Summary cards
        builder.OpenElement(134, "div");
        builder.AddAttribute(135, "class", "tw-grid tw-grid-cols-2 tw-gap-4");

        builder.OpenElement(136, "div");
        builder.AddAttribute(137, "class", "tw-p-4 tw-rounded-lg tw-bg-success/10 tw-border tw-border-success/30 tw-text-center");
        builder.OpenElement(138, "p");
        builder.AddAttribute(139, "class", "tw-text-3xl tw-font-bold tw-text-success");
        builder.AddContent(140, ConformingVariantCount);
        builder.CloseElement();
        builder.OpenElement(142, "p");
        builder.AddAttribute(143, "class", "tw-text-sm tw-font-semibold tw-text-success tw-uppercase");
        builder.AddContent(144, L["Wizard.BpmnConformance.Conforming"].Value);
        builder.CloseElement();
        builder.OpenElement(146, "p");
        builder.AddAttribute(147, "class", "tw-text-xs tw-text-success");
        builder.AddContent(148, L["Wizard.BpmnConformance.Variants"].Value);
        builder.CloseElement();
        // The share is shown only when the result reports cases, which avoids a NaN or infinite
        // percentage; 45 conforming cases out of 60 shows 75.0.
        if (result.TotalCaseCount > 0)
        {
            builder.OpenElement(149, "p");
            builder.AddAttribute(150, "class", "tw-text-xs tw-text-success tw-mt-1");
            builder.AddMarkupContent(151, "(");
            builder.AddContent(152, (ConformingCaseCount * 100d / result.TotalCaseCount).ToString("F1"));
            builder.AddMarkupContent(153, "%)");
            builder.CloseElement();
        }
        builder.OpenElement(154, "p");
        builder.AddAttribute(155, "class", "tw-text-sm tw-text-success tw-mt-2");
        builder.AddContent(156, L["Wizard.BpmnConformance.CasesCount", ConformingCaseCount.ToString("N0")].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(158, "div");
        builder.AddAttribute(159, "class", "tw-p-4 tw-rounded-lg tw-bg-danger/10 tw-border tw-border-danger/30 tw-text-center");
        builder.OpenElement(160, "p");
        builder.AddAttribute(161, "class", "tw-text-3xl tw-font-bold tw-text-danger");
        builder.AddContent(162, NonConformingVariantCount);
        builder.CloseElement();
        builder.OpenElement(164, "p");
        builder.AddAttribute(165, "class", "tw-text-sm tw-font-semibold tw-text-danger tw-uppercase");
        builder.AddContent(166, L["Wizard.BpmnConformance.NonConforming"].Value);
        builder.CloseElement();
        builder.OpenElement(168, "p");
        builder.AddAttribute(169, "class", "tw-text-xs tw-text-danger");
        builder.AddContent(170, L["Wizard.BpmnConformance.Variants"].Value);
        builder.CloseElement();
        if (result.TotalCaseCount > 0)
        {
            builder.OpenElement(171, "p");
            builder.AddAttribute(172, "class", "tw-text-xs tw-text-danger tw-mt-1");
            builder.AddMarkupContent(173, "(");
            builder.AddContent(174, (NonConformingCaseCount * 100d / result.TotalCaseCount).ToString("F1"));
            builder.AddMarkupContent(175, "%)");
            builder.CloseElement();
        }
        builder.OpenElement(176, "p");
        builder.AddAttribute(177, "class", "tw-text-sm tw-text-danger tw-mt-2");
        builder.AddContent(178, L["Wizard.BpmnConformance.CasesCount", NonConformingCaseCount.ToString("N0")].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Save bar
        builder.OpenElement(179, "div");
        builder.AddAttribute(180, "class", "tw-p-4 tw-rounded-lg tw-bg-info/10 tw-border tw-border-info/30");
        builder.OpenElement(181, "div");
        builder.AddAttribute(182, "class", "tw-flex tw-items-center tw-justify-between tw-gap-4");
        builder.OpenElement(183, "div");
        builder.AddAttribute(184, "class", "tw-flex tw-items-start tw-space-x-2");
        builder.AddMarkupContent(185, "<i class=\"fas fa-info-circle tw-text-info tw-mt-0.5\"></i> ");
        builder.OpenElement(186, "p");
        builder.AddAttribute(187, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(188, L["Wizard.BpmnConformance.AutoCheckInfo"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(190, "button");
        builder.AddAttribute(191, "type", "button");
        // SaveAsync's boolean result is not used by this click handler.
        builder.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        // The button is disabled while HasChanges is false, and its styling switches to the
        // inactive look to match.
        builder.AddAttribute(193, "disabled", !HasChanges);
        builder.AddAttribute(194, "class", "tw-px-4 tw-py-2 tw-rounded tw-font-medium tw-transition-colors tw-whitespace-nowrap "
            + (HasChanges ? "tw-bg-primary tw-text-white hover:tw-bg-primary/90" : "tw-bg-containerwrapper tw-text-headertext-inactive tw-cursor-not-allowed"));
        // The label reads Update once a configuration exists, otherwise Save.
        builder.AddContent(195, IsConfigured
            ? L["Wizard.BpmnConformance.UpdateConfiguration"].Value
            : L["Wizard.BpmnConformance.SaveConfiguration"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Filters and threshold
        builder.OpenElement(196, "div");
        builder.AddAttribute(197, "class", "tw-p-3 tw-rounded-lg tw-bg-containerwrapper tw-border tw-border-containerwrapper");
        builder.OpenElement(198, "div");
        builder.AddAttribute(199, "class", "tw-flex tw-items-center tw-justify-between tw-flex-wrap tw-gap-4");

        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "tw-flex tw-items-center tw-space-x-4");
        builder.OpenElement(202, "span");
        builder.AddAttribute(203, "class", "tw-text-sm tw-font-medium tw-text-headertext");
        builder.AddContent(204, L["Wizard.BpmnConformance.Show"].Value);
        builder.AddContent(205, ":");
        builder.CloseElement();

        builder.OpenElement(207, "label");
        builder.AddAttribute(208, "class", "tw-flex tw-items-center tw-space-x-2 tw-cursor-pointer");
        builder.OpenElement(209, "input");
        builder.AddAttribute(210, "type", "checkbox");
        builder.AddAttribute(211, "class", "tw-rounded tw-border-headertext/20");
        builder.AddAttribute(212, "checked", BindConverter.FormatValue(ShowConforming));
        // Two-way binding done by hand: the binder writes the checkbox state into ShowConforming,
        // and SetUpdatesAttributeName tells the renderer that the browser updates 'checked'
        // itself.
        builder.AddAttribute(213, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => ShowConforming = value, ShowConforming));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.OpenElement(215, "span");
        builder.AddAttribute(216, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(217, L["Wizard.BpmnConformance.Conforming"].Value);
        builder.AddContent(218, " (");
        builder.AddContent(219, ConformingVariantCount);
        builder.AddContent(220, ")");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(222, "label");
        builder.AddAttribute(223, "class", "tw-flex tw-items-center tw-space-x-2 tw-cursor-pointer");
        builder.OpenElement(224, "input");
        builder.AddAttribute(225, "type", "checkbox");
        builder.AddAttribute(226, "class", "tw-rounded tw-border-headertext/20");
        builder.AddAttribute(227, "checked", BindConverter.FormatValue(ShowNonConforming));
        builder.AddAttribute(228, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => ShowNonConforming = value, ShowNonConforming));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.OpenElement(230, "span");
        builder.AddAttribute(231, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(232, L["Wizard.BpmnConformance.NonConforming"].Value);
        builder.AddContent(233, " (");
        builder.AddContent(234, NonConformingVariantCount);
        builder.AddContent(235, ")");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(237, "div");
        builder.AddAttribute(238, "class", "tw-flex tw-items-center tw-space-x-2");
        builder.OpenElement(239, "span");
        builder.AddAttribute(240, "class", "tw-text-sm tw-font-medium tw-text-headertext");
        builder.AddContent(241, L["Wizard.BpmnConformance.FitnessThreshold"].Value);
        builder.AddContent(242, ":");
        builder.CloseElement();
        builder.OpenElement(244, "input");
        builder.AddAttribute(245, "type", "range");
        // Slider range 0.5 to 1.0 in 0.05 steps, matching the 0.5 floor used by
        // GetConformanceLevel.
        builder.AddAttribute(246, "min", "0.5");
        builder.AddAttribute(247, "max", "1.0");
        builder.AddAttribute(248, "step", "0.05");
        // Bound one way: the displayed value follows FitnessThreshold, and changes come back only
        // through HandleThresholdChange.
        builder.AddAttribute(249, "value", FitnessThreshold);
        // Uses onchange, so the threshold applies when the slider value is committed rather than
        // on every movement.
        builder.AddAttribute(250, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleThresholdChange));
        builder.AddAttribute(251, "class", "tw-w-32");
        builder.CloseElement();
        builder.OpenElement(253, "span");
        builder.AddAttribute(254, "class", "tw-text-sm tw-text-bodytext tw-w-12");
        // Shown with two decimals, so 0.8 displays as 0.80.
        builder.AddContent(255, FitnessThreshold.ToString("F2"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // Variant list
        builder.OpenComponent<VariantListDisplay>(256);
        // Passes the filtered rows, rebuilt on every render, together with the shared activity
        // colour map and the display-name lookup; at most 12 activities per variant are shown.
        builder.AddComponentParameter(257, "Items", GetFilteredVariantListItems());
        builder.AddComponentParameter(258, "ActivityColors", ActivityColors);
        builder.AddComponentParameter(259, "ShowConformanceIcon", true);
        builder.AddComponentParameter(260, "ShowFitnessColumn", true);
        builder.AddComponentParameter(261, "ShowActivityNames", true);
        builder.AddComponentParameter(262, "GetActivityDisplayName", new Func<string, string>(GetActivityDisplayName));
        builder.AddComponentParameter(263, "MaxVisibleActivities", 12);
        builder.CloseComponent();
    }

    /// <summary>
    /// Modal overlay covering the page. Disable calls DisableFeature, which closes the overlay when
    /// it finishes.
    /// </summary>
    private void RenderDisableDialog(RenderTreeBuilder builder)
    {
        builder.OpenElement(264, "div");
        builder.AddAttribute(265, "class", "tw-fixed tw-inset-0 tw-bg-black/50 tw-flex tw-items-center tw-justify-center tw-z-50");
        builder.OpenElement(266, "div");
        builder.AddAttribute(267, "class", "tw-bg-background tw-rounded-lg tw-shadow-xl tw-p-6 tw-max-w-md tw-mx-4");
        builder.OpenElement(268, "h3");
        builder.AddAttribute(269, "class", "tw-text-lg tw-font-bold tw-text-headertext tw-mb-2");
        builder.AddContent(270, L["Wizard.BpmnConformance.DisableTitle"].Value);
        builder.CloseElement();
        builder.OpenElement(272, "p");
        builder.AddAttribute(273, "class", "tw-text-bodytext tw-mb-4");
        builder.AddContent(274, L["Wizard.BpmnConformance.DisableConfirmation"].Value);
        builder.CloseElement();
        builder.OpenElement(276, "div");
        builder.AddAttribute(277, "class", "tw-flex tw-justify-end tw-space-x-3");
        builder.OpenElement(278, "button");
        builder.AddAttribute(279, "type", "button");
        // Cancel only hides the overlay; no state other than ShowDisableDialog changes.
        builder.AddAttribute(280, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDisableDialog = false));
        builder.AddAttribute(281, "class", "tw-px-4 tw-py-2 tw-rounded tw-text-bodytext hover:tw-bg-containerwrapper tw-transition-colors");
        builder.AddContent(282, L["Action.Cancel"].Value);
        builder.CloseElement();
        builder.OpenElement(284, "button");
        builder.AddAttribute(285, "type", "button");
        builder.AddAttribute(286, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DisableFeature));
        builder.AddAttribute(287, "class", "tw-px-4 tw-py-2 tw-rounded tw-bg-danger tw-text-white hover:tw-bg-danger/90 tw-transition-colors");
        builder.AddContent(288, L["Wizard.Common.Disable"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    #endregion
}
