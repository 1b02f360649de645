/*
 * A right-hand drawer gathers a responsible user, optional examiners and observers, a note and a
 * due date, then creates an approval for one diagram revision through the approval repository.
 * When the drawer becomes visible, OnParametersSetAsync loads the tenant user roster once,
 * refreshes the current user id and fills in a default due date. BuildRenderTree binds every form
 * control straight to private fields, and CanSubmit reads those fields on each render to enable or
 * disable the submit button. HandleSubmit and HandleClose share the _submitting flag, which blocks
 * closing and double submits while the create call is in flight. After a successful create, the
 * parent is notified, the form is reset and the drawer closes through the VisibleChanged two-way
 * binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using OneOf;
using valdetor.BpmnStudio.Resources;
using valdetor.BpmnStudio.Services;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;

namespace valdetor.BpmnStudio.Components.Editor
{
    /// <summary>
    /// Drawer that collects the role-based approval fields presented on the
    /// "Submit for Review" flow:
    ///
    ///   Responsible (required, single user)
    ///   Examiners   (optional, many)
    ///   Observers   (optional, many)
    ///   Note        (required, at least 10 and at most 2000 chars)
    ///   Due date    (optional; defaults to today + 7 days)
    ///
    /// The user picker is populated by calling
    /// <see cref="BpmnApprovalRepository.ListTenantUsersAsync"/>.
    ///
    /// On Submit we delegate to <see cref="BpmnApprovalRepository.SubmitWithRolesAsync"/>
    /// which creates the approval with its role assignments.
    /// </summary>
    public class BpmnSubmitForReviewSheet : ComponentBase
    {
        /// <summary>
        /// One tenant user in the responsible / examiner / observer pickers. Mirrors
        /// the <c>BpmnTenantUser</c> entity but stays inside the view-model so the UI
        /// doesn't hold a direct reference to the database model class.
        /// </summary>
        public class BpmnTenantUserVm
        {
            public Guid UserId { get; set; }

            public string DisplayName { get; set; } = "";

            public string Email { get; set; } = "";

            /// <summary>
            /// With an empty Email the label is just the display name; otherwise the email is
            /// appended in parentheses, so the pickers can tell apart users who share a display
            /// name.
            /// </summary>
            public string DisplayLabel => string.IsNullOrEmpty(Email)
                ? DisplayName
                : DisplayName + " (" + Email + ")";
        }

        /// <summary>
        /// Records roster load failures and submit failures; neither failure is rethrown to the UI.
        /// </summary>
        [Inject] private ILogger<BpmnSubmitForReviewSheet> Log { get; set; }

        /// <summary>
        /// Supplies the current user id, both for the self-approval warning and as the submitter at
        /// create time.
        /// </summary>
        [Inject] private BpmnSessionService BpmnSession { get; set; }

        [Inject] private valdetor.DatabaseRepository.ValdetorDbService DbService { get; set; }

        /// <summary>
        /// Localized UI text.
        /// </summary>
        [Inject] private IStringLocalizer<BpmnStudioResources> L { get; set; }

        /// <summary>
        /// Bound two-way by the parent; HandleClose sets it to false locally and reports the change
        /// through VisibleChanged.
        /// </summary>
        [Parameter] public bool Visible { get; set; }
        [Parameter] public EventCallback<bool> VisibleChanged { get; set; }

        /// <summary>
        /// Passed as-is to the roster query; any change after the first successful load does not
        /// reload the roster.
        /// </summary>
        [Parameter, EditorRequired] public Guid TenantId { get; set; }
        [Parameter, EditorRequired] public Guid DiagramId { get; set; }
        [Parameter, EditorRequired] public int RevisionNumber { get; set; }

        /// <summary>
        /// User id of the diagram owner. The responsible picker uses
        /// <see cref="_currentUserId"/> for the self-assignment warning; this
        /// parameter is currently unused.
        /// </summary>
        [Parameter] public Guid OwnerUserId { get; set; }

        /// <summary>
        /// Invoked after a successful submit with the newly-created approval's id.
        /// </summary>
        [Parameter] public EventCallback<Guid> OnSubmitted { get; set; }

        /// <summary>
        /// Full tenant roster, filled once by LoadUsersAsync; an empty list is also the signal to
        /// try loading again.
        /// </summary>
        private List<BpmnTenantUserVm> _users = new List<BpmnTenantUserVm>();
        /// <summary>
        /// True only while LoadUsersAsync is running; it drives the spinner on the responsible
        /// picker.
        /// </summary>
        private bool _loadingUsers = false;
        /// <summary>
        /// Set during HandleSubmit; it disables Cancel, hides the drawer close control and makes
        /// CanSubmit and HandleClose refuse to act.
        /// </summary>
        private bool _submitting = false;

        // Form state.
        private Guid _currentUserId = Guid.Empty;
        /// <summary>
        /// Guid.Empty means no responsible has been chosen yet, and CanSubmit rejects the form in
        /// that state.
        /// </summary>
        private Guid _responsibleId = Guid.Empty;
        /// <summary>
        /// Replaced wholesale by the picker's ValuesChanged callback; Array.Empty is the start
        /// value, so no selection is an empty sequence rather than null.
        /// </summary>
        private IEnumerable<Guid> _examinerIds = Array.Empty<Guid>();
        private IEnumerable<Guid> _observerIds = Array.Empty<Guid>();
        private string _note = "";
        /// <summary>
        /// Null until the drawer first opens; OnParametersSetAsync and ResetForm fill in the
        /// default.
        /// </summary>
        private DateTime? _dueAt;

        /// <summary>
        /// Examiner candidates: tenant roster minus the picked Responsible (can't be
        /// both at once) and minus any user already listed as an observer.
        /// </summary>
        private IEnumerable<BpmnTenantUserVm> _examinerCandidates =>
            _users.Where(u => u.UserId != _responsibleId && !_observerIds.Contains(u.UserId));

        /// <summary>
        /// Observer candidates: tenant roster minus the picked Responsible and minus
        /// any user already listed as an examiner.
        /// </summary>
        private IEnumerable<BpmnTenantUserVm> _observerCandidates =>
            _users.Where(u => u.UserId != _responsibleId && !_examinerIds.Contains(u.UserId));

        /// <summary>
        /// Builds the whole drawer by hand with RenderTreeBuilder; Blazor's diffing relies on each
        /// sequence number staying fixed at its position, so a new element should get a fresh
        /// number, not a renumbering of the others.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The string converts implicitly into the OneOf union that the Drawer Title parameter
            // takes.
            OneOf<RenderFragment, string> title = L["Editor.Submit.Title"].Value;
            // Shared by the examiner and observer pickers to cap how many selected tags are shown
            // inline.
            OneOf<int, global::AntDesign.Select.ResponsiveTag> maxTagCount = 5;

            builder.OpenComponent<Drawer>(0);
            builder.AddAttribute(1, "Visible", Visible);
            builder.AddAttribute(2, "Title", title);
            builder.AddAttribute(3, "Width", "480");
            builder.AddAttribute(4, "Placement", DrawerPlacement.Right);
            // The drawer's own close action goes through HandleClose, so it obeys the same guard
            // against closing mid-submit.
            builder.AddAttribute(5, "OnClose", EventCallback.Factory.Create(this, HandleClose));
            builder.AddAttribute(6, "Closable", !_submitting);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(drawerContent =>
            {
                drawerContent.OpenComponent<Form<BpmnSubmitForReviewSheet>>(8);
                drawerContent.AddAttribute(9, "Layout", FormLayout.Vertical);
                // The form's model is this component itself; the pickers bind to its private
                // fields through Value/ValueChanged/ValueExpression rather than to a separate
                // model object.
                drawerContent.AddAttribute(10, "Model", this);
                drawerContent.AddAttribute(11, "ChildContent", (RenderFragment<BpmnSubmitForReviewSheet>)(context => formContent =>
                {
                    // Responsible
                    formContent.OpenComponent<FormItem>(12);
                    formContent.AddAttribute(13, "Required", true);
                    formContent.AddAttribute(14, "Label", L["Editor.Submit.Responsible"].Value);
                    formContent.AddAttribute(15, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<Select<Guid, BpmnTenantUserVm>>(16);
                        // The responsible picker is offered the full roster; only the examiner and
                        // observer lists are filtered.
                        item.AddAttribute(17, "DataSource", (IEnumerable<BpmnTenantUserVm>)_users);
                        item.AddAttribute(18, "LabelName", "DisplayLabel");
                        item.AddAttribute(19, "ValueName", "UserId");
                        item.AddAttribute(20, "Placeholder", L["Editor.Submit.SelectUser"].Value);
                        item.AddAttribute(21, "EnableSearch", true);
                        item.AddAttribute(22, "Loading", _loadingUsers);
                        item.AddAttribute(23, "Style", "width: 100%;");
                        item.AddAttribute(24, "Value", _responsibleId);
                        // Writing the field triggers a re-render, which re-evaluates the candidate
                        // filters, the self-approval warning and the submit button state.
                        item.AddAttribute(25, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => { _responsibleId = value; }));
                        // ValueExpression tells the form which field this input stands for, which
                        // the form needs to track that field.
                        item.AddAttribute(26, "ValueExpression", (Expression<Func<Guid>>)(() => _responsibleId));
                        item.CloseComponent();

                        item.OpenElement(28, "div");
                        item.AddAttribute(29, "class", "bpmn-form-hint");
                        item.AddContent(30, L["Editor.Submit.ResponsibleHint"].Value);
                        item.CloseElement();

                        // The Guid.Empty check keeps the warning hidden when nothing is picked,
                        // even if the session also returned an empty current user id.
                        if (_responsibleId != Guid.Empty && _responsibleId == _currentUserId)
                        {
                            item.OpenComponent<Alert>(31);
                            item.AddAttribute(32, "Type", (AlertType?)AlertType.Warning);
                            item.AddAttribute(33, "Message", L["Editor.Submit.SelfApprovalWarning"].Value);
                            item.AddAttribute(34, "ShowIcon", (bool?)true);
                            item.AddAttribute(35, "Style", "margin-top: 8px;");
                            item.CloseComponent();
                        }
                    }));
                    formContent.CloseComponent();

                    // Examiners
                    formContent.OpenComponent<FormItem>(37);
                    formContent.AddAttribute(38, "Label", L["Editor.Submit.Examiners"].Value);
                    formContent.AddAttribute(39, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<Select<Guid, BpmnTenantUserVm>>(40);
                        // Recomputed on every render, so choosing a responsible or an observer
                        // removes that user from the options offered here on the next render.
                        item.AddAttribute(41, "DataSource", _examinerCandidates);
                        item.AddAttribute(42, "Mode", SelectMode.Multiple);
                        item.AddAttribute(43, "LabelName", "DisplayLabel");
                        item.AddAttribute(44, "ValueName", "UserId");
                        item.AddAttribute(45, "Placeholder", L["Editor.Submit.SelectUsers"].Value);
                        item.AddAttribute(46, "EnableSearch", true);
                        item.AddAttribute(47, "MaxTagCount", maxTagCount);
                        item.AddAttribute(48, "Style", "width: 100%;");
                        item.AddAttribute(49, "Values", _examinerIds);
                        // The picker passes back its complete selection, not a delta, so the field
                        // is simply replaced.
                        item.AddAttribute(50, "ValuesChanged", EventCallback.Factory.Create<IEnumerable<Guid>>(this, values => { _examinerIds = values; }));
                        item.AddAttribute(51, "ValuesExpression", (Expression<Func<IEnumerable<Guid>>>)(() => _examinerIds));
                        item.CloseComponent();

                        item.OpenElement(53, "div");
                        item.AddAttribute(54, "class", "bpmn-form-hint");
                        item.AddContent(55, L["Editor.Submit.ExaminersHint"].Value);
                        item.CloseElement();
                    }));
                    formContent.CloseComponent();

                    // Observers
                    formContent.OpenComponent<FormItem>(57);
                    formContent.AddAttribute(58, "Label", L["Editor.Submit.Observers"].Value);
                    formContent.AddAttribute(59, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<Select<Guid, BpmnTenantUserVm>>(60);
                        // Mirrors the examiner filter: it excludes the responsible and anyone
                        // already chosen as an examiner, so one user is never offered in both
                        // lists.
                        item.AddAttribute(61, "DataSource", _observerCandidates);
                        item.AddAttribute(62, "Mode", SelectMode.Multiple);
                        item.AddAttribute(63, "LabelName", "DisplayLabel");
                        item.AddAttribute(64, "ValueName", "UserId");
                        item.AddAttribute(65, "Placeholder", L["Editor.Submit.SelectUsers"].Value);
                        item.AddAttribute(66, "EnableSearch", true);
                        item.AddAttribute(67, "MaxTagCount", maxTagCount);
                        item.AddAttribute(68, "Style", "width: 100%;");
                        item.AddAttribute(69, "Values", _observerIds);
                        item.AddAttribute(70, "ValuesChanged", EventCallback.Factory.Create<IEnumerable<Guid>>(this, values => { _observerIds = values; }));
                        item.AddAttribute(71, "ValuesExpression", (Expression<Func<IEnumerable<Guid>>>)(() => _observerIds));
                        item.CloseComponent();

                        item.OpenElement(73, "div");
                        item.AddAttribute(74, "class", "bpmn-form-hint");
                        item.AddContent(75, L["Editor.Submit.ObserversHint"].Value);
                        item.CloseElement();
                    }));
                    formContent.CloseComponent();

                    // Note
                    formContent.OpenComponent<FormItem>(77);
                    formContent.AddAttribute(78, "Required", true);
                    formContent.AddAttribute(79, "Label", L["Editor.Submit.Note"].Value);
                    formContent.AddAttribute(80, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<TextArea>(81);
                        item.AddAttribute(82, "Placeholder", L["Editor.Submit.NotePlaceholder"].Value);
                        // The text area caps input at 2000 characters; the 10-character minimum is
                        // enforced only by CanSubmit.
                        item.AddAttribute(83, "MaxLength", 2000);
                        item.AddAttribute(84, "Rows", 4u);
                        item.AddAttribute(85, "Value", _note);
                        item.AddAttribute(86, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _note = value; }));
                        item.AddAttribute(87, "ValueExpression", (Expression<Func<string>>)(() => _note));
                        item.CloseComponent();

                        item.OpenElement(89, "div");
                        item.AddAttribute(90, "class", "bpmn-form-hint");
                        item.AddContent(91, L["Editor.Submit.NoteHint"].Value);
                        item.CloseElement();
                    }));
                    formContent.CloseComponent();

                    // Due date
                    formContent.OpenComponent<FormItem>(93);
                    formContent.AddAttribute(94, "Label", L["Editor.Submit.DueDate"].Value);
                    formContent.AddAttribute(95, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<DatePicker<DateTime?>>(96);
                        item.AddAttribute(97, "Style", "width: 100%;");
                        item.AddAttribute(98, "Value", _dueAt);
                        item.AddAttribute(99, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => { _dueAt = value; }));
                        // The due date may be cleared to null, and it is passed to the create call
                        // as-is.
                        item.AddAttribute(100, "ValueExpression", (Expression<Func<DateTime?>>)(() => _dueAt));
                        item.CloseComponent();

                        item.OpenElement(102, "div");
                        item.AddAttribute(103, "class", "bpmn-form-hint");
                        item.AddContent(104, L["Editor.Submit.DueDateHint"].Value);
                        item.CloseElement();
                    }));
                    formContent.CloseComponent();

                    // Buttons
                    formContent.OpenElement(106, "div");
                    formContent.AddAttribute(107, "style", "display: flex; justify-content: flex-end; gap: 8px; margin-top: 16px;");

                    formContent.OpenComponent<Button>(108);
                    // Cancel shares HandleClose with the drawer's close action and is disabled
                    // during a submit as well.
                    formContent.AddAttribute(109, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClose));
                    formContent.AddAttribute(110, "Disabled", _submitting);
                    formContent.AddAttribute(111, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddContent(112, L["Common.Cancel"].Value);
                    }));
                    formContent.CloseComponent();

                    formContent.OpenComponent<Button>(114);
                    formContent.AddAttribute(115, "Type", (ButtonType?)ButtonType.Primary);
                    formContent.AddAttribute(116, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmit));
                    formContent.AddAttribute(117, "Loading", _submitting);
                    // CanSubmit is re-read on every render, so the button enables as soon as the
                    // responsible and note become valid.
                    formContent.AddAttribute(118, "Disabled", !CanSubmit());
                    formContent.AddAttribute(119, "ChildContent", (RenderFragment)(button =>
                    {
                        // The label switches to the submitting text while the create call is
                        // running.
                        button.AddContent(120, _submitting
                            ? L["Common.Submitting"].Value
                            : L["Editor.Submit.SubmitButton"].Value);
                    }));
                    formContent.CloseComponent();

                    formContent.CloseElement();
                }));
                drawerContent.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs on every parameter update, not just on opening, so the work below is gated on
        /// Visible and on state that has not been filled yet.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // The roster loads only while the drawer is visible and the list is empty; after a
            // failed load the list stays empty, so the next visible parameter update tries again.
            if (Visible && _users.Count == 0)
            {
                await LoadUsersAsync();
            }

            if (Visible)
            {
                // Refreshed on each visible parameter update so the self-approval warning matches
                // the signed-in user.
                _currentUserId = await BpmnSession.GetCurrentUserIdAsync();

                // Default the DatePicker to today + 7 days the first time we open.
                // ResetForm re-arms this default after a successful submit.
                if (!_dueAt.HasValue)
                {
                    // Example: if the drawer first opens on day D, the picker shows D + 7; a date
                    // the user has already chosen is never overwritten here.
                    _dueAt = DateTime.Today.AddDays(7);
                }
            }
        }

        /// <summary>
        /// Loads the tenant user roster the first time the drawer opens. Cached on
        /// the component instance so repeat opens reuse the list.
        /// </summary>
        private async Task LoadUsersAsync()
        {
            _loadingUsers = true;
            try
            {
                // Queries by the TenantId parameter; each row is copied into the view model, so
                // the pickers never hold the database entity.
                var rows = await DbService.Database.BpmnApprovals.ListTenantUsersAsync(TenantId);
                _users = rows
                    .Select(u => new BpmnTenantUserVm
                    {
                        UserId = u.UserId,
                        DisplayName = u.DisplayName,
                        Email = u.Email
                    })
                    .ToList();
            }
            catch (Exception ex)
            {
                // The failure is swallowed so rendering continues with empty pickers instead of
                // breaking the drawer.
                Log.LogError(ex, "Failed to load tenant users for Submit side-sheet");
                _users = new List<BpmnTenantUserVm>();
            }
            finally
            {
                // Cleared in finally so the spinner stops whether the query succeeds or throws.
                _loadingUsers = false;
            }
        }

        /// <summary>
        /// Gates both the button state and HandleSubmit; every check must pass.
        /// </summary>
        private bool CanSubmit()
        {
            if (_responsibleId == Guid.Empty) return false;
            // The null/whitespace check comes first, so Trim below is never called on a null note.
            if (string.IsNullOrWhiteSpace(_note)) return false;
            // Length is measured after trimming: a note of 12 characters with 4 spaces around 8
            // letters counts as 8 and fails, while 10 letters pass.
            if (_note.Trim().Length < 10) return false;
            if (_submitting) return false;
            return true;
        }

        /// <summary>
        /// Flow: validate, mark busy, re-read the submitter, create the approval, notify the
        /// parent, reset the form, then close the drawer.
        /// </summary>
        private async Task HandleSubmit()
        {
            // Guards against a click that arrives after the state changed but before the button
            // re-rendered disabled.
            if (!CanSubmit()) return;
            _submitting = true;
            try
            {
                // Re-resolve the current user immediately before the create call rather
                // than relying on the value cached when the drawer opened.
                var currentUserId = await BpmnSession.GetCurrentUserIdAsync();
                // A Guid.Empty session id is sent as a null submitter rather than as an all-zero
                // id.
                var ownerUserId = currentUserId == Guid.Empty ? (Guid?)null : currentUserId;

                // Empty picker selections are sent as empty lists, and the note is sent trimmed,
                // the same way CanSubmit measured it.
                var approval = await DbService.Database.BpmnApprovals.SubmitWithRolesAsync(
                    bpmnDiagramId: DiagramId,
                    revisionNumber: RevisionNumber,
                    submittedByUserId: ownerUserId,
                    responsibleUserId: _responsibleId,
                    examinerUserIds: _examinerIds?.ToList() ?? new List<Guid>(),
                    observerUserIds: _observerIds?.ToList() ?? new List<Guid>(),
                    note: _note.Trim(),
                    dueAt: _dueAt);

                // A null result counts as a failure: it is logged and the drawer stays open with
                // its inputs intact for a retry.
                if (approval == null)
                {
                    Log.LogError("SubmitWithRolesAsync returned null for diagram {Id}", DiagramId);
                    _submitting = false;
                    return;
                }

                // The parent is told the new approval id before the reset and close, while the
                // drawer is still open.
                await OnSubmitted.InvokeAsync(approval.BpmnApprovalId);

                // Reset drawer state for the next open — otherwise reopening after a
                // submit shows the stale selection.
                ResetForm();

                // Must be cleared before HandleClose, which returns early while _submitting is
                // true and would otherwise leave the drawer open.
                _submitting = false;
                await HandleClose();
            }
            catch (Exception ex)
            {
                // The exception is logged but not rethrown, and the form keeps the user's inputs.
                Log.LogError(ex, "Submit-for-review failed for diagram {Id}", DiagramId);
                // Leave the drawer open so the user can retry.
            }
            finally
            {
                // Runs on every exit path, including the null-result return and exceptions, so the
                // buttons never stay locked.
                _submitting = false;
            }
        }

        /// <summary>
        /// Does nothing during a submit; otherwise it hides the drawer locally and, when the parent
        /// bound VisibleChanged, reports false so the parent's own flag agrees.
        /// </summary>
        private async Task HandleClose()
        {
            if (_submitting) return;
            Visible = false;
            if (VisibleChanged.HasDelegate)
            {
                await VisibleChanged.InvokeAsync(false);
            }
        }

        /// <summary>
        /// Clears only the form inputs; the cached roster and current user id are kept, so
        /// reopening needs no reload.
        /// </summary>
        private void ResetForm()
        {
            _responsibleId = Guid.Empty;
            _examinerIds = Array.Empty<Guid>();
            _observerIds = Array.Empty<Guid>();
            _note = "";
            // Sets the default date directly instead of null, so the next open shows the default
            // even without the OnParametersSetAsync fallback.
            _dueAt = DateTime.Today.AddDays(7);
        }
    }
}
