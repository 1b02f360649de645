/*
 * Renders the header bar for the investigation that is currently open: its name, a badge when it
 * is the base-knowledge investigation of its dataset, a filter count, a data action, a
 * policy-gated actions menu, and three dialogs that render only while their visibility flags are
 * set. CurrentInvestigation is not a component parameter. It is set by handlers for two
 * session-bus events, which are subscribed in OnInitialized and released in Dispose, and each
 * handler recomputes IsBaseKnowledge before it requests a re-render. Clicks either flip a
 * visibility flag or publish a bus event, and the dialogs' callbacks, bound to this component,
 * clear the flags again.
 */
using valdetor.Engine.Blocks;
using valdetor.Shared.Events;
using valdetor.Roles;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.Shared.Pages.Investigations;
using valdetor.Studio.Shared.Pages.Notebook.Components;
using valdetor.Studio.Shared.Resources;
using valdetor.Shared.Services.Copy;
using valdetor.Services.Thumbnails;
using valdetor.DatabaseRepository;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Components.Investigation
{
    /// <summary>
    /// The UI is built by hand in BuildRenderTree and its helper methods rather than from markup.
    /// IDisposable is implemented so that the bus subscriptions made at initialization are released
    /// when the component goes away.
    /// </summary>
    public class InvestigationInformationBar : ComponentBase, IDisposable
    {
        /// <summary>
        /// These markup constants are passed to AddMarkupContent, so they enter the page as raw
        /// HTML rather than encoded text. The first two lead the header actions, MenuToggleMarkup
        /// is the dropdown toggle, and the edit, copy and info icons lead the three menu items.
        /// </summary>
        private const string FilterIconMarkup =
            "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path fill-rule=\"evenodd\" d=\"M2.628 1.601C5.028 1.206 7.49 1 10 1s4.973.206 7.372.601a.75.75 0 01.628.74v2.288a2.25 2.25 0 01-.659 1.59l-4.682 4.683a2.25 2.25 0 00-.659 1.59v3.037c0 .684-.31 1.33-.844 1.757l-1.937 1.55A.75.75 0 018 18.25v-5.757a2.25 2.25 0 00-.659-1.591L2.659 6.22A2.25 2.25 0 012 4.629V2.34a.75.75 0 01.628-.74z\" clip-rule=\"evenodd\"></path></svg>";

        private const string DataIconMarkup =
            "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path fill-rule=\"evenodd\" d=\"M.99 5.24A2.25 2.25 0 013.25 3h13.5A2.25 2.25 0 0119 5.25l.01 9.5A2.25 2.25 0 0116.76 17H3.26A2.267 2.267 0 011 14.74l-.01-9.5zm8.26 9.52v-.625a.75.75 0 00-.75-.75H3.25a.75.75 0 00-.75.75v.615c0 .414.336.75.75.75h5.373a.75.75 0 00.627-.74zm1.5 0a.75.75 0 00.627.74h5.373a.75.75 0 00.75-.75v-.615a.75.75 0 00-.75-.75H11.5a.75.75 0 00-.75.75v.625zm6.75-3.63v-.625a.75.75 0 00-.75-.75H11.5a.75.75 0 00-.75.75v.625c0 .414.336.75.75.75h5.25a.75.75 0 00.75-.75zm-8.25 0v-.625a.75.75 0 00-.75-.75H3.25a.75.75 0 00-.75.75v.625c0 .414.336.75.75.75H8.5a.75.75 0 00.75-.75zM17.5 7.5v-.625a.75.75 0 00-.75-.75H11.5a.75.75 0 00-.75.75V7.5c0 .414.336.75.75.75h5.25a.75.75 0 00.75-.75zm-8.25 0v-.625a.75.75 0 00-.75-.75H3.25a.75.75 0 00-.75.75V7.5c0 .414.336.75.75.75H8.5a.75.75 0 00.75-.75z\" clip-rule=\"evenodd\"></path></svg>";

        private const string MenuToggleMarkup =
            "<div class=\"tw-cursor-pointer\"><svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"2\" stroke=\"currentColor\" class=\"tw-w-7 tw-h-7\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M12 6.75a.75.75 0 110-1.5.75.75 0 010 1.5zM12 12.75a.75.75 0 110-1.5.75.75 0 010 1.5zM12 18.75a.75.75 0 110-1.5.75.75 0 010 1.5z\"></path></svg></div>";

        private const string EditIconMarkup =
            "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z\"></path></svg>";

        private const string CopyIconMarkup =
            "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M10 19h10v1h-10v-1zm14-13v18h-18v-6h-6v-18h18v6h6zm-18 0h10v-4h-14v14h4v-10zm16 2h-1.93c-.669 0-1.293.334-1.664.891l-1.406 2.109h-3.930l-1.406-2.109c-.371-.557-.995-.891-1.664-.891h-2v14h14v-14zm-12 6h10v-1h-10v1zm0 3h10v-1h-10v1z\"></path></svg>";

        private const string InfoIconMarkup =
            "<i class=\"fas fa-info-circle tw-w-4 tw-h-4\"></i>";

        /// <summary>
        /// Every RenderMenuItem call uses this class, so all three dropdown entries share one
        /// layout and hover style.
        /// </summary>
        private const string MenuItemClass =
            "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group";

        /// <summary>
        /// Both clickable header actions, filters and data, use this class.
        /// </summary>
        private const string HeaderActionClass =
            "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group";

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Supplies the current role for IsReadOnly, the notebook lookup for analysis-selection
        /// events, and the save run when the notebook dialog closes.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Set to true by the edit menu item and back to false by the dialog's close callback.
        /// BuildRenderTree renders EditInvestigationDialog only while this is true.
        /// </summary>
        public bool EditInvestigationDialogVisible { get; set; }

        /// <summary>
        /// Written only by CheckIfBaseKnowledge and by the no-investigation branch of
        /// UpdateBasedOnNotebook. It decides whether RenderTitle shows the badge.
        /// </summary>
        public bool IsBaseKnowledge { get; set; }

        [Inject]
        public required valdetor.Shared.Services.ClipboardService Clipboard { get; set; }

        /// <summary>
        /// Stays null until the first bus event sets it, and `null!` only silences the nullable
        /// warning. For that reason every use in this class null-checks it or reaches it through
        /// `?.`.
        /// </summary>
        public ValdetorInvestigation CurrentInvestigation { get; set; } = null!;

        [Inject]
        public required Microsoft.Extensions.Logging.ILogger<InvestigationInformationBar> Log { get; set; }

        [Inject]
        public required valdetor.Shared.Services.MessageService MessageService { get; set; }

        [Inject]
        public required ThumbnailService ThumbnailService { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        [Inject]
        public required IJSRuntime JSRuntime { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        /// <summary>
        /// Only ShowInvestigationNotebook sets this to true, and only OnCloseInvestigationDialog
        /// sets it back to false. The private setter keeps outside code from opening the dialog
        /// without going through that close path.
        /// </summary>
        public bool InvestigationNotebookVisible { get; private set; }

        public bool InvestigationInformationDialogVisible  { get; set; }

        [Inject]
        public required valdetor.ComponentBus.ISessionBus SessionBus { get; set; } = null!;

        /// <summary>
        /// Holds the ids returned by SessionBus.Subscribe so that Dispose can unsubscribe exactly
        /// those handlers. It stays null if SessionBus was null during initialization.
        /// </summary>
        public List<Guid>? Subscriptions { get; set; }

        /// <summary>
        /// Unsubscribes every stored id so the bus no longer calls handlers on a disposed
        /// component. When Subscriptions is null nothing happens.
        /// </summary>
        public void Dispose()
        {
            Subscriptions?.ForEach(x => SessionBus?.Unsubscribe(x));
        }

        /// <summary>
        /// Runs once per component instance, so each of the two event types gets exactly one
        /// handler for this component's lifetime.
        /// </summary>
        protected override void OnInitialized()
        {
            if (SessionBus != null)
            {
                Subscriptions = new List<Guid>
            {
                SessionBus.Subscribe<UpdateInvestigationInformationBarEvent>(async x => await Update(x)),
                SessionBus.Subscribe<AnalysisSelectedEvent>(async x => await UpdateBasedOnNotebook(x))
            };
            }
        }

        /// <summary>
        /// The bar is read-only when no role is set at all. Otherwise the result is whatever
        /// IsCurrentRole reports for ValdetorRole.User, so a User role gives true. The result feeds
        /// the notebook's ReadOnlyMode.
        /// </summary>
        private bool IsReadOnly()
        {
            // Checked first because GetCurrentRole is reached only when a role exists in the state
            // container.
            if (ApplicationState.ApplicationStateContainer.CurrentRole == null)
                return true;

            var role = ApplicationState.GetCurrentRole();
            return role.IsCurrentRole(ValdetorRole.User);
        }

        /// <summary>
        /// An event with a null payload or a null AnalysisID changes nothing and causes no
        /// re-render. Otherwise the investigation is taken from the notebook that matches the
        /// analysis id. When there is no such notebook, or it has no investigation, the bar is
        /// cleared and the badge flag is reset.
        /// </summary>
        private async Task UpdateBasedOnNotebook(AnalysisSelectedEvent x)
        {
            if (x != null)
            {
                if (x.AnalysisID != null)
                {
                    // If ApplicationState is null the lookup yields null, and the else branch then
                    // clears the bar.
                    var notebook = ApplicationState?.GetNotebookFromProject(x.AnalysisID.Value);
                    if (notebook?.Investigation != null)
                    {
                        CurrentInvestigation = notebook.Investigation;
                        CheckIfBaseKnowledge();
                    }
                    else
                    {
                        CurrentInvestigation = null!;
                        IsBaseKnowledge = false;
                    }
                    // Bus handlers may run outside the renderer's synchronization context, so
                    // StateHasChanged is dispatched through InvokeAsync rather than called
                    // directly.
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        private async Task ShowInvestigationNotebook()
        {
            InvestigationNotebookVisible = true;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Takes the event's investigation as given. If it is null, CheckIfBaseKnowledge sets the
        /// flag to false and the title renders empty.
        /// </summary>
        private async Task Update(UpdateInvestigationInformationBarEvent x)
        {
            CurrentInvestigation = x.Investigation;
            CheckIfBaseKnowledge();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Example: the current investigation has dataset D and id A. The lookup returns the
        /// base-knowledge investigation of D; if that one's id is also A the flag becomes true, and
        /// if it is B the flag is false. When the dataset id is Guid.Empty, no lookup is made.
        /// </summary>
        private void CheckIfBaseKnowledge()
        {
            if (CurrentInvestigation != null && CurrentInvestigation.DatasetId != Guid.Empty)
            {
                var baseKnowledgeInvestigation = DbService?.Database.Investigations.GetBaseKnowledgeInvestigation(CurrentInvestigation.DatasetId);
                // The null-conditional turns the left side into a nullable Guid, so a null
                // DbService or a null lookup result compares unequal and yields false.
                IsBaseKnowledge = baseKnowledgeInvestigation?.InvestigationId == CurrentInvestigation.InvestigationId;
            }
            else
            {
                IsBaseKnowledge = false;
            }
        }

        /// <summary>
        /// Bound to the edit dialog's OnSubmitClick. The dialog's bool is forwarded unchanged in
        /// the published event. Without a current investigation nothing is published.
        /// </summary>
        private void RefreshPageElements(bool datasetChanged)
        {
            if (CurrentInvestigation != null)
            {
                SessionBus.Publish(new EditInvestigationFromAnalysisEvent(CurrentInvestigation.InvestigationId, datasetChanged));
            }
        }

        /// <summary>
        /// With no investigation loaded, only an error message appears. Otherwise the bus event
        /// carries the investigation's case view and id, and uses its name as the dialog title.
        /// </summary>
        private void HandleShowData()
        {
            if (CurrentInvestigation == null)
            {
                MessageService?.ShowError(L["Investigation.Info.UnableToShowData"]);
                return;
            }

            SessionBus?.Publish(
                new ShowDataDialogEvent
                {
                    CaseView = CurrentInvestigation.OutCaseView,
                    InvestigationId = CurrentInvestigation.InvestigationId,
                    Title = CurrentInvestigation.Name
                });
        }

        private async Task HandleEditInvestigation()
        {
            EditInvestigationDialogVisible = true;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Serializes a copy descriptor holding only the investigation id and the entity type, then
        /// writes that string to the clipboard.
        /// </summary>
        private async Task HandleCopyInvestigation()
        {
            try
            {
                if (CurrentInvestigation != null)
                {
                    // The id and type are all that SaveAsString receives; nothing else about the
                    // investigation goes into the copied text.
                    var copyEntitySettings = new CopyEntitySettings
                    {
                        Id = CurrentInvestigation.InvestigationId,
                        Type = CopyEntity.Investigation
                    };

                    if (Clipboard != null)
                        await Clipboard.WriteTextAsync(copyEntitySettings.SaveAsString());
                    else
                        MessageService?.ShowError(L["Investigation.Info.UnableToCopyInvestigation"]);

                    // Shown with a timeout of 3000 and the success type.
                    MessageService?.ShowToast(
                        new valdetor.Super.Components.Toast.ToastMessage
                    {
                        Content = L["Investigation.Info.InvestigationCopied"],
                        Type = valdetor.Super.Components.Toast.EToastType.Success,
                        Timeout = 3000
                    });
                }
                else
                {
                    MessageService?.ShowError(L["Investigation.Info.UnableToCopyInvestigation"]);
                }
            }
            catch (Exception)
            {
                // Any exception from building, serializing or writing the string ends here and
                // becomes an error toast, so the failure never reaches the renderer.
                MessageService?.ShowToast(
                    new valdetor.Super.Components.Toast.ToastMessage
                {
                    Content = L["Investigation.Info.ErrorGeneratingInvestigationString"],
                    Type = valdetor.Super.Components.Toast.EToastType.Error,
                    Timeout = 3000
                });
            }
        }

        /// <summary>
        /// Opens InvestigationInformationDialog, which is handed the current investigation and
        /// clears this flag through its OnClose callback.
        /// </summary>
        private async Task HandleShowInvestigationInformation()
        {
            InvestigationInformationDialogVisible = true;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Closing the filter notebook hides the dialog first, then queues every notebook of the
        /// investigation for execution and saves the investigation on a background thread. The save
        /// is not awaited; a failure inside it is logged, and the dialog is already gone before it
        /// finishes.
        /// </summary>
        private void OnCloseInvestigationDialog()
        {
            InvestigationNotebookVisible = false;

            if (CurrentInvestigation != null)
            {
                foreach (var notebook in CurrentInvestigation.NotebookList)
                {
                    ExecutionQueue.Instance.AddToQueue(notebook);
                }
                // Task.Run keeps the save off the render thread; the investigation is captured so a
                // later bus event cannot change which one is saved, and a failure is logged.
                var investigation = CurrentInvestigation;
                Task.Run(() => ApplicationState.SaveInvestigation(investigation)).ContinueWith(
                    t => Log.LogError(t.Exception, "Saving investigation {InvestigationId} failed.", investigation.InvestigationId),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Sequence numbers are literal constants so that Blazor's diff can match frames between
        /// renders. The three conditional dialogs keep distinct numbers (14, 18, 26), so showing or
        /// hiding one does not disturb the others.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-font-Poppins tw-bg-containerwrapper tw-p-3 tw-rounded-lg tw-text-headertext tw-items-center tw-space-x-4 tw-justify-between tw-shadow-inner");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-flex-1 tw-flex-col tw-justify-between");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-text-[9px] tw-font-semibold");
            builder.AddContent(6, L["Investigation.Label"].Value);
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-flex tw-items-center tw-justify-between");

            // OpenRegion gives each helper its own sequence-number scope, which lets RenderTitle
            // and RenderHeaderActions restart at 0 without clashing with the numbers used here.
            builder.OpenRegion(9);
            RenderTitle(builder);
            builder.CloseRegion();

            builder.OpenRegion(10);
            RenderHeaderActions(builder);
            builder.CloseRegion();

            builder.CloseElement();
            builder.CloseElement();

            // AuthorizeView renders ActionsMenu only when the ManageActionsPolicy authorization
            // policy succeeds, so users who fail it see the bar without the menu.
            builder.OpenComponent<AuthorizeView>(11);
            builder.AddComponentParameter(12, "Policy", "ManageActionsPolicy");
            builder.AddComponentParameter(13, "ChildContent", ActionsMenu);
            builder.CloseComponent();

            builder.CloseElement();

            if (EditInvestigationDialogVisible)
            {
                builder.OpenComponent<EditInvestigationDialog>(14);
                builder.AddComponentParameter(15, "Investigation", CurrentInvestigation);
                // Creating the callback with this as receiver makes Blazor re-render this
                // component after it runs, and that re-render is what removes the dialog once the
                // flag is false.
                builder.AddComponentParameter(16, "OnEditDialogClose", EventCallback.Factory.Create<bool>(this, () => { EditInvestigationDialogVisible = false; }));
                builder.AddComponentParameter(17, "OnSubmitClick", EventCallback.Factory.Create<bool>(this, RefreshPageElements));
                builder.CloseComponent();
            }

            if (InvestigationNotebookVisible)
            {
                builder.OpenComponent<SuperDialog>(18);
                // Always true because visibility is decided by whether this block renders at all.
                builder.AddComponentParameter(19, "IsDialogShown", true);
                builder.AddComponentParameter(20, "Width", "90%");
                builder.AddComponentParameter(21, "Height", "95%");
                // With the built-in close button hidden, the dialog's own close event and the
                // footer button both route to OnCloseInvestigationDialog, so either path queues
                // the notebooks and triggers the save.
                builder.AddComponentParameter(22, "HideCloseButton", true);
                builder.AddComponentParameter(23, "OnCloseDialog", EventCallback.Factory.Create(this, () => { OnCloseInvestigationDialog(); }));
                builder.AddComponentParameter(24, "Body", (RenderFragment)RenderNotebookBody);
                builder.AddComponentParameter(25, "Footer", (RenderFragment)RenderNotebookFooter);
                builder.CloseComponent();
            }

            if (InvestigationInformationDialogVisible)
            {
                builder.OpenComponent<InvestigationInformationDialog>(26);
                builder.AddComponentParameter(27, "Investigation", CurrentInvestigation);
                builder.AddComponentParameter(28, "OnClose", EventCallback.Factory.Create(this, () => { InvestigationInformationDialogVisible = false; }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Shows the name, truncated to a maximum width, and renders it empty when there is no
        /// investigation. The badge is added only when IsBaseKnowledge is true.
        /// </summary>
        private void RenderTitle(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-2");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-2");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-font-bold tw-text-sm tw-max-w-lg tw-truncate");
            builder.AddContent(6, CurrentInvestigation?.Name);
            builder.CloseElement();

            if (IsBaseKnowledge)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "tw-flex tw-items-center tw-space-x-1 tw-px-2 tw-py-0.5 tw-rounded-md tw-bg-purple-100 tw-text-purple-700");
                // The tooltip and the badge text are separate resource keys, so each can be
                // localized on its own.
                builder.AddAttribute(9, "title", L["Investigation.Info.BaseKnowledgeInvestigation"].Value);
                builder.AddMarkupContent(10, "<i class=\"fas fa-book-open tw-text-xs\"></i>");
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "tw-text-[10px] tw-font-semibold tw-uppercase");
                builder.AddContent(13, L["Investigation.Info.BaseKnowledge"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the two clickable actions: the filters action opens the notebook dialog, and the
        /// data action publishes a show-data request.
        /// </summary>
        private void RenderHeaderActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-4 hover:*:tw-text-headertext-hover");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", HeaderActionClass);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowInvestigationNotebook));
            builder.AddMarkupContent(5, FilterIconMarkup);
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-text-xs tw-font-bold");
            builder.AddContent(8, L["Investigation.Info.Filters"].Value);
            builder.AddContent(9, " (");
            // When there is no investigation or main notebook, the null content renders nothing,
            // so the label shows empty parentheses.
            builder.AddContent(10, CurrentInvestigation?.MainNotebook?.BlockCount);
            builder.AddContent(11, ")");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", HeaderActionClass);
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleShowData));
            builder.AddMarkupContent(15, DataIconMarkup);
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "tw-text-xs tw-font-bold");
            builder.AddContent(18, L["Investigation.Info.Data"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The authentication state is ignored; the fragment exists only to match AuthorizeView's
        /// ChildContent type. Each nested fragment receives its own builder, so its sequence
        /// numbering restarts at 0.
        /// </summary>
        private RenderFragment<AuthenticationState> ActionsMenu => _ => menu =>
        {
            menu.OpenComponent<ValdetorDropdown>(0);
            menu.AddComponentParameter(1, "AutoElevate", (bool?)true);
            menu.AddComponentParameter(2, "DropdownToggleTemplate", (RenderFragment)(toggle => toggle.AddMarkupContent(0, MenuToggleMarkup)));
            menu.AddComponentParameter(3, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<ValdetorDropdownItemsContainer>(0);
                container.AddComponentParameter(1, "class", "tw-absolute tw-bg-background tw-right-0 tw-top-8 tw-py-1 tw-w-max tw-rounded-lg tw-shadow-lg tw-z-20 tw-font-Poppins tw-text-sm tw-text-headertext");
                container.AddComponentParameter(2, "ChildContent", (RenderFragment)(items =>
                {
                    // Even numbers open the items and odd numbers carry their ChildContent, which
                    // keeps the three siblings' sequence numbers distinct inside this fragment.
                    items.OpenComponent<ValdetorDropdownItem>(0);
                    items.AddComponentParameter(1, "ChildContent", (RenderFragment)(item => RenderMenuItem(item, HandleEditInvestigation, EditIconMarkup, "Investigation.Info.EditInvestigation")));
                    items.CloseComponent();

                    items.OpenComponent<ValdetorDropdownItem>(2);
                    items.AddComponentParameter(3, "ChildContent", (RenderFragment)(item => RenderMenuItem(item, HandleCopyInvestigation, CopyIconMarkup, "Investigation.Info.CopyInvestigation")));
                    items.CloseComponent();

                    items.OpenComponent<ValdetorDropdownItem>(4);
                    items.AddComponentParameter(5, "ChildContent", (RenderFragment)(item => RenderMenuItem(item, HandleShowInvestigationInformation, InfoIconMarkup, "Investigation.Info.InvestigationInformation")));
                    items.CloseComponent();
                }));
                container.CloseComponent();
            }));
            menu.CloseComponent();
        };

        /// <summary>
        /// Shared by the three menu items. It wires the click handler through the event-callback
        /// factory so that this component re-renders afterwards, and it looks up the label text by
        /// resource key at render time.
        /// </summary>
        private void RenderMenuItem(RenderTreeBuilder builder, Func<Task> onClick, string iconMarkup, string labelKey)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", MenuItemClass);
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddMarkupContent(3, iconMarkup);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold");
            builder.AddContent(6, L[labelKey].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Hosts the investigation's main notebook in a wrapper with most toolbar buttons hidden.
        /// Copy is the only one left visible.
        /// </summary>
        private void RenderNotebookBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-w-full tw-flex tw-flex-col");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex-1 tw-grow tw-w-full tw-h-full tw-flex tw-overflow-y-hidden");

            builder.OpenComponent<NotebookWrapperComponent>(4);
            builder.AddComponentParameter(5, "InMemory", false);
            builder.AddComponentParameter(6, "Notebook", CurrentInvestigation?.MainNotebook);
            builder.AddComponentParameter(7, "HideAddAlertButton", true);
            builder.AddComponentParameter(8, "HideAddCalculatorButton", true);
            builder.AddComponentParameter(9, "HideDatasetButton", true);
            builder.AddComponentParameter(10, "HideShareButton", true);
            builder.AddComponentParameter(11, "HideCopyButton", false);
            // Re-evaluated on every render of the body, so a role change shows up the next time
            // the dialog renders.
            builder.AddComponentParameter(12, "ReadOnlyMode", IsReadOnly());
            builder.AddComponentParameter(13, "HideGenerateThumbnailButton", true);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The footer's single close button calls the same method as the dialog's own close event.
        /// </summary>
        private void RenderNotebookFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-space-x-2 tw-justify-end");

            builder.OpenComponent<SuperButton>(2);
            builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseInvestigationDialog));
            builder.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Outline);
            builder.AddComponentParameter(5, "ButtonClassColor", "danger");
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Action.Close"].Value)));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
