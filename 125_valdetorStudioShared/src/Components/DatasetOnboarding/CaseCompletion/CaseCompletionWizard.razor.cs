/*
 * Shows a dialog where the user picks which activities mark a case in an event log as completed,
 * then saves that choice as a case-completion operator in a notebook on the enrichment. After the
 * first render it loads the log for the enrichment's dataset, counts how many cases contain each
 * activity, and fills the selection either from an existing notebook block's filters or from
 * keyword-based suggestions. The selected set is the state everything shares: the row toggles and
 * the All/None/Suggested links change it, and the preview counts are recomputed from it on every
 * render. Saving turns the set into one activity filter or an OR of several filters, puts it on
 * the existing block or on a new first block, and hands the notebook to the application state
 * before raising OnSave. The render tree is built by hand with fixed sequence numbers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter.Activity;
using valdetor.Engine.FilterAndCalculator.Filter.Logical;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using Super = valdetor.Super.Components;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.CaseCompletion;

/// <summary>
/// Holds no state beyond the properties below, and the hand-written BuildRenderTree draws all of
/// its UI.
/// </summary>
public class CaseCompletionWizard : ComponentBase
{
    /// <summary>
    /// Used only when saving, to persist the notebook.
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    /// <summary>
    /// Supplies the id used to look up the dataset and is where the "Case Completion" notebook is
    /// found or added.
    /// </summary>
    [Parameter]
    public required ValdetorEnrichment Enrichment { get; set; }

    /// <summary>
    /// Raised by Cancel, by closing the dialog, and by a submit that has nothing to save.
    /// </summary>
    [Parameter]
    public required EventCallback OnClose { get; set; }

    /// <summary>
    /// Raised only after a save has finished without an exception.
    /// </summary>
    [Parameter]
    public required EventCallback OnSave { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required ILogger<CaseCompletionWizard> Logger { get; set; }

    /// <summary>
    /// Maps the enrichment id to the dataset whose log is loaded.
    /// </summary>
    [Inject]
    public required DatasetService DatasetService { get; set; }

    /// <summary>
    /// Starts true so the body shows a spinner until the first-render load has run.
    /// </summary>
    private bool Loading { get; set; } = true;
    /// <summary>
    /// Passed to the Save button's Loading parameter while a submit is running.
    /// </summary>
    private bool Saving { get; set; } = false;
    /// <summary>
    /// Number of case rows in the loaded log, including cases that have no events.
    /// </summary>
    private int TotalCaseCount { get; set; } = 0;

    /// <summary>
    /// Each distinct activity with its case count, sorted by count in descending order.
    /// </summary>
    private List<ActivityInfo> AllActivities { get; set; } = new();
    /// <summary>
    /// Exact activity names, matched with the default case-sensitive string comparer against event
    /// values.
    /// </summary>
    private HashSet<string> SelectedActivities { get; set; } = new();

    /// <summary>
    /// Either an existing notebook taken from the enrichment or a new one that is attached only
    /// when the user saves.
    /// </summary>
    private ValdetorEnrichmentNotebook? Notebook { get; set; }
    /// <summary>
    /// The notebook's first OperatorCaseCompleted block, if one exists; a save replaces its
    /// operator instead of adding a block.
    /// </summary>
    private EnrichmentBlock? ExistingBlock { get; set; }
    /// <summary>
    /// Kept after loading so the completed count can be recomputed whenever the selection changes.
    /// </summary>
    private SuperLog? EventLog { get; set; }
    /// <summary>
    /// True when no notebook named "Case Completion" existed, so a save must also add the notebook
    /// to the enrichment.
    /// </summary>
    private bool IsNew { get; set; } = false;

    // Known completion activity keywords
    private static readonly string[] CompletionActivityKeywords = new[]
    {
        "complete", "completed", "close", "closed", "end", "ended", "finish", "finished",
        "done", "approve", "approved", "paid", "payment", "settled", "resolved", "final",
        "delivered", "shipped", "fulfilled", "success", "successful"
    };

    /// <summary>
    /// Each read rescans every case, so the preview stays in step with the current selection
    /// without any cache to invalidate.
    /// </summary>
    private int CompletedCaseCount => CalculateCompletedCaseCount();

    /// <summary>
    /// For example, 200 cases with 150 completed gives 50 in progress.
    /// </summary>
    private int InProgressCaseCount => TotalCaseCount - CompletedCaseCount;

    /// <summary>
    /// With 150 of 200 this gives 75.0; a log with zero cases gives 0 instead of dividing by zero.
    /// </summary>
    private double CompletedPercentage => TotalCaseCount > 0 ? (CompletedCaseCount * 100.0 / TotalCaseCount) : 0;

    /// <summary>
    /// One row of the activity list, built once per load by GetAllActivities.
    /// </summary>
    private class ActivityInfo
    {
        public required string ActivityName { get; set; }
        /// <summary>
        /// Number of distinct cases containing the activity at least once, not the number of
        /// events.
        /// </summary>
        public int CaseCount { get; set; }
        /// <summary>
        /// Share of TotalCaseCount on a 0–100 scale, used both as a label and as a bar width.
        /// </summary>
        public double Percentage { get; set; }
        /// <summary>
        /// Set from the keyword match and used for the "Suggested" badge and for auto-selection.
        /// </summary>
        public bool IsLikelyCompletion { get; set; }
    }

    /// <summary>
    /// Loading runs after the first render, so the dialog and its spinner appear before the log is
    /// fetched; a failure is logged and shown as an error message.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                // Must run before InitializeNotebook, because the auto-selection there reads
                // AllActivities.
                await LoadDataAsync();
                InitializeNotebook();
                Loading = false;
                // OnAfterRenderAsync does not trigger a re-render by itself, so one is requested
                // to replace the spinner with the loaded data.
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"{this.GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex.Message);
            }
        }
    }

    /// <summary>
    /// When no log is found, TotalCaseCount and AllActivities keep their empty defaults, so the
    /// body shows "No activities found".
    /// </summary>
    private async Task LoadDataAsync()
    {
        // Generate the event log
        EventLog = await GenerateLogAsync();
        if (EventLog == null)
            return;

        // Set before GetAllActivities runs, because that method divides by this count to get
        // percentages.
        TotalCaseCount = EventLog.CaseView?.Rows?.Count ?? 0;

        // Get all unique activities and how many cases have each
        AllActivities = GetAllActivities(EventLog);

        Logger.LogInformation("Found {Count} unique activities across {TotalCases} cases",
            AllActivities.Count, TotalCaseCount);
    }

    /// <summary>
    /// Builds a map from activity to the set of case ids containing it, so repeated events in one
    /// case count once. For example, case A with [Create, Pay, Pay] and case B with [Create] give
    /// Create 2 (100%) and Pay 1 (50%) out of 2 cases.
    /// </summary>
    private List<ActivityInfo> GetAllActivities(SuperLog log)
    {
        // Track which cases have each activity (any position, not just last)
        var activityToCaseIds = new Dictionary<string, HashSet<string>>();

        if (log.CaseView?.Rows == null)
            return new List<ActivityInfo>();

        string activityColumn = log.EventTable.ActivityColumnName;
        string caseIdColumn = log.CaseTable.CaseIdColumnName;

        foreach (var caseRow in log.CaseView.Rows)
        {
            // The id is taken from the case table's id column on each case row.
            object? caseIdObj = caseRow.GetValue(caseIdColumn);
            string? caseId = caseIdObj?.ToString();
            // Without an id, the row's hash code string is used as its key; rows that share an id
            // collapse into one entry in each set.
            if (caseId == null)
                caseId = caseRow.GetHashCode().ToString();

            var events = caseRow.Events;
            // Cases without events add nothing here but still count in TotalCaseCount, which
            // lowers every percentage.
            if (events == null || events.Length == 0)
                continue;

            var caseActivities = new HashSet<string>();
            foreach (var evt in events)
            {
                object? activityObj = evt.GetValue(activityColumn);
                string? activity = activityObj?.ToString();
                // Null or empty activity values are ignored.
                if (!string.IsNullOrEmpty(activity) && !caseActivities.Contains(activity))
                {
                    caseActivities.Add(activity);
                }
            }

            // The per-case set is merged only after all of a case's events are read, so each case
            // adds itself at most once per activity.
            foreach (string activity in caseActivities)
            {
                if (!activityToCaseIds.ContainsKey(activity))
                    activityToCaseIds[activity] = new HashSet<string>();
                activityToCaseIds[activity].Add(caseId);
            }
        }

        // Ties in CaseCount keep the dictionary's enumeration order.
        var result = activityToCaseIds
            .Select(kvp => new ActivityInfo
            {
                ActivityName = kvp.Key,
                CaseCount = kvp.Value.Count,
                Percentage = TotalCaseCount > 0 ? (kvp.Value.Count * 100.0 / TotalCaseCount) : 0,
                IsLikelyCompletion = IsLikelyCompletionActivity(kvp.Key)
            })
            .OrderByDescending(a => a.CaseCount)
            .ToList();

        return result;
    }

    /// <summary>
    /// Case-insensitive substring test against the keyword list. "Order Completed" matches
    /// "complete", and because any substring counts, a name such as "Pending Review" also matches
    /// "end".
    /// </summary>
    private static bool IsLikelyCompletionActivity(string activityName)
    {
        string lowerName = activityName.ToLowerInvariant();
        return CompletionActivityKeywords.Any(keyword => lowerName.Contains(keyword));
    }

    /// <summary>
    /// Milestone count: a case is completed if any of its events, in any position, has a selected
    /// activity. Returns 0 when nothing is selected or no log is loaded.
    /// </summary>
    private int CalculateCompletedCaseCount()
    {
        if (!SelectedActivities.Any() || EventLog?.CaseView?.Rows == null)
            return 0;

        string activityColumn = EventLog.EventTable.ActivityColumnName;
        int count = 0;

        foreach (var caseRow in EventLog.CaseView.Rows)
        {
            var events = caseRow.Events;
            // Cases with no events are never counted as completed, so they end up in
            // InProgressCaseCount.
            if (events == null || events.Length == 0)
                continue;

            // Check if any event in this case has one of the selected activities (milestone approach)
            bool hasCompletionActivity = events.Any(evt =>
            {
                string? activity = evt.GetValue(activityColumn)?.ToString();
                return !string.IsNullOrEmpty(activity) && SelectedActivities.Contains(activity);
            });

            if (hasCompletionActivity)
                count++;
        }

        return count;
    }

    /// <summary>
    /// Returns null, after logging, when the enrichment has no dataset, and LoadDataAsync then
    /// stops early.
    /// </summary>
    private async Task<SuperLog?> GenerateLogAsync()
    {
        // Get the dataset from cache
        var dataset = DatasetService.GetDatasetFromEnrichment(Enrichment.EnrichmentId);
        if (dataset == null)
        {
            Logger.LogError("No dataset found for enrichment {EnrichmentId}", Enrichment.EnrichmentId);
            return null;
        }

        // Use ValdetorCache to load
        var log = await ValdetorCache.GetOrLoadLogAsync(dataset);
        // The dataset is loaded through the static ValdetorCache, which returns the log or null.
        return log;
    }

    /// <summary>
    /// Looks up the notebook by the fixed name "Case Completion", the same name given to a new
    /// notebook, so later opens find what an earlier save stored.
    /// </summary>
    private void InitializeNotebook()
    {
        var existingNotebook = Enrichment.FindNotebook("Case Completion");

        if (existingNotebook == null)
        {
            IsNew = true;
            Notebook = new ValdetorEnrichmentNotebook
            {
                EnrichmentNotebookId = Guid.NewGuid(),
                Name = "Case Completion",
                Enrichment = Enrichment,
                EngineGenerated = false,
                DateCreated = DateTime.Now
            };

            // A new notebook starts with the keyword suggestions selected.
            AutoSelectCompletionActivities();
        }
        else
        {
            Notebook = existingNotebook;

            if (Notebook.Blocks != null)
            {
                // Only the first matching block is edited; any other blocks in the notebook are
                // left as they are.
                ExistingBlock = Notebook.Blocks.FirstOrDefault(b => b.Operator is OperatorCaseCompleted);

                if (ExistingBlock?.Operator is OperatorCaseCompleted existingOp)
                {
                    // Restores the selection from the filters an earlier save wrote.
                    LoadSelectedActivitiesFromOperator(existingOp);
                }
            }

            // If an existing notebook has no readable activity filters, suggestions are used so
            // the Save button is not left disabled.
            if (!SelectedActivities.Any())
            {
                AutoSelectCompletionActivities();
            }
        }
    }

    /// <summary>
    /// Adds to the current selection without clearing it; SelectSuggested clears first when it
    /// needs a replacement.
    /// </summary>
    private void AutoSelectCompletionActivities()
    {
        var suggestedActivities = AllActivities.Where(a => a.IsLikelyCompletion);
        foreach (var activity in suggestedActivities)
        {
            SelectedActivities.Add(activity.ActivityName);
        }
    }

    /// <summary>
    /// Reads both shapes that HandleOnSubmit writes: a bare FilterActivityMoreThan, or a FilterOr
    /// one level deep holding them. Any other filter types are skipped.
    /// </summary>
    private void LoadSelectedActivitiesFromOperator(OperatorCaseCompleted op)
    {
        // Read the existing filter configuration from the operator
        // The filter is a FilterOr containing FilterActivityMoreThan filters

        foreach (var filter in op.FilterList.List)
        {
            if (filter is FilterOr filterOr)
            {
                foreach (var subFilter in filterOr.FilterList)
                {
                    if (subFilter is FilterActivityMoreThan activityFilter)
                    {
                        // Empty activity values are not added, which keeps the empty string out of
                        // the selection.
                        if (!string.IsNullOrEmpty(activityFilter.ActivityValue))
                        {
                            SelectedActivities.Add(activityFilter.ActivityValue);
                        }
                    }
                }
            }
            else if (filter is FilterActivityMoreThan activityFilter)
            {
                // Same rule as for filters nested in a FilterOr.
                if (!string.IsNullOrEmpty(activityFilter.ActivityValue))
                {
                    SelectedActivities.Add(activityFilter.ActivityValue);
                }
            }
        }
    }

    private bool IsActivitySelected(string activityName)
    {
        return SelectedActivities.Contains(activityName);
    }

    /// <summary>
    /// Flips one activity in or out of the selection; the preview counts follow on the next render.
    /// </summary>
    private void ToggleActivity(string activityName)
    {
        if (SelectedActivities.Contains(activityName))
            SelectedActivities.Remove(activityName);
        else
            SelectedActivities.Add(activityName);

        StateHasChanged();
    }

    /// <summary>
    /// Adds every listed activity; names already selected but missing from the list, such as ones
    /// restored from an older operator, stay selected.
    /// </summary>
    private void SelectAll()
    {
        foreach (var activity in AllActivities)
        {
            SelectedActivities.Add(activity.ActivityName);
        }

        StateHasChanged();
    }

    /// <summary>
    /// Empties the selection, which also disables Save and hides the completed-count text.
    /// </summary>
    private void SelectNone()
    {
        SelectedActivities.Clear();
        StateHasChanged();
    }

    /// <summary>
    /// Replaces the selection with the keyword matches only.
    /// </summary>
    private void SelectSuggested()
    {
        SelectedActivities.Clear();
        AutoSelectCompletionActivities();
        StateHasChanged();
    }

    private async Task HandleOnClose()
    {
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Converts the selection into an OperatorCaseCompleted and stores it. With no notebook or an
    /// empty selection it only raises OnClose and saves nothing.
    /// </summary>
    private async Task HandleOnSubmit()
    {
        if (Notebook == null || !SelectedActivities.Any())
        {
            await OnClose.InvokeAsync();
            return;
        }

        // The one-millisecond delay yields before the render, so the Save button shows its loading
        // state before the save work starts.
        Saving = true;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);

        try
        {
            // Create the OperatorCaseCompleted with a filter for all selected activities
            var operatorCaseCompleted = new OperatorCaseCompleted();

            // Add FilterActivityMoreThan for each selected activity (MoreThanCount = 0 means >= 1 occurrence)
            // Use FilterOr so cases complete if ANY of the selected activities occur
            if (SelectedActivities.Count == 1)
            {
                // Single activity - just add the filter directly
                var filter = new FilterActivityMoreThan
                {
                    ActivityValue = SelectedActivities.First(),
                    MoreThanCount = 0,
                    KeepSelected = true
                };
                // A single selected activity is stored without a FilterOr wrapper, which
                // LoadSelectedActivitiesFromOperator also accepts.
                operatorCaseCompleted.FilterList.Add(filter);
            }
            else
            {
                // Multiple activities - use FilterOr to match ANY of them
                var filterOr = new FilterOr();
                // Each selected activity becomes one branch of the OR, so three selections give a
                // FilterOr with three filters.
                foreach (string activity in SelectedActivities)
                {
                    var filter = new FilterActivityMoreThan
                    {
                        ActivityValue = activity,
                        MoreThanCount = 0,
                        KeepSelected = true
                    };
                    filterOr.FilterList.Add(filter);
                }
                // The operator gets exactly one top-level filter in either branch.
                operatorCaseCompleted.FilterList.Add(filterOr);
            }

            // Update or create the enrichment block
            if (ExistingBlock != null)
            {
                // Replacing the operator in place keeps the block's position and other properties
                // in the notebook.
                ExistingBlock.Operator = operatorCaseCompleted;
                ExistingBlock.Title = "Case Completion";
            }
            else
            {
                // A new block's timestamp is taken in UTC, while a new notebook's DateCreated uses
                // local time.
                var block = new EnrichmentBlock(operatorCaseCompleted)
                {
                    Title = "Case Completion",
                    DateCreated = DateTime.UtcNow
                };

                // AddFirst puts the completion block at the front of the notebook.
                Notebook.AddFirst(block);
            }

            // Save the notebook
            if (IsNew)
            {
                // A new notebook is attached only here, so cancelling leaves the enrichment
                // unchanged.
                Enrichment.AddNotebook(Notebook);
            }

            // Persistence is delegated to the application state after the in-memory notebook has
            // been updated.
            ApplicationState.SaveDatasetNotebook(Notebook);

            MessageService.ShowSuccess("Case completion rules saved successfully");
            Saving = false;
            await InvokeAsync(StateHasChanged);
            // Raised after the re-render that clears the Save button's loading state.
            await OnSave.InvokeAsync();
        }
        catch (Exception ex)
        {
            // On failure the block or notebook may already be changed in memory; the dialog stays
            // open with the error shown.
            Logger.LogError(ex, "Error saving case completion rules");
            MessageService.ShowError("Error saving: " + ex.Message);
            Saving = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Wraps everything in a SuperDialog and passes header, body and footer as render fragments.
    /// Sequence numbers are literals so the diff can match positions between renders: the body uses
    /// 8–137 and the footer 138–153.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "60%");
        builder.AddComponentParameter(2, "Height", "80%");
        builder.AddComponentParameter(3, "IsDialogShown", true);
        builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnClose));
        builder.AddAttribute(5, "Header", (RenderFragment)(header =>
            header.AddMarkupContent(6, "<div class=\"tw-pt-4 tw-font-Poppins tw-font-semibold tw-text-xl\">Case Completion Rules</div>")));
        builder.AddAttribute(7, "Body", (RenderFragment)BuildBody);
        builder.AddAttribute(138, "Footer", (RenderFragment)BuildFooter);
        builder.CloseComponent();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        // While loading, only the spinner is emitted and the rest of the body is skipped.
        if (Loading)
        {
            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "tw-flex tw-items-center tw-justify-center tw-w-full tw-h-full");
            builder.OpenComponent<SuperLoadingComponent>(137);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "tw-flex tw-w-full tw-h-full tw-space-x-4");

        // Activity selection column
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tw-h-full tw-flex tw-flex-col tw-w-2/3 tw-space-y-3");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "tw-flex tw-items-center tw-justify-between");
        builder.AddMarkupContent(14, "<div><span class=\"tw-text-lg tw-font-semibold\">Completion Activities</span>\n<p class=\"tw-text-xs tw-text-gray-500 tw-mt-1\">\nSelect activities that indicate a case is completed (appears anywhere in case)\n</p></div>\n");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "tw-flex tw-space-x-2 tw-text-xs");
        // AddLinkButton uses four sequence numbers starting at the one passed in, so 17 covers
        // 17–20 and the next item starts at 21.
        AddLinkButton(builder, 17, "All", SelectAll);
        builder.AddMarkupContent(21, "\n");
        builder.AddMarkupContent(22, "<span class=\"tw-text-gray-300\">|</span>\n");
        AddLinkButton(builder, 23, "None", SelectNone);
        builder.AddMarkupContent(27, "\n");
        builder.AddMarkupContent(28, "<span class=\"tw-text-gray-300\">|</span>\n");
        AddLinkButton(builder, 29, "Suggested", SelectSuggested);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(33, "\n");

        // Activity list
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "tw-w-full tw-flex-1 tw-overflow-y-auto tw-border tw-rounded-lg");
        // Every row is rendered by the same method, so all rows share sequence numbers 36–73.
        if (AllActivities.Any())
        {
            foreach (var activity in AllActivities)
            {
                BuildActivityRow(builder, activity);
            }
        }
        else
        {
            builder.AddMarkupContent(74, "<div class=\"tw-flex tw-items-center tw-justify-center tw-h-full tw-text-gray-500 tw-p-8\"><div class=\"tw-text-center\"><i class=\"fas fa-inbox tw-text-4xl tw-mb-2 tw-text-gray-300\"></i>\n<p>No activities found</p></div></div>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(75, "\n");

        // Selection summary
        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "tw-bg-gray-50 tw-rounded-lg tw-p-3");
        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "class", "tw-flex tw-justify-between tw-text-sm");
        builder.OpenElement(80, "span");
        builder.AddAttribute(81, "class", "tw-text-gray-600");
        builder.OpenElement(82, "span");
        builder.AddAttribute(83, "class", "tw-font-medium");
        // A selection restored from an older operator can include names that are not in
        // AllActivities, so this count is not bounded by the total shown next to it.
        builder.AddContent(84, SelectedActivities.Count);
        builder.CloseElement();
        builder.AddContent(85, " of ");
        builder.AddContent(86, AllActivities.Count);
        builder.AddMarkupContent(87, " activities selected\n");
        builder.CloseElement();
        // The completed count is shown only when something is selected; with nothing selected it
        // would always be 0.
        if (SelectedActivities.Any())
        {
            builder.OpenElement(88, "span");
            builder.AddAttribute(89, "class", "tw-text-green-600 tw-font-medium");
            builder.AddContent(90, CompletedCaseCount.ToString("N0"));
            builder.AddMarkupContent(91, " cases will be marked as completed\n");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(92, "\n");

        // Preview column
        builder.OpenElement(93, "div");
        builder.AddAttribute(94, "class", "tw-flex tw-flex-col tw-w-1/3 tw-h-full");
        builder.OpenElement(95, "div");
        builder.AddAttribute(96, "class", "tw-border tw-rounded-lg tw-border-green-200 tw-px-4 tw-py-3 tw-h-full tw-flex tw-flex-col");
        builder.AddMarkupContent(97, "<h2 class=\"tw--mt-5 tw-w-20 tw-text-center tw-bg-background tw-font-semibold\">Preview</h2>\n");

        builder.OpenElement(98, "div");
        builder.AddAttribute(99, "class", "tw-flex-1 tw-flex tw-flex-col tw-justify-center tw-space-y-4");

        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "tw-flex tw-justify-between tw-items-center tw-p-3 tw-bg-gray-50 tw-rounded");
        builder.AddMarkupContent(102, "<span class=\"tw-font-medium\">Total Cases</span>\n");
        builder.OpenElement(103, "span");
        builder.AddAttribute(104, "class", "tw-text-lg tw-font-bold");
        builder.AddContent(105, TotalCaseCount.ToString("N0"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(106, "\n");

        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "class", "tw-flex tw-justify-between tw-items-center tw-p-3 tw-bg-green-50 tw-rounded");
        builder.AddMarkupContent(109, "<span class=\"tw-font-medium tw-text-green-700\">Completed Cases</span>\n");
        builder.OpenElement(110, "span");
        builder.AddAttribute(111, "class", "tw-text-lg tw-font-bold tw-text-green-700");
        builder.AddContent(112, CompletedCaseCount.ToString("N0"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(113, "\n");

        builder.OpenElement(114, "div");
        builder.AddAttribute(115, "class", "tw-flex tw-justify-between tw-items-center tw-p-3 tw-bg-blue-50 tw-rounded");
        builder.AddMarkupContent(116, "<span class=\"tw-font-medium tw-text-blue-700\">In Progress Cases</span>\n");
        builder.OpenElement(117, "span");
        builder.AddAttribute(118, "class", "tw-text-lg tw-font-bold tw-text-blue-700");
        builder.AddContent(119, InProgressCaseCount.ToString("N0"));
        builder.CloseElement();
        builder.CloseElement();

        // The progress bar and percentage are shown only when the log has cases, the same
        // condition CompletedPercentage uses.
        if (TotalCaseCount > 0)
        {
            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "tw-mt-4");
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "tw-w-full tw-bg-gray-200 tw-rounded-full tw-h-4");
            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "tw-bg-green-600 tw-h-4 tw-rounded-full tw-transition-all tw-duration-300");
            // The bar width is the completed percentage, for example "width: 75%" for 150 of 200
            // cases.
            builder.AddAttribute(126, "style", "width: " + CompletedPercentage.ToString() + "%");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(127, "\n");
            builder.OpenElement(128, "p");
            builder.AddAttribute(129, "class", "tw-text-center tw-text-sm tw-text-gray-600 tw-mt-2");
            builder.AddContent(130, CompletedPercentage.ToString("F1"));
            builder.AddMarkupContent(131, "% of cases will be marked as completed\n");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(132, "\n");

        builder.AddMarkupContent(133, "<div class=\"tw-mt-4 tw-p-3 tw-bg-blue-50 tw-rounded tw-border tw-border-blue-200\"><p class=\"tw-text-sm tw-text-blue-700\"><i class=\"fas fa-info-circle tw-mr-1\"></i>\n<strong>Milestone approach:</strong> Cases are marked complete if the selected activity appears <em>anywhere</em> in the case (not just at the end).\n</p></div>");
        // Shown together with the disabled Save button when the selection is empty.
        if (!SelectedActivities.Any())
        {
            builder.AddMarkupContent(134, "<div class=\"tw-mt-4 tw-p-3 tw-bg-yellow-50 tw-rounded tw-border tw-border-yellow-200\"><p class=\"tw-text-sm tw-text-yellow-700\"><i class=\"fas fa-info-circle tw-mr-1\"></i>\nSelect at least one activity to define case completion\n</p></div>");
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Emits a styled button that runs onClick. It uses sequence numbers sequence through
    /// sequence+3, so callers leave that gap.
    /// </summary>
    private void AddLinkButton(RenderTreeBuilder builder, int sequence, string text, Action onClick)
    {
        builder.OpenElement(sequence, "button");
        builder.AddAttribute(sequence + 1, "class", "tw-text-blue-600 hover:tw-text-blue-800 tw-underline");
        // Wrapping the Action in an EventCallback bound to this component makes a click re-render
        // the dialog.
        builder.AddAttribute(sequence + 2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(sequence + 3, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Clicking anywhere on the row toggles the activity. The row shows the name, a "Suggested"
    /// badge, the case count with its percentage, and a bar whose width is that percentage.
    /// </summary>
    private void BuildActivityRow(RenderTreeBuilder builder, ActivityInfo activity)
    {
        bool selected = IsActivitySelected(activity.ActivityName);

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "tw-px-3 tw-py-2 tw-flex tw-items-center tw-space-x-3 hover:tw-bg-gray-50 tw-border-b tw-cursor-pointer " + (selected ? "tw-bg-green-50" : ""));
        // The lambda captures this row's activity, so each row toggles its own name.
        builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleActivity(activity.ActivityName)));

        builder.OpenElement(39, "input");
        builder.AddAttribute(40, "type", "checkbox");
        builder.AddAttribute(41, "checked", selected);
        builder.AddAttribute(42, "class", "tw-h-4 tw-w-4 tw-rounded tw-border-gray-300 tw-text-green-600 focus:tw-ring-green-500");
        // Stops the checkbox click from reaching the row's onclick; without this, one click would
        // toggle twice and leave the selection unchanged.
        builder.AddEventStopPropagationAttribute(43, "onclick", true);
        // The checkbox toggles through onchange, and the rendered checked value resets it to match
        // the selection.
        builder.AddAttribute(44, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleActivity(activity.ActivityName)));
        builder.CloseElement();
        builder.AddMarkupContent(45, "\n");

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "tw-flex-1");

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "tw-flex tw-items-center tw-justify-between");
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "tw-flex tw-items-center tw-space-x-2");
        builder.OpenElement(52, "span");
        builder.AddAttribute(53, "class", "tw-font-medium tw-text-sm");
        builder.AddContent(54, activity.ActivityName);
        builder.CloseElement();
        if (activity.IsLikelyCompletion)
        {
            builder.AddMarkupContent(55, "<span class=\"tw-text-xs tw-bg-green-100 tw-text-green-700 tw-px-2 tw-py-0.5 tw-rounded\">Suggested</span>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(56, "\n");

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "tw-text-right");
        builder.OpenElement(59, "span");
        builder.AddAttribute(60, "class", "tw-text-sm tw-font-medium");
        builder.AddContent(61, activity.CaseCount.ToString("N0"));
        builder.CloseElement();
        builder.AddMarkupContent(62, "\n");
        builder.OpenElement(63, "span");
        builder.AddAttribute(64, "class", "tw-text-xs tw-text-gray-500 tw-ml-1");
        builder.AddContent(65, "(");
        builder.AddContent(66, activity.Percentage.ToString("F1"));
        builder.AddContent(67, "%)");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(68, "\n");

        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "tw-w-full tw-bg-gray-200 tw-rounded-full tw-h-1 tw-mt-1");
        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", (selected ? "tw-bg-green-500" : "tw-bg-gray-400") + " tw-h-1 tw-rounded-full");
        // For example, an activity found in 30 of 120 cases gets a bar 25% wide.
        builder.AddAttribute(73, "style", "width: " + activity.Percentage.ToString() + "%");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Cancel raises OnClose through HandleOnClose; Save runs HandleOnSubmit.
    /// </summary>
    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(139, "div");
        builder.AddAttribute(140, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

        builder.OpenComponent<SuperButton>(141);
        builder.AddComponentParameter(142, "ButtonType", ButtonType.Secondary);
        builder.AddComponentParameter(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClose));
        builder.AddAttribute(144, "ChildContent", (RenderFragment)(content => content.AddContent(145, "Cancel")));
        builder.CloseComponent();
        builder.AddMarkupContent(146, "\n");

        builder.OpenComponent<SuperButton>(147);
        builder.AddComponentParameter(148, "ButtonType", ButtonType.Primary);
        builder.AddComponentParameter(149, "Loading", Saving);
        // Save is disabled while the selection is empty, matching the early exit in
        // HandleOnSubmit.
        builder.AddComponentParameter(150, "Disabled", !SelectedActivities.Any());
        builder.AddComponentParameter(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSubmit));
        builder.AddAttribute(152, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(153, "\nSave\n")));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
