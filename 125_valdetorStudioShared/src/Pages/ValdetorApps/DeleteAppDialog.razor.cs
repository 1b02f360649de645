/*
 * Shows a confirmation dialog for permanently deleting the app identified by AppId. After the
 * first render it loads the app with its menu, showing a progress component until then. It then
 * shows a dialog with a header naming the app, a warning, a confirmation checkbox, and Cancel and
 * Confirm buttons. Confirm stays disabled until the checkbox is ticked. Clicking it deletes the
 * app, writes a log entry, removes the app's settings and then raises OnDeleted. Cancel and the
 * dialog's own close both raise OnClose, and errors are reported through MessageService.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.ValdetorApps
{
    public class DeleteAppDialog : ComponentBase
    {
        /// <summary>
        /// Supplied by an ancestor; used only in HandleOnDelete to send the deletion log entry.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

        #region Parameters


        [Parameter]
        public EventCallback OnClose { get; set; }


        /// <summary>
        /// Event that should be called when app is deleted.
        /// </summary>
        [Parameter]
        public EventCallback OnDeleted { get; set; }

        /// <summary>
        /// App id.
        /// </summary>
        [Parameter]
        public required Guid AppId { get; set; }

        #endregion

        #region Injected Services

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required valdetor.Shared.Services.MessageService MessageService { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Set in OnInitialized and passed to the progress component while Loading is true.
        /// </summary>
        public string CurrentLoadingStatus { get; set; }

        /// <summary>
        /// Starts true so the first render shows only the progress component. OnAfterRenderAsync
        /// clears it on both success and failure.
        /// </summary>
        public bool Loading { get; set; } = true;

        #endregion

        #region Dialog

        /// <summary>
        /// Bound two-way to the checkbox in RenderBody; the Confirm button is disabled while this
        /// is false.
        /// </summary>
        public bool AcceptedDelete { get; set; }

        /// <summary>
        /// True while HandleOnDelete is running; it drives the Confirm button's Loading state.
        /// </summary>
        public bool Deleting { get; set; }

        /// <summary>
        /// Stays null until the lookup succeeds, and remains null if it fails.
        /// </summary>
        public TblApp? AppToDelete { get; private set; }

        #endregion

        #region Initialisation

        protected override void OnInitialized()
        {
            CurrentLoadingStatus = "Loading App Data...";
        }

        /// <summary>
        /// Loading runs after the first render, so the progress component is already on screen.
        /// StateHasChanged is called explicitly because finishing OnAfterRenderAsync does not
        /// trigger a re-render by itself.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // GetApp reports its own errors and returns null on failure, so the
                    // ThrowIfNull below sends that case to the catch block as well.
                    AppToDelete = await GetApp(AppId);

                    ArgumentNullException.ThrowIfNull(AppToDelete);

                    Loading = false;
                    StateHasChanged();
                }
                catch (Exception e)
                {
                    // Even on failure the dialog renders, with AppToDelete null: the header shows
                    // only the delete label and the body is empty.
                    Loading = false;
                    StateHasChanged();
                    MessageService.ShowError(e);
                }
            }
        }

        /// <summary>
        /// Returns the app with its menu, or null after showing an error if the lookup throws or
        /// finds nothing.
        /// </summary>
        private async Task<TblApp?> GetApp(Guid Id)
        {
            try
            {
                var app = await DbService.Database.MindizeApps.GetAppWithMenuByIdAsync(Id);
                ArgumentNullException.ThrowIfNull(app);
                return app;

            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
                return null;
            }
        }

        #endregion


        #region Callbacks

        public async Task HandleOnClose()
        {
            await OnClose.InvokeAsync();
        }

        /// <summary>
        /// Order matters: the app is deleted first, then the log entry is sent, then its settings
        /// are removed. If the delete throws, the later two steps are skipped. If settings removal
        /// throws, the app is already deleted and logged, but OnDeleted is not raised.
        /// </summary>
        public async Task HandleOnDelete()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(AppToDelete);
                // Set and rendered before the first await so the Confirm button shows its loading
                // state during the database calls.
                Deleting = true;
                StateHasChanged();


                await DbService.Database.MindizeApps.DeleteAsync(AppToDelete.AppId);
                // The name comes from the in-memory AppToDelete, so it is still available after
                // the database row is gone.
                this.ApplicationState.SendEntityGlobalLogSession("DeleteApp", "Apps", "Deleted app: " + AppToDelete.Name, null);
                await DbService.Database.AppSettings.RemoveSettingsAsync(AppToDelete.AppId);
                Deleting = false;
                StateHasChanged();

                // Raised only after all three steps have succeeded.
                await OnDeleted.InvokeAsync();
            }
            catch (Exception e)
            {
                Deleting = false;
                StateHasChanged();
                MessageService.ShowError(e);
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// While loading, only the progress component is emitted and the method returns early.
        /// Sequence numbers are fixed literals that the renderer uses to diff output. The header,
        /// body and footer fragments use the ranges 7–13, 15–31 and 33–47, which fall after the
        /// attribute numbers 6, 14 and 32 that attach them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Loading)
            {
                builder.OpenComponent<SuperProgressComponent>(0);
                builder.AddComponentParameter(1, "CurrentLoadingStatus", CurrentLoadingStatus);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<SuperDialog>(2);
            builder.AddComponentParameter(3, "Width", "50%");
            // Always true: the dialog is shown for as long as this component is rendered.
            builder.AddComponentParameter(4, "IsDialogShown", true);
            builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnClose));
            builder.AddAttribute(6, "Header", (RenderFragment)RenderHeader);
            builder.AddAttribute(14, "Body", (RenderFragment)RenderBody);
            builder.AddAttribute(32, "Footer", (RenderFragment)RenderFooter);
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "tw-w-full tw-items-center tw-flex tw-space-x-2");
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "tw-text-xl tw-font-semibold");
            builder.AddContent(11, L["Action.Delete"].Value);
            builder.AddContent(12, " ");
            // Null-conditional because the header also renders after a failed load.
            builder.AddContent(13, AppToDelete?.Name);
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderBody(RenderTreeBuilder builder)
        {
            // With no app loaded the checkbox is never rendered, so AcceptedDelete stays false and
            // Confirm stays disabled.
            if (AppToDelete is null)
            {
                return;
            }

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3 tw-overflow-hidden");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-flex tw-space-x-3 tw-items-center tw-py-3");
            builder.AddMarkupContent(19, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-6 tw-h-6 tw-text-warning\"><path fill-rule=\"evenodd\" d=\"M9.401 3.003c1.155-2 4.043-2 5.197 0l7.355 12.748c1.154 2-.29 4.5-2.599 4.5H4.645c-2.309 0-3.752-2.5-2.598-4.5L9.4 3.003ZM12 8.25a.75.75 0 0 1 .75.75v3.75a.75.75 0 0 1-1.5 0V9a.75.75 0 0 1 .75-.75Zm0 8.25a.75.75 0 1 0 0-1.5.75.75 0 0 0 0 1.5Z\" clip-rule=\"evenodd\"></path></svg>");
            builder.OpenElement(20, "div");
            builder.AddContent(21, L["App.PermanentDeleteWarning"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(22, "<hr class=\"tw-h-px tw-bg-gray-300 tw-border-0\">");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "tw-flex tw-space-x-3 tw-items-center tw-pl-1 tw-pb-3");
            builder.OpenComponent<InputCheckbox>(25);
            builder.AddComponentParameter(26, "Value", AcceptedDelete);
            // Creating the callback with this as receiver re-renders the component after each
            // change, so Confirm's Disabled state follows the checkbox.
            builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => AcceptedDelete = value));
            // Identifies the bound property for the input component, alongside Value and
            // ValueChanged.
            builder.AddComponentParameter(28, "ValueExpression", (Expression<Func<bool>>)(() => AcceptedDelete));
            builder.CloseComponent();
            builder.OpenElement(30, "div");
            builder.AddContent(31, L["App.DeleteConfirmation"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

            builder.OpenComponent<SuperButton>(35);
            // Cancel takes the same path as closing the dialog.
            builder.AddComponentParameter(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClose));
            builder.AddComponentParameter(37, "ButtonStyle", ButtonStyle.Outline);
            builder.AddComponentParameter(38, "ButtonClassColor", "danger");
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(content => content.AddContent(40, L["Action.Cancel"].Value)));
            builder.CloseComponent();

            builder.OpenComponent<SuperButton>(42);
            builder.AddComponentParameter(43, "Loading", Deleting);
            // Enabled only once the user has ticked the confirmation checkbox.
            builder.AddComponentParameter(44, "Disabled", !AcceptedDelete);
            builder.AddComponentParameter(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnDelete));
            builder.AddAttribute(46, "ChildContent", (RenderFragment)(content => content.AddContent(47, L["Action.Confirm"].Value)));
            builder.CloseComponent();

            builder.CloseElement();
        }

        #endregion
    }
}
