/*
 * Renders one investigation's page by hand in BuildRenderTree: a header with status and
 * Start/Stop, a panel of linked datasets edited through a picker dialog, a chat with the agent,
 * and a list of reports. All data comes from IAiInvestigationService. OnInitializedAsync loads the
 * investigation, the linked inputs and the available datasets, then starts a timer that calls
 * RefreshAsync every three seconds. The status string drives nearly everything: while it is active
 * or running, dataset edits are frozen and chat is enabled, and otherwise the reverse. A send
 * shows an optimistic bubble until polled history contains it, and a prompt query parameter can
 * start the agent and send itself once.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.Api.Dto.AiInvestigation;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Services.AiInvestigation;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Pages.AiInvestigation;

/// <summary>
/// Matches only when the id segment parses as a GUID, so any other value does not reach this page.
/// </summary>
[Layout(typeof(ValdetorLayout))]
[Route("/ai-investigation/{AiInvestigationId:guid}")]
public class AiInvestigationPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Bound from the route, and passed with the tenant and project ids to every service call the
    /// page makes.
    /// </summary>
    [Parameter]
    public Guid AiInvestigationId { get; set; }

    /// <summary>
    /// Supplies the tenant and project ids and the pre-release check used at start-up; it is marked
    /// required, so an ancestor must cascade it.
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    private NavigationManager Nav { get; set; } = null!;

    [Inject]
    private IAiInvestigationService Svc { get; set; } = null!;

    // Inputs state — driven by the dataset picker dialog below.
    // Inputs can only be changed while the investigation is inactive.
    private readonly HashSet<Guid> _selectedDatasetIds = new();
    /// <summary>
    /// Holds what the server last confirmed, while _selectedDatasetIds is the picker's draft. The
    /// draft is reseeded from this set when the picker opens or is cancelled, and after loading or
    /// unlinking, so toggles reach this set only through a successful save.
    /// </summary>
    private HashSet<Guid> _savedDatasetIds = new();
    /// <summary>
    /// Stays null until the project's dataset list loads. While it is null the Start button is
    /// disabled, the picker shows Loading, and CurrentlyLinkedDatasets yields nothing.
    /// </summary>
    private List<AvailableDatasetReturn>? _availableDatasets;
    /// <summary>
    /// Doubles as the agent-is-live flag: it blocks dataset edits and, inverted, disables the chat
    /// input and Send. A null status counts as unlocked.
    /// </summary>
    private bool _inputsLocked => _status?.State == "active" || _status?.State == "running";
    /// <summary>
    /// True while a replace-inputs call is in flight; it disables Save and shows its spinner.
    /// </summary>
    private bool _savingInputs;
    /// <summary>
    /// Decides whether the picker dialog is emitted at all on the next render.
    /// </summary>
    private bool _pickerOpen;
    /// <summary>
    /// Compares contents, not order. For example, saved {A,B} and a draft {B,A} are equal, so Save
    /// stays disabled; unchecking A makes the draft {B} and enables it.
    /// </summary>
    private bool _inputsDirty => !_selectedDatasetIds.SetEquals(_savedDatasetIds);

    // Page state
    private AiInvestigationReturn? _investigation;
    /// <summary>
    /// The last status returned by GetStatusAsync, StartAsync or StopAsync; its State string feeds
    /// the label, the pill and dot colours, and the live flag.
    /// </summary>
    private AiInvestigationStatusReturn? _status;
    /// <summary>
    /// Replaced wholesale on each refresh while the agent is live and left untouched otherwise, so
    /// a stopped agent still shows its last conversation.
    /// </summary>
    private ChatHistoryReturn? _history;
    /// <summary>
    /// Follows the same rule as _history: it is fetched only while the agent is live and kept as it
    /// was after a stop.
    /// </summary>
    private List<AiReportReturn>? _reports;
    /// <summary>
    /// The single error line shared by loading, saving, unlinking, start, stop and send. It renders
    /// only under the inputs panel and is cleared only when the picker opens or is cancelled, or
    /// when a save begins.
    /// </summary>
    private string? _inputsError;

    // Chat input
    private string _inputText = "";
    /// <summary>
    /// True for the whole SendAsync call, including its half-second pause and follow-up refresh, so
    /// the Send button and the choice buttons stay disabled through all of it.
    /// </summary>
    private bool _sending;
    /// <summary>
    /// True while a start or stop call runs; it disables whichever header button is showing.
    /// </summary>
    private bool _acting;

    // Polling timer for reports + chat refresh.
    private System.Threading.Timer? _pollTimer;
    /// <summary>
    /// Set by Dispose so that an initialisation still awaiting its loads does not create a poll
    /// timer after the page is gone.
    /// </summary>
    private bool _disposed;

    // Set when a message is sent so the user message renders immediately,
    // and kept until the persisted history contains it.
    private string? _pendingUserMessage;

    // Setup-wizard prompt deep-link. Set when the user came from the
    // wizard on /ai-investigation; consumed once on the first refresh
    // that finds the container running, then cleared so subsequent
    // polls don't keep re-sending.
    private string? _wizardPrompt;
    /// <summary>
    /// Ensures OnInitializedAsync starts the agent for a wizard prompt at most once per page
    /// instance.
    /// </summary>
    private bool _wizardAutoStartFired;

    /// <summary>
    /// Read on every use, so each service call uses the application state's current tenant and
    /// project.
    /// </summary>
    private Guid Tid => ApplicationState.GetCurrentTenantIdOrDefault();
    private Guid Pid => ApplicationState.GetCurrentProjectIdOrDefault();

    /// <summary>
    /// Maps the raw state to a label. Active and running share one label, a null status reads as
    /// Loading, and any state not listed is shown as its raw text.
    /// </summary>
    private string StatusLabel => _status?.State switch
    {
        "active" or "running" => "Active",
        "starting" => "Starting",
        "stopping" => "Stopping",
        "error" => "Error",
        "inactive" => "Inactive",
        null => "Loading",
        _ => _status.State
    };

    /// <summary>
    /// Any state not listed, including a null status, falls through to the neutral style, as it
    /// does for the dot below.
    /// </summary>
    private string StatusPillClass => _status?.State switch
    {
        "active" or "running" => "tw-bg-success/10 tw-text-success",
        "starting" or "stopping" => "tw-bg-warning/10 tw-text-warning",
        "error" => "tw-bg-danger/10 tw-text-danger",
        _ => "tw-bg-headertext/10 tw-text-headertext-inactive"
    };

    private string StatusDotClass => _status?.State switch
    {
        "active" or "running" => "tw-bg-success",
        "starting" or "stopping" => "tw-bg-warning",
        "error" => "tw-bg-danger",
        _ => "tw-bg-headertext-inactive"
    };

    /// <summary>
    /// The wording follows the live flag, the same condition that disables the input.
    /// </summary>
    private string ChatInputPlaceholder =>
        _inputsLocked
            ? "Ask the agent..."
            : "Start the agent above to begin chatting";

    /// <summary>
    /// True between the user sending a message and the agent's reply landing.
    /// Drives the animated "thinking" indicator in the chat panel.
    ///
    /// Three triggers, whichever is first in time:
    ///   1. `_sending` — POST /message in flight (optimistic user bubble
    ///      already on screen).
    ///   2. `_pendingUserMessage != null` — optimistic state still set
    ///      from the send (cleared once history refresh sees it).
    ///   3. Last message in `_history` has role=user — the persisted
    ///      history ends with a user message that has no reply yet.
    /// </summary>
    private bool IsAwaitingAgentReply
    {
        get
        {
            // Never shows thinking while the agent is not live, even if a message is still
            // pending.
            if (!_inputsLocked) return false;
            if (_sending) return true;
            if (_pendingUserMessage != null) return true;
            // Example: history ends with an agent message and nothing is pending or sending, so
            // the result is false. The user sends "hi", _sending turns true and the indicator
            // shows. Afterwards the pending message, or a trailing user turn in the refreshed
            // history, keeps it on until an agent reply comes last.
            var last = _history?.Messages?.LastOrDefault();
            var lastIsUser = last != null &&
                             string.Equals(last.Role, "user", StringComparison.OrdinalIgnoreCase);
            return lastIsUser;
        }
    }

    /// <summary>
    /// True when the server has caught up to the optimistic user message
    /// (i.e. the persisted history already contains a user message with
    /// the same content). Lets the render skip the duplicate optimistic
    /// block while still using `_pendingUserMessage` to drive the
    /// awaiting-reply indicator.
    /// </summary>
    private bool HistoryContainsPendingMessage
    {
        get
        {
            // Matches any user message in the history with exactly the same text (ordinal
            // comparison, after the trim in SendAsync), not only the last one.
            if (_pendingUserMessage == null || _history == null) return false;
            return _history.Messages.Any(m =>
                string.Equals(m.Role, "user", StringComparison.OrdinalIgnoreCase) &&
                string.Equals(m.Content, _pendingUserMessage, StringComparison.Ordinal));
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals per source position, and Blazor's diff uses them to
    /// match frames between renders. Each position needs its own number that stays the same across
    /// renders, so new markup must take unused numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-p-3 tw-space-y-3 tw-w-full tw-h-full tw-flex tw-flex-col tw-overflow-hidden tw-font-Poppins");

        RenderHeader(builder);
        RenderInputsPanel(builder);

        // Chat takes two of the three grid columns and reports take one.
        builder.OpenElement(93, "div");
        builder.AddAttribute(94, "class", "tw-grow tw-grid tw-grid-cols-3 tw-gap-3 tw-overflow-hidden");
        RenderChatPanel(builder);
        RenderReportsPanel(builder);
        builder.CloseElement();

        builder.CloseElement();

        // The dialog is emitted after the page's outer div closes, as a sibling, and only while
        // the picker is open.
        if (_pickerOpen)
        {
            RenderPickerDialog(builder);
        }
    }

    /// <summary>
    /// The left side holds back navigation, the title and the description. The right side holds the
    /// status pill and exactly one of Stop or Start, chosen by the live flag.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-w-full tw-bg-background tw-rounded-lg tw-px-5 tw-py-3 tw-flex tw-items-center tw-justify-between tw-shadow-sm");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-gap-4 tw-min-w-0");

        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "class", "tw-flex tw-items-center tw-gap-1 tw-text-xs tw-text-headertext hover:tw-text-primary tw-flex-shrink-0");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateBack));
        builder.AddAttribute(9, "aria-label", "Back to AI Investigations");
        builder.AddMarkupContent(10, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"2.5\" stroke=\"currentColor\" class=\"tw-w-3 tw-h-3\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M15.75 19.5L8.25 12l7.5-7.5\"></path></svg>\n");
        builder.AddMarkupContent(11, "<span>Back</span>");
        builder.CloseElement();

        builder.AddMarkupContent(12, "<div class=\"tw-h-8 tw-w-px tw-bg-headertext/20 tw-flex-shrink-0\"></div>\n");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "tw-flex tw-items-center tw-gap-3 tw-min-w-0");
        builder.AddMarkupContent(15, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-6 tw-h-6 tw-text-primary tw-flex-shrink-0\"><path d=\"M19 9l1.25-2.75L23 5l-2.75-1.25L19 1l-1.25 2.75L15 5l2.75 1.25zm-7.5.5L9 4 6.5 9.5 1 12l5.5 2.5L9 20l2.5-5.5L17 12zM19 15l-1.25 2.75L15 19l2.75 1.25L19 23l1.25-2.75L23 19l-2.75-1.25z\"></path></svg>\n");

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "tw-min-w-0");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "tw-flex tw-items-baseline tw-gap-2");
        builder.OpenElement(20, "h1");
        builder.AddAttribute(21, "class", "tw-text-xl tw-font-semibold tw-text-headertext tw-truncate");
        // Shows a placeholder until the first refresh fills _investigation.
        builder.AddContent(22, _investigation?.Name ?? "Loading...");
        builder.CloseElement();
        builder.AddMarkupContent(23, "\n");
        builder.AddMarkupContent(24, "<span class=\"tw-text-xs tw-font-normal tw-text-primary\">(Alpha)</span>");
        builder.CloseElement();

        // A missing or whitespace-only description renders no paragraph.
        if (!string.IsNullOrWhiteSpace(_investigation?.Description))
        {
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "tw-text-xs tw-text-headertext-inactive tw-truncate tw-max-w-xl");
            builder.AddContent(27, _investigation.Description);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "tw-flex tw-items-center tw-gap-3 tw-flex-shrink-0");

        builder.OpenElement(31, "span");
        // The colour classes come from the status properties, so the pill changes on the first
        // render after _status changes.
        builder.AddAttribute(32, "class", "tw-inline-flex tw-items-center tw-gap-1.5 tw-px-2.5 tw-py-1 tw-rounded-full tw-text-xs tw-font-medium " + StatusPillClass);
        builder.OpenElement(33, "span");
        builder.AddAttribute(34, "class", "tw-w-1.5 tw-h-1.5 tw-rounded-full " + StatusDotClass);
        builder.CloseElement();
        builder.AddMarkupContent(35, "\n");
        builder.AddContent(36, StatusLabel);
        builder.CloseElement();

        // While the agent is live, Stop replaces Start. Stop is disabled while acting but shows no
        // spinner.
        if (_inputsLocked)
        {
            builder.OpenComponent<SuperButton>(37);
            builder.AddComponentParameter(38, "ButtonStyle", ButtonStyle.Outline);
            builder.AddComponentParameter(39, "ButtonClassColor", "danger");
            builder.AddComponentParameter(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StopAsync));
            builder.AddComponentParameter(41, "Disabled", _acting);
            builder.AddComponentParameter(42, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(43, "<div class=\"tw-flex tw-items-center tw-gap-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\" class=\"tw-w-3.5 tw-h-3.5\"><rect x=\"6\" y=\"6\" width=\"12\" height=\"12\" rx=\"1.5\"></rect></svg>\n<span>Stop</span></div>")));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<SuperButton>(44);
            builder.AddComponentParameter(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartAsync));
            // Start waits for the available-dataset list as well as for any start or stop already
            // running.
            builder.AddComponentParameter(46, "Disabled", _acting || _availableDatasets == null);
            builder.AddComponentParameter(47, "Loading", _acting);
            builder.AddComponentParameter(48, "ChildContent", (RenderFragment)(content =>
                content.AddMarkupContent(49, "<div class=\"tw-flex tw-items-center tw-gap-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\" class=\"tw-w-3.5 tw-h-3.5\"><path d=\"M8 5v14l11-7z\"></path></svg>\n<span>Start agent</span></div>")));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The count and chips come from the saved set, not the picker draft, so unsaved toggles never
    /// appear here.
    /// </summary>
    private void RenderInputsPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "tw-w-full tw-bg-background tw-rounded-lg tw-px-5 tw-py-3 tw-shadow-sm");

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "tw-flex tw-items-center tw-justify-between tw-mb-2");

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "tw-flex tw-items-center tw-gap-2");
        builder.AddMarkupContent(57, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\" class=\"tw-w-4 tw-h-4 tw-text-headertext\"><path d=\"M22 18.055v2.458c0 1.925-4.655 3.487-10 3.487-5.344 0-10-1.562-10-3.487v-2.458c2.418 1.738 7.005 2.256 10 2.256 3.006 0 7.588-.523 10-2.256zm-10-3.409c-3.006 0-7.588-.523-10-2.256v2.434c0 1.926 4.656 3.487 10 3.487 5.345 0 10-1.562 10-3.487v-2.434c-2.418 1.738-7.005 2.256-10 2.256zm0-14.646c-5.344 0-10 1.562-10 3.488s4.656 3.487 10 3.487c5.345 0 10-1.562 10-3.487 0-1.926-4.655-3.488-10-3.488zm0 8.975c-3.006 0-7.588-.523-10-2.256v2.44c0 1.926 4.656 3.487 10 3.487 5.345 0 10-1.562 10-3.487v-2.44c-2.418 1.738-7.005 2.256-10 2.256z\"></path></svg>\n");
        builder.AddMarkupContent(58, "<h2 class=\"tw-text-sm tw-font-semibold tw-text-headertext\">Enriched datasets</h2>\n");
        builder.OpenElement(59, "span");
        builder.AddAttribute(60, "class", "tw-text-xs tw-text-headertext-inactive");
        builder.AddContent(61, _savedDatasetIds.Count);
        builder.AddContent(62, " linked");
        builder.CloseElement();
        builder.CloseElement();

        // Editing is offered only while the agent is not live; otherwise a hint replaces the Edit
        // button.
        if (_inputsLocked)
        {
            builder.AddMarkupContent(63, "<span class=\"tw-text-xs tw-text-headertext-inactive tw-italic\">Stop the agent to change inputs</span>");
        }
        else
        {
            builder.OpenElement(64, "button");
            builder.AddAttribute(65, "class", "tw-text-xs tw-text-primary hover:tw-underline tw-flex tw-items-center tw-gap-1");
            builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenInputPicker));
            builder.AddAttribute(67, "aria-label", "Edit linked datasets");
            builder.AddMarkupContent(68, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"2\" stroke=\"currentColor\" class=\"tw-w-3 tw-h-3\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M16.862 4.487l1.687-1.688a1.875 1.875 0 112.652 2.652L6.832 19.82a4.5 4.5 0 01-1.897 1.13l-2.685.8.8-2.685a4.5 4.5 0 011.13-1.897L16.863 4.487z\"></path></svg>\n");
            builder.AddMarkupContent(69, "<span>Edit</span>");
            builder.CloseElement();
        }

        builder.CloseElement();

        // With nothing saved, an empty-state message appears, plus a shortcut to the picker when
        // editing is allowed.
        if (_savedDatasetIds.Count == 0)
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "tw-text-xs tw-text-headertext-inactive");
            builder.AddMarkupContent(72, "\nNo datasets linked. The agent will get a synthetic 20-case demo log on Start.\n");
            if (!_inputsLocked)
            {
                builder.OpenElement(73, "button");
                builder.AddAttribute(74, "class", "tw-text-primary hover:tw-underline tw-ml-1");
                builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenInputPicker));
                builder.AddContent(76, "Link enriched datasets →");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "tw-flex tw-flex-wrap tw-gap-2");
            // Chips come from the available list filtered by the saved ids. A saved id missing
            // from that list is counted in the header but gets no chip, and no chips show until
            // the list loads.
            foreach (var dataset in CurrentlyLinkedDatasets())
            {
                builder.OpenElement(79, "span");
                builder.AddAttribute(80, "class", "tw-inline-flex tw-items-center tw-gap-2 tw-bg-containerwrapper-alternate tw-text-headertext tw-text-xs tw-font-medium tw-rounded-full tw-pl-3 tw-pr-2 tw-py-1");
                builder.AddMarkupContent(81, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\" class=\"tw-w-3 tw-h-3 tw-text-primary\"><path d=\"M22 18.055v2.458c0 1.925-4.655 3.487-10 3.487-5.344 0-10-1.562-10-3.487v-2.458c2.418 1.738 7.005 2.256 10 2.256 3.006 0 7.588-.523 10-2.256z\"></path></svg>\n");
                builder.OpenElement(82, "span");
                builder.AddContent(83, dataset.Name);
                builder.CloseElement();
                if (!_inputsLocked)
                {
                    builder.OpenElement(84, "button");
                    builder.AddAttribute(85, "class", "tw-text-headertext-inactive hover:tw-text-danger tw-flex tw-items-center");
                    // Each chip's lambda captures that iteration's dataset, because foreach gives
                    // every iteration its own variable, so each button unlinks its own id.
                    builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveLinkedDataset(dataset.DatasetId)));
                    builder.AddAttribute(87, "aria-label", "Unlink " + dataset.Name);
                    builder.AddMarkupContent(88, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"2\" stroke=\"currentColor\" class=\"tw-w-3 tw-h-3\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M6 18L18 6M6 6l12 12\"></path></svg>");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The only place _inputsError is rendered, so errors from chat sends and start or stop
        // also appear here.
        if (_inputsError != null)
        {
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "tw-mt-2 tw-text-xs tw-text-danger");
            builder.AddContent(91, _inputsError);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Three stacked parts: a header with the message count, a scrolling message area, and the
    /// input row.
    /// </summary>
    private void RenderChatPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(95, "div");
        builder.AddAttribute(96, "class", "tw-col-span-2 tw-flex tw-flex-col tw-rounded-lg tw-bg-containerwrapper-alternate tw-shadow-inner tw-overflow-hidden");

        builder.OpenElement(97, "div");
        builder.AddAttribute(98, "class", "tw-bg-background tw-px-4 tw-py-3 tw-flex tw-items-center tw-justify-between tw-border-b tw-border-headertext/10");
        builder.AddMarkupContent(99, "<div class=\"tw-flex tw-items-center tw-gap-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\" class=\"tw-w-4 tw-h-4 tw-text-primary\"><path d=\"M20 2H4c-1.1 0-2 .9-2 2v18l4-4h14c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2z\"></path></svg>\n<h2 class=\"tw-text-sm tw-font-semibold tw-text-headertext\">Chat</h2></div>");
        // Example: one message reads "1 message" and three read "3 messages"; with none, the count
        // is hidden.
        if (_history?.Messages is { Count: > 0 })
        {
            builder.OpenElement(100, "span");
            builder.AddAttribute(101, "class", "tw-text-xs tw-text-headertext-inactive");
            builder.AddContent(102, _history.Messages.Count);
            builder.AddContent(103, " message");
            builder.AddContent(104, _history.Messages.Count == 1 ? "" : "s");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(106, "div");
        builder.AddAttribute(107, "class", "tw-flex-1 tw-overflow-y-auto tw-p-4 tw-space-y-3");

        var historyEmpty = _history == null || _history.Messages.Count == 0;
        // The empty state shows only when there is no history, no optimistic message and no send
        // in flight; its text follows the live flag.
        if (historyEmpty && _pendingUserMessage == null && !_sending)
        {
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-2 tw-text-center tw-px-6");
            builder.AddMarkupContent(110, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\" class=\"tw-w-12 tw-h-12 tw-text-headertext-inactive\"><path d=\"M20 2H4c-1.1 0-2 .9-2 2v18l4-4h14c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm-2 12H6v-2h12v2zm0-3H6V9h12v2zm0-3H6V6h12v2z\"></path></svg>\n");
            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "tw-text-sm tw-font-medium tw-text-headertext");
            builder.AddContent(113, _inputsLocked ? "Ask the agent anything" : "Start the agent to begin chatting");
            builder.CloseElement();
            builder.AddMarkupContent(114, "\n");
            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "tw-text-xs tw-text-headertext-inactive tw-max-w-md");
            builder.AddContent(117, _inputsLocked
                ? "Type a question below. The agent has your linked datasets in its sandbox."
                : "Click Start agent in the header. The container will spin up and load your linked datasets.");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            if (_history != null)
            {
                foreach (var message in _history.Messages)
                {
                    // Role is compared case-sensitively here, so only an exact "user" is
                    // right-aligned as You, and every other role renders as Agent.
                    var isUser = message.Role == "user";
                    builder.OpenElement(118, "div");
                    builder.AddAttribute(119, "class", isUser ? "tw-flex tw-justify-end" : "tw-flex tw-justify-start");
                    builder.OpenElement(120, "div");
                    builder.AddAttribute(121, "class", (isUser ? "tw-bg-primary tw-text-white" : "tw-bg-background tw-text-bodytext") + " tw-inline-block tw-px-3 tw-py-2 tw-rounded-lg tw-max-w-3xl tw-shadow-sm");
                    builder.OpenElement(122, "div");
                    builder.AddAttribute(123, "class", "tw-text-xs tw-opacity-70 tw-mb-1 tw-font-medium");
                    builder.AddContent(124, isUser ? "You" : "Agent");
                    builder.CloseElement();
                    builder.AddMarkupContent(125, "\n");
                    builder.OpenElement(126, "div");
                    builder.AddAttribute(127, "class", "tw-whitespace-pre-wrap tw-text-sm");
                    // AddContent encodes the text, so message content shows as plain text, and
                    // pre-wrap keeps its line breaks.
                    builder.AddContent(128, message.Content);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            // The optimistic bubble follows the persisted messages until the history holds the
            // same user text, so it is never drawn twice.
            if (_pendingUserMessage != null && !HistoryContainsPendingMessage)
            {
                builder.OpenElement(129, "div");
                builder.AddAttribute(130, "class", "tw-flex tw-justify-end");
                builder.OpenElement(131, "div");
                builder.AddAttribute(132, "class", "tw-bg-primary tw-text-white tw-inline-block tw-px-3 tw-py-2 tw-rounded-lg tw-max-w-3xl tw-shadow-sm");
                builder.AddMarkupContent(133, "<div class=\"tw-text-xs tw-opacity-70 tw-mb-1 tw-font-medium\">You</div>\n");
                builder.OpenElement(134, "div");
                builder.AddAttribute(135, "class", "tw-whitespace-pre-wrap tw-text-sm");
                builder.AddContent(136, _pendingUserMessage);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // A pending question from the agent takes priority over the thinking indicator, so at
            // most one of the two is shown.
            if (_history?.PendingAsk != null)
            {
                RenderPendingAsk(builder, _history.PendingAsk);
            }
            else if (IsAwaitingAgentReply)
            {
                builder.AddMarkupContent(155, "<div class=\"tw-flex tw-justify-start\" aria-live=\"polite\" aria-label=\"Agent is thinking\"><div class=\"tw-bg-background tw-text-bodytext tw-inline-block tw-px-3 tw-py-2 tw-rounded-lg tw-shadow-sm\"><div class=\"tw-text-xs tw-opacity-70 tw-mb-1 tw-font-medium\">Agent</div>\n<div class=\"tw-flex tw-items-center tw-gap-1.5 tw-text-sm tw-text-headertext-inactive\"><span class=\"tw-w-1.5 tw-h-1.5 tw-rounded-full tw-bg-headertext-inactive tw-animate-bounce\" style=\"animation-delay: 0s;\"></span>\n<span class=\"tw-w-1.5 tw-h-1.5 tw-rounded-full tw-bg-headertext-inactive tw-animate-bounce\" style=\"animation-delay: 0.15s;\"></span>\n<span class=\"tw-w-1.5 tw-h-1.5 tw-rounded-full tw-bg-headertext-inactive tw-animate-bounce\" style=\"animation-delay: 0.3s;\"></span>\n<span class=\"tw-ml-2\">thinking...</span></div></div></div>");
            }
        }

        builder.CloseElement();

        builder.OpenElement(157, "div");
        builder.AddAttribute(158, "class", "tw-border-t tw-border-headertext/10 tw-bg-background tw-px-3 tw-py-3 tw-flex tw-gap-2");

        builder.OpenElement(159, "input");
        builder.AddAttribute(160, "type", "text");
        builder.AddAttribute(161, "class", "tw-flex-1 tw-bg-background tw-border tw-border-headertext/20 tw-rounded tw-px-3 tw-py-2 tw-text-sm focus:tw-border-primary focus:tw-outline-none disabled:tw-opacity-50");
        builder.AddAttribute(162, "placeholder", ChatInputPlaceholder);
        builder.AddAttribute(163, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnInputKey));
        // Disabled while the agent is not live, so both Enter and Send work only while it is
        // active or running.
        builder.AddAttribute(164, "disabled", !_inputsLocked);
        // Binds on the input event by hand: value is written from _inputText, each keystroke
        // writes back through the binder, and SetUpdatesAttributeName tells the renderer the
        // browser already holds the new value.
        builder.AddAttribute(165, "value", BindConverter.FormatValue(_inputText));
        builder.AddAttribute(166, "oninput", EventCallback.Factory.CreateBinder(this, value => _inputText = value!, _inputText));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.AddMarkupContent(167, "\n");

        builder.OpenComponent<SuperButton>(168);
        builder.AddComponentParameter(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
        // Send needs a live agent, non-blank text and no send already in progress.
        builder.AddComponentParameter(170, "Disabled", _sending || string.IsNullOrWhiteSpace(_inputText) || !_inputsLocked);
        builder.AddComponentParameter(171, "Loading", _sending);
        builder.AddComponentParameter(172, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(173, "<div class=\"tw-flex tw-items-center tw-gap-1.5\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\" class=\"tw-w-3.5 tw-h-3.5\"><path d=\"M2.01 21L23 12 2.01 3 2 10l15 2-15 2z\"></path></svg>\n<span>Send</span></div>")));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the agent's question and one button per choice. Choosing one sends that text as the
    /// user's reply through AnswerAskUserAsync.
    /// </summary>
    private void RenderPendingAsk(RenderTreeBuilder builder, PendingAskUser pendingAsk)
    {
        builder.OpenElement(137, "div");
        builder.AddAttribute(138, "class", "tw-flex tw-justify-start tw-w-full");
        builder.AddAttribute(139, "aria-live", "polite");
        builder.AddAttribute(140, "aria-label", "Agent is asking a question");

        builder.OpenElement(141, "div");
        builder.AddAttribute(142, "class", "tw-bg-primary/5 tw-border tw-border-primary/40 tw-text-bodytext tw-inline-block tw-px-4 tw-py-3 tw-rounded-lg tw-shadow-sm tw-w-full");
        builder.AddMarkupContent(143, "<div class=\"tw-flex tw-items-center tw-gap-2 tw-mb-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"2\" stroke=\"currentColor\" class=\"tw-w-4 tw-h-4 tw-text-primary\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M9.879 7.519c1.171-1.025 3.071-1.025 4.242 0 1.172 1.025 1.172 2.687 0 3.712-.203.179-.43.326-.67.442-.745.361-1.45.999-1.45 1.827v.75M21 12a9 9 0 11-18 0 9 9 0 0118 0zm-9 5.25h.008v.008H12v-.008z\"></path></svg>\n<div class=\"tw-text-xs tw-font-semibold tw-text-primary tw-uppercase tw-tracking-wide\">Agent needs input</div></div>\n");

        builder.OpenElement(144, "div");
        builder.AddAttribute(145, "class", "tw-whitespace-pre-wrap tw-text-sm tw-text-headertext tw-mb-3");
        builder.AddContent(146, pendingAsk.Question);
        builder.CloseElement();

        // With no choices, only the question shows, and the reply is typed in the normal chat
        // input.
        if (pendingAsk.Choices.Count > 0)
        {
            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "tw-flex tw-flex-col tw-gap-1.5");
            foreach (var choice in pendingAsk.Choices)
            {
                builder.OpenElement(149, "button");
                builder.AddAttribute(150, "type", "button");
                builder.AddAttribute(151, "class", "tw-text-left tw-bg-background hover:tw-bg-containerwrapper-alternate tw-border tw-border-headertext/20 hover:tw-border-primary tw-rounded-md tw-px-3 tw-py-2 tw-text-sm tw-text-headertext tw-transition-colors");
                // Each button captures its own choice string. The buttons disable while a send
                // runs, so one click cannot start a second send on top of another.
                builder.AddAttribute(152, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AnswerAskUserAsync(choice)));
                builder.AddAttribute(153, "disabled", _sending);
                builder.AddContent(154, choice);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Lists reports as names with modification times; no click action is attached to them here.
    /// </summary>
    private void RenderReportsPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(175, "div");
        builder.AddAttribute(176, "class", "tw-col-span-1 tw-flex tw-flex-col tw-rounded-lg tw-bg-containerwrapper-alternate tw-shadow-inner tw-overflow-hidden");

        builder.OpenElement(177, "div");
        builder.AddAttribute(178, "class", "tw-bg-background tw-px-4 tw-py-3 tw-flex tw-items-center tw-justify-between tw-border-b tw-border-headertext/10");
        builder.AddMarkupContent(179, "<div class=\"tw-flex tw-items-center tw-gap-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\" class=\"tw-w-4 tw-h-4 tw-text-primary\"><path d=\"M14,2H6A2,2 0 0,0 4,4V20A2,2 0 0,0 6,22H18A2,2 0 0,0 20,20V8L14,2M18,20H6V4H13V9H18V20Z\"></path></svg>\n<h2 class=\"tw-text-sm tw-font-semibold tw-text-headertext\">AI Reports</h2></div>");
        if (_reports is { Count: > 0 })
        {
            builder.OpenElement(180, "span");
            builder.AddAttribute(181, "class", "tw-text-xs tw-text-headertext-inactive");
            builder.AddContent(182, _reports.Count);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(184, "div");
        builder.AddAttribute(185, "class", "tw-flex-1 tw-overflow-y-auto tw-p-3 tw-space-y-2");
        // A null list (not yet loaded, or never live) shows the same empty state as an empty one.
        if (_reports == null || _reports.Count == 0)
        {
            builder.AddMarkupContent(186, "<div class=\"tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-2 tw-text-center tw-px-4\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\" class=\"tw-w-12 tw-h-12 tw-text-headertext-inactive\"><path d=\"M14,2H6A2,2 0 0,0 4,4V20A2,2 0 0,0 6,22H18A2,2 0 0,0 20,20V8L14,2M18,20H6V4H13V9H18V20M8,12V14H16V12H8M8,16V18H13V16H8Z\"></path></svg>\n<div class=\"tw-text-sm tw-font-medium tw-text-headertext\">No reports yet</div>\n<div class=\"tw-text-xs tw-text-headertext-inactive\">\nThe agent will generate reports here as it works through your data.\n</div></div>");
        }
        else
        {
            foreach (var report in _reports)
            {
                builder.OpenElement(187, "div");
                builder.AddAttribute(188, "class", "tw-bg-background tw-rounded-md tw-p-3 tw-shadow-sm");
                builder.OpenElement(189, "div");
                builder.AddAttribute(190, "class", "tw-flex tw-items-start tw-gap-2");
                builder.AddMarkupContent(191, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\" class=\"tw-w-4 tw-h-4 tw-text-primary tw-flex-shrink-0 tw-mt-0.5\"><path d=\"M14,2H6A2,2 0 0,0 4,4V20A2,2 0 0,0 6,22H18A2,2 0 0,0 20,20V8L14,2M13,9V3.5L18.5,9H13Z\"></path></svg>\n");
                builder.OpenElement(192, "div");
                builder.AddAttribute(193, "class", "tw-min-w-0 tw-flex-1");
                builder.OpenElement(194, "div");
                builder.AddAttribute(195, "class", "tw-text-sm tw-font-medium tw-text-headertext tw-truncate");
                builder.AddContent(196, report.Name);
                builder.CloseElement();
                builder.AddMarkupContent(197, "\n");
                builder.OpenElement(198, "div");
                builder.AddAttribute(199, "class", "tw-text-xs tw-text-headertext-inactive");
                // Converted with ToLocalTime and printed to the minute in a fixed year-month-day
                // pattern.
                builder.AddContent(200, report.DateModified.ToLocalTime().ToString("yyyy-MM-dd HH:mm"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// IsDialogShown is always true here, because this runs only while the picker is open. Closing
    /// from the dialog goes through ClosePicker, which hides it without resetting the draft.
    /// </summary>
    private void RenderPickerDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(201);
        builder.AddComponentParameter(202, "IsDialogShown", _pickerOpen);
        builder.AddComponentParameter(203, "HideCloseButton", true);
        builder.AddComponentParameter(204, "Width", "55%");
        builder.AddComponentParameter(205, "OnCloseDialog", EventCallback.Factory.Create(this, ClosePicker));
        builder.AddComponentParameter(206, "Header", (RenderFragment)(header =>
            header.AddMarkupContent(207, "<div class=\"tw-font-Poppins tw-font-semibold tw-text-lg tw-text-headertext\">Link enriched datasets</div>")));
        // Body and footer are method groups cast to RenderFragment, so they read the draft and the
        // saving flag whenever the dialog renders them.
        builder.AddComponentParameter(208, "Body", (RenderFragment)RenderPickerBody);
        builder.AddComponentParameter(234, "Footer", (RenderFragment)RenderPickerFooter);
        builder.CloseComponent();
    }

    private void RenderPickerBody(RenderTreeBuilder body)
    {
        body.OpenElement(209, "div");
        body.AddAttribute(210, "class", "tw-p-1 tw-space-y-3");
        body.AddMarkupContent(211, "<p class=\"tw-text-xs tw-text-headertext-inactive\">\nThese datasets will be uploaded to the agent's sandbox as CSV on Start. Only enriched datasets are shown — the agent never sees raw uploads.\n</p>");

        // Three states: still loading, no enriched datasets in the project, or the selectable
        // list.
        if (_availableDatasets == null)
        {
            body.AddMarkupContent(212, "<p class=\"tw-text-sm tw-text-headertext-inactive\">Loading...</p>");
        }
        else if (_availableDatasets.Count == 0)
        {
            body.AddMarkupContent(213, "<div class=\"tw-bg-containerwrapper-alternate tw-rounded-md tw-p-4 tw-text-center tw-space-y-1\"><div class=\"tw-text-sm tw-font-medium tw-text-headertext\">No enriched datasets in this project</div>\n<div class=\"tw-text-xs tw-text-headertext-inactive\">\nCreate an Enrichment on a dataset first, then come back here.\n</div></div>");
        }
        else
        {
            body.OpenElement(214, "div");
            body.AddAttribute(215, "class", "tw-flex tw-flex-col tw-space-y-1 tw-max-h-96 tw-overflow-y-auto tw-pr-1");
            foreach (var dataset in _availableDatasets)
            {
                // The checked look reads the draft, so toggles show at once while the saved set
                // and the inputs panel stay unchanged until Save.
                var selected = _selectedDatasetIds.Contains(dataset.DatasetId);
                body.OpenElement(216, "button");
                body.AddAttribute(217, "type", "button");
                body.AddAttribute(218, "class", (selected ? "tw-bg-containerwrapper-alternate tw-border-primary" : "tw-bg-background tw-border-headertext/20 hover:tw-border-primary/50") + " tw-w-full tw-flex tw-items-center tw-gap-3 tw-border tw-rounded-md tw-px-3 tw-py-2 tw-text-left tw-transition-colors");
                // Toggling edits only the draft; nothing is sent to the server until Save.
                body.AddAttribute(219, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TogglePicker(dataset.DatasetId)));

                body.OpenElement(220, "div");
                body.AddAttribute(221, "class", (selected ? "tw-bg-primary tw-border-primary" : "tw-bg-background tw-border-headertext/30") + " tw-w-4 tw-h-4 tw-rounded tw-border tw-flex tw-items-center tw-justify-center tw-flex-shrink-0");
                if (selected)
                {
                    body.AddMarkupContent(222, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"3\" stroke=\"currentColor\" class=\"tw-w-3 tw-h-3 tw-text-white\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M4.5 12.75l6 6 9-13.5\"></path></svg>");
                }
                body.CloseElement();

                body.AddMarkupContent(223, "\n");

                body.OpenElement(224, "div");
                body.AddAttribute(225, "class", "tw-flex-1 tw-min-w-0");
                body.OpenElement(226, "div");
                body.AddAttribute(227, "class", "tw-text-sm tw-font-medium tw-text-headertext tw-truncate");
                body.AddContent(228, dataset.Name);
                body.CloseElement();
                body.AddMarkupContent(229, "\n");
                body.OpenElement(230, "div");
                body.AddAttribute(231, "class", "tw-text-xs tw-text-headertext-inactive");
                body.AddContent(232, "Modified ");
                body.AddContent(233, dataset.DateModified.ToLocalTime().ToString("yyyy-MM-dd HH:mm"));
                body.CloseElement();
                body.CloseElement();

                body.CloseElement();
            }
            body.CloseElement();
        }

        body.CloseElement();
    }

    /// <summary>
    /// Cancel discards the draft. Save sends the whole draft and is enabled only when the draft
    /// differs from the saved set and no save is running.
    /// </summary>
    private void RenderPickerFooter(RenderTreeBuilder footer)
    {
        footer.OpenElement(235, "div");
        footer.AddAttribute(236, "class", "tw-w-full tw-flex tw-justify-end tw-space-x-2");

        footer.OpenComponent<SuperButton>(237);
        footer.AddComponentParameter(238, "ButtonStyle", ButtonStyle.Outline);
        footer.AddComponentParameter(239, "ButtonClassColor", "danger");
        footer.AddComponentParameter(240, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelPicker));
        footer.AddComponentParameter(241, "ChildContent", (RenderFragment)(content => content.AddContent(242, "Cancel")));
        footer.CloseComponent();

        footer.AddMarkupContent(243, "\n");

        footer.OpenComponent<SuperButton>(244);
        footer.AddComponentParameter(245, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveInputsAsync));
        footer.AddComponentParameter(246, "Disabled", !_inputsDirty || _savingInputs);
        footer.AddComponentParameter(247, "Loading", _savingInputs);
        footer.AddComponentParameter(248, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(249, "\nSave (");
            // The label counts the draft, for example "Save (3)" after three datasets are checked.
            content.AddContent(250, _selectedDatasetIds.Count);
            content.AddMarkupContent(251, ")\n");
        }));
        footer.CloseComponent();

        footer.CloseElement();
    }

    /// <summary>
    /// Keeps the available list's order, with only those of its entries whose ids are saved; it is
    /// empty until that list loads.
    /// </summary>
    private IEnumerable<AvailableDatasetReturn> CurrentlyLinkedDatasets()
    {
        if (_availableDatasets == null) return Array.Empty<AvailableDatasetReturn>();
        return _availableDatasets.Where(d => _savedDatasetIds.Contains(d.DatasetId));
    }

    /// <summary>
    /// Returns to the investigation list inside the app and adds a history entry instead of
    /// replacing the current one.
    /// </summary>
    private void NavigateBack() => Nav.NavigateTo("/ai-investigation", forceLoad: false, replace: false);

    private void OpenInputPicker()
    {
        // Returns early while the agent is live, even if called from a button rendered before the
        // lock.
        if (_inputsLocked) return;
        // Seeds the draft from the saved set so the dialog opens showing exactly what is linked.
        _selectedDatasetIds.Clear();
        foreach (var id in _savedDatasetIds) _selectedDatasetIds.Add(id);
        _inputsError = null;
        _pickerOpen = true;
    }

    private void CancelPicker()
    {
        // Throws away any toggles by reseeding the draft from the saved set.
        _selectedDatasetIds.Clear();
        foreach (var id in _savedDatasetIds) _selectedDatasetIds.Add(id);
        _inputsError = null;
        _pickerOpen = false;
    }

    /// <summary>
    /// Only hides the dialog. The draft keeps its toggles until the next open reseeds it.
    /// </summary>
    private void ClosePicker() => _pickerOpen = false;

    /// <summary>
    /// Flips one id in the draft: an id already present is removed, an absent one is added.
    /// </summary>
    private void TogglePicker(Guid datasetId)
    {
        if (_selectedDatasetIds.Contains(datasetId)) _selectedDatasetIds.Remove(datasetId);
        else _selectedDatasetIds.Add(datasetId);
    }

    /// <summary>
    /// Order matters here. The prompt is captured before the first refresh, the three loads run one
    /// after another, and the timer starts only if the page is still alive.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Without pre-release enabled, the page redirects to the project list and loads nothing.
        if (!ApplicationState.IsPreReleaseEnabled())
        {
            Nav.NavigateTo("/projects", false);
            return;
        }

        try
        {
            // Pull the wizard-handoff prompt off the URL BEFORE we
            // touch the status, so RefreshAsync can fire the auto-send
            // on the first iteration where the container is running.
            // It is left in the URL; it only fires once per page
            // instance via _wizardAutoStartFired.
            var uri = new Uri(Nav.Uri);
            var query = QueryHelpers.ParseQuery(uri.Query);
            // Only a non-empty prompt parameter is kept. If the parameter repeats, its string form
            // joins the values with commas.
            if (query.TryGetValue("prompt", out var promptValue) && !string.IsNullOrEmpty(promptValue))
            {
                _wizardPrompt = promptValue.ToString();
            }

            // If the agent is already live, this first refresh sends the wizard prompt and clears
            // it.
            await RefreshAsync();
            await LoadInputsAsync();
            await LoadAvailableDatasetsAsync();
            // If Dispose ran during the awaits above, no timer is created, so nothing keeps
            // polling for a page that is gone.
            if (_disposed) return;
            // First tick after three seconds, then every three. The timer callback arrives on a
            // thread-pool thread, so InvokeAsync runs RefreshAsync on the component's dispatcher.
            _pollTimer = new System.Threading.Timer(async _ =>
            {
                await InvokeAsync(RefreshAsync);
            }, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));

            // If we have a wizard prompt and the container isn't running
            // yet, start it; the refresh that finds it running sends the
            // prompt.
            if (!string.IsNullOrEmpty(_wizardPrompt)
                && !_wizardAutoStartFired
                && _status?.State != "active"
                && _status?.State != "running")
            {
                // The flag is set before awaiting, so the auto-start cannot run twice. If
                // StartAsync already reports a live state, its refresh sends the prompt; otherwise
                // a later poll does.
                _wizardAutoStartFired = true;
                await StartAsync();
            }
        }
        catch (Exception ex)
        {
            // Load failures land in the inputs error line instead of breaking the page.
            _inputsError = $"Failed to load: {ex.Message}";
        }
    }

    /// <summary>
    /// Keeps only inputs of type dataset (any letter case) that carry a dataset id. Duplicate ids
    /// collapse in the set, and the draft is reseeded to match.
    /// </summary>
    private async Task LoadInputsAsync()
    {
        try
        {
            var inputs = await Svc.GetInputsAsync(Tid, Pid, AiInvestigationId);
            _savedDatasetIds = inputs
                .Where(i => string.Equals(i.InputType, "dataset", StringComparison.OrdinalIgnoreCase) && i.DatasetId != null)
                .Select(i => i.DatasetId!.Value)
                .ToHashSet();
            _selectedDatasetIds.Clear();
            foreach (var id in _savedDatasetIds) _selectedDatasetIds.Add(id);
            // Explicit render so the linked count updates before the dataset list finishes
            // loading.
            StateHasChanged();
        }
        catch (Exception ex)
        {
            _inputsError = $"Failed to load linked inputs: {ex.Message}";
        }
    }

    private async Task LoadAvailableDatasetsAsync()
    {
        try
        {
            // Lists the project's datasets without regard to this investigation's links; the saved
            // set is what marks which are linked.
            var result = await Svc.ListAvailableDatasetsAsync(Tid, Pid);
            _availableDatasets = result;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            _inputsError = $"Failed to load project datasets: {ex.Message}";
        }
    }

    /// <summary>
    /// One-click unlink for a single dataset. Mirrors the picker's save
    /// flow (ReplaceDatasetInputsAsync with the remainder), but without
    /// forcing the user to re-pick every dataset. The server replaces the
    /// whole set in one shot, so the remaining datasets are preserved.
    /// </summary>
    private async Task RemoveLinkedDataset(Guid datasetId)
    {
        try
        {
            _savingInputs = true;
            // Example: with saved {A,B,C}, unlinking B sends [A,C], and the server replaces the
            // whole set with those two.
            var next = _savedDatasetIds.Where(id => id != datasetId).ToList();
            var ok = await Svc.ReplaceDatasetInputsAsync(Tid, Pid, AiInvestigationId, next);
            // On a false result the saved set stays as it was and no error is shown; the flag is
            // still reset in finally.
            if (!ok) return;
            // Updates the saved set and reseeds the draft, so the picker reflects the unlink the
            // next time it opens.
            _savedDatasetIds = next.ToHashSet();
            _selectedDatasetIds.Clear();
            foreach (var id in _savedDatasetIds) _selectedDatasetIds.Add(id);
        }
        catch (Exception ex)
        {
            _inputsError = $"Failed to unlink: {ex.Message}";
        }
        finally
        {
            _savingInputs = false;
        }
    }

    private async Task SaveInputsAsync()
    {
        // Clears the previous error so that a successful save leaves none behind.
        _savingInputs = true;
        _inputsError = null;
        try
        {
            // ReplaceDatasetInputsAsync replaces the entire input set —
            // removing the datasets the user toggled off and adding the
            // ones they toggled on, in one call.
            var ok = await Svc.ReplaceDatasetInputsAsync(Tid, Pid, AiInvestigationId, _selectedDatasetIds.ToList());
            // On refusal the dialog stays open with the draft intact, so the user can retry.
            if (!ok)
            {
                _inputsError = "Failed to save inputs.";
                return;
            }
            // Copies the draft into a new set, so later toggles in the draft do not alter the
            // saved set.
            _savedDatasetIds = new HashSet<Guid>(_selectedDatasetIds);
            _pickerOpen = false;
        }
        catch (Exception ex)
        {
            _inputsError = $"Failed to save inputs: {ex.Message}";
        }
        finally
        {
            _savingInputs = false;
        }
    }

    /// <summary>
    /// Called by the poll timer, initialisation, start, stop and send. It fetches the investigation
    /// and status every time, and history and reports only while the agent is live.
    /// </summary>
    private async Task RefreshAsync()
    {
        // A failure partway through keeps whatever fields were already assigned and skips the
        // render; the next tick tries again.
        try
        {
            _investigation = await Svc.GetAsync(Tid, Pid, AiInvestigationId);
            _status = await Svc.GetStatusAsync(Tid, Pid, AiInvestigationId);
            if (_status?.State == "active" || _status?.State == "running")
            {
                _history = await Svc.GetHistoryAsync(Tid, Pid, AiInvestigationId);
                _reports = await Svc.GetReportsAsync(Tid, Pid, AiInvestigationId);

                // Once persisted history catches up to the optimistic user
                // bubble (i.e. contains a message with the same role +
                // content), drop the optimistic state so we don't
                // double-render it.
                if (HistoryContainsPendingMessage)
                {
                    // Clearing it also ends the pending-message trigger of the thinking indicator,
                    // and a trailing user turn in the history takes over from there.
                    _pendingUserMessage = null;
                }

                // Wizard handoff: the container is running, so send the
                // captured prompt as the first user message exactly once,
                // then clear it.
                if (!string.IsNullOrEmpty(_wizardPrompt) && !_sending && _history != null)
                {
                    // The prompt is cleared before SendAsync because SendAsync calls RefreshAsync
                    // again. With the field already null and _sending true, that nested refresh
                    // does not send a second time.
                    var promptToSend = _wizardPrompt;
                    _wizardPrompt = null;
                    _inputText = promptToSend;
                    await SendAsync();
                }
            }
            // Explicit render because calls from the timer are not UI events, and only UI event
            // handlers re-render on their own.
            StateHasChanged();
        }
        catch
        {
            // ignore transient poll errors
        }
    }

    /// <summary>
    /// Sets _acting around the call so the header buttons disable; the returned status is shown at
    /// once, and a refresh follows.
    /// </summary>
    private async Task StartAsync()
    {
        _acting = true;
        try
        {
            // The poll timer picks up the transition to active.
            _status = await Svc.StartAsync(Tid, Pid, AiInvestigationId);
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            _inputsError = $"Failed to start: {ex.Message}";
        }
        finally
        {
            _acting = false;
        }
    }

    /// <summary>
    /// Mirrors StartAsync. History and reports stay as last fetched, because the refresh skips them
    /// once the agent is not live.
    /// </summary>
    private async Task StopAsync()
    {
        _acting = true;
        try
        {
            _status = await Svc.StopAsync(Tid, Pid, AiInvestigationId);
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            _inputsError = $"Failed to stop: {ex.Message}";
        }
        finally
        {
            _acting = false;
        }
    }

    /// <summary>
    /// Rejects blank text, trims and clears the box, shows the optimistic bubble, posts, waits half
    /// a second and refreshes. A failure removes the bubble and reports the error.
    /// </summary>
    private async Task SendAsync()
    {
        if (string.IsNullOrWhiteSpace(_inputText))
            return;

        _sending = true;
        // Example: "  hi  " is sent as "hi", and that trimmed form is what
        // HistoryContainsPendingMessage looks for.
        var content = _inputText.Trim();
        _inputText = "";

        // Show the user's message immediately so the chat doesn't feel
        // dead until the persisted turn lands.
        _pendingUserMessage = content;

        try
        {
            await Svc.SendMessageAsync(Tid, Pid, AiInvestigationId, new ChatMessageRequest { Content = content });
            // Short delay so the turn has a chance to start; the poll will
            // update within a few seconds regardless.
            await Task.Delay(500);
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            _inputsError = $"Failed to send: {ex.Message}";
            // On failure, roll the optimistic bubble back off the screen
            // so it doesn't linger pointing at a turn that never landed.
            _pendingUserMessage = null;
        }
        finally
        {
            // Reset in finally so Send re-enables even after a failed post.
            _sending = false;
        }
    }

    private async Task OnInputKey(KeyboardEventArgs e)
    {
        // Blank input is ignored here as well as in SendAsync. The input is disabled while the
        // agent is not live, so Enter sends only while it is active.
        if (e.Key == "Enter" && !string.IsNullOrWhiteSpace(_inputText))
            await SendAsync();
    }

    /// <summary>
    /// Click on one of the agent's choice buttons. The chosen answer is
    /// sent as if the user typed it, and the pending-ask UI is cleared.
    /// </summary>
    private async Task AnswerAskUserAsync(string choice)
    {
        // Ignores empty choices and clicks that arrive during a send.
        if (string.IsNullOrEmpty(choice) || _sending) return;

        // Optimistic local clear so the buttons disappear immediately on click
        if (_history is not null)
        {
            // Clears the question only locally. The next refresh replaces _history from the
            // server, so a question the server still holds shows again.
            _history.PendingAsk = null;
        }

        // Routes the choice through the normal send path, so it gets the same optimistic bubble,
        // trim and error handling as typed text.
        _inputText = choice;
        await SendAsync();
    }

    public void Dispose()
    {
        // Marks the page as gone before stopping the timer, so an initialisation still in progress
        // skips creating one.
        _disposed = true;
        // Stops further ticks; a tick that is already running is not awaited.
        _pollTimer?.Dispose();
    }
}
