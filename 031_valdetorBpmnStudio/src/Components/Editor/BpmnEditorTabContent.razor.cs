/*
 * Renders the editor for one BPMN diagram tab, loads that diagram from the database and lets the
 * user save, rename, delete and change its lifecycle state. OnInitializedAsync resolves the
 * tenant, reads the diagram row and its head revision XML, and hands that XML to a BpmnEditorHost
 * child. Each user action first writes to the database, then pushes the result to BpmnTabService,
 * then records an audit event. The same _saveStatus text in the toolbar reports the outcome of
 * every action. Boolean flags such as _saving, _deleting and _lifecycling block a second run while
 * an awaited call is still pending.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.BpmnStudio.Components.Shared;
using valdetor.BpmnStudio.Resources;
using valdetor.BpmnStudio.Services;
using valdetor.DatabaseRepository;
using valdetor.Studio.Shared;
using OneOf;

namespace valdetor.BpmnStudio.Components.Editor
{
    /// <summary>
    /// Editor surface for one BPMN diagram tab. Hidden with display:none while
    /// the tab is inactive, which keeps the editor instance across tab switches.
    /// Handles load-from-DB, save (append new revision), rename, delete, zoom.
    /// </summary>
    public class BpmnEditorTabContent : ComponentBase
    {
        /// <summary>
        /// Never assigned in this component. Changes are written through
        /// TabService.UpdateTabMetadata and MarkDirty, and the render reads Tab.RevisionNumber,
        /// IsDirty and LifecycleState back from it.
        /// </summary>
        [Parameter, EditorRequired] public BpmnTab Tab { get; set; }
        /// <summary>
        /// Only changes the shell's inline style, so child components and their state stay in the
        /// render tree while the tab is inactive.
        /// </summary>
        [Parameter] public bool IsActive { get; set; }

        [Inject] private ILogger<BpmnEditorTabContent> Log { get; set; }
        [Inject] private IStringLocalizer<BpmnStudioResources> L { get; set; }
        [Inject] private NavigationManager Nav { get; set; }
        [Inject] private BpmnTabService TabService { get; set; }
        [Inject] private BpmnSessionService BpmnSession { get; set; }
        [Inject] private ValdetorDbService DbService { get; set; }

        /// <summary>
        /// When this is null, initialization stops with an error message and never queries the
        /// database.
        /// </summary>
        [CascadingParameter] public ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Filled by the reference capture in the editor branch only after that branch first
        /// renders. Until then it is null, which is why the zoom handlers and OnSave check it
        /// first.
        /// </summary>
        private BpmnEditorHost _editorHost;
        /// <summary>
        /// Captured the same way as _editorHost and used only through a null-conditional call in
        /// HandleModelChanged.
        /// </summary>
        private BpmnPropertiesPanel _propertiesPanel;
        /// <summary>
        /// Starts as an empty array and is never set to null, because HandleSelectionChanged
        /// replaces a null selection with an empty array.
        /// </summary>
        private IReadOnlyList<string> _selectedIds = Array.Empty<string>();
        private bool _panelCollapsed;

        /// <summary>
        /// Starts true so the first render shows the loading text. OnInitializedAsync clears it in
        /// its finally block on every path, early returns and exceptions included.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Blocks a second OnSave while one is awaiting, and also drives the Save button's Loading
        /// and Disabled state.
        /// </summary>
        private bool _saving;
        /// <summary>
        /// True only while OnReviewSubmitted updates the database, so OnSubmitForReview ignores
        /// clicks during that window.
        /// </summary>
        private bool _submitting;
        /// <summary>
        /// Set only when the diagram lookup returns null. The render then shows the
        /// back-to-repository placeholder instead of the editor.
        /// </summary>
        private bool _notFound;
        /// <summary>
        /// Switches the title between a clickable span and an input. CommitRename uses it as a
        /// guard, so only the first of Enter and blur saves.
        /// </summary>
        private bool _editingName;
        /// <summary>
        /// Drives the delete Modal's Visible parameter. OnDelete sets it, and CancelDelete and
        /// every ConfirmDelete outcome clear it.
        /// </summary>
        private bool _confirmDeleteOpen;
        /// <summary>
        /// Re-entry guard for ConfirmDelete that also shows the modal's loading state and its
        /// "Deleting" OK label.
        /// </summary>
        private bool _deleting;
        /// <summary>
        /// Re-entry guard for ConfirmLifecycleTransition that also swaps the modal's OK label to
        /// the working text.
        /// </summary>
        private bool _lifecycling;
        /// <summary>
        /// Two-way state for the submit-for-review sheet. OnSubmitForReview sets it, and the
        /// sheet's VisibleChanged callback writes it back.
        /// </summary>
        private bool _submitSheetVisible;
        // Non-null while the confirm modal is open; the value names the
        // lifecycle target state. Cleared on cancel/confirm.
        private string _pendingLifecycleState;
        /// <summary>
        /// Starts true and is set true again by every HandleLoaded, so the first model-change event
        /// after each import is ignored and does not mark the tab dirty.
        /// </summary>
        private bool _suppressFirstChange = true;

        /// <summary>
        /// Stays Guid.Empty until the session resolves a tenant. Empty aborts loading, and the
        /// value scopes every diagram query, update, delete and audit call.
        /// </summary>
        private Guid _tenantId = Guid.Empty;
        /// <summary>
        /// XML passed to the editor host. It holds the head revision, or the seed when there is
        /// none, and after each successful save it holds the saved XML. OnSave falls back to it
        /// when the canvas export is empty.
        /// </summary>
        private string _bpmnXml;
        /// <summary>
        /// Bound to the title input on every keystroke, so it can hold unsaved text until
        /// CommitRename persists it or reverts it.
        /// </summary>
        private string _diagramName;
        /// <summary>
        /// The last name known to be persisted. Escape, an empty entry and a failed rename all
        /// restore _diagramName from it.
        /// </summary>
        private string _diagramNameOriginal;
        /// <summary>
        /// Single status line shared by all actions. Each operation clears or overwrites it, so
        /// only the latest outcome is shown.
        /// </summary>
        private string _saveStatus = "";
        /// <summary>
        /// Shown as a banner only inside the editor branch. Initialization failures leave _loading
        /// false and _notFound false, so the editor renders with this banner and a null _bpmnXml.
        /// </summary>
        private string _errorMessage;
        private ElementReference _titleInputRef;

        /// <summary>
        /// Builds the render tree by hand. Sequence numbers are fixed per source position so the
        /// renderer can diff correctly, and changing or reusing them between branches would break
        /// that diffing. Both modals and the sheet sit outside the shell div, so they render in
        /// every state, including loading, not found and inactive, with visibility set by their own
        /// flags.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "editor-shell");
            // An empty style leaves the shell visible, while display:none hides it without
            // removing it from the tree.
            builder.AddAttribute(2, "style", IsActive ? "" : "display:none;");
            // Branch order matters: while _loading is true the not-found and editor branches are
            // never rendered, even if those flags are already set.
            if (_loading)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "placeholder-body");
                builder.AddContent(5, L["Editor.Loading"].Value);
                builder.CloseElement();
            }
            else if (_notFound)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "placeholder-body");
                builder.OpenElement(8, "div");
                builder.AddContent(9, L["Editor.NotFound"].Value);
                builder.CloseElement();
                builder.OpenComponent<Button>(10);
                builder.AddComponentParameter(11, "Type", (ButtonType?)ButtonType.Link);
                // Clicking this link-style button leaves the editor for the repository page.
                builder.AddComponentParameter(12, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/bpmn/repository")));
                builder.AddComponentParameter(13, "Style", "margin-top:8px;");
                builder.AddAttribute(14, "ChildContent",
                    (RenderFragment)(b => b.AddContent(15, L["Editor.BackToRepository"].Value)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "editor-bar");
                // Only one of the input and the title span is rendered at a time, keyed on
                // _editingName.
                if (_editingName)
                {
                    builder.OpenElement(18, "input");
                    builder.AddAttribute(19, "class", "input editor-title-input");
                    builder.AddAttribute(20, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnTitleKeyDown));
                    // Blur commits the rename too. After Enter has already committed and cleared
                    // _editingName, the following blur returns early in CommitRename.
                    builder.AddAttribute(21, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, CommitRename));
                    builder.AddAttribute(22, "style", "width: 320px; height: 28px; font-size: 14px; font-weight: 500;");
                    // Manual two-way binding: value shows the current name, and oninput writes
                    // each keystroke into _diagramName.
                    builder.AddAttribute(23, "value", BindConverter.FormatValue(_diagramName));
                    builder.AddAttribute(24, "oninput",
                        EventCallback.Factory.CreateBinder(this, new Action<string>(value => _diagramName = value), _diagramName));
                    // Tells the renderer that the value attribute is updated by the oninput event,
                    // so the next diff does not overwrite text the user is typing.
                    builder.SetUpdatesAttributeName("value");
                    // Captures the input so BeginRename can focus it after it appears.
                    builder.AddElementReferenceCapture(25, reference => _titleInputRef = reference);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(26, "span");
                    builder.AddAttribute(27, "class", "editor-title");
                    builder.AddAttribute(28, "title", L["Editor.Title.ClickToRename"].Value);
                    builder.AddAttribute(29, "style", "cursor: text;");
                    builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BeginRename));
                    builder.AddContent(31, _diagramName);
                    builder.OpenElement(32, "span");
                    builder.AddAttribute(33, "class", "muted");
                    builder.AddContent(34, " · v");
                    // Shows the revision number from the tab, which OnSave and initialization
                    // update through TabService.
                    builder.AddContent(35, Tab.RevisionNumber);
                    builder.CloseElement();
                    // The asterisk appears only while the tab is dirty. HandleModelChanged sets
                    // that state and a successful save clears it.
                    if (Tab.IsDirty)
                    {
                        builder.OpenElement(36, "span");
                        builder.AddAttribute(37, "class", "dirty-dot");
                        builder.AddAttribute(38, "title", L["Editor.Tab.Dirty"].Value);
                        builder.AddContent(39, "*");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                // Empty spacer that pushes the status text and buttons to the far end of the bar.
                builder.AddMarkupContent(40, "<div class=\"editor-bar-spacer\"></div> ");

                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "text-xs text-tertiary");
                builder.AddAttribute(43, "style", "margin-right: 8px;");
                builder.AddContent(44, _saveStatus);
                builder.CloseElement();
                builder.AddMarkupContent(45, " ");

                builder.OpenComponent<Tooltip>(46);
                builder.AddComponentParameter(47, "Title", L["Editor.Toolbar.ZoomOut"].Value);
                builder.AddAttribute(48, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenComponent<Button>(49);
                    b.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ZoomOut));
                    b.AddComponentParameter(51, "Icon", IconType.Outline.Minus);
                    b.AddComponentParameter(52, "Size", ButtonSize.Small);
                    b.CloseComponent();
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(53, " ");

                builder.OpenComponent<Button>(54);
                builder.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ZoomFit));
                builder.AddComponentParameter(56, "Size", ButtonSize.Small);
                builder.AddAttribute(57, "ChildContent",
                    (RenderFragment)(b => b.AddContent(58, L["Editor.Toolbar.ZoomFit"].Value)));
                builder.CloseComponent();
                builder.AddMarkupContent(59, " ");

                builder.OpenComponent<Tooltip>(60);
                builder.AddComponentParameter(61, "Title", L["Editor.Toolbar.ZoomIn"].Value);
                builder.AddAttribute(62, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenComponent<Button>(63);
                    b.AddComponentParameter(64, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ZoomIn));
                    b.AddComponentParameter(65, "Icon", IconType.Outline.Plus);
                    b.AddComponentParameter(66, "Size", ButtonSize.Small);
                    b.CloseComponent();
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(67, " ");

                builder.OpenComponent<Button>(68);
                builder.AddComponentParameter(69, "Danger", true);
                builder.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDelete));
                builder.AddComponentParameter(71, "Icon", IconType.Outline.Delete);
                builder.AddComponentParameter(72, "Size", ButtonSize.Small);
                builder.AddAttribute(73, "ChildContent",
                    (RenderFragment)(b => b.AddContent(74, L["Common.Delete"].Value)));
                builder.CloseComponent();
                builder.AddMarkupContent(75, " ");

                builder.OpenComponent<Button>(76);
                builder.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
                // The button is disabled while saving, but OnSave also checks _saving itself, so
                // other callers cannot start a second save.
                builder.AddComponentParameter(78, "Loading", _saving);
                builder.AddComponentParameter(79, "Disabled", _saving);
                builder.AddComponentParameter(80, "Icon", IconType.Outline.Save);
                builder.AddComponentParameter(81, "Size", ButtonSize.Small);
                builder.AddAttribute(82, "ChildContent", (RenderFragment)(b =>
                    b.AddContent(83, _saving ? L["Common.Saving"].Value : L["Editor.Toolbar.SaveDraft"].Value)));
                builder.CloseComponent();
                // The submit-for-review sheet below opens from here, for a draft.
                if (Tab.LifecycleState == "Draft")
                {
                    // The region opens its own sequence-number space, so the inner numbers 0 to 4
                    // do not clash with the outer sequence numbers.
                    builder.OpenRegion(136);
                    builder.OpenComponent<Button>(0);
                    builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSubmitForReview));
                    builder.AddComponentParameter(2, "Size", ButtonSize.Small);
                    builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(4, L["Editor.Submit.Title"].Value)));
                    builder.CloseComponent();
                    builder.CloseRegion();
                }
                builder.CloseElement();

                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "editor-body");
                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "editor-canvas");
                builder.OpenComponent<BpmnEditorHost>(88);
                // The host receives the XML as a parameter, so assigning _bpmnXml changes what is
                // passed on the next render.
                builder.AddComponentParameter(89, "BpmnXml", _bpmnXml);
                builder.AddComponentParameter(90, "Palette", true);
                builder.AddComponentParameter(91, "OnError", EventCallback.Factory.Create<string>(this, HandleError));
                builder.AddComponentParameter(92, "OnLoaded",
                    EventCallback.Factory.Create<BpmnEditorHost.LoadOutcome>(this, HandleLoaded));
                // Every change reported by the canvas goes to HandleModelChanged, which decides
                // whether it marks the tab dirty.
                builder.AddComponentParameter(93, "OnModelChanged", EventCallback.Factory.Create(this, HandleModelChanged));
                builder.AddComponentParameter(94, "OnSelectionChanged",
                    EventCallback.Factory.Create<BpmnEditorHost.SelectionChangedEventArgs>(this, HandleSelectionChanged));
                builder.AddComponentReferenceCapture(95, component => _editorHost = (BpmnEditorHost)component);
                builder.CloseComponent();
                // The error banner shares the canvas container, so it shows alongside the editor
                // rather than replacing it.
                if (!string.IsNullOrEmpty(_errorMessage))
                {
                    builder.OpenElement(96, "div");
                    builder.AddAttribute(97, "class", "editor-error-banner");
                    builder.OpenElement(98, "strong");
                    builder.AddContent(99, L["Editor.Error.Prefix"].Value);
                    builder.CloseElement();
                    builder.AddContent(100, " ");
                    builder.AddContent(101, _errorMessage);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenComponent<BpmnPropertiesPanel>(102);
                // On the first editor render this is still null, because the reference capture
                // fills _editorHost only after that render. A later render passes the captured
                // host.
                builder.AddComponentParameter(103, "Host", _editorHost);
                builder.AddComponentParameter(104, "SelectedIds", _selectedIds);
                builder.AddComponentParameter(105, "Collapsed", _panelCollapsed);
                // The panel reports its collapsed state back here, and the next render sends it
                // back down as the Collapsed parameter.
                builder.AddComponentParameter(106, "CollapsedChanged",
                    EventCallback.Factory.Create<bool>(this, OnPanelCollapsedChanged));
                builder.AddComponentReferenceCapture(107, component => _propertiesPanel = (BpmnPropertiesPanel)component);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenComponent<Modal>(108);
            builder.AddComponentParameter(109, "Title", L["Page.Repository.Modal.DeleteTitle"].Value);
            builder.AddComponentParameter(110, "Visible", _confirmDeleteOpen);
            builder.AddComponentParameter(111, "OnOk", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDelete));
            builder.AddComponentParameter(112, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDelete));
            builder.AddComponentParameter(113, "OkText",
                (OneOf<string, RenderFragment>)(_deleting ? L["Common.Deleting"].Value : L["Common.Delete"].Value));
            builder.AddComponentParameter(114, "ConfirmLoading", _deleting);
            builder.AddAttribute(115, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenElement(116, "p");
                // The name is HTML-encoded before being wrapped in strong tags and inserted into
                // the localized format as raw markup. Characters such as < and & therefore display
                // as text, for example a name "A<B" appears literally in bold.
                b.AddContent(117, (MarkupString)string.Format(L["Page.Repository.Modal.DeleteBody"].Value,
                    "<strong>" + WebUtility.HtmlEncode(_diagramName ?? "") + "</strong>"));
                b.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<Modal>(118);
            builder.AddComponentParameter(119, "Title", LifecycleModalTitle);
            // The modal is open exactly when a target state is pending. Clearing
            // _pendingLifecycleState closes it.
            builder.AddComponentParameter(120, "Visible", _pendingLifecycleState != null);
            builder.AddComponentParameter(121, "OnOk",
                EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmLifecycleTransition));
            builder.AddComponentParameter(122, "OnCancel",
                EventCallback.Factory.Create<MouseEventArgs>(this, CancelLifecycleTransition));
            builder.AddComponentParameter(123, "OkText",
                (OneOf<string, RenderFragment>)(_lifecycling ? L["Common.Working"].Value : LifecycleModalConfirmLabel));
            builder.AddComponentParameter(124, "ConfirmLoading", _lifecycling);
            builder.AddAttribute(125, "ChildContent", (RenderFragment)(b =>
            {
                // The body is emitted only when a state is pending, so a closed modal renders an
                // empty child.
                if (_pendingLifecycleState != null)
                {
                    b.OpenElement(126, "p");
                    b.AddContent(127, LifecycleModalBody);
                    b.CloseElement();
                }
            }));
            builder.CloseComponent();

            // The sheet is always in the tree. Only _submitSheetVisible shows it, and success is
            // reported through OnReviewSubmitted with an approval id.
            builder.OpenComponent<BpmnSubmitForReviewSheet>(128);
            builder.AddComponentParameter(129, "TenantId", _tenantId);
            builder.AddComponentParameter(130, "DiagramId", Tab.DiagramId);
            builder.AddComponentParameter(131, "RevisionNumber", Tab.RevisionNumber);
            builder.AddComponentParameter(132, "OwnerUserId", Guid.Empty);
            builder.AddComponentParameter(133, "OnSubmitted", EventCallback.Factory.Create<Guid>(this, OnReviewSubmitted));
            builder.AddComponentParameter(134, "Visible", _submitSheetVisible);
            builder.AddComponentParameter(135, "VisibleChanged",
                EventCallback.Factory.Create<bool>(this, new Action<bool>(value => _submitSheetVisible = value)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs a fixed chain: application state, then tenant, then diagram row, then tab metadata,
        /// then head XML. Each missing piece sets a message or flag and returns early. Any
        /// exception is logged and shown as the error banner. The finally block then clears
        /// _loading so the next render leaves the placeholder.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                if (ApplicationState == null)
                {
                    _errorMessage = L["Common.NoApplicationState"].Value;
                    return;
                }
                // Resolves and caches the tenant through the session. Guid.Empty is treated as
                // having no tenant.
                _tenantId = await BpmnSession.EnsureTenantLoadedAsync(ApplicationState);
                if (_tenantId == Guid.Empty)
                {
                    _errorMessage = L["Common.NoTenant"].Value;
                    return;
                }

                // The lookup is scoped by tenant, so a diagram id from another tenant comes back
                // null and is shown as not found.
                var diagram = await DbService.Database.BpmnDiagrams.GetAsync(Tab.DiagramId, _tenantId);
                if (diagram == null)
                {
                    _notFound = true;
                    return;
                }

                _diagramName = diagram.Name;
                _diagramNameOriginal = diagram.Name;
                // Copies the database name, current revision and lifecycle state into the tab so
                // the title bar and the Draft-only submit button reflect stored values.
                TabService.UpdateTabMetadata(Tab.TabId, diagram.Name, diagram.CurrentRevisionNumber, diagram.LifecycleState);

                // Reads the head revision's XML. Null or empty falls through to the seed below.
                _bpmnXml = await DbService.Database.BpmnDiagramRevisions
                                           .GetHeadXmlAsync(Tab.DiagramId);
                if (string.IsNullOrEmpty(_bpmnXml))
                {
                    // Diagram row exists but no revisions yet.
                    _bpmnXml = NewProcessSeed;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to load BPMN diagram {Id}", Tab.DiagramId);
                // The localized format receives the exception message, which then appears in the
                // banner.
                _errorMessage = string.Format(L["Page.Repository.Error.LoadFailed"].Value, ex.Message);
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// Exports the live canvas XML and appends it as a new revision. On success it updates the
        /// tab's revision, clears the dirty marker and logs an audit event. For example, if the
        /// head is revision 3 and the append returns 4, the tab shows v4, the status reads saved as
        /// 4 with the local time, and the audit payload is {"revision":4}. A return of 0 or less
        /// counts as a failure.
        /// </summary>
        private async Task OnSave()
        {
            // Early exit for overlapping calls. This return runs before the try, so it does not
            // reach the finally that clears _saving.
            if (_saving) return;
            _saving = true;
            _saveStatus = "";
            try
            {
                // Prefer the in-memory canvas XML; fall back to last loaded revision.
                string currentXml = _editorHost != null ? await _editorHost.ExportXmlAsync() : null;
                // If the host is not captured yet or exports nothing, the last loaded or saved XML
                // is saved again instead.
                if (string.IsNullOrEmpty(currentXml)) currentXml = _bpmnXml;
                if (string.IsNullOrEmpty(currentXml))
                {
                    _saveStatus = L["Editor.Status.NothingToSave"].Value;
                    return;
                }

                // Binds the user id to g and maps Guid.Empty to null, so an unknown user produces
                // a revision with no creator instead of an all-zero id.
                Guid? nullableUserId = await BpmnSession.GetCurrentUserIdAsync() is var g && g != Guid.Empty ? g : null;
                var newRev = await DbService.Database.BpmnDiagramRevisions
                                            .AppendNewRevisionAsync(
                                                Tab.DiagramId,
                                                _tenantId,
                                                currentXml,
                                                comment: null,
                                                createdByUserId: nullableUserId);
                if (newRev > 0)
                {
                    // Keeps the fallback XML in step with what was just persisted.
                    _bpmnXml = currentXml;
                    TabService.UpdateTabMetadata(Tab.TabId, revisionNumber: newRev);
                    TabService.MarkDirty(Tab.TabId, false);
                    _saveStatus = string.Format(L["Editor.Status.Saved"].Value, newRev, DateTime.Now.ToString("HH:mm:ss"));
                    // The audit event is written only after a successful append, with a JSON
                    // payload built by interpolation in which doubled braces produce literal
                    // braces.
                    await DbService.Database.BpmnAuditEvents.LogAsync(_tenantId,
                        Tab.DiagramId, "Saved", nullableUserId,
                        $"{{\"revision\":{newRev}}}");
                }
                else
                {
                    _saveStatus = L["Editor.Status.SaveFailed"].Value;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to save BPMN diagram {Id}", Tab.DiagramId);
                _saveStatus = string.Format(L["Editor.Status.SaveFailedDetail"].Value, ex.Message);
            }
            finally
            {
                _saving = false;
            }
        }

        /// <summary>
        /// Only opens the sheet, and only for a Draft tab. The sheet performs the submission, and
        /// the lifecycle change happens later in OnReviewSubmitted.
        /// </summary>
        private void OnSubmitForReview()
        {
            if (_submitting) return;
            if (Tab.LifecycleState != "Draft") return;
            _submitSheetVisible = true;
        }

        // Fires once the submit-for-review sheet reports success. Flip the
        // diagram's lifecycle to InReview so the editor reflects the new state.
        private async Task OnReviewSubmitted(Guid approvalId)
        {
            // Set before any await so a click on the submit button during the update is ignored.
            _submitting = true;
            _saveStatus = "";
            try
            {
                Guid userId = await BpmnSession.GetCurrentUserIdAsync();
                Guid? nullableUserId = userId == Guid.Empty ? null : userId;

                // Moves the diagram to InReview and stamps the submission time in UTC, while the
                // status line shows local time.
                bool updated = await DbService.Database.BpmnDiagrams
                    .UpdateMetadataAsync(
                        Tab.DiagramId, _tenantId,
                        name: null, description: null,
                        lifecycleState: "InReview",
                        modifiedByUserId: nullableUserId,
                        submittedForReviewAt: DateTime.UtcNow);
                if (updated)
                {
                    // The tab's state changes only after the database update succeeds. The
                    // Draft-only submit button then disappears on the next render.
                    TabService.UpdateTabMetadata(Tab.TabId, lifecycleState: "InReview");
                    _saveStatus = $"Submitted for review at {DateTime.Now:HH:mm:ss}";
                    await DbService.Database.BpmnAuditEvents
                        .LogAsync(_tenantId, Tab.DiagramId, "SubmittedForReview", nullableUserId,
                            $"{{\"revision\":{Tab.RevisionNumber},\"approvalId\":\"{approvalId}\"}}");
                }
                else
                {
                    _saveStatus = "Submit failed (state transition).";
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to flip lifecycle after submit for {Id}", Tab.DiagramId);
                _saveStatus = "Submit failed: " + ex.Message;
            }
            finally
            {
                _submitting = false;
            }
        }

        /// <summary>
        /// Switches to the input, then yields so a render can create the input element before
        /// FocusAsync runs. If the reference is not attached yet, the focus failure is swallowed
        /// and the user clicks in manually.
        /// </summary>
        private async Task BeginRename()
        {
            _editingName = true;
            _saveStatus = "";
            await Task.Yield();
            try { await _titleInputRef.FocusAsync(); } catch { /* element may not yet
                                                                   be attached */ }
        }

        private async Task OnTitleKeyDown(KeyboardEventArgs e)
        {
            // Enter commits and Escape restores the persisted name without saving. Every other key
            // only feeds the oninput binding.
            if (e.Key == "Enter")   await CommitRename();
            else if (e.Key == "Escape")
            {
                _diagramName = _diagramNameOriginal;
                _editingName = false;
            }
        }

        /// <summary>
        /// Validates and persists the edited name. Clearing _editingName first turns a second
        /// trigger into a no-op. Input is trimmed: "  Orders  " becomes "Orders", an all-blank
        /// entry reverts to the original, and a trimmed name equal to the original returns without
        /// a database call.
        /// </summary>
        private async Task CommitRename()
        {
            if (!_editingName) return;
            _editingName = false;

            string newName = (_diagramName ?? "").Trim();
            if (string.IsNullOrEmpty(newName)) { _diagramName = _diagramNameOriginal; return; }
            if (newName == _diagramNameOriginal) return;

            // The previous name is kept for the audit payload, because _diagramNameOriginal is
            // overwritten on success.
            string oldName = _diagramNameOriginal;
            // The trimmed name is shown at once, before the update completes. A false result or an
            // exception reverts it.
            _diagramName = newName;

            try
            {
                Guid userId = await BpmnSession.GetCurrentUserIdAsync();
                Guid? nullableUserId = userId == Guid.Empty ? null : userId;
                bool updated = await DbService.Database.BpmnDiagrams
                    .UpdateMetadataAsync(Tab.DiagramId, _tenantId, name: newName, description: null, lifecycleState: null, modifiedByUserId: nullableUserId);
                if (updated)
                {
                    _diagramNameOriginal = newName;
                    // The tab metadata changes only after the database accepts the new name.
                    TabService.UpdateTabMetadata(Tab.TabId, diagramName: newName);
                    _saveStatus = string.Format(L["Editor.Status.RenamedAt"].Value, DateTime.Now.ToString("HH:mm:ss"));
                    await DbService.Database.BpmnAuditEvents.LogAsync(_tenantId,
                        Tab.DiagramId, "Renamed", nullableUserId,
                        $"{{\"from\":\"{WebUtility.HtmlEncode(oldName ?? "")}\",\"to\":\"{WebUtility.HtmlEncode(newName)}\"}}");
                }
                else
                {
                    _diagramName = _diagramNameOriginal;
                    _saveStatus = L["Editor.Status.RenameFailed"].Value;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to rename BPMN diagram {Id}", Tab.DiagramId);
                _diagramName = _diagramNameOriginal;
                _saveStatus = string.Format(L["Editor.Status.RenameFailedDetail"].Value, ex.Message);
            }
        }

        /// <summary>
        /// Opens the confirmation modal only. Nothing is deleted until ConfirmDelete runs.
        /// </summary>
        private void OnDelete()
        {
            _confirmDeleteOpen = true;
        }

        private void CancelDelete()
        {
            _confirmDeleteOpen = false;
        }

        /// <summary>
        /// Opening the lifecycle modal only requires a non-null target state. The title, body and
        /// OK label are chosen from this value.
        /// </summary>
        private void OpenLifecycleDialog(string targetState)
        {
            _pendingLifecycleState = targetState;
        }

        private void CancelLifecycleTransition()
        {
            _pendingLifecycleState = null;
        }

        /// <summary>
        /// Maps the pending state to a title. Any other value, including null, gives an empty
        /// string. The body and confirm label below follow the same mapping.
        /// </summary>
        private string LifecycleModalTitle => _pendingLifecycleState switch
        {
            "Published"  => L["Editor.Lifecycle.PublishTitle"].Value,
            "Deprecated" => L["Editor.Lifecycle.DeprecateTitle"].Value,
            "Archived"   => L["Editor.Lifecycle.ArchiveTitle"].Value,
            _            => ""
        };

        private string LifecycleModalBody => _pendingLifecycleState switch
        {
            "Published"  => L["Editor.Lifecycle.PublishBody"].Value,
            "Deprecated" => L["Editor.Lifecycle.DeprecateBody"].Value,
            "Archived"   => L["Editor.Lifecycle.ArchiveBody"].Value,
            _            => ""
        };

        private string LifecycleModalConfirmLabel => _pendingLifecycleState switch
        {
            "Published"  => L["Editor.Toolbar.Publish"].Value,
            "Deprecated" => L["Editor.Toolbar.Deprecate"].Value,
            "Archived"   => L["Editor.Toolbar.Archive"].Value,
            _            => ""
        };

        /// <summary>
        /// Applies the pending lifecycle state to the diagram. The target is copied first because
        /// the finally block clears _pendingLifecycleState, which also closes the modal whether the
        /// update succeeds, returns false or throws. For example, a pending "Published" update that
        /// succeeds sets the tab state, shows the "State -&gt; Published" status and logs a
        /// Published audit event.
        /// </summary>
        private async Task ConfirmLifecycleTransition()
        {
            if (_pendingLifecycleState == null || _lifecycling) return;
            string targetState = _pendingLifecycleState;
            _lifecycling = true;
            _saveStatus = "";
            try
            {
                var userId = await BpmnSession.GetCurrentUserIdAsync();
                Guid? nullableUserId = userId == Guid.Empty ? null : userId;
                bool updated = await DbService.Database.BpmnDiagrams
                    .UpdateMetadataAsync(
                        Tab.DiagramId, _tenantId,
                        name: null, description: null,
                        lifecycleState: targetState,
                        modifiedByUserId: nullableUserId);
                if (updated)
                {
                    TabService.UpdateTabMetadata(Tab.TabId, lifecycleState: targetState);
                    _saveStatus = $"State -> {targetState} at {DateTime.Now:HH:mm:ss}";
                    // Only Published, Deprecated and Archived produce an audit event. Any other
                    // target is still written to the database and the tab, but it is not logged.
                    var audit = targetState switch
                    {
                        "Published"  => "Published",
                        "Deprecated" => "Deprecated",
                        "Archived"   => "Archived",
                        _            => null
                    };
                    if (audit != null)
                    {
                        await DbService.Database.BpmnAuditEvents.LogAsync(_tenantId,
                            Tab.DiagramId, audit, nullableUserId,
                            $"{{\"revision\":{Tab.RevisionNumber}}}");
                    }
                }
                else
                {
                    _saveStatus = "State transition failed.";
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to transition lifecycle to {State} for {Id}", targetState, Tab.DiagramId);
                _saveStatus = "State transition failed: " + ex.Message;
            }
            finally
            {
                _lifecycling = false;
                _pendingLifecycleState = null;
            }
        }

        /// <summary>
        /// Deletes the diagram after confirmation. The id and name are captured before the delete
        /// so the audit event can still name the removed row. On success the audit entry is written
        /// and the tab closed, and the early return skips the failure status while the finally
        /// still clears _deleting.
        /// </summary>
        private async Task ConfirmDelete()
        {
            if (_deleting) return;
            _deleting = true;
            try
            {
                Guid deletedId = Tab.DiagramId;
                string deletedName = _diagramName ?? "";
                Guid userId = await BpmnSession.GetCurrentUserIdAsync();
                Guid? nullableUserId = userId == Guid.Empty ? null : userId;
                bool ok = await DbService.Database.BpmnDiagrams.DeleteAsync(deletedId, _tenantId);
                if (ok)
                {
                    await DbService.Database.BpmnAuditEvents.LogAsync(_tenantId,
                        deletedId, "Deleted", nullableUserId,
                        "{\"name\":\"" + WebUtility.HtmlEncode(deletedName) + "\"}");
                    // The tab is closed after the audit call, so if that call throws, the tab
                    // stays open and the catch reports a delete failure even though the row was
                    // removed.
                    TabService.CloseTab(Tab.TabId);
                    _confirmDeleteOpen = false;
                    return;
                }
                _saveStatus = L["Editor.Status.DeleteFailed"].Value;
                _confirmDeleteOpen = false;
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to delete BPMN diagram {Id}", Tab.DiagramId);
                _saveStatus = string.Format(L["Page.Repository.Error.DeleteFailedDetail"].Value, ex.Message);
                _confirmDeleteOpen = false;
            }
            finally
            {
                _deleting = false;
            }
        }

        /// <summary>
        /// Each zoom handler delegates to the host and does nothing until the host reference is
        /// captured.
        /// </summary>
        private async Task ZoomIn()
        {
            if (_editorHost != null) await _editorHost.ZoomInAsync();
        }
        private async Task ZoomOut()
        {
            if (_editorHost != null) await _editorHost.ZoomOutAsync();
        }
        private async Task ZoomFit()
        {
            if (_editorHost != null) await _editorHost.ZoomToFitAsync();
        }

        /// <summary>
        /// Host errors replace any earlier message and are shown in the banner after an explicit
        /// re-render.
        /// </summary>
        private void HandleError(string message)
        {
            _errorMessage = message;
            StateHasChanged();
        }

        /// <summary>
        /// A finished import clears the banner and re-arms the suppression of the next model-change
        /// event.
        /// </summary>
        private void HandleLoaded(BpmnEditorHost.LoadOutcome outcome)
        {
            _errorMessage = null;
            _suppressFirstChange = true;   // first commandStack flip after import is noise
            StateHasChanged();
        }

        /// <summary>
        /// Swallows the first change after each import. Every later change marks the tab dirty and
        /// asks the properties panel to refresh without awaiting it.
        /// </summary>
        private void HandleModelChanged()
        {
            if (_suppressFirstChange)
            {
                _suppressFirstChange = false;
                return;
            }
            TabService.MarkDirty(Tab.TabId, true);
            // Refresh the properties panel so name/documentation reflect any
            // edits made directly on the canvas (e.g. double-click rename).
            _propertiesPanel?.RefreshAsync();
        }

        /// <summary>
        /// A null current selection is normalized to an empty array before the panel receives it.
        /// </summary>
        private void HandleSelectionChanged(BpmnEditorHost.SelectionChangedEventArgs e)
        {
            _selectedIds = e.Current ?? Array.Empty<string>();
            StateHasChanged();
        }

        /// <summary>
        /// Stores the panel's collapsed state so the next render passes it back as the Collapsed
        /// parameter.
        /// </summary>
        private void OnPanelCollapsedChanged(bool collapsed)
        {
            _panelCollapsed = collapsed;
        }

        // Seed BPMN for diagrams that have no head revision.
        private const string NewProcessSeed = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<bpmn:definitions xmlns:bpmn=""http://www.omg.org/spec/BPMN/20100524/MODEL""
                  xmlns:bpmndi=""http://www.omg.org/spec/BPMN/20100524/DI""
                  xmlns:dc=""http://www.omg.org/spec/DD/20100524/DC""
                  xmlns:di=""http://www.omg.org/spec/DD/20100524/DI""
                  id=""Definitions_1""
                  targetNamespace=""http://bpmn.io/schema/bpmn"">
  <bpmn:process id=""Process_1"" isExecutable=""false"">
    <bpmn:startEvent id=""StartEvent_1"" />
  </bpmn:process>
  <bpmndi:BPMNDiagram id=""BPMNDiagram_1"">
    <bpmndi:BPMNPlane id=""BPMNPlane_1"" bpmnElement=""Process_1"">
      <bpmndi:BPMNShape id=""StartEvent_1_di"" bpmnElement=""StartEvent_1"">
        <dc:Bounds x=""150"" y=""150"" width=""36"" height=""36"" />
      </bpmndi:BPMNShape>
    </bpmndi:BPMNPlane>
  </bpmndi:BPMNDiagram>
</bpmn:definitions>";
    }
}
