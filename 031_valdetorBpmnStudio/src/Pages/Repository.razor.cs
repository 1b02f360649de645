/*
 * Renders the BPMN diagram list for the current tenant and drives its create, open, delete and
 * review-decision flows. OnInitializedAsync calls LoadDiagrams, which resolves the tenant through
 * BpmnSessionService and then fills the diagram list and, through LoadReviews, the two review
 * lists. BuildRenderTree chooses between skeleton, no-tenant, empty-list and table output based on
 * _loading, _tenantId and _diagrams. Event handlers only change private fields such as the dialog
 * flags, the pending delete row and the error text, and the component re-renders from that state
 * after each EventCallback completes. Creating stores a diagram with a starter BPMN revision, logs
 * an audit event and navigates to the editor. Deleting goes through a confirm modal, removes the
 * row locally on success and logs an audit event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.BpmnStudio.Components.Editor;
using valdetor.BpmnStudio.Components.Layout;
using valdetor.BpmnStudio.Resources;
using valdetor.BpmnStudio.Services;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared;
using OneOf;

namespace valdetor.BpmnStudio.Pages;

/// <summary>
/// /bpmn/repository — list view. Mints a tenant on first load via
/// EnsureTenantLoadedAsync. Loads diagrams scoped to (tenant_id); no
/// filter chips yet — the repository is small enough that we just show
/// everything.
///
/// Create, Open, Delete all wired to the repository.
/// Delete refuses Published diagrams (the repository method returns false
/// in that case, and the UI shows a generic alert).
///
/// UI built from Ant Design Table, Button, Modal, Form, Skeleton,
/// Empty, Alert.
/// </summary>
[Authorize]
[Route("/bpmn/repository")]
[Layout(typeof(BpmnLayout))]
public class Repository : ComponentBase, IDisposable
{
    [Inject] private ILogger<Repository> Log { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private BpmnSessionService BpmnSession { get; set; } = default!;
    [Inject] private ValdetorDbService DbService { get; set; } = default!;
    [Inject] private IStringLocalizer<BpmnStudioResources> L { get; set; } = default!;

    /// <summary>
    /// Cascaded from an ancestor component. When it is null, LoadDiagrams reports an error and
    /// loads nothing, and the project id for new diagrams comes from it.
    /// </summary>
    [CascadingParameter] public ValdetorApplicationState? ApplicationState { get; set; }

    /// <summary>
    /// Starts true so the first render shows the skeleton before OnInitializedAsync finishes.
    /// LoadDiagrams clears it in its finally block on every path, including early returns and
    /// exceptions.
    /// </summary>
    private bool _loading = true;

    /// <summary>
    /// Guid.Empty means no tenant has been resolved. That value disables the header create button,
    /// selects the no-tenant empty state and makes OnCreate return without doing anything.
    /// </summary>
    private Guid _tenantId = Guid.Empty;
    // _diagrams is mutable so ConfirmDeleteAction can drop the deleted row
    // from the local list immediately — the table updates without re-querying.
    private List<TblBpmnDiagram>? _diagrams;
    /// <summary>
    /// Backing values for the new-diagram form. OpenNewDialog resets both to empty each time the
    /// modal opens, and OnCreate trims them before saving.
    /// </summary>
    private string _newName = "";
    private string _newDescription = "";
    /// <summary>
    /// Set while OnCreate runs, so a second OK click returns early. It also disables the header
    /// button and switches the modal's OK text and spinner.
    /// </summary>
    private bool _creating;
    /// <summary>
    /// Plays the same role for ConfirmDeleteAction: it blocks re-entry and drives the delete
    /// modal's OK text and spinner, and it is reset in that method's finally block.
    /// </summary>
    private bool _deleting;
    /// <summary>
    /// When non-empty, this text is shown as a closable error alert; closing the alert sets it back
    /// to null.
    /// </summary>
    private string? _errorMessage;
    /// <summary>
    /// Bound to the new-diagram modal's Visible parameter.
    /// </summary>
    private bool _newDialogOpen;
    /// <summary>
    /// The row awaiting delete confirmation. A non-null value is what makes the delete modal
    /// visible, so clearing it closes the modal.
    /// </summary>
    private TblBpmnDiagram? _diagramToDelete;
    /// <summary>
    /// Filled by LoadReviews and reused by OnDecide as the deciding user.
    /// </summary>
    private Guid _userId;
    /// <summary>
    /// These start as empty lists rather than null, so the Count checks in BuildRenderTree work
    /// before LoadReviews has run or when it never runs.
    /// </summary>
    private List<BpmnInboxRow> _awaitingReview = new();
    private List<BpmnInboxRow> _decidedReviews = new();
    // Reference to the Name input of the new-diagram form.
    private Input<string>? _nameInputRef;

    /// <summary>
    /// Hand-written render tree. The integer passed to each call is a sequence number the renderer
    /// uses to diff successive renders, so each call site keeps a fixed number and numbers must not
    /// repeat across sites outside a region. Each conditional branch uses its own numbers, which
    /// lets the renderer tell the skeleton, empty states and table apart.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Page.Repository.Title"].Value);
            title.AddContent(3, " - ");
            title.AddContent(4, L["Brand.Product"].Value);
        }));
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "page");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "page-title-row");
        builder.OpenElement(10, "div");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "page-eyebrow");
        builder.AddContent(13, L["Sider.Authoring"].Value);
        builder.CloseElement();
        builder.OpenElement(15, "h1");
        builder.AddAttribute(16, "class", "page-title");
        builder.AddContent(17, L["Page.Repository.Title"].Value);
        builder.CloseElement();
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "page-subtitle");
        builder.AddContent(21, L["Page.Repository.SubtitleLead"].Value);
        builder.AddContent(22, " ");
        builder.OpenElement(23, "em");
        builder.AddContent(24, L["Page.Repository.SubtitleAccent"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(25, ".");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "page-actions");
        builder.OpenComponent<Button>(29);
        builder.AddComponentParameter(30, "Type", (ButtonType?)ButtonType.Primary);
        builder.AddComponentParameter(31, "Icon", IconType.Outline.Plus);
        builder.AddComponentParameter(32, "Size", ButtonSize.Default);
        builder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNewDialog));
        // The header button stays disabled while a create is in flight and whenever no tenant was
        // resolved, because OnCreate needs a tenant id.
        builder.AddComponentParameter(34, "Disabled", _creating || _tenantId == Guid.Empty);
        builder.AddAttribute(35, "ChildContent", (RenderFragment)(content =>
        {
            // This label is literal markup text, unlike the localized label of the empty-state
            // button below.
            content.AddMarkupContent(36, "New diagram");
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "style", "padding: 16px 32px;");
        // Branch order matters: loading wins, then a missing tenant, then a null or empty list. As
        // a result, the create prompt never appears when there is no tenant.
        if (_loading)
        {
            builder.OpenComponent<Skeleton>(40);
            builder.AddComponentParameter(41, "Active", true);
            builder.CloseComponent();
        }
        else if (_tenantId == Guid.Empty)
        {
            builder.OpenComponent<Empty>(42);
            // The no-tenant state shows only a localized description and offers no create button.
            builder.AddComponentParameter(43, "Description", (OneOf<string, bool?>)L["Common.NoTenant"].Value);
            builder.CloseComponent();
        }
        else if (_diagrams == null || _diagrams.Count == 0)
        {
            builder.OpenComponent<Empty>(44);
            builder.AddComponentParameter(45, "Description", (OneOf<string, bool?>)L["Page.Repository.EmptyNoDiagrams"].Value);
            builder.AddAttribute(46, "ChildContent", (RenderFragment)(empty =>
            {
                // Opens the same dialog as the header button; this branch only renders once a
                // tenant is known.
                empty.OpenComponent<Button>(47);
                empty.AddComponentParameter(48, "Type", (ButtonType?)ButtonType.Primary);
                empty.AddComponentParameter(49, "Icon", IconType.Outline.Plus);
                empty.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNewDialog));
                empty.AddAttribute(51, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddContent(52, L["Common.NewDiagram"].Value);
                }));
                empty.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<Table<TblBpmnDiagram>>(53);
            // The table receives the live list, so rows removed by ConfirmDeleteAction disappear
            // on the next render. Pagination is turned off, so every row shows at once.
            builder.AddComponentParameter(54, "DataSource", (IEnumerable<TblBpmnDiagram>)_diagrams);
            builder.AddComponentParameter(55, "HidePagination", true);
            builder.AddComponentParameter(56, "Size", TableSize.Middle);
            // The row template receives each diagram. The column lambdas below close over it to
            // read fields and to bind the per-row open and delete handlers.
            builder.AddAttribute(57, "ChildContent", (RenderFragment<TblBpmnDiagram>)(diagram => columns =>
            {
                columns.OpenComponent<Column<string>>(58);
                columns.AddComponentParameter(59, "Title", L["Page.Repository.Column.Name"].Value);
                columns.AddAttribute(60, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenElement(61, "a");
                    // Clicking the name navigates to the editor for that row's id, the same route
                    // OnCreate uses after a successful create.
                    cell.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => OpenDiagram(diagram.BpmnDiagramId)));
                    cell.AddAttribute(63, "style", "cursor: pointer; color: inherit;");
                    cell.OpenComponent<Icon>(64);
                    cell.AddComponentParameter(65, "Type", IconType.Outline.File);
                    cell.AddComponentParameter(66, "Style", "margin-right: 8px; color: var(--text-tertiary);");
                    cell.CloseComponent();
                    cell.OpenComponent<Text>(68);
                    cell.AddComponentParameter(69, "Strong", true);
                    cell.AddAttribute(70, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(71, diagram.Name);
                    }));
                    cell.CloseComponent();
                    cell.CloseElement();
                    // The description line appears only when there is non-whitespace text. It is
                    // indented so it lines up under the name, after the icon.
                    if (!string.IsNullOrWhiteSpace(diagram.Description))
                    {
                        cell.OpenElement(72, "div");
                        cell.AddAttribute(73, "style", "font-size: 12px; color: var(--text-tertiary); margin-top: 2px; padding-left: 24px;");
                        cell.AddContent(74, diagram.Description);
                        cell.CloseElement();
                    }
                }));
                columns.CloseComponent();

                columns.OpenComponent<Column<string>>(76);
                columns.AddComponentParameter(77, "Title", L["Page.Repository.Column.State"].Value);
                columns.AddComponentParameter(78, "Width", "140");
                columns.AddAttribute(79, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<Tag>(80);
                    // Published rows get a green tag and every other state gets gold. Only Draft
                    // is localized; any other state shows the raw LifecycleState text.
                    cell.AddComponentParameter(81, "Color", (OneOf<TagColor, string>)(diagram.LifecycleState == "Published" ? "green" : "gold"));
                    cell.AddAttribute(82, "ChildContent", (RenderFragment)(tag =>
                    {
                        tag.AddContent(83, diagram.LifecycleState == "Draft" ? L["Common.State.Draft"].Value : diagram.LifecycleState);
                    }));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();

                columns.OpenComponent<Column<int>>(85);
                columns.AddComponentParameter(86, "Title", L["Page.Repository.Column.Version"].Value);
                columns.AddComponentParameter(87, "Width", "100");
                columns.AddAttribute(88, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<Text>(89);
                    cell.AddComponentParameter(90, "Type", (TextElementType?)TextElementType.Secondary);
                    cell.AddComponentParameter(91, "Style", "font-family: var(--font-mono); font-size: 12px;");
                    cell.AddAttribute(92, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddMarkupContent(93, "v");
                        // Renders as v followed by the number, e.g. v3 when CurrentRevisionNumber
                        // is 3.
                        text.AddContent(94, diagram.CurrentRevisionNumber);
                    }));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();

                columns.OpenComponent<Column<DateTime?>>(96);
                columns.AddComponentParameter(97, "Title", L["Page.Repository.Column.LastModified"].Value);
                columns.AddComponentParameter(98, "Width", "180");
                columns.AddAttribute(99, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<Text>(100);
                    cell.AddComponentParameter(101, "Type", (TextElementType?)TextElementType.Secondary);
                    cell.AddAttribute(102, "ChildContent", (RenderFragment)(text =>
                    {
                        // Falls back to CreatedAt when DateModified is null.
                        text.AddContent(103, FormatTimestamp(diagram.DateModified ?? diagram.CreatedAt));
                    }));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();

                columns.OpenComponent<ActionColumn>(105);
                columns.AddComponentParameter(106, "Width", "80");
                columns.AddComponentParameter(107, "Title", "");
                columns.AddAttribute(108, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<Button>(109);
                    cell.AddComponentParameter(110, "Type", (ButtonType?)ButtonType.Link);
                    cell.AddComponentParameter(111, "Danger", true);
                    cell.AddComponentParameter(112, "Icon", IconType.Outline.Delete);
                    // Only records the row; the actual delete waits for OK in the confirmation
                    // modal.
                    cell.AddComponentParameter(113, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnDeleteClick(e, diagram)));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();
            }));
            builder.CloseComponent();
        }
        // The reviews waiting on the signed-in user, with their decision buttons, then the ones
        // decided lately with their outcome (the /bpmn/approvals route lands on this page).
        builder.OpenRegion(171);
        if (_awaitingReview.Count > 0)
        {
            builder.OpenComponent<BpmnApprovalTable>(0);
            builder.AddComponentParameter(1, "Rows", _awaitingReview);
            // Only this first table gets CanDecide and a decide callback; the decided list is
            // passed rows alone.
            builder.AddComponentParameter(2, "CanDecide", true);
            builder.AddComponentParameter(3, "OnDecideClick", EventCallback.Factory.Create<(BpmnInboxRow row, string verdict)>(this, OnDecide));
            builder.CloseComponent();
        }
        if (_decidedReviews.Count > 0)
        {
            builder.OpenComponent<BpmnApprovalTable>(4);
            builder.AddComponentParameter(5, "Rows", _decidedReviews);
            builder.CloseComponent();
        }
        builder.CloseRegion();
        builder.CloseElement();

        // Rendered after the lists, so load, create, delete and decide failures all surface in the
        // same place.
        if (!string.IsNullOrEmpty(_errorMessage))
        {
            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "style", "padding: 16px 32px;");
            builder.OpenComponent<Alert>(116);
            builder.AddComponentParameter(117, "Type", (AlertType?)AlertType.Error);
            builder.AddComponentParameter(118, "Message", _errorMessage);
            builder.AddComponentParameter(119, "ShowIcon", (bool?)true);
            builder.AddComponentParameter(120, "Closable", true);
            builder.AddComponentParameter(121, "OnClose", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _errorMessage = null; }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenComponent<Modal>(122);
        builder.AddComponentParameter(123, "Title", L["Page.Repository.Modal.NewTitle"].Value);
        builder.AddComponentParameter(124, "Visible", _newDialogOpen);
        // OnCreate never clears _newDialogOpen. After a failure, the dialog stays open with the
        // entered values and the error alert is rendered as well.
        builder.AddComponentParameter(125, "OnOk", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnCreate)));
        builder.AddComponentParameter(126, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, CloseNewDialog));
        builder.AddComponentParameter(127, "OkText", (OneOf<string, RenderFragment>)(_creating ? L["Common.Creating"].Value : L["Common.Create"].Value));
        builder.AddComponentParameter(128, "ConfirmLoading", _creating);
        builder.AddAttribute(129, "ChildContent", (RenderFragment)(modal =>
        {
            modal.OpenComponent<Form<Repository>>(130);
            modal.AddComponentParameter(131, "Layout", FormLayout.Vertical);
            // The form's model is the component itself. Field values reach _newName and
            // _newDescription through the ValueChanged callbacks below.
            modal.AddComponentParameter(132, "Model", this);
            modal.AddComponentParameter(133, "ChildContent", (RenderFragment<Repository>)(model => form =>
            {
                form.OpenComponent<FormItem>(134);
                form.AddComponentParameter(135, "Label", L["Page.Repository.Form.Name"].Value);
                // Independently of this flag, OnCreate returns without saving when the name is
                // empty or whitespace.
                form.AddComponentParameter(136, "Required", true);
                form.AddAttribute(137, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Input<string>>(138);
                    item.AddComponentParameter(139, "Placeholder", L["Page.Repository.Form.NamePlaceholder"].Value);
                    item.AddComponentParameter(140, "MaxLength", 200);
                    item.AddComponentParameter(141, "Value", _newName);
                    item.AddComponentParameter(142, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _newName = value; }));
                    item.AddComponentParameter(143, "ValueExpression", (Expression<Func<string>>)(() => _newName));
                    // The reference is captured again each time this input renders.
                    item.AddComponentReferenceCapture(144, reference => { _nameInputRef = (Input<string>)reference; });
                    item.CloseComponent();
                    item.OpenElement(146, "div");
                    item.AddAttribute(147, "style", "font-size: 12px; color: var(--text-tertiary); margin-top: 4px;");
                    item.AddContent(148, L["Page.Repository.Form.NameHint"].Value);
                    item.CloseElement();
                }));
                form.CloseComponent();

                form.OpenComponent<FormItem>(150);
                form.AddComponentParameter(151, "Label", L["Page.Repository.Form.Description"].Value);
                form.AddAttribute(152, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<TextArea>(153);
                    item.AddComponentParameter(154, "Placeholder", L["Page.Repository.Form.DescriptionPlaceholder"].Value);
                    item.AddComponentParameter(155, "MaxLength", 1000);
                    item.AddComponentParameter(156, "Rows", 3u);
                    item.AddComponentParameter(157, "Value", _newDescription);
                    item.AddComponentParameter(158, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _newDescription = value; }));
                    item.AddComponentParameter(159, "ValueExpression", (Expression<Func<string>>)(() => _newDescription));
                    item.CloseComponent();
                }));
                form.CloseComponent();
            }));
            modal.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<Modal>(161);
        builder.AddComponentParameter(162, "Title", L["Page.Repository.Modal.DeleteTitle"].Value);
        // Visibility is derived from _diagramToDelete. OnDeleteClick opens the modal, and
        // CancelDelete or the finally block in ConfirmDeleteAction close it.
        builder.AddComponentParameter(163, "Visible", _diagramToDelete != null);
        builder.AddComponentParameter(164, "OnOk", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(ConfirmDeleteAction)));
        builder.AddComponentParameter(165, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDelete));
        builder.AddComponentParameter(166, "OkText", (OneOf<string, RenderFragment>)(_deleting ? L["Common.Deleting"].Value : L["Common.Delete"].Value));
        builder.AddComponentParameter(167, "ConfirmLoading", _deleting);
        builder.AddAttribute(168, "ChildContent", (RenderFragment)(modal =>
        {
            if (_diagramToDelete != null)
            {
                modal.OpenElement(169, "p");
                // The localized body is a format string with one placeholder. The diagram name is
                // HTML-encoded before being wrapped in strong tags, and the whole result is
                // rendered as raw markup, so a name such as a<b> displays as literal text.
                modal.AddContent(170, (MarkupString)string.Format(
                    L["Page.Repository.Modal.DeleteBody"].Value,
                    "<strong>" + System.Net.WebUtility.HtmlEncode(_diagramToDelete.Name) + "</strong>"));
                modal.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs on first initialization. The first render happens before this await completes, which is
    /// why the skeleton shows.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadDiagrams();
    }

    /// <summary>
    /// Resolves the tenant, then loads the diagram list and the review lists in sequence. Any
    /// exception is logged and turned into the LoadFailed message with the exception text. If only
    /// the review queries throw, _diagrams is already set, so the table still renders.
    /// </summary>
    private async Task LoadDiagrams()
    {
        try
        {
            // Without cascaded application state no tenant is resolved. _tenantId stays
            // Guid.Empty, so the page shows the no-tenant state together with this error.
            if (ApplicationState == null)
            {
                _errorMessage = L["Common.NoApplicationState"].Value;
                return;
            }

            _tenantId = await BpmnSession.EnsureTenantLoadedAsync(ApplicationState);
            if (_tenantId == Guid.Empty)
            {
                // No tenant available — EnsureTenantLoadedAsync may have
                // already surfaced a more specific error via its async
                // callback. Don't overwrite with a generic message.
                return;
            }

            _diagrams = await DbService.Database.BpmnDiagrams.ListByTenantAsync(_tenantId);
            // Reviews load only after the diagram list succeeds, and both use the resolved tenant
            // id.
            await LoadReviews();
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to load BPMN diagram list");
            _errorMessage = string.Format(L["Page.Repository.Error.LoadFailed"].Value, ex.Message);
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Fetches the current user id, then both review lists for that tenant and user. Each call
    /// replaces its list wholesale, so OnDecide can call this method again to refresh.
    /// </summary>
    private async Task LoadReviews()
    {
        _userId = await BpmnSession.GetCurrentUserIdAsync();
        _awaitingReview = await DbService.Database.BpmnApprovals.ListAwaitingMyActionAsync(_tenantId, _userId);
        _decidedReviews = await DbService.Database.BpmnApprovals.ListCompletedAsync(_tenantId, _userId);
    }

    /// <summary>
    /// Records the signed-in user's verdict in the role the review row gives them; a refused
    /// decision shows the repository's reason.
    /// </summary>
    private async Task OnDecide((BpmnInboxRow row, string verdict) click)
    {
        // The role comes from the clicked row, and null is passed as the last argument. Any result
        // other than Ok is formatted into the DecideFailed message.
        var result = await DbService.Database.BpmnApprovals.RecordDecisionAsync(click.row.BpmnApprovalId, _userId, click.row.MyRole, click.verdict, null);
        if (result != RecordDecisionResult.Ok)
        {
            _errorMessage = string.Format(L["Page.Approvals.Error.DecideFailed"].Value, result);
        }
        // The lists reload whether or not the decision was recorded, so the rows match what the
        // repository now holds.
        await LoadReviews();
    }

    private void OpenNewDialog()
    {
        // Clears values left from an earlier, possibly failed, attempt before the modal shows.
        _newName = "";
        _newDescription = "";
        _newDialogOpen = true;
    }

    private void CloseNewDialog()
    {
        _newDialogOpen = false;
        // Nothing else to tear down — Modal's Visible binding drives the
        // visual state.
    }

    private async Task OnCreate()
    {
        // Returns silently when there is no tenant, a create is already running, or the name is
        // blank. In these cases nothing is shown to the user.
        if (_tenantId == Guid.Empty || _creating || string.IsNullOrWhiteSpace(_newName))
        {
            return;
        }

        _creating = true;
        try
        {
            Guid diagramId = Guid.NewGuid();
            Guid currentUserId = await BpmnSession.GetCurrentUserIdAsync();
            // When the session returns Guid.Empty for the user, null is stored for owner and
            // creator and passed on to the repository and the audit log.
            Guid? nullableUserId = currentUserId != Guid.Empty ? currentUserId : null;

            // Minimal valid BPMN 2.0 XML — diagram-js needs at least one shape
            // to render. The repository creates a V1 revision with this XML in
            // the same transaction as the diagram, so the canonical CurrentRevisionId is set atomically.
            const string EmptyDiagramXml = """
                <?xml version="1.0" encoding="UTF-8"?>
                <bpmn:definitions xmlns:bpmn="http://www.omg.org/spec/BPMN/20100524/MODEL"
                                  xmlns:bpmndi="http://www.omg.org/spec/BPMN/20100524/DI"
                                  xmlns:dc="http://www.omg.org/spec/DD/20100524/DC"
                                  xmlns:di="http://www.omg.org/spec/DD/20100524/DI"
                                  id="Definitions_1"
                                  targetNamespace="http://bpmn.io/schema/bpmn">
                  <bpmn:process id="Process_1" isExecutable="false">
                    <bpmn:startEvent id="StartEvent_1" />
                  </bpmn:process>
                  <bpmndi:BPMNDiagram id="BPMNDiagram_1">
                    <bpmndi:BPMNPlane id="BPMNPlane_1" bpmnElement="Process_1">
                      <bpmndi:BPMNShape id="StartEvent_1_di" bpmnElement="StartEvent_1">
                        <dc:Bounds x="150" y="150" width="36" height="36" />
                      </bpmndi:BPMNShape>
                    </bpmndi:BPMNPlane>
                  </bpmndi:BPMNDiagram>
                </bpmn:definitions>
                """;

            // Name and description are trimmed, and a blank description is stored as null. New
            // diagrams always start as Draft, and CreatedAt is in UTC, which FormatTimestamp
            // converts to local time.
            var newDiagram = new TblBpmnDiagram
            {
                BpmnDiagramId = diagramId,
                TenantId = _tenantId,
                ProjectId = ApplicationState.GetCurrentProjectIdOrDefault(),
                Name = _newName.Trim(),
                Description = string.IsNullOrWhiteSpace(_newDescription) ? null : _newDescription.Trim(),
                LifecycleState = "Draft",
                OwnerUserId = nullableUserId,
                CreatedAt = DateTime.UtcNow,
                CreatedByUserId = nullableUserId
            };

            TblBpmnDiagram? created = await DbService.Database.BpmnDiagrams
                .CreateWithInitialRevisionAsync(newDiagram, EmptyDiagramXml, nullableUserId);
            // A null result means the repository did not create the diagram. _creating is cleared
            // so the user can retry from the still-open dialog.
            if (created == null)
            {
                _errorMessage = L["Page.Repository.Error.CreateFailed"].Value;
                _creating = false;
                return;
            }

            // The audit event is written only after a successful create. Its detail is a small
            // JSON object holding the name, passed through HtmlEncode.
            await DbService.Database.BpmnAuditEvents.LogAsync(
                _tenantId,
                created.BpmnDiagramId,
                "Created",
                nullableUserId,
                "{\"name\":\"" + System.Net.WebUtility.HtmlEncode(created.Name) + "\"}");

            // On success, _creating stays set and the dialog is not closed, because navigation
            // leaves this page.
            Nav.NavigateTo($"/bpmn/editor/{created.BpmnDiagramId}");
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to create new BPMN diagram");
            _errorMessage = string.Format(L["Page.Repository.Error.CreateFailedDetail"].Value, ex.Message);
            _creating = false;
        }
    }

    private void OnDeleteClick(MouseEventArgs e, TblBpmnDiagram diagram)
    {
        _diagramToDelete = diagram;
    }

    private void CancelDelete()
    {
        _diagramToDelete = null;
    }

    private async Task ConfirmDeleteAction()
    {
        if (_diagramToDelete == null || _deleting)
        {
            return;
        }

        _deleting = true;
        try
        {
            // Id and name are copied before any await, so a change to _diagramToDelete during the
            // awaits, such as a Cancel click, cannot change which row is removed and logged.
            Guid deletedId = _diagramToDelete.BpmnDiagramId;
            string deletedName = _diagramToDelete.Name;
            Guid currentUserId = await BpmnSession.GetCurrentUserIdAsync();
            Guid? nullableUserId = currentUserId != Guid.Empty ? currentUserId : null;

            // DeleteAsync is scoped by both diagram id and tenant id. When it returns false, the
            // else branch shows the generic failure.
            if (await DbService.Database.BpmnDiagrams.DeleteAsync(deletedId, _tenantId))
            {
                // Drop the row from the in-memory list so the table updates
                // immediately without forcing a re-query.
                _diagrams?.RemoveAll(d => d.BpmnDiagramId == deletedId);
                await DbService.Database.BpmnAuditEvents.LogAsync(
                    _tenantId,
                    deletedId,
                    "Deleted",
                    nullableUserId,
                    "{\"name\":\"" + System.Net.WebUtility.HtmlEncode(deletedName) + "\"}");
            }
            else
            {
                // Repository refused — Published diagrams can't be deleted
                // (transition through Archive first) or the row didn't exist.
                _errorMessage = L["Page.Repository.Error.DeleteFailed"].Value;
            }
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to delete BPMN diagram {Id}", _diagramToDelete!.BpmnDiagramId);
            _errorMessage = string.Format(L["Page.Repository.Error.DeleteFailedDetail"].Value, ex.Message);
        }
        finally
        {
            // Clearing the pending row closes the confirm modal on every outcome: success, refusal
            // or exception. Resetting _deleting lets another delete start.
            _diagramToDelete = null;
            _deleting = false;
        }
    }

    private void OpenDiagram(Guid id)
    {
        Nav.NavigateTo($"/bpmn/editor/{id}");
    }

    /// <summary>
    /// Formats a UTC DateTime for the table Last Modified column in the
    /// user's local time, falling back to a date string for older items.
    ///
    /// Format ladder (matches Power BI / SharePoint / Jira conventions):
    /// <list type="bullet">
    ///   <item>&lt; 60s: "just now"</item>
    ///   <item>&lt; 60min: "Xmin ago"</item>
    ///   <item>&lt; 24h: "Xhr ago"</item>
    ///   <item>&lt; 7d: "Nd ago" (or "yesterday")</item>
    ///   <item>older: "yyyy-MM-dd HH:mm"</item>
    /// </list>
    /// </summary>
    private string FormatTimestamp(DateTime utc)
    {
        // The age is DateTime.Now minus the converted local value. A timestamp in the future gives
        // a negative span, which lands in the first branch.
        DateTime local = utc.ToLocalTime();
        TimeSpan diff = DateTime.Now - local;

        if (diff.TotalSeconds < 60) return L["Common.Time.JustNow"].Value;
        // Each branch truncates its total. For example, 90 seconds gives TotalMinutes 1.5 and
        // formats 1; 150 minutes gives TotalHours 2.5 and formats 2.
        if (diff.TotalMinutes < 60) return string.Format(L["Common.Time.MinAgo"].Value, (int)diff.TotalMinutes);
        if (diff.TotalHours < 24) return string.Format(L["Common.Time.HrAgo"].Value, (int)diff.TotalHours);
        // Fewer than two whole days use the singular pattern. For example, 36 hours gives
        // TotalDays 1.5, so days is 1 and DayAgo is used, while 5 days uses DaysAgo with 5.
        if (diff.TotalDays < 7)
        {
            int days = (int)diff.TotalDays;
            string pattern = days < 2 ? L["Common.Time.DayAgo"].Value : L["Common.Time.DaysAgo"].Value;
            return string.Format(pattern, days);
        }

        // Spans of seven days or more show an absolute local timestamp with no relative wording
        // and no localized string.
        return local.ToString("yyyy-MM-dd HH:mm");
    }

    public void Dispose()
    {
    }
}
