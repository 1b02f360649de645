/*
 * Renders a routed Blazor page, built by hand in BuildRenderTree, that steps the user through
 * three screens chosen by the _step field and then creates an AI investigation. On initialization
 * it checks a pre-release flag, redirecting to /projects when it is off, and loads the project's
 * available datasets. Clicking dataset rows toggles ids in the _datasets set. Moving to step 3
 * fills in a default name if none was typed. The prompt comes from a starter button or from free
 * text. BeginAsync turns the selected ids, the name and the prompt into a create request, calls
 * the service with tenant, project and user ids, and navigates to the new investigation's page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Blazor.SimpleComponents.Label;
using valdetor.Studio.Api.Dto.AiInvestigation;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Services.AiInvestigation;
using valdetor.Studio.ApplicationState;
using valdetor.Super.Components.Button;

namespace valdetor.Studio.Shared.Pages.AiInvestigation;

/// <summary>
/// Three-step onboarding for a new AI Investigation:
///   1. Pick data (multi-select dataset picker)
///   2. Confirm the selections
///   3. Name the investigation + first prompt, then Begin
///
/// Submitting creates the investigation with its inputs and opening prompt,
/// then navigates to the /ai-investigation/{id} chat page.
/// </summary>
[Layout(typeof(ValdetorLayout))]
[Route("/ai-investigation/new")]
public class AiInvestigationWizardPage : ComponentBase
{
    /// <summary>
    /// Both services are filled by dependency injection before lifecycle methods run; the null!
    /// only silences nullable warnings until then.
    /// </summary>
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IAiInvestigationService Svc { get; set; } = null!;

    /// <summary>
    /// An ancestor must cascade this value; the tenant, project and user ids and the pre-release
    /// check are all read from it.
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    /// <summary>
    /// Re-read on every access, so each service call uses the tenant and project current at that
    /// moment rather than values captured at load.
    /// </summary>
    private Guid Tid => ApplicationState.GetCurrentTenantIdOrDefault();
    private Guid Pid => ApplicationState.GetCurrentProjectIdOrDefault();

    /// <summary>
    /// Current wizard screen, from 1 to 3; BuildRenderTree renders the panel for this value, and
    /// only the GoToStep methods change it.
    /// </summary>
    private int _step = 1;

    /// <summary>
    /// Null until OnInitializedAsync finishes, which the data step shows as Loading...; it stays
    /// null if loading throws, so that screen then shows Loading... together with the error.
    /// </summary>
    private List<AvailableDatasetReturn>? _availableDatasets;
    /// <summary>
    /// A set, so an id can appear at most once and no dataset is sent twice; its enumeration order
    /// is not guaranteed to match the order rows were clicked.
    /// </summary>
    private readonly HashSet<Guid> _datasets = new();

    /// <summary>
    /// Bound two-way to the step 3 inputs; both _name and _prompt must be non-whitespace for Begin
    /// to be enabled and for BeginAsync to proceed.
    /// </summary>
    private string _name = "";
    private string _prompt = "";

    /// <summary>
    /// Last failure message, shown on steps 1 and 3 but not on step 2; BeginAsync clears it before
    /// each attempt.
    /// </summary>
    private string? _error;
    /// <summary>
    /// True while the create call is in flight; it drives the Begin button's Loading and Disabled
    /// parameters and is reset in a finally block whether creation succeeds or fails.
    /// </summary>
    private bool _creating;

    /// <summary>
    /// Clicking one copies the exact string into _prompt, and the button whose text equals _prompt
    /// is highlighted, so editing the text area afterwards removes the highlight.
    /// </summary>
    private static readonly string[] _suggestions = new[]
    {
        "Tell me about this data: how many cases, what activities, what's the date range?",
        "Build a full analysis report set covering throughput, quality, and variants.",
        "What's the most common process variant and what does the rest of the tail look like?",
        "Where are the bottlenecks and what's causing them?",
        "Show me cases that didn't end in success.",
    };

    /// <summary>
    /// Shared class strings for the step panel, the footer holding the navigation buttons, the
    /// error box and the highlighted step label.
    /// </summary>
    private const string PanelClass = "tw-grow tw-w-full tw-rounded-lg tw-bg-containerwrapper-alternate tw-shadow-inner tw-overflow-y-auto tw-px-6 tw-py-6 tw-space-y-5";
    private const string FooterClass = "tw-w-full tw-bg-background tw-rounded-lg tw-px-5 tw-py-3 tw-flex tw-justify-between tw-items-center tw-shadow-sm";
    private const string ErrorClass = "tw-bg-danger/10 tw-text-danger tw-text-sm tw-rounded-md tw-px-4 tw-py-2";
    private const string ActiveStepClass = "tw-text-primary tw-font-semibold";

    /// <summary>
    /// Each render method uses its own block of sequence numbers (header 10 to 41, steps in the
    /// 100s, 200s and 300s), so the diffing algorithm can match frames consistently when the step
    /// changes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-p-3 tw-space-y-3 tw-w-full tw-h-full tw-flex tw-flex-col tw-overflow-hidden tw-font-Poppins");

        RenderHeader(builder);

        // Only the branch matching _step renders, and each step emits its own panel and footer.
        if (_step == 1) RenderDataStep(builder);
        if (_step == 2) RenderReviewStep(builder);
        if (_step == 3) RenderQuestionStep(builder);

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the title bar: a Cancel button, the title with a "Step N of 3" counter, and the step
    /// labels on the right.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tw-w-full tw-bg-background tw-rounded-lg tw-px-5 tw-py-3 tw-flex tw-items-center tw-justify-between tw-shadow-sm");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "tw-flex tw-items-center tw-gap-4 tw-min-w-0");

        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "class", "tw-flex tw-items-center tw-gap-1 tw-text-xs tw-text-headertext hover:tw-text-primary tw-flex-shrink-0");
        // Leaves the wizard without creating anything; selections held in fields are lost along
        // with the component.
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(17, "aria-label", "Cancel and return to AI Investigations list");
        builder.AddMarkupContent(18, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"2.5\" stroke=\"currentColor\" class=\"tw-w-3 tw-h-3\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M15.75 19.5L8.25 12l7.5-7.5\"></path></svg>");
        builder.AddMarkupContent(19, "<span>Cancel</span>");
        builder.CloseElement();

        builder.AddMarkupContent(20, "<div class=\"tw-h-8 tw-w-px tw-bg-headertext/20 tw-flex-shrink-0\"></div>");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "tw-flex tw-items-center tw-gap-3");
        builder.AddMarkupContent(23, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-6 tw-h-6 tw-text-primary\"><path d=\"M19 9l1.25-2.75L23 5l-2.75-1.25L19 1l-1.25 2.75L15 5l2.75 1.25zm-7.5.5L9 4 6.5 9.5 1 12l5.5 2.5L9 20l2.5-5.5L17 12z\"></path></svg>");
        builder.OpenElement(24, "div");
        builder.AddMarkupContent(25, "<h1 class=\"tw-text-xl tw-font-semibold tw-text-headertext\">New AI Investigation</h1>");
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "tw-text-xs tw-text-headertext-inactive");
        builder.AddContent(28, "Step ");
        builder.AddContent(29, _step);
        builder.AddContent(30, " of 3");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "tw-flex tw-items-center tw-gap-4 tw-text-xs tw-text-headertext-inactive");
        builder.OpenElement(33, "span");
        // Labels at or below the current step get ActiveStepClass, so on step 2 both "1. Data" and
        // "2. Review" are highlighted and "3. Question" is not.
        builder.AddAttribute(34, "class", _step >= 1 ? ActiveStepClass : "");
        builder.AddContent(35, "1. Data");
        builder.CloseElement();
        builder.OpenElement(36, "span");
        builder.AddAttribute(37, "class", _step >= 2 ? ActiveStepClass : "");
        builder.AddContent(38, "2. Review");
        builder.CloseElement();
        builder.OpenElement(39, "span");
        builder.AddAttribute(40, "class", _step >= 3 ? ActiveStepClass : "");
        builder.AddContent(41, "3. Question");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders step 1: a counter of available and selected datasets, then one of three states
    /// (loading while the list is null, a notice when it is empty, or one toggle row per dataset),
    /// followed by any error and the Cancel and Next footer.
    /// </summary>
    private void RenderDataStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", PanelClass);
        builder.AddMarkupContent(102,
            "<div><h2 class=\"tw-text-lg tw-font-semibold tw-text-headertext\">First, pick the data you want to investigate.</h2>" +
            "<p class=\"tw-text-sm tw-text-headertext-inactive tw-mt-1\">The agent never sees raw uploads -- only <b>enriched</b> datasets that have come through an " +
            "enrichment pipeline. Pick one or more, or skip to get a synthetic demo log.</p></div>");

        builder.OpenElement(103, "div");
        builder.AddAttribute(104, "class", "tw-bg-background tw-rounded-md tw-px-5 tw-py-4");

        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3");
        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "class", "tw-flex tw-items-center tw-gap-2");
        builder.AddMarkupContent(109, "<h3 class=\"tw-text-sm tw-font-semibold tw-uppercase tw-tracking-wide tw-text-headertext-inactive\">Datasets</h3>");
        builder.OpenElement(110, "span");
        builder.AddAttribute(111, "class", "tw-text-xs tw-text-headertext-inactive");
        // Shows 0 while the list is still loading, because the null-conditional Count falls back
        // to 0.
        builder.AddContent(112, _availableDatasets?.Count ?? 0);
        builder.AddContent(113, " available · ");
        builder.AddContent(114, _datasets.Count);
        builder.AddContent(115, " selected");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        if (_availableDatasets == null)
        {
            builder.AddMarkupContent(116, "<div class=\"tw-text-sm tw-text-headertext-inactive tw-py-3\">Loading...</div>");
        }
        else if (_availableDatasets.Count == 0)
        {
            // An empty project does not block progress; the selection stays empty and the create
            // request carries an empty Inputs list.
            builder.AddMarkupContent(117,
                "<div class=\"tw-bg-containerwrapper-alternate tw-rounded-md tw-p-4 tw-text-center tw-space-y-1\">" +
                "<div class=\"tw-text-sm tw-font-medium tw-text-headertext\">No enriched datasets in this project</div>" +
                "<div class=\"tw-text-xs tw-text-headertext-inactive\">You can still continue -- the agent will get a synthetic demo log.</div></div>");
        }
        else
        {
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "tw-flex tw-flex-col tw-space-y-1 tw-max-h-72 tw-overflow-y-auto tw-pr-1");
            // Every row reuses sequence numbers 120 to 135, which is expected in a loop because
            // sequence numbers identify positions in the code, not individual items.
            foreach (var ds in _availableDatasets)
            {
                // Computed once per row and used for both the row and checkbox styling and for
                // showing the tick mark.
                var selected = _datasets.Contains(ds.DatasetId);

                builder.OpenElement(120, "button");
                builder.AddAttribute(121, "type", "button");
                builder.AddAttribute(122, "class",
                    (selected ? "tw-bg-containerwrapper-alternate tw-border-primary" : "tw-bg-background tw-border-headertext/20 hover:tw-border-primary/50")
                    + " tw-w-full tw-flex tw-items-center tw-gap-3 tw-border tw-rounded-md tw-px-3 tw-py-2 tw-text-left tw-transition-colors");
                // The lambda captures this iteration's ds, since a C# foreach variable is fresh
                // per iteration, so each row toggles its own id.
                builder.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleDataset(ds.DatasetId)));

                builder.OpenElement(124, "div");
                builder.AddAttribute(125, "class",
                    (selected ? "tw-bg-primary tw-border-primary" : "tw-bg-background tw-border-headertext/30")
                    + " tw-w-4 tw-h-4 tw-rounded tw-border tw-flex tw-items-center tw-justify-center tw-flex-shrink-0");
                if (selected)
                {
                    builder.AddMarkupContent(126, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"3\" stroke=\"currentColor\" class=\"tw-w-3 tw-h-3 tw-text-white\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M4.5 12.75l6 6 9-13.5\"></path></svg>");
                }
                builder.CloseElement();

                builder.OpenElement(127, "div");
                builder.AddAttribute(128, "class", "tw-flex-1 tw-min-w-0");
                builder.OpenElement(129, "div");
                builder.AddAttribute(130, "class", "tw-text-sm tw-font-medium tw-text-headertext tw-truncate");
                builder.AddContent(131, ds.Name);
                builder.CloseElement();
                builder.OpenElement(132, "div");
                builder.AddAttribute(133, "class", "tw-text-xs tw-text-headertext-inactive");
                builder.AddContent(134, "Modified ");
                // ToLocalTime uses the time zone of the process that renders the page before the
                // value is formatted as year-month-day hour:minute.
                builder.AddContent(135, ds.DateModified.ToLocalTime().ToString("yyyy-MM-dd HH:mm"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();

        // A dataset-load failure appears here, below the Datasets box and above the footer.
        if (_error != null)
        {
            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "class", ErrorClass);
            builder.AddContent(138, _error);
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(139, "div");
        builder.AddAttribute(140, "class", FooterClass);

        builder.OpenComponent<SuperButton>(141);
        builder.AddComponentParameter(142, "ButtonStyle", ButtonStyle.Outline);
        builder.AddComponentParameter(143, "ButtonClassColor", "danger");
        builder.AddComponentParameter(144, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddComponentParameter(145, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<SuperButton>(146);
        // Next has no Disabled parameter here, so the user may continue with nothing selected.
        builder.AddComponentParameter(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToStep2));
        builder.AddComponentParameter(148, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Next: Review →")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders step 2: a read-only list of the selected datasets, resolved by id against the loaded
    /// list, plus Back and Next buttons; errors are not shown on this step.
    /// </summary>
    private void RenderReviewStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", PanelClass);
        builder.AddMarkupContent(202,
            "<div><h2 class=\"tw-text-lg tw-font-semibold tw-text-headertext\">This is the data you've selected.</h2>" +
            "<p class=\"tw-text-sm tw-text-headertext-inactive tw-mt-1\">Confirm before we spin up the Expert. Back if you missed anything.</p></div>");

        builder.OpenElement(203, "div");
        builder.AddAttribute(204, "class", "tw-bg-background tw-rounded-md tw-px-5 tw-py-4");
        builder.AddMarkupContent(205, "<h3 class=\"tw-text-sm tw-font-semibold tw-uppercase tw-tracking-wide tw-text-headertext-inactive tw-mb-3\">Selected datasets</h3>");

        if (_datasets.Count == 0)
        {
            builder.AddMarkupContent(206, "<div class=\"tw-text-sm tw-text-headertext-inactive tw-italic\">No datasets selected -- you'll get a synthetic demo log on Start.</div>");
        }
        else
        {
            builder.OpenElement(207, "ul");
            builder.AddAttribute(208, "class", "tw-flex tw-flex-col tw-space-y-2");
            // Items appear in the set's enumeration order, not necessarily the order in which the
            // rows were clicked.
            foreach (var id in _datasets)
            {
                var ds = _availableDatasets?.FirstOrDefault(x => x.DatasetId == id);
                // An id with no match in _availableDatasets is skipped without notice, so this
                // list can be shorter than _datasets.Count, while BeginAsync still sends every id.
                if (ds is null) continue;

                builder.OpenElement(209, "li");
                builder.AddAttribute(210, "class", "tw-border tw-border-headertext/10 tw-rounded-md tw-px-3 tw-py-2");
                builder.OpenElement(211, "div");
                builder.AddAttribute(212, "class", "tw-flex tw-items-center tw-justify-between");
                builder.OpenElement(213, "div");
                builder.AddAttribute(214, "class", "tw-text-sm tw-font-medium tw-text-headertext");
                builder.AddContent(215, ds.Name);
                builder.CloseElement();
                builder.OpenElement(216, "div");
                builder.AddAttribute(217, "class", "tw-text-xs tw-text-headertext-inactive");
                builder.AddContent(218, "Modified ");
                builder.AddContent(219, ds.DateModified.ToLocalTime().ToString("yyyy-MM-dd HH:mm"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(220, "div");
        builder.AddAttribute(221, "class", FooterClass);

        builder.OpenComponent<SuperButton>(222);
        builder.AddComponentParameter(223, "ButtonStyle", ButtonStyle.Outline);
        // Going back keeps the selection, since _datasets is left as it is.
        builder.AddComponentParameter(224, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToStep1));
        builder.AddComponentParameter(225, "ChildContent", (RenderFragment)(b => b.AddContent(0, "← Back")));
        builder.CloseComponent();

        builder.OpenComponent<SuperButton>(226);
        // GoToStep3 also fills in a default name when the name is blank.
        builder.AddComponentParameter(227, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToStep3));
        builder.AddComponentParameter(228, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Next: Question →")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders step 3: the name input, the starter prompt buttons, a free-text prompt area and the
    /// Back and Begin footer.
    /// </summary>
    private void RenderQuestionStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(300, "div");
        builder.AddAttribute(301, "class", PanelClass);
        builder.AddMarkupContent(302,
            "<div><h2 class=\"tw-text-lg tw-font-semibold tw-text-headertext\">What do you want to look at first?</h2>" +
            "<p class=\"tw-text-sm tw-text-headertext-inactive tw-mt-1\">Pick a starter prompt or type your own. We'll start the Expert with it as your opening message.</p></div>");

        builder.OpenElement(303, "div");
        builder.AddAttribute(304, "class", "tw-bg-background tw-rounded-md tw-px-5 tw-py-4 tw-space-y-3");

        builder.OpenComponent<ValdetorSimpleInputText>(305);
        builder.AddComponentParameter(306, "LabelText", "Investigation name");
        builder.AddComponentParameter(307, "PlaceHolderText", "e.g. Q3 cycle-time analysis");
        builder.AddComponentParameter(308, "Value", _name);
        // The callback assigns the field, and the EventCallback re-renders the page, which
        // recomputes the Begin button's Disabled state.
        builder.AddComponentParameter(309, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _name = value));
        builder.CloseComponent();

        builder.OpenElement(310, "div");
        builder.OpenComponent<ValdetorLabel>(311);
        builder.AddComponentParameter(312, "LabelText", "Starter prompts");
        builder.CloseComponent();
        builder.OpenElement(313, "div");
        builder.AddAttribute(314, "class", "tw-flex tw-flex-col tw-space-y-1 tw-mt-1");
        foreach (var suggestion in _suggestions)
        {
            builder.OpenElement(315, "button");
            builder.AddAttribute(316, "type", "button");
            builder.AddAttribute(317, "class",
                (_prompt == suggestion ? "tw-bg-containerwrapper-alternate tw-border-primary" : "tw-bg-background tw-border-headertext/20 hover:tw-border-primary/50")
                + " tw-w-full tw-text-left tw-border tw-rounded-md tw-px-3 tw-py-2 tw-text-sm tw-text-headertext tw-transition-colors");
            // SetPrompt overwrites anything typed, and the text area below then shows the
            // suggestion because its Value is _prompt.
            builder.AddAttribute(318, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetPrompt(suggestion)));
            builder.AddContent(319, suggestion);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<ValdetorSimpleInputTextArea>(320);
        builder.AddComponentParameter(321, "LabelText", "Or type your own");
        builder.AddComponentParameter(322, "Rows", (int?)3);
        builder.AddComponentParameter(323, "PlaceHolderText", "Ask the Expert anything about this data...");
        builder.AddComponentParameter(324, "Value", _prompt);
        builder.AddComponentParameter(325, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _prompt = value));
        builder.CloseComponent();

        builder.CloseElement();

        if (_error != null)
        {
            builder.OpenElement(326, "div");
            builder.AddAttribute(327, "class", ErrorClass);
            builder.AddContent(328, _error);
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(329, "div");
        builder.AddAttribute(330, "class", FooterClass);

        builder.OpenComponent<SuperButton>(331);
        builder.AddComponentParameter(332, "ButtonStyle", ButtonStyle.Outline);
        // Back keeps the name and prompt; returning to step 3 later won't replace a name that is
        // already set.
        builder.AddComponentParameter(333, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToStep2));
        builder.AddComponentParameter(334, "ChildContent", (RenderFragment)(b => b.AddContent(0, "← Back")));
        builder.CloseComponent();

        builder.OpenComponent<SuperButton>(335);
        builder.AddComponentParameter(336, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BeginAsync));
        builder.AddComponentParameter(337, "Loading", _creating);
        // Mirrors the guards at the top of BeginAsync: a whitespace-only name or prompt disables
        // the button, and so does a create already in flight.
        builder.AddComponentParameter(338, "Disabled", _creating || string.IsNullOrWhiteSpace(_name) || string.IsNullOrWhiteSpace(_prompt));
        // This is markup content so that &rarr; renders as an arrow. AddContent would show the
        // entity text literally.
        builder.AddComponentParameter(339, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, "Begin investigation &rarr;")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// The pre-release check comes first so the dataset service is never called when the flag is
    /// off.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!ApplicationState.IsPreReleaseEnabled())
        {
            // Returns right after redirecting so no dataset load starts for a page that is being
            // left.
            Nav.NavigateTo("/projects");
            return;
        }

        try
        {
            // Tid and Pid are read here, so the list reflects the tenant and project current at
            // initialization.
            _availableDatasets = await Svc.ListAvailableDatasetsAsync(Tid, Pid);
        }
        catch (Exception ex)
        {
            // Any exception becomes the message shown on step 1, and _availableDatasets stays
            // null.
            _error = "Failed to load datasets: " + ex.Message;
        }
    }

    /// <summary>
    /// Flips membership: an id already in the set is removed, otherwise it is added, so clicking a
    /// row twice leaves it unselected.
    /// </summary>
    private void ToggleDataset(Guid datasetId)
    {
        if (_datasets.Contains(datasetId)) _datasets.Remove(datasetId);
        else _datasets.Add(datasetId);
    }

    /// <summary>
    /// Navigates to the investigation list without confirmation, dropping all wizard state.
    /// </summary>
    private void Cancel() => Nav.NavigateTo("/ai-investigation");

    /// <summary>
    /// Step changes only set the field; the EventCallback that invokes them re-renders the page.
    /// </summary>
    private void GoToStep1() => _step = 1;
    private void GoToStep2() => _step = 2;

    private void GoToStep3()
    {
        // Default a name if the user didn't type one: the first selected dataset's
        // name + timestamp so the row is identifiable.
        if (string.IsNullOrWhiteSpace(_name))
        {
            // With a selection, this looks up the name of whichever id the set enumerates first; a
            // missing match or a null name yields null.
            var first = _datasets.Count > 0
                ? _availableDatasets?.FirstOrDefault(x => x.DatasetId == _datasets.First())?.Name
                : null;
            // For example, if the first dataset is named Orders the result is "Orders - " followed
            // by the local timestamp; with no selection or an empty name it becomes "Investigation
            // " plus the timestamp.
            _name = string.IsNullOrEmpty(first)
                ? $"Investigation {DateTime.Now:yyyy-MM-dd HH:mm}"
                : $"{first} - {DateTime.Now:yyyy-MM-dd HH:mm}";
        }
        // The name is set before switching, so step 3 first renders with it already filled in.
        _step = 3;
    }

    /// <summary>
    /// Stores the exact suggestion text, which also marks its button as selected through string
    /// equality.
    /// </summary>
    private void SetPrompt(string p) => _prompt = p;

    /// <summary>
    /// Creates the investigation from the wizard state and navigates to its page on success; on
    /// failure it stays on step 3 and shows the error.
    /// </summary>
    private async Task BeginAsync()
    {
        // Repeats the button's Disabled checks, so a call with a blank name or prompt does nothing
        // and leaves _error unchanged.
        if (string.IsNullOrWhiteSpace(_name)) return;
        if (string.IsNullOrWhiteSpace(_prompt)) return;

        // Set before the await so the render during the call shows Loading and disables Begin; the
        // previous error is cleared for this attempt.
        _creating = true;
        _error = null;
        try
        {
            // One input of type "dataset" per selected id; no selection gives an empty list.
            var inputs = _datasets.Select(id => new AiInvestigationInputRequest
            {
                InputType = "dataset",
                DatasetId = id,
            }).ToList();

            // Name and prompt are trimmed; the description embeds at most the first 200 characters
            // of the trimmed prompt, with "..." appended when it is longer.
            var req = new CreateAiInvestigationRequest
            {
                Name = _name.Trim(),
                Description = "Created from wizard. Opening prompt: " + Truncate(_prompt.Trim(), 200),
                Inputs = inputs,
                OpeningPrompt = _prompt.Trim(),
            };

            // The user id joins the tenant and project ids in the create call.
            var userId = ApplicationState.GetCurrentUserId();
            // The returned AiInvestigationId forms the route of the chat page navigated to below.
            var result = await Svc.CreateAsync(Tid, Pid, userId, req);

            // Navigate to the full chat page, passing the prompt on the query string.
            var q = Uri.EscapeDataString(_prompt.Trim());
            // EscapeDataString encodes the prompt so spaces, question marks and ampersands cannot
            // break the query; for example, "Where are the bottlenecks?" becomes
            // Where%20are%20the%20bottlenecks%3F.
            Nav.NavigateTo($"/ai-investigation/{result.AiInvestigationId}?prompt={q}");
        }
        catch (Exception ex)
        {
            // An exception from building the request or from CreateAsync becomes the message on
            // step 3; name, prompt and selection are kept so the user can retry.
            _error = "Failed to create investigation: " + ex.Message;
        }
        finally
        {
            // Also runs on success, just after the navigation request.
            _creating = false;
        }
    }

    /// <summary>
    /// Returns s unchanged when it is null, empty or at most n characters long; otherwise it
    /// returns the first n characters plus "...", so a 250-character prompt with n = 200 yields 203
    /// characters.
    /// </summary>
    private static string Truncate(string s, int n) =>
        string.IsNullOrEmpty(s) ? s : (s.Length > n ? s.Substring(0, n) + "..." : s);
}
