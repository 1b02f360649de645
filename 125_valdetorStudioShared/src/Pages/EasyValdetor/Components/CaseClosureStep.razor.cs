/*
 * Configures which final activities mark a case as closed for the selected dataset, as one step of
 * a wizard, and saves the choice as a case-closed operator in a notebook named "Case Closure".
 * When the dataset id changes, OnParametersSetAsync clears all state and runs LoadDataAsync. That
 * method loads the dataset's enrichment pipeline and event log, counts cases by their last
 * activity, then finds or creates the notebook and fills SelectedActivities. The pre-selection
 * comes from a saved operator or from keyword matching. The row, button and checkbox handlers
 * change only SelectedActivities, and every count in the summary and preview is recomputed from it
 * on each render. HandleSave turns the selection into filters, attaches them to the notebook block
 * and reports the outcome through OnComplete.
 */
using System.Globalization;
using valdetor.Blazor.Configuration;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.FilterAndCalculator.Filter.Logical;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Super.Components.Status;
using jalleTia;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Pages.EasyValdetor.Components;

/// <summary>
/// Case Closure Configuration
/// Allows users to define which activities indicate case completion.
/// </summary>
public class CaseClosureStep : ComponentBase
{
    #region Cascading Parameters

    /// <summary>
    /// Used only when saving, to persist the notebook; if no ancestor cascades a value, the persist
    /// call is skipped through the null-conditional.
    /// </summary>
    [CascadingParameter]
    public ValdetorApplicationState? ApplicationState { get; set; }

    #endregion

    #region Parameters

    /// <summary>
    /// The dataset to configure case closure for
    /// </summary>
    [Parameter]
    public TblDataset? Dataset { get; set; }

    /// <summary>
    /// Callback when this step is completed
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnComplete { get; set; }

    /// <summary>
    /// Callback to skip this step
    /// </summary>
    [Parameter]
    public EventCallback OnSkip { get; set; }

    /// <summary>
    /// Callback to go back to previous step
    /// </summary>
    [Parameter]
    public EventCallback OnBack { get; set; }

    #endregion

    #region Inject

    [Inject]
    public required MessageService MessageService { get; set; }

    /// <summary>
    /// Gives LoadEnrichmentFromDataset the database used both for the pipeline lookup and for the
    /// DatasetPipelineIO that loads the enrichment.
    /// </summary>
    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required DatasetService DatasetService { get; set; }

    [Inject]
    public required ILogger<CaseClosureStep> Logger { get; set; }

    /// <summary>
    /// The indexer is called either with a key alone or with a key and format arguments, for
    /// example the selected count and the total for the summary line.
    /// </summary>
    [Inject]
    private IStringLocalizer<SharedResources> L { get; set; } = null!;

    #endregion

    #region State

    /// <summary>
    /// Starts as true so that, once a dataset is set, the spinner shows until the first
    /// LoadDataAsync finishes; with no dataset the render shows the "select dataset" branch
    /// instead, because that check comes first.
    /// </summary>
    private bool Loading { get; set; } = true;
    private bool Saving { get; set; }
    /// <summary>
    /// True only while the notebook has been built in memory by InitializeNotebook but not yet
    /// added to Enrichment; HandleSave clears it after AddNotebook so a second save does not add
    /// the same notebook twice.
    /// </summary>
    private bool IsNew { get; set; }

    private ValdetorEnrichment? Enrichment { get; set; }
    private ValdetorEnrichmentNotebook? Notebook { get; set; }
    /// <summary>
    /// The notebook block holding the case-closed operator; once set, later saves replace its
    /// operator instead of adding another block.
    /// </summary>
    private EnrichmentBlock? ExistingBlock { get; set; }
    /// <summary>
    /// Besides giving the case rows, the log supplies the activity column name that HandleSave
    /// writes into each filter, so a null log makes saving report false.
    /// </summary>
    private SuperLog? EventLog { get; set; }

    /// <summary>
    /// List of unique ending activities in the dataset with their case counts
    /// </summary>
    private List<EndingActivityInfo> EndingActivities { get; set; } = new();

    /// <summary>
    /// Selected activities that indicate case completion
    /// </summary>
    private HashSet<string> SelectedActivities { get; set; } = new();

    /// <summary>
    /// Total number of cases in the dataset
    /// </summary>
    private int TotalCaseCount { get; set; }

    /// <summary>
    /// Number of cases that will be marked as closed
    /// </summary>
    private int ClosedCaseCount => SelectedActivities
        .Sum(a => EndingActivities.FirstOrDefault(e => e.ActivityName == a)?.CaseCount ?? 0);

    /// <summary>
    /// Number of cases that will remain open
    /// </summary>
    private int OpenCaseCount => TotalCaseCount - ClosedCaseCount;

    /// <summary>
    /// Percentage of cases that are closed
    /// </summary>
    private double ClosedPercentage => TotalCaseCount > 0
        ? (ClosedCaseCount * 100.0) / TotalCaseCount
        : 0;

    /// <summary>
    /// Common keywords for identifying closing activities
    /// </summary>
    private static readonly string[] ClosingActivityKeywords = new[]
    {
        "complete", "completed", "close", "closed", "end", "ended",
        "finish", "finished", "done", "approve", "approved", "paid",
        "payment", "settled", "resolved", "final"
    };

    #endregion

    #region Rendering

    /// <summary>
    /// The render tree is built by hand, and each sequence number is a fixed literal tied to its
    /// source position so that diffing matches frames between renders. Gaps are harmless, but
    /// numbers must not be computed or reused for different frames. Branches are checked in order:
    /// no dataset, still loading, no enrichment, then the full editor.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<WizardStepWrapper>(0);
        builder.AddComponentParameter(1, "Title", L["EasyValdetor.CaseClosure.Title"].Value);
        builder.AddComponentParameter(2, "Subtitle", L["EasyValdetor.CaseClosure.Subtitle"].Value);
        builder.AddComponentParameter(3, "WhyItMatters", L["EasyValdetor.CaseClosure.WhyItMatters"].Value);
        builder.AddComponentParameter(4, "ShowBack", true);
        builder.AddComponentParameter(5, "ShowSkip", true);
        builder.AddComponentParameter(6, "ShowNext", true);
        builder.AddComponentParameter(7, "NextButtonText", L["EasyValdetor.Common.SaveAndContinue"].Value);
        // Ties the wrapper's loading indicator to the save in progress rather than to the initial
        // data load.
        builder.AddComponentParameter(8, "IsLoading", Saving);
        // Re-wraps the parent's callbacks with this component as receiver, so Back and Skip go
        // straight to the parent without any local handling.
        builder.AddComponentParameter(9, "OnBack", EventCallback.Factory.Create(this, OnBack));
        builder.AddComponentParameter(10, "OnSkip", EventCallback.Factory.Create(this, OnSkip));
        // Next never calls OnComplete directly; HandleSave decides between OnComplete(false),
        // OnComplete(true) or, on an exception, no call at all.
        builder.AddComponentParameter(11, "OnNext", EventCallback.Factory.Create(this, new Func<Task>(HandleSave)));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(13, "div");
            content.AddAttribute(14, "class", "tw-space-y-6");

            // Dataset null wins over Loading, which matters because Loading starts as true before
            // any dataset is set.
            if (Dataset == null)
            {
                content.OpenElement(15, "div");
                content.AddAttribute(16, "class", "tw-text-center tw-py-12");
                content.OpenElement(17, "div");
                content.AddAttribute(18, "class", "tw-text-bodytext");
                content.AddMarkupContent(19, "<i class=\"fas fa-exclamation-triangle tw-text-4xl tw-mb-4\"></i>");
                content.OpenElement(20, "p");
                content.AddContent(21, L["EasyValdetor.Common.SelectDatasetFirst"].Value);
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }
            else if (Loading)
            {
                // Shown only while OnParametersSetAsync is awaiting LoadDataAsync.
                content.OpenElement(22, "div");
                content.AddAttribute(23, "class", "tw-flex tw-items-center tw-justify-center tw-py-12");
                content.OpenComponent<SuperLoadingComponent>(24);
                content.AddComponentParameter(25, "Text", L["EasyValdetor.CaseClosure.LoadingActivities"].Value);
                content.CloseComponent();
                content.CloseElement();
            }
            else if (Enrichment == null)
            {
                // Reached after loading when no pipeline or enrichment exists for the dataset. A
                // failed event-log load leaves Enrichment set, so that case falls through to the
                // editor with an empty list and zero counts.
                content.OpenElement(26, "div");
                content.AddAttribute(27, "class", "tw-text-center tw-py-12");
                content.OpenElement(28, "div");
                content.AddAttribute(29, "class", "tw-text-bodytext");
                content.AddMarkupContent(30, "<i class=\"fas fa-exclamation-triangle tw-text-4xl tw-mb-4 tw-text-yellow-500\"></i>");
                content.OpenElement(31, "p");
                content.AddContent(32, L["EasyValdetor.Common.NoEnrichmentPipeline"].Value);
                content.CloseElement();
                content.OpenElement(34, "p");
                content.AddAttribute(35, "class", "tw-text-sm tw-mt-2");
                content.AddContent(36, L["EasyValdetor.CaseClosure.EnsureEnriched"].Value);
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }
            else
            {
                // Two columns: the activity list and summary take two thirds of the width, and the
                // live preview takes one third.
                content.OpenElement(37, "div");
                content.AddAttribute(38, "class", "tw-flex tw-w-full tw-space-x-6");

                // Activity selection column
                content.OpenElement(39, "div");
                content.AddAttribute(40, "class", "tw-flex tw-flex-col tw-w-2/3 tw-space-y-3");

                content.OpenElement(41, "div");
                content.AddAttribute(42, "class", "tw-flex tw-items-center tw-justify-between");
                content.OpenElement(43, "div");
                content.OpenElement(44, "span");
                content.AddAttribute(45, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
                content.AddContent(46, L["EasyValdetor.CaseClosure.EndingActivities"].Value);
                content.CloseElement();
                content.OpenElement(48, "p");
                content.AddAttribute(49, "class", "tw-text-xs tw-text-bodytext tw-mt-1");
                content.AddContent(50, L["EasyValdetor.CaseClosure.SelectActivities"].Value);
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(52, "div");
                content.AddAttribute(53, "class", "tw-flex tw-space-x-2 tw-text-xs");
                content.OpenElement(54, "button");
                content.AddAttribute(55, "class", "tw-text-primary hover:tw-text-primary-hover tw-underline");
                // The three links change SelectedActivities only, so the list, summary and preview
                // all update on the next render.
                content.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectAll));
                content.AddContent(57, L["EasyValdetor.CaseClosure.All"].Value);
                content.CloseElement();
                content.AddMarkupContent(59, "<span class=\"tw-text-bodytext\">|</span>");
                content.OpenElement(60, "button");
                content.AddAttribute(61, "class", "tw-text-primary hover:tw-text-primary-hover tw-underline");
                content.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectNone));
                content.AddContent(63, L["EasyValdetor.CaseClosure.None"].Value);
                content.CloseElement();
                content.AddMarkupContent(65, "<span class=\"tw-text-bodytext\">|</span>");
                content.OpenElement(66, "button");
                content.AddAttribute(67, "class", "tw-text-primary hover:tw-text-primary-hover tw-underline");
                content.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectSuggested));
                content.AddContent(69, L["EasyValdetor.CaseClosure.Suggested"].Value);
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();

                // Activity list
                content.OpenElement(71, "div");
                content.AddAttribute(72, "class", "tw-w-full tw-max-h-80 tw-overflow-y-auto tw-border tw-rounded-lg tw-border-containerwrapper");
                // Empty when the log has no cases, or when no case has a last event with a
                // non-empty activity value.
                if (EndingActivities.Any())
                {
                    foreach (var activity in EndingActivities)
                    {
                        // Computed once per row and reused for the checkbox state, the row
                        // highlight and the bar colour, so all three agree within a render.
                        var selected = IsActivitySelected(activity.ActivityName);

                        content.OpenElement(73, "div");
                        content.AddAttribute(74, "class", "tw-px-3 tw-py-2 tw-flex tw-items-center tw-space-x-3 hover:tw-bg-containerwrapper-alternate tw-border-b tw-border-containerwrapper tw-cursor-pointer " + (selected ? "tw-bg-green-50" : ""));
                        // The whole row is clickable, and each lambda captures its own loop
                        // variable so it toggles that row's activity.
                        content.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleActivity(activity.ActivityName)));

                        content.OpenElement(76, "input");
                        content.AddAttribute(77, "type", "checkbox");
                        content.AddAttribute(78, "checked", selected);
                        content.AddAttribute(79, "class", "tw-h-4 tw-w-4 tw-rounded tw-border-gray-300 tw-text-green-600 focus:tw-ring-green-500");
                        // Without stopping propagation, a checkbox click would fire onchange and
                        // also bubble to the row's onclick. That toggles twice and leaves the
                        // selection unchanged.
                        content.AddEventStopPropagationAttribute(80, "onclick", true);
                        content.AddAttribute(81, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleActivity(activity.ActivityName)));
                        content.CloseElement();

                        content.OpenElement(83, "div");
                        content.AddAttribute(84, "class", "tw-flex-1");
                        content.OpenElement(85, "div");
                        content.AddAttribute(86, "class", "tw-flex tw-items-center tw-justify-between");
                        content.OpenElement(87, "div");
                        content.AddAttribute(88, "class", "tw-flex tw-items-center tw-space-x-2");
                        content.OpenElement(89, "span");
                        content.AddAttribute(90, "class", "tw-font-medium tw-text-sm tw-text-headertext");
                        content.AddContent(91, activity.ActivityName);
                        content.CloseElement();
                        if (activity.IsLikelyClosing)
                        {
                            content.OpenElement(92, "span");
                            content.AddAttribute(93, "class", "tw-text-xs tw-bg-green-100 tw-text-green-700 tw-px-2 tw-py-0.5 tw-rounded");
                            content.AddContent(94, L["EasyValdetor.CaseClosure.Suggested"].Value);
                            content.CloseElement();
                        }
                        content.CloseElement();
                        content.OpenElement(96, "div");
                        content.AddAttribute(97, "class", "tw-text-right");
                        content.OpenElement(98, "span");
                        content.AddAttribute(99, "class", "tw-text-sm tw-font-medium tw-text-headertext");
                        // N0 adds group separators using the current culture, for example 12345
                        // shows as "12,345" under an English culture.
                        content.AddContent(100, activity.CaseCount.ToString("N0"));
                        content.CloseElement();
                        content.OpenElement(102, "span");
                        content.AddAttribute(103, "class", "tw-text-xs tw-text-bodytext tw-ml-1");
                        content.AddContent(104, "(");
                        content.AddContent(105, activity.Percentage.ToString("F1"));
                        content.AddContent(106, "%)");
                        content.CloseElement();
                        content.CloseElement();
                        content.CloseElement();

                        // Share bar
                        content.OpenElement(108, "div");
                        content.AddAttribute(109, "class", "tw-w-full tw-bg-gray-200 tw-rounded-full tw-h-1 tw-mt-1");
                        content.OpenElement(110, "div");
                        content.AddAttribute(111, "class", (selected ? "tw-bg-green-500" : "tw-bg-gray-400") + " tw-h-1 tw-rounded-full");
                        // The invariant culture keeps a dot as the decimal separator in the CSS
                        // width, for example "width: 12.5%", where a culture using commas would
                        // produce an invalid "12,5%".
                        content.AddAttribute(112, "style", "width: " + activity.Percentage.ToString(CultureInfo.InvariantCulture) + "%");
                        content.CloseElement();
                        content.CloseElement();
                        content.CloseElement();
                        content.CloseElement();
                    }
                }
                else
                {
                    content.OpenElement(113, "div");
                    content.AddAttribute(114, "class", "tw-flex tw-items-center tw-justify-center tw-h-40 tw-text-bodytext tw-p-8");
                    content.OpenElement(115, "div");
                    content.AddAttribute(116, "class", "tw-text-center");
                    content.AddMarkupContent(117, "<i class=\"fas fa-inbox tw-text-4xl tw-mb-2 tw-text-gray-300\"></i>");
                    content.OpenElement(118, "p");
                    content.AddContent(119, L["EasyValdetor.CaseClosure.NoEndingActivities"].Value);
                    content.CloseElement();
                    content.CloseElement();
                    content.CloseElement();
                }
                content.CloseElement();

                // Selection summary
                content.OpenElement(121, "div");
                content.AddAttribute(122, "class", "tw-bg-containerwrapper-alternate tw-rounded-lg tw-p-3");
                content.OpenElement(123, "div");
                content.AddAttribute(124, "class", "tw-flex tw-justify-between tw-text-sm");
                content.OpenElement(125, "span");
                content.AddAttribute(126, "class", "tw-text-bodytext");
                // The first number counts every selected name, including names loaded from a saved
                // operator that end no case in this log; those add nothing to ClosedCaseCount.
                content.AddContent(127, L["EasyValdetor.CaseClosure.ActivitiesSelected", SelectedActivities.Count, EndingActivities.Count].Value);
                content.CloseElement();
                if (SelectedActivities.Any())
                {
                    content.OpenElement(128, "span");
                    content.AddAttribute(129, "class", "tw-text-green-600 tw-font-medium");
                    // ClosedCaseCount sums the case counts of the selected activities. Each case
                    // has exactly one last activity, so no case is counted twice. For example,
                    // with 100 cases where "Paid" ends 60 and "Cancelled" ends 30, selecting only
                    // "Paid" gives 60 closed.
                    content.AddContent(130, L["EasyValdetor.CaseClosure.CasesMarkedClosed", ClosedCaseCount.ToString("N0")].Value);
                    content.CloseElement();
                }
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();

                // Preview column
                content.OpenElement(132, "div");
                content.AddAttribute(133, "class", "tw-flex tw-flex-col tw-w-1/3");
                content.OpenElement(134, "div");
                content.AddAttribute(135, "class", "tw-border tw-rounded-lg tw-border-green-200 tw-px-4 tw-py-3 tw-h-full tw-flex tw-flex-col");
                content.OpenElement(136, "h2");
                content.AddAttribute(137, "class", "tw--mt-5 tw-w-20 tw-text-center tw-bg-background tw-font-semibold tw-text-headertext");
                content.AddContent(138, L["EasyValdetor.CaseClosure.Preview"].Value);
                content.CloseElement();

                content.OpenElement(140, "div");
                content.AddAttribute(141, "class", "tw-flex-1 tw-flex tw-flex-col tw-justify-center tw-space-y-4");

                content.OpenElement(142, "div");
                content.AddAttribute(143, "class", "tw-flex tw-justify-between tw-items-center tw-p-3 tw-bg-containerwrapper-alternate tw-rounded");
                content.OpenElement(144, "span");
                content.AddAttribute(145, "class", "tw-font-medium tw-text-headertext");
                content.AddContent(146, L["EasyValdetor.CaseClosure.TotalCases"].Value);
                content.CloseElement();
                content.OpenElement(148, "span");
                content.AddAttribute(149, "class", "tw-text-lg tw-font-bold tw-text-headertext");
                content.AddContent(150, TotalCaseCount.ToString("N0"));
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(152, "div");
                content.AddAttribute(153, "class", "tw-flex tw-justify-between tw-items-center tw-p-3 tw-bg-green-50 tw-rounded");
                content.OpenElement(154, "span");
                content.AddAttribute(155, "class", "tw-font-medium tw-text-green-700");
                content.AddContent(156, L["EasyValdetor.CaseClosure.ClosedCases"].Value);
                content.CloseElement();
                content.OpenElement(158, "span");
                content.AddAttribute(159, "class", "tw-text-lg tw-font-bold tw-text-green-700");
                // Cases skipped by GetEndingActivities, because they have no events or an empty
                // activity, belong to no activity row. They can never be marked closed, so they
                // always count as open.
                content.AddContent(160, ClosedCaseCount.ToString("N0"));
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(162, "div");
                content.AddAttribute(163, "class", "tw-flex tw-justify-between tw-items-center tw-p-3 tw-bg-blue-50 tw-rounded");
                content.OpenElement(164, "span");
                content.AddAttribute(165, "class", "tw-font-medium tw-text-blue-700");
                content.AddContent(166, L["EasyValdetor.CaseClosure.OpenCases"].Value);
                content.CloseElement();
                content.OpenElement(168, "span");
                content.AddAttribute(169, "class", "tw-text-lg tw-font-bold tw-text-blue-700");
                // Computed as TotalCaseCount minus ClosedCaseCount; in the example above, 100 − 60
                // = 40 open.
                content.AddContent(170, OpenCaseCount.ToString("N0"));
                content.CloseElement();
                content.CloseElement();

                // With zero cases the percentage would be 0, so the bar and caption are hidden
                // rather than shown empty.
                if (TotalCaseCount > 0)
                {
                    content.OpenElement(171, "div");
                    content.AddAttribute(172, "class", "tw-mt-4");
                    content.OpenElement(173, "div");
                    content.AddAttribute(174, "class", "tw-w-full tw-bg-gray-200 tw-rounded-full tw-h-4");
                    content.OpenElement(175, "div");
                    content.AddAttribute(176, "class", "tw-bg-green-600 tw-h-4 tw-rounded-full tw-transition-all tw-duration-300");
                    // ClosedPercentage is ClosedCaseCount × 100.0 / TotalCaseCount, for example 60
                    // × 100.0 / 100 = 60, and it is written with the invariant culture for the
                    // same CSS reason as the per-row bar.
                    content.AddAttribute(177, "style", "width: " + ClosedPercentage.ToString(CultureInfo.InvariantCulture) + "%");
                    content.CloseElement();
                    content.CloseElement();
                    content.OpenElement(179, "p");
                    content.AddAttribute(180, "class", "tw-text-center tw-text-sm tw-text-bodytext tw-mt-2");
                    content.AddContent(181, L["EasyValdetor.CaseClosure.PercentClosed", ClosedPercentage.ToString("F1")].Value);
                    content.CloseElement();
                    content.CloseElement();
                }
                content.CloseElement();

                // Matches the guard in HandleSave: with nothing selected, Next reports false to
                // the parent and saves nothing.
                if (!SelectedActivities.Any())
                {
                    content.OpenElement(182, "div");
                    content.AddAttribute(183, "class", "tw-mt-4 tw-p-3 tw-bg-yellow-50 tw-rounded tw-border tw-border-yellow-200");
                    content.OpenElement(184, "p");
                    content.AddAttribute(185, "class", "tw-text-sm tw-text-yellow-700");
                    content.AddMarkupContent(186, "<i class=\"fas fa-info-circle tw-mr-1\"></i>");
                    content.AddContent(187, L["EasyValdetor.CaseClosure.SelectAtLeastOne"].Value);
                    content.CloseElement();
                    content.CloseElement();
                }
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    #endregion

    #region Lifecycle

    /// <summary>
    /// Runs on every parameter update from the parent, but reloads only when the dataset id
    /// changes. Re-renders that pass the same dataset keep the user's current selection.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Switching to no dataset also counts as a change: the state is cleared and nothing is
        // loaded, and the render then shows the "select dataset" branch.
        if (Dataset?.DatasetId != _lastDatasetId)
        {
            _lastDatasetId = Dataset?.DatasetId;
            // The selection set is reused rather than replaced, and InitializeNotebook adds to it,
            // so clearing here keeps one dataset's choices from leaking into the next.
            SelectedActivities.Clear();
            ExistingBlock = null;
            IsNew = false;
            EventLog = null;
            Notebook = null;
            Enrichment = null;
            EndingActivities = new();
            TotalCaseCount = 0;
            if (Dataset != null)
            {
                Loading = true;
                // LoadDataAsync catches its own exceptions, so Loading is always reset on the next
                // line; the first await also yields, letting the spinner render meanwhile.
                await LoadDataAsync();
                Loading = false;
            }
        }
    }

    /// <summary>
    /// Starts as null, so a first parameter set with no dataset counts as unchanged and triggers no
    /// reset.
    /// </summary>
    private Guid? _lastDatasetId;

    /// <summary>
    /// Steps run in a fixed order, and each early return leaves the later state at the values the
    /// caller reset, such as empty lists and zero counts. A failure is logged and shown as an error
    /// message instead of being thrown to the renderer.
    /// </summary>
    private async Task LoadDataAsync()
    {
        try
        {
            // Load enrichment
            Enrichment = LoadEnrichmentFromDataset();
            if (Enrichment == null)
            {
                Logger.LogWarning("No enrichment found for dataset {DatasetId}", Dataset?.DatasetId);
                return;
            }

            // Load event log
            EventLog = await LoadEventLogAsync();
            if (EventLog == null)
            {
                Logger.LogWarning("Could not load event log for dataset {DatasetId}", Dataset?.DatasetId);
                return;
            }

            // Must be set before GetEndingActivities, which reads TotalCaseCount to compute each
            // row's percentage.
            TotalCaseCount = EventLog.CaseView?.Rows?.Count ?? 0;

            // Get ending activities
            EndingActivities = GetEndingActivities(EventLog);
            Logger.LogInformation("Found {Count} unique ending activities across {TotalCases} cases",
                EndingActivities.Count, TotalCaseCount);

            // Check for existing notebook
            InitializeNotebook();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error loading case closure data");
            // Anything assigned before the exception, such as Enrichment, stays set, so the render
            // may show the editor with partial data.
            MessageService.ShowError(L["EasyValdetor.Common.ErrorLoadingData", ex.Message]);
        }
    }

    #endregion

    #region Data Loading

    /// <summary>
    /// Two lookups: the dataset id leads to its pipeline, and the pipeline's EnrichmentId leads to
    /// the enrichment. A missing pipeline returns null without touching the enrichment store.
    /// </summary>
    private ValdetorEnrichment? LoadEnrichmentFromDataset()
    {
        if (Dataset == null)
            return null;

        var pipeline = DbService.Database.DatasetPipelines.GetPipelineFromDataset(Dataset.DatasetId);
        if (pipeline == null)
            return null;

        var pipelineIo = new DatasetPipelineIO(DbService.Database);
        return pipelineIo.LoadEnrichment(pipeline.EnrichmentId);
    }

    private async Task<SuperLog?> LoadEventLogAsync()
    {
        if (Dataset == null)
            return null;

        // The log is obtained through the static TenantCache.ValdetorCache, keyed by the dataset
        // object.
        return await TenantCache.ValdetorCache.GetOrLoadLogAsync(Dataset);
    }

    /// <summary>
    /// Get all unique ending activities from the event log along with their case counts.
    /// The ending activity for a case is the last activity in that case's event sequence.
    /// </summary>
    private List<EndingActivityInfo> GetEndingActivities(SuperLog log)
    {
        // Maps each distinct last-activity name to the number of cases it ends. For example, cases
        // A→B→Paid, A→Paid and A→Cancel give Paid = 2 and Cancel = 1, which with 3 cases become
        // 66.7% and 33.3%.
        var endingActivityCasesMap = new Dictionary<string, int>();

        if (log.CaseView?.Rows == null)
            return new List<EndingActivityInfo>();

        // The same column name is written into the filters at save time, so selection and saved
        // rule refer to the same attribute.
        var activityColumnName = log.EventTable.ActivityColumnName;

        foreach (var caseRow in log.CaseView.Rows)
        {
            // Get the last event in the case
            var events = caseRow.Events;
            // Cases without events are skipped but still counted in TotalCaseCount, so row
            // percentages can add up to less than 100.
            if (events == null || events.Length == 0)
                continue;

            var lastEvent = events[^1];
            // A null value, or one that converts to an empty string, is ignored by the check
            // below.
            var endingActivity = lastEvent.GetValue(activityColumnName)?.ToString();

            if (!string.IsNullOrEmpty(endingActivity))
            {
                if (endingActivityCasesMap.ContainsKey(endingActivity))
                {
                    endingActivityCasesMap[endingActivity]++;
                }
                else
                {
                    endingActivityCasesMap[endingActivity] = 1;
                }
            }
        }

        // Rows are ordered by case count, most common ending first, which is the order the list
        // renders in.
        return endingActivityCasesMap
            .Select(kvp => new EndingActivityInfo
            {
                ActivityName = kvp.Key,
                CaseCount = kvp.Value,
                Percentage = TotalCaseCount > 0 ? (kvp.Value * 100.0) / TotalCaseCount : 0,
                IsLikelyClosing = IsLikelyClosingActivity(kvp.Key)
            })
            .OrderByDescending(a => a.CaseCount)
            .ToList();
    }

    /// <summary>
    /// Check if an activity name suggests it's a closing/completing activity
    /// </summary>
    private static bool IsLikelyClosingActivity(string activityName)
    {
        // Lower-casing the name is enough because every keyword is already lowercase. The match is
        // a substring test, so "Send invoice" matches "end" and "Payment reminder" matches
        // "payment".
        var lowerName = activityName.ToLowerInvariant();
        return ClosingActivityKeywords.Any(keyword => lowerName.Contains(keyword));
    }

    /// <summary>
    /// Requires Enrichment and EndingActivities to be loaded, since it may auto-select from them.
    /// The notebook is looked up by its exact name.
    /// </summary>
    private void InitializeNotebook()
    {
        if (Enrichment == null)
            return;

        var notebook = Enrichment.FindNotebook("Case Closure");
        if (notebook == null)
        {
            // The new notebook exists only in memory until HandleSave adds it to the enrichment
            // and persists it.
            IsNew = true;
            Notebook = new ValdetorEnrichmentNotebook
            {
                EnrichmentNotebookId = Guid.NewGuid(),
                Name = "Case Closure",
                Enrichment = Enrichment,
                EngineGenerated = false,
                DateCreated = DateTime.Now
            };

            // Automatically select likely closing activities
            AutoSelectClosingActivities();
        }
        else
        {
            Notebook = notebook;

            // Find existing block and load selected activities
            if (Notebook.Blocks != null)
            {
                // Only the first block with a case-closed operator is read and later overwritten;
                // any further such blocks are left untouched.
                ExistingBlock = Notebook.Blocks.FirstOrDefault(b => b.Operator is OperatorCaseClosed);
                if (ExistingBlock?.Operator is OperatorCaseClosed ops)
                {
                    LoadSelectedActivitiesFromOperator(ops);
                }
            }

            // If no existing selections, auto-select likely closing activities
            if (SelectedActivities.Count == 0)
            {
                // An existing notebook without a saved rule, or with one that has no readable
                // values, falls back to the keyword suggestions.
                AutoSelectClosingActivities();
            }
        }
    }

    /// <summary>
    /// Auto-select activities that are likely to be closing activities
    /// </summary>
    private void AutoSelectClosingActivities()
    {
        // Adds to the set without clearing it, so callers that need a fresh selection clear first;
        // duplicates are absorbed by the HashSet.
        foreach (var activity in EndingActivities.Where(a => a.IsLikelyClosing))
        {
            SelectedActivities.Add(activity.ActivityName);
        }
    }

    /// <summary>
    /// Load selected activities from an existing OperatorCaseClosed operator
    /// </summary>
    private void LoadSelectedActivitiesFromOperator(OperatorCaseClosed ops)
    {
        // Reads back both shapes HandleSave writes: a single ends-with filter, or an OR of
        // ends-with filters. Any other filter type in the list is ignored, so changing the saved
        // shape needs a matching change here.
        foreach (var filter in ops.FilterList.List)
        {
            // The filter structure is: FilterOr containing multiple FilterEndsWith filters
            // or a single FilterEndsWith filter
            if (filter is FilterOr filterOr)
            {
                foreach (var subFilter in filterOr.FilterList)
                {
                    // Inside an OR, only ends-with filters with a value list contribute; other
                    // nested filter types are skipped.
                    if (subFilter is FilterEndsWith endsWithFilter && endsWithFilter.ColumnValues != null)
                    {
                        foreach (var activity in endsWithFilter.ColumnValues)
                        {
                            SelectedActivities.Add(activity);
                        }
                    }
                }
            }
            else if (filter is FilterEndsWith endsWithFilter)
            {
                if (endsWithFilter.ColumnValues != null)
                {
                    foreach (var activity in endsWithFilter.ColumnValues)
                    {
                        SelectedActivities.Add(activity);
                    }
                }
            }
        }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// The lookup is exact and case-sensitive, matching the names collected by GetEndingActivities.
    /// </summary>
    private bool IsActivitySelected(string activityName)
    {
        return SelectedActivities.Contains(activityName);
    }

    /// <summary>
    /// Flips membership of a single name and re-renders, so the counts and bars update at once.
    /// </summary>
    private void ToggleActivity(string activityName)
    {
        if (SelectedActivities.Contains(activityName))
        {
            SelectedActivities.Remove(activityName);
        }
        else
        {
            SelectedActivities.Add(activityName);
        }
        StateHasChanged();
    }

    /// <summary>
    /// Adds every listed activity but keeps any saved names not in the list, so the selected count
    /// can exceed the row count.
    /// </summary>
    private void SelectAll()
    {
        foreach (var activity in EndingActivities)
        {
            SelectedActivities.Add(activity.ActivityName);
        }
        StateHasChanged();
    }

    private void SelectNone()
    {
        SelectedActivities.Clear();
        StateHasChanged();
    }

    /// <summary>
    /// Clears first, so the result is exactly the keyword-matched rows and any manual or saved
    /// picks are dropped.
    /// </summary>
    private void SelectSuggested()
    {
        SelectedActivities.Clear();
        AutoSelectClosingActivities();
        StateHasChanged();
    }

    #endregion

    #region Business Logic

    /// <summary>
    /// One row per distinct last activity. Percentage is that activity's share of all cases, from 0
    /// to 100, computed once at load time.
    /// </summary>
    private sealed class EndingActivityInfo
    {
        public required string ActivityName { get; set; }
        public int CaseCount { get; set; }
        public double Percentage { get; set; }
        public bool IsLikelyClosing { get; set; }
    }

    #endregion

    #region Save Operations

    /// <summary>
    /// Any missing piece or an empty selection reports false to the parent without a message or any
    /// change. Otherwise it builds a new operator, attaches it and persists the notebook.
    /// </summary>
    private async Task HandleSave()
    {
        if (Notebook == null || Enrichment == null || EventLog == null || SelectedActivities.Count == 0)
        {
            await OnComplete.InvokeAsync(false);
            return;
        }

        // The flag and the re-render come before any work, so the wrapper shows its loading state
        // while the filters are built and saved.
        Saving = true;
        await InvokeAsync(StateHasChanged);

        try
        {
            // Create the OperatorCaseClosed
            var operatorCaseClosed = new OperatorCaseClosed();

            // Build the filter for ending activities
            // Use FilterEndsWith if single activity, FilterOr with multiple if multiple activities
            if (SelectedActivities.Count == 1)
            {
                // One selected activity gives a single ends-with filter. Several give an OR with
                // one ends-with filter per activity, for example {Paid, Closed} becomes
                // OR(EndsWith Paid, EndsWith Closed).
                var endsWithFilter = new FilterEndsWith
                {
                    ColumnName = EventLog.EventTable.ActivityColumnName,
                    ColumnValues = SelectedActivities.ToArray()
                };
                operatorCaseClosed.FilterList.Add(endsWithFilter);
            }
            else
            {
                // Create FilterOr with FilterEndsWith for each activity
                var filterOr = new FilterOr();
                // HashSet order is not defined, so the order of the OR branches can vary between
                // saves; this does not change which cases match.
                foreach (var activity in SelectedActivities)
                {
                    var endsWithFilter = new FilterEndsWith
                    {
                        ColumnName = EventLog.EventTable.ActivityColumnName,
                        ColumnValues = new[] { activity }
                    };
                    filterOr.FilterList.Add(endsWithFilter);
                }
                operatorCaseClosed.FilterList.Add(filterOr);
            }

            // Create or update the enrichment block
            if (ExistingBlock != null)
            {
                // Replacing the operator in place keeps the block where it already sits in the
                // notebook.
                ExistingBlock.Operator = operatorCaseClosed;
                ExistingBlock.Title = "Case Closure";
            }
            else
            {
                var block = new EnrichmentBlock(operatorCaseClosed)
                {
                    Title = "Case Closure",
                    DateCreated = DateTime.UtcNow
                };

                // The new block is added to the notebook with AddFirst and remembered as
                // ExistingBlock, so a second save in the same session updates it instead of adding
                // another.
                Notebook.AddFirst(block);
                ExistingBlock = block;
            }

            // Add notebook to enrichment if new
            if (IsNew)
            {
                // Done after the block is added, so the notebook joins the enrichment with its
                // rule already attached.
                Enrichment.AddNotebook(Notebook);
                IsNew = false;
            }

            // Save the enrichment and notebook
            ApplicationState?.SaveDatasetNotebook(Notebook);

            // Saving is cleared and the view re-rendered before OnComplete(true), so the wrapper
            // leaves its loading state before the parent moves on.
            MessageService.ShowSuccess(L["EasyValdetor.CaseClosure.SaveSuccess"]);
            Saving = false;
            await InvokeAsync(StateHasChanged);
            await OnComplete.InvokeAsync(true);
        }
        catch (Exception ex)
        {
            // OnComplete is not invoked, so the step stays open for a retry. Changes made before
            // the exception, such as a replaced operator or an added block, remain in memory.
            Logger.LogError(ex, "Error saving case closure rules");
            MessageService.ShowError(L["EasyValdetor.Common.ErrorSaving", ex.Message]);
            Saving = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    #endregion
}
