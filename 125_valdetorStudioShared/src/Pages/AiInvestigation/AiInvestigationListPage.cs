/*
 * Renders a routed Blazor page that lists the AI investigations of the current tenant and project,
 * building its tree by hand in BuildRenderTree instead of from markup. On first load it sends
 * users without pre-release access to the projects page. Otherwise it fetches the list with the
 * fixed arguments 1 and 50, then the datasets a new investigation may use. Rows open a detail
 * route, and each row's menu stores a delete target; while that target is set, BuildRenderTree
 * shows a confirmation dialog, and confirming it deletes through the service and reloads. A create
 * dialog keeps its name, description and selected dataset ids in fields, sends them as one request
 * and reloads on success, while the header and empty-state buttons navigate to a separate creation
 * route.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Blazor.SimpleComponents.Label;
using valdetor.Studio.Api.Dto.AiInvestigation;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Services.AiInvestigation;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Pages.AiInvestigation;

[Layout(typeof(ValdetorLayout))]
[Route("/ai-investigation")]
public class AiInvestigationListPage : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IAiInvestigationService Svc { get; set; } = null!;

    /// <summary>
    /// Supplied by an ancestor component rather than injected; every tenant, project, user and
    /// pre-release lookup on this page goes through it.
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    /// <summary>
    /// Both ids are read from the application state on every access, so each service call uses
    /// whichever tenant and project are current at that moment.
    /// </summary>
    private Guid Tid => ApplicationState.GetCurrentTenantIdOrDefault();
    private Guid Pid => ApplicationState.GetCurrentProjectIdOrDefault();

    /// <summary>
    /// Holds the last fetched list. It stays null until a list call succeeds, and RenderContent
    /// then shows either the load error or the empty state.
    /// </summary>
    private AiInvestigationListReturn? _list;
    /// <summary>
    /// Starts true because Blazor renders once before OnInitializedAsync finishes its awaits, so
    /// the first frame shows the spinner instead of the empty state.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Assigned only in OnInitializedAsync and displayed only while _list is null.
    /// </summary>
    private string? _loadError;

    // Create dialog state
    private bool _showCreate;
    /// <summary>
    /// True while CreateAsync awaits the service. It drives the Create button's spinner and
    /// disables the button during the request.
    /// </summary>
    private bool _creating;
    private string? _createError;
    private string _newName = "";
    private string _newDescription = "";
    /// <summary>
    /// Readonly, so one set lives for the whole page; ShowCreateDialog clears it instead of
    /// replacing it. Because it is a set, each dataset id appears in the request at most once.
    /// </summary>
    private readonly HashSet<Guid> _newSelectedIds = new();

    // Delete confirmation
    private AiInvestigationReturn? _deleteTarget;

    /// <summary>
    /// The pre-release check runs before any service call, so redirected users never reach the
    /// backend. Both loads share one try block: if the list load throws, the datasets are never
    /// requested and _availableDatasets stays null.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!ApplicationState.IsPreReleaseEnabled())
        {
            Nav.NavigateTo("/projects");
            return;
        }
        try
        {
            await LoadAsync();
            _availableDatasets = await Svc.ListAvailableDatasetsAsync(Tid, Pid);
        }
        catch (Exception ex)
        {
            _loadError = "Failed to load: " + ex.Message;
        }
    }

    /// <summary>
    /// Called at startup and after each successful create or delete, always with the same arguments
    /// 1 and 50.
    /// </summary>
    private async Task LoadAsync()
    {
        // Set again here because later reloads start with _loading already false. The spinner
        // replaces the table during any render that happens while the request is awaited.
        _loading = true;
        // The finally block always clears the spinner, even when the call throws. With _list still
        // null, the content area then falls through to the error or empty state instead of
        // spinning forever.
        try
        {
            _list = await Svc.ListAsync(Tid, Pid, 1, 50);
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Builds the detail route from the investigation id; used by both the name cell and the Open
    /// menu item.
    /// </summary>
    private void Open(Guid id) => Nav.NavigateTo($"/ai-investigation/{id}");

    /// <summary>
    /// Leaves the page for the creation route instead of opening the in-page create dialog.
    /// </summary>
    private void StartWizard() => Nav.NavigateTo("/ai-investigation/new");

    /// <summary>
    /// Resets every field the dialog edits before showing it, so reopening never shows the text,
    /// selection or error of an earlier attempt.
    /// </summary>
    private void ShowCreateDialog()
    {
        _newName = "";
        _newDescription = "";
        _newSelectedIds.Clear();
        _createError = null;
        _showCreate = true;
    }

    /// <summary>
    /// Only hides the dialog. The typed values stay in the fields until ShowCreateDialog resets
    /// them.
    /// </summary>
    private void HideCreate() => _showCreate = false;

    /// <summary>
    /// Flips one dataset's membership: a first click adds the id, a second removes it.
    /// RenderDatasetOption reads the same set to draw the checkmark.
    /// </summary>
    private void ToggleNewDataset(Guid datasetId)
    {
        if (_newSelectedIds.Contains(datasetId))
            _newSelectedIds.Remove(datasetId);
        else
            _newSelectedIds.Add(datasetId);
    }

    /// <summary>
    /// Returns without a request when the name is empty or whitespace, the same rule that disables
    /// the Create button. The dialog is hidden only after the service call succeeds, so a thrown
    /// create keeps it open with the message in _createError. The finally block clears _creating on
    /// success and on failure.
    /// </summary>
    private async Task CreateAsync()
    {
        if (string.IsNullOrWhiteSpace(_newName)) return;
        _creating = true;
        _createError = null;
        try
        {
            // Each selected id becomes one input of type "dataset"; with nothing selected the
            // request carries an empty list.
            var inputs = _newSelectedIds.Select(id => new AiInvestigationInputRequest
            {
                InputType = "dataset",
                DatasetId = id,
            }).ToList();
            // The name is trimmed. A blank description is sent as null rather than as an empty
            // string, and any other description is trimmed.
            var request = new CreateAiInvestigationRequest
            {
                Name = _newName.Trim(),
                Description = string.IsNullOrWhiteSpace(_newDescription) ? null : _newDescription.Trim(),
                Inputs = inputs,
            };
            var userId = ApplicationState.GetCurrentUserId();
            await Svc.CreateAsync(Tid, Pid, userId, request);
            _showCreate = false;
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _createError = "Failed to create: " + ex.Message;
        }
        finally
        {
            _creating = false;
        }
    }

    private void ConfirmDelete(AiInvestigationReturn inv) => _deleteTarget = inv;

    /// <summary>
    /// The id is copied and _deleteTarget cleared before the first await. The next render therefore
    /// drops the confirmation dialog while the delete is still running, and a second confirm hits
    /// the null check and does nothing.
    /// </summary>
    private async Task DoDelete()
    {
        if (_deleteTarget == null) return;
        var id = _deleteTarget.AiInvestigationId;
        _deleteTarget = null;
        try
        {
            await Svc.DeleteAsync(Tid, Pid, id);
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _createError = "Failed to delete: " + ex.Message;
        }
    }

    /// <summary>
    /// Null until the dataset call in OnInitializedAsync returns; RenderCreateBody shows a loading
    /// line while it is null and a notice when it is empty.
    /// </summary>
    private List<AvailableDatasetReturn>? _availableDatasets;

    /// <summary>
    /// Turns an optional run start into a relative label measured against the local clock,
    /// truncating each unit by the int cast. For example, a run 90 minutes ago fails the minutes
    /// test (90), and TotalHours 1.5 gives "1h ago". From 7 days on the local date is shown, and
    /// null gives "Never".
    /// </summary>
    private static string FormatLastRun(DateTime? lastRun)
    {
        if (!lastRun.HasValue) return "Never";
        // ToLocalTime treats a Utc or Unspecified value as UTC and leaves a Local value unchanged,
        // so the subtraction compares two local times.
        var local = lastRun.Value.ToLocalTime();
        var age = DateTime.Now - local;
        // A start time in the future gives a negative age, which passes this first test and shows
        // as "Just now".
        if (age.TotalSeconds < 60) return "Just now";
        if (age.TotalMinutes < 60) return $"{(int)age.TotalMinutes}m ago";
        if (age.TotalHours < 24) return $"{(int)age.TotalHours}h ago";
        if (age.TotalDays < 7) return $"{(int)age.TotalDays}d ago";
        return local.ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// Maps raw run statuses to display text. "running" and "active" share one label, null means no
    /// run yet, and any other string is shown unchanged.
    /// </summary>
    private static string StatusLabel(string? status) => status switch
    {
        "running" or "active" => "Active",
        "starting" => "Starting",
        "stopping" => "Stopping",
        "stopped" => "Stopped",
        "error" => "Error",
        null => "Never run",
        _ => status,
    };

    /// <summary>
    /// Pill colours for the same statuses. "stopped", null and unknown values all fall to the
    /// neutral default; StatusDotClass uses the same grouping so the dot matches its pill.
    /// </summary>
    private static string StatusPillClass(string? status) => status switch
    {
        "running" or "active" => "tw-bg-success/10 tw-text-success",
        "starting" or "stopping" => "tw-bg-warning/10 tw-text-warning",
        "error" => "tw-bg-danger/10 tw-text-danger",
        _ => "tw-bg-headertext/10 tw-text-headertext-inactive",
    };

    private static string StatusDotClass(string? status) => status switch
    {
        "running" or "active" => "tw-bg-success",
        "starting" or "stopping" => "tw-bg-warning",
        "error" => "tw-bg-danger",
        _ => "tw-bg-headertext-inactive",
    };

    // Rendering

    private const string GridColumns = "grid-template-columns: 3fr 4fr 1.2fr 1fr 2fr 1.5fr 0.5fr;";

    /// <summary>
    /// The class attribute holds a literal {0} token. Sparkle fills it by plain text replacement,
    /// not string.Format, producing the same icon at different sizes and colours.
    /// </summary>
    private const string SparkleSvg =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"{0}\"><path d=\"M19 9l1.25-2.75L23 5l-2.75-1.25L19 1l-1.25 2.75L15 5l2.75 1.25zm-7.5.5L9 4 6.5 9.5 1 12l5.5 2.5L9 20l2.5-5.5L17 12zM19 15l-1.25 2.75L15 19l2.75 1.25L19 23l1.25-2.75L23 19l-2.75-1.25z\"></path></svg>";

    private static string Sparkle(string cssClass) => SparkleSvg.Replace("{0}", cssClass);

    /// <summary>
    /// Static fragments are built once and shared by every render and every button that uses them;
    /// they depend on no page state.
    /// </summary>
    private static readonly RenderFragment NewInvestigationButtonContent = builder =>
        builder.AddMarkupContent(0,
            "<div class=\"tw-flex tw-items-center tw-gap-2\">" +
            "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"2\" stroke=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M12 5v14m7-7H5\"></path></svg>" +
            "<span>New AI Investigation</span></div>");

    private static readonly RenderFragment OptionsToggleContent = builder =>
        builder.AddMarkupContent(0,
            "<div class=\"tw-cursor-pointer tw-text-headertext hover:tw-text-headertext-hover tw-p-1\">" +
            "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"2\" stroke=\"currentColor\" class=\"tw-w-5 tw-h-5\" aria-hidden=\"true\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M12 6.75a.75.75 0 110-1.5.75.75 0 010 1.5zM12 12.75a.75.75 0 110-1.5.75.75 0 010 1.5zM12 18.75a.75.75 0 110-1.5.75.75 0 010 1.5z\"></path></svg></div>");

    /// <summary>
    /// Sequence numbers throughout the page are literal constants so Blazor's diff can match each
    /// frame with the one from the previous render; they must stay fixed rather than computed. The
    /// dialogs are emitted after the main container closes, as its siblings, and exist in the tree
    /// only while their state is set.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-p-3 tw-space-y-3 tw-w-full tw-h-full tw-flex tw-flex-col tw-overflow-hidden tw-font-Poppins");
        RenderHeader(builder);
        RenderContent(builder);
        builder.CloseElement();

        if (_showCreate)
            RenderCreateDialog(builder);

        if (_deleteTarget != null)
            RenderDeleteDialog(builder, _deleteTarget);
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-w-full tw-bg-background tw-rounded-lg tw-px-5 tw-py-3 tw-flex tw-items-center tw-justify-between tw-shadow-sm");
        builder.AddMarkupContent(4,
            "<div class=\"tw-flex tw-items-center tw-gap-3\">" +
            Sparkle("tw-w-6 tw-h-6 tw-text-primary") +
            "<h1 class=\"tw-text-xl tw-font-semibold tw-text-headertext\">AI Investigations</h1>" +
            "<span class=\"tw-text-xs tw-font-normal tw-text-primary\">(Alpha)</span></div>");
        // The header button appears only when the list has rows. With no rows the empty state
        // supplies its own button, and during loading or after a load error neither is shown.
        if (_list?.Investigations is { Count: > 0 })
        {
            builder.OpenComponent<SuperButton>(5);
            builder.AddComponentParameter(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartWizard));
            builder.AddAttribute(7, "ChildContent", NewInvestigationButtonContent);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        // Exactly one of four states fills this container: spinner, load error, empty state or
        // table.
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tw-grow tw-w-full tw-rounded-lg tw-bg-containerwrapper-alternate tw-shadow-inner tw-overflow-hidden tw-flex tw-flex-col");
        // Loading is checked first. A null list after a failed initial load renders the load
        // error instead of the empty state.
        if (_loading)
        {
            builder.AddMarkupContent(12,
                "<div class=\"tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-text-headertext-inactive tw-space-y-2\">" +
                "<div class=\"tw-animate-spin tw-rounded-full tw-h-8 tw-w-8 tw-border-b-2 tw-border-primary\"></div>" +
                "<div class=\"tw-text-sm\">Loading AI Investigations...</div></div>");
        }
        else if (_list == null && _loadError != null)
        {
            // The load-error frames use sequence numbers 180 to 182, which no other frame on the
            // page uses.
            builder.OpenElement(180, "div");
            builder.AddAttribute(181, "class", "tw-h-full tw-flex tw-items-center tw-justify-center tw-text-sm tw-text-danger tw-px-6");
            builder.AddContent(182, _loadError);
            builder.CloseElement();
        }
        else if (_list == null || _list.Investigations.Count == 0)
        {
            // A null list without a load error and a list with zero rows both land here.
            RenderEmptyState(builder);
        }
        else
        {
            RenderTable(builder, _list.Investigations);
        }
        builder.CloseElement();
    }

    private void RenderEmptyState(RenderTreeBuilder builder)
    {
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-4 tw-px-6");
        builder.AddMarkupContent(15, Sparkle("tw-w-16 tw-h-16 tw-text-primary tw-opacity-60"));
        builder.AddMarkupContent(16,
            "<div class=\"tw-text-center tw-space-y-1 tw-max-w-md\">" +
            "<div class=\"tw-text-lg tw-font-semibold tw-text-headertext\">No AI Investigations yet</div>" +
            "<div class=\"tw-text-sm tw-text-headertext-inactive\">" +
            "Create your first one to start chatting with the agent about your enriched event log. " +
            "The agent generates AI Reports as it works." +
            "</div></div>");
        // Same action and content as the header button, which is hidden in this state.
        builder.OpenComponent<SuperButton>(17);
        builder.AddComponentParameter(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartWizard));
        builder.AddAttribute(19, "ChildContent", NewInvestigationButtonContent);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// The header row and every data row use the same GridColumns style, seven tracks for seven
    /// cells, so the columns line up. Adding or removing a cell needs a matching track in that
    /// string.
    /// </summary>
    private void RenderTable(RenderTreeBuilder builder, List<AiInvestigationReturn> investigations)
    {
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-rounded-lg tw-divide-y tw-overflow-hidden");
        builder.AddMarkupContent(23,
            "<div class=\"tw-bg-background tw-grid tw-gap-3 tw-pl-5 tw-pr-4 tw-py-3 tw-font-bold tw-text-xs tw-text-headertext tw-uppercase tw-tracking-wide\" style=\"" + GridColumns + "\">" +
            "<div>Name</div>" +
            "<div>Description</div>" +
            "<div class=\"tw-text-right\">Inputs</div>" +
            "<div class=\"tw-text-right\">Reports</div>" +
            "<div class=\"tw-text-right\">Last Run</div>" +
            "<div class=\"tw-text-right\">Status</div>" +
            "<div></div></div>");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "tw-grow tw-w-full tw-flex tw-flex-col tw-overflow-y-auto tw-divide-y");
        // Each foreach iteration has its own inv variable, so the handlers created in RenderRow
        // capture that row's investigation.
        foreach (var inv in investigations)
            RenderRow(builder, inv);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderRow(RenderTreeBuilder builder, AiInvestigationReturn inv)
    {
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "tw-bg-background hover:tw-bg-containerwrapper-alternate tw-transition-colors tw-grid tw-gap-3 tw-items-center tw-pl-5 tw-pr-4 tw-py-3 tw-text-sm tw-text-headertext");
        builder.AddAttribute(28, "style", GridColumns);

        // Name
        builder.OpenElement(29, "div");
        // The name cell acts as a link: role and tabindex make it focusable, and the key handler
        // opens it on Enter or Space, matching the click handler.
        builder.AddAttribute(30, "role", "link");
        builder.AddAttribute(31, "tabindex", "0");
        builder.AddAttribute(32, "aria-label", "Open " + inv.Name);
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(inv.AiInvestigationId)));
        builder.AddAttribute(34, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) =>
        {
            if (e.Key == "Enter" || e.Key == " ")
                Open(inv.AiInvestigationId);
        }));
        builder.AddAttribute(35, "class", "tw-font-semibold tw-text-headertext hover:tw-text-primary hover:tw-underline tw-cursor-pointer tw-flex tw-items-center tw-gap-2 tw-min-w-0");
        builder.AddMarkupContent(36,
            "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4 tw-text-primary tw-flex-shrink-0\"><path d=\"M19 9l1.25-2.75L23 5l-2.75-1.25L19 1l-1.25 2.75L15 5l2.75 1.25zm-7.5.5L9 4 6.5 9.5 1 12l5.5 2.5L9 20l2.5-5.5L17 12z\"></path></svg>");
        builder.OpenElement(37, "span");
        builder.AddAttribute(38, "class", "tw-truncate");
        builder.AddContent(39, inv.Name);
        builder.CloseElement();
        builder.CloseElement();

        // Description
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "tw-text-xs tw-text-headertext-inactive tw-truncate");
        // A null, empty or whitespace description shows a dash so the cell is never blank.
        builder.AddContent(43, string.IsNullOrWhiteSpace(inv.Description) ? "—" : inv.Description);
        builder.CloseElement();

        // Inputs
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "tw-text-right");
        // Positive counts are drawn as a badge. Zero, or any value not above zero, is shown as
        // muted text reading "0".
        if (inv.InputCount > 0)
        {
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "tw-inline-flex tw-items-center tw-gap-1 tw-bg-containerwrapper-alternate tw-text-headertext tw-text-xs tw-font-medium tw-rounded-full tw-px-2 tw-py-0.5");
            builder.AddContent(49, inv.InputCount);
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(50, "<span class=\"tw-text-xs tw-text-headertext-inactive\">0</span>");
        }
        builder.CloseElement();

        // Reports
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "tw-text-right tw-text-xs tw-text-headertext-inactive");
        builder.AddContent(54, inv.ReportCount);
        builder.CloseElement();

        // Last run
        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "tw-text-right tw-text-xs tw-text-headertext-inactive");
        // The row's last-run start is formatted relative to now; it is recomputed only when the
        // page re-renders.
        builder.AddContent(58, FormatLastRun(inv.LastRunStartedAt));
        builder.CloseElement();

        // Status
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "tw-text-right");
        builder.OpenElement(62, "span");
        // The pill and its dot append classes from the status helpers to shared base classes, so
        // both follow the same status grouping.
        builder.AddAttribute(63, "class", "tw-inline-flex tw-items-center tw-gap-1.5 tw-px-2 tw-py-0.5 tw-rounded-full tw-text-xs tw-font-medium " + StatusPillClass(inv.LastRunStatus));
        builder.OpenElement(64, "span");
        builder.AddAttribute(65, "class", "tw-w-1.5 tw-h-1.5 tw-rounded-full " + StatusDotClass(inv.LastRunStatus));
        builder.CloseElement();
        builder.AddContent(67, StatusLabel(inv.LastRunStatus));
        builder.CloseElement();
        builder.CloseElement();

        // Options
        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "tw-flex tw-items-center tw-justify-end");
        RenderRowOptions(builder, inv);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds a two-item dropdown, Open and Delete, through nested RenderFragment lambdas, each
    /// level with its own builder name. Delete never calls the service: it only sets _deleteTarget,
    /// and the confirmation dialog decides what happens next.
    /// </summary>
    private void RenderRowOptions(RenderTreeBuilder builder, AiInvestigationReturn inv)
    {
        builder.OpenComponent<ValdetorDropdown>(71);
        builder.AddComponentParameter(72, "AutoElevate", (bool?)true);
        builder.AddComponentParameter(73, "ScrollIntoView", (bool?)true);
        builder.AddComponentParameter(74, "AriaLabel", "Options for " + inv.Name);
        builder.AddAttribute(75, "DropdownToggleTemplate", OptionsToggleContent);
        builder.AddAttribute(77, "ChildContent", (RenderFragment)(dropdown =>
        {
            dropdown.OpenComponent<ValdetorDropdownItemsContainer>(78);
            dropdown.AddComponentParameter(79, "class", "tw-absolute tw-bg-background tw-right-0 tw-top-8 tw-py-1 tw-w-max tw-rounded-lg tw-shadow-lg tw-z-20 tw-font-Poppins tw-text-sm tw-text-headertext");
            dropdown.AddAttribute(80, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<ValdetorDropdownItem>(81);
                items.AddAttribute(82, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(83, "div");
                    item.AddAttribute(84, "class", "tw-flex tw-items-center tw-px-4 tw-py-2 hover:tw-text-primary tw-cursor-pointer");
                    item.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(inv.AiInvestigationId)));
                    item.AddMarkupContent(86,
                        "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\" class=\"tw-w-4 tw-h-4 tw-mr-3\"><path d=\"M21,11.5V18A2,2 0 0,1 19,20H5A2,2 0 0,1 3,18V6A2,2 0 0,1 5,4H11.5L9.5,6H5V18H19V13.5L21,11.5M16.71,7.04L18.37,5.37L21.71,8.71L20.05,10.37L16.71,7.04M13.5,15H10V11.5L18,3.5L21.5,7L13.5,15Z\"></path></svg>");
                    item.AddMarkupContent(87, "<span>Open</span>");
                    item.CloseElement();
                }));
                items.CloseComponent();

                items.OpenComponent<ValdetorDropdownItem>(89);
                items.AddAttribute(90, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(91, "div");
                    item.AddAttribute(92, "class", "tw-flex tw-items-center tw-px-4 tw-py-2 hover:tw-text-danger tw-cursor-pointer tw-border-t tw-border-headertext/10");
                    item.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDelete(inv)));
                    item.AddMarkupContent(94,
                        "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"currentColor\" viewBox=\"0 0 24 24\" class=\"tw-w-4 tw-h-4 tw-mr-3\"><path d=\"m20.015 6.506h-16v14.423c0 .591.448 1.071 1 1.071h14c.552 0 1-.48 1-1.071 0-3.905 0-14.423 0-14.423zm-5.75 2.494c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-4.5 0c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-.75-5v-1c0-.535.474-1 1-1h4c.526 0 1 .465 1 1v1h5.254c.412 0 .746.335.746.747s-.334.747-.746.747h-16.507c-.413 0-.747-.335-.747-.747s.334-.747.747-.747zm4.5 0v-.5h-3v.5z\"></path></svg>");
                    item.AddMarkupContent(95, "<span>Delete</span>");
                    item.CloseElement();
                }));
                items.CloseComponent();
            }));
            dropdown.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Called only while _showCreate is true, so IsDialogShown is true here; closing goes through
    /// HideCreate. Body and Footer are method groups wrapped as fragments, so they read the current
    /// field values each time the dialog renders.
    /// </summary>
    private void RenderCreateDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(96);
        builder.AddComponentParameter(97, "IsDialogShown", _showCreate);
        builder.AddComponentParameter(98, "HideCloseButton", true);
        builder.AddComponentParameter(99, "Width", "55%");
        builder.AddComponentParameter(100, "OnCloseDialog", EventCallback.Factory.Create(this, HideCreate));
        builder.AddAttribute(101, "Header", (RenderFragment)(header =>
            header.AddMarkupContent(102,
                "<div class=\"tw-flex tw-items-center tw-gap-2\">" +
                Sparkle("tw-w-5 tw-h-5 tw-text-primary") +
                "<div class=\"tw-font-Poppins tw-font-semibold tw-text-lg tw-text-headertext\">New AI Investigation</div></div>")));
        builder.AddAttribute(103, "Body", (RenderFragment)RenderCreateBody);
        builder.AddAttribute(157, "Footer", (RenderFragment)RenderCreateFooter);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each input writes back through ValueChanged. The callbacks are created with this page as
    /// receiver, so the page re-renders after each change, which refreshes the selection count and
    /// the Create button's disabled state.
    /// </summary>
    private void RenderCreateBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(104, "div");
        builder.AddAttribute(105, "class", "tw-flex tw-flex-col tw-space-y-4");

        builder.OpenComponent<ValdetorSimpleInputText>(106);
        builder.AddComponentParameter(107, "LabelText", "Name");
        builder.AddComponentParameter(108, "PlaceHolderText", "e.g. Q3 cycle-time analysis");
        builder.AddComponentParameter(109, "Value", _newName);
        builder.AddComponentParameter(110, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _newName = value));
        builder.CloseComponent();

        builder.OpenComponent<ValdetorSimpleInputTextArea>(112);
        builder.AddComponentParameter(113, "LabelText", "Description");
        builder.AddComponentParameter(114, "Rows", (int?)3);
        builder.AddComponentParameter(115, "PlaceHolderText", "What do you want the agent to look into?");
        builder.AddComponentParameter(116, "Value", _newDescription);
        builder.AddComponentParameter(117, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _newDescription = value));
        builder.CloseComponent();

        builder.OpenElement(119, "div");
        builder.AddAttribute(120, "class", "tw-space-y-2");
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "tw-flex tw-items-center tw-justify-between");
        builder.OpenComponent<ValdetorLabel>(123);
        builder.AddComponentParameter(124, "LabelText", "Enriched datasets");
        builder.CloseComponent();
        builder.OpenElement(126, "span");
        builder.AddAttribute(127, "class", "tw-text-xs tw-text-headertext-inactive");
        // Reads the selection set directly, so the count changes with each toggle.
        builder.AddContent(128, _newSelectedIds.Count);
        builder.AddContent(129, " selected");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(131,
            "<p class=\"tw-text-xs tw-text-headertext-inactive\">" +
            "Only enriched datasets show here — the agent never sees raw uploads. " +
            "Skip to get a synthetic 20-case demo log instead." +
            "</p>");
        // Null covers both a load still pending and one that threw, because _availableDatasets is
        // assigned only when the call succeeds.
        if (_availableDatasets == null)
        {
            builder.AddMarkupContent(132, "<div class=\"tw-text-sm tw-text-headertext-inactive tw-py-3\">Loading datasets...</div>");
        }
        else if (_availableDatasets.Count == 0)
        {
            builder.AddMarkupContent(133,
                "<div class=\"tw-bg-containerwrapper-alternate tw-rounded-md tw-p-4 tw-text-center tw-space-y-1\">" +
                "<div class=\"tw-text-sm tw-font-medium tw-text-headertext\">No enriched datasets in this project</div>" +
                "<div class=\"tw-text-xs tw-text-headertext-inactive\">" +
                "You can still create the investigation — it will run against the synthetic demo log." +
                "</div></div>");
        }
        else
        {
            builder.OpenElement(134, "div");
            builder.AddAttribute(135, "class", "tw-flex tw-flex-col tw-space-y-1 tw-max-h-64 tw-overflow-y-auto tw-pr-1 tw-border tw-border-headertext/10 tw-rounded-md tw-p-2");
            foreach (var ds in _availableDatasets)
                RenderDatasetOption(builder, ds);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Shows the message from the last failed create or delete; ShowCreateDialog clears it.
        if (_createError != null)
        {
            builder.OpenElement(154, "div");
            builder.AddAttribute(155, "class", "tw-text-xs tw-text-danger");
            builder.AddContent(156, _createError);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Selection is read once from the set and drives both the row button's border and the filled
    /// checkbox with its checkmark.
    /// </summary>
    private void RenderDatasetOption(RenderTreeBuilder builder, AvailableDatasetReturn ds)
    {
        var selected = _newSelectedIds.Contains(ds.DatasetId);

        builder.OpenElement(136, "button");
        // Overrides the HTML default type of submit, so a click only toggles the dataset even if
        // the button sits inside a form.
        builder.AddAttribute(137, "type", "button");
        builder.AddAttribute(138, "class",
            (selected ? "tw-bg-containerwrapper-alternate tw-border-primary" : "tw-bg-background tw-border-headertext/20 hover:tw-border-primary/50")
            + " tw-w-full tw-flex tw-items-center tw-gap-3 tw-border tw-rounded-md tw-px-3 tw-py-2 tw-text-left tw-transition-colors");
        builder.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleNewDataset(ds.DatasetId)));

        builder.OpenElement(140, "div");
        builder.AddAttribute(141, "class",
            (selected ? "tw-bg-primary tw-border-primary" : "tw-bg-background tw-border-headertext/30")
            + " tw-w-4 tw-h-4 tw-rounded tw-border tw-flex tw-items-center tw-justify-center tw-flex-shrink-0");
        if (selected)
        {
            builder.AddMarkupContent(142,
                "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"3\" stroke=\"currentColor\" class=\"tw-w-3 tw-h-3 tw-text-white\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M4.5 12.75l6 6 9-13.5\"></path></svg>");
        }
        builder.CloseElement();

        builder.OpenElement(144, "div");
        builder.AddAttribute(145, "class", "tw-flex-1 tw-min-w-0");
        builder.OpenElement(146, "div");
        builder.AddAttribute(147, "class", "tw-text-sm tw-font-medium tw-text-headertext tw-truncate");
        builder.AddContent(148, ds.Name);
        builder.CloseElement();
        builder.OpenElement(150, "div");
        builder.AddAttribute(151, "class", "tw-text-xs tw-text-headertext-inactive");
        builder.AddContent(152, "Modified ");
        // The modified time is converted to local time and shown to the minute.
        builder.AddContent(153, ds.DateModified.ToLocalTime().ToString("yyyy-MM-dd HH:mm"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Cancel only hides the dialog. Create is disabled while the name is blank or a request is
    /// running, and CreateAsync repeats the blank-name check itself.
    /// </summary>
    private void RenderCreateFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(158, "div");
        builder.AddAttribute(159, "class", "tw-w-full tw-flex tw-justify-end tw-space-x-2");

        builder.OpenComponent<SuperButton>(160);
        builder.AddComponentParameter(161, "ButtonStyle", ButtonStyle.Outline);
        builder.AddComponentParameter(162, "ButtonClassColor", "danger");
        builder.AddComponentParameter(163, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideCreate));
        builder.AddAttribute(164, "ChildContent", (RenderFragment)(content => content.AddContent(165, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<SuperButton>(167);
        builder.AddComponentParameter(168, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateAsync));
        builder.AddComponentParameter(169, "Loading", _creating);
        builder.AddComponentParameter(170, "Disabled", string.IsNullOrWhiteSpace(_newName) || _creating);
        builder.AddAttribute(171, "ChildContent", (RenderFragment)(content => content.AddContent(172, "Create")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Close and cancel both clear _deleteTarget, which removes the dialog at the next render.
    /// Confirm runs DoDelete, which clears the target itself before calling the service.
    /// </summary>
    private void RenderDeleteDialog(RenderTreeBuilder builder, AiInvestigationReturn target)
    {
        builder.OpenComponent<SuperConfirmationDialog>(173);
        builder.AddComponentParameter(174, "Title", "Delete AI Investigation");
        builder.AddComponentParameter(175, "Text", "Permanently delete '" + target.Name + "' and its reports? This cannot be undone.");
        builder.AddComponentParameter(176, "IsDialogShown", true);
        builder.AddComponentParameter(177, "OnConfirmClick", EventCallback.Factory.Create(this, DoDelete));
        builder.AddComponentParameter(178, "OnCloseDialog", EventCallback.Factory.Create(this, () => { _deleteTarget = null; }));
        builder.AddComponentParameter(179, "OnCancelClick", EventCallback.Factory.Create(this, () => { _deleteTarget = null; }));
        builder.CloseComponent();
    }
}
