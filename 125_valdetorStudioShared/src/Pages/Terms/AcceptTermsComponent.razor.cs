/*
 * Shows the terms of service to the signed-in user and records their acceptance. On initialization
 * it copies the user's stored acceptance flag into TermsAccepted. The render tree wraps a preamble
 * and the PDF document in TermsTemplate, and shows the accept and cancel buttons only while that
 * flag is false. Accepting writes the flag to the database and re-renders without the buttons.
 * Cancelling signs the user out.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.DatabaseRepository;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Terms
{
    public class AcceptTermsComponent : ComponentBase
    {
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        private ILogger<AcceptTermsComponent> Log { get; set; }

        [Inject]
        private MessageService MessageService { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        /// <summary>
        /// Drives whether the action buttons render. It is set only from the stored user record at
        /// initialization and after a successful database update.
        /// </summary>
        public bool TermsAccepted { get; private set; }

        protected override void OnInitialized()
        {
            // Read once per component instance, so changes made elsewhere to the user record are
            // not picked up until the component is created again.
            TermsAccepted = ApplicationState.ApplicationStateContainer.CurrentUser.AcceptTerms;
        }

        private void HandleOnCancelClicked()
        {
            // Passing forceLoad as true makes the browser request the sign-out URL from the server
            // instead of routing it inside the client app.
            Navigator.NavigateTo("MicrosoftIdentity/Account/SignOut", true);
        }

        private async Task HandleOnTermsAccepted()
        {
            try
            {
                // The database write comes first, so the flag and the UI change only once the
                // acceptance is stored.
                await DbService.Database.Users.UpdateUserAcceptanceTerms(ApplicationState.GetCurrentUserId(), true);
                TermsAccepted = true;
                // Needed to re-render with TermsAccepted true, which removes the buttons from the
                // tree.
                StateHasChanged();
            } catch (Exception e)
            {
                // On failure TermsAccepted stays false, so the buttons remain and the user can try
                // again after the error message.
                Log.LogError(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(e);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TermsTemplate>(0);
            builder.AddComponentParameter(1, "Width", "90%");
            builder.AddComponentParameter(2, "Height", "90%");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "p");
                content.AddAttribute(5, "class", "tw-text-secondary tw-font-Poppins tw-font-medium tw-text-lg");
                content.AddContent(6, L["Terms.Preamble"]);
                content.CloseElement();
                content.AddMarkupContent(7, "\r\n    ");
                content.OpenComponent<TermsDocumentComponent>(8);
                content.CloseComponent();
                content.AddMarkupContent(9, "\r\n    ");
                content.OpenElement(10, "div");
                content.AddAttribute(11, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-4");
                // The buttons use fixed sequence numbers 12 to 22 inside this branch. The render
                // diff can then drop them cleanly once TermsAccepted turns true.
                if (!TermsAccepted)
                {
                    content.OpenComponent<SuperButton>(12);
                    content.AddComponentParameter(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnTermsAccepted));
                    content.AddAttribute(14, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(15, L["Terms.IAccept"]);
                    }));
                    content.CloseComponent();
                    content.AddMarkupContent(16, "\r\n            ");
                    content.OpenComponent<SuperButton>(17);
                    content.AddComponentParameter(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCancelClicked));
                    content.AddComponentParameter(19, "ButtonStyle", ButtonStyle.Outline);
                    content.AddComponentParameter(20, "ButtonClassColor", "danger");
                    content.AddAttribute(21, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(22, L["Action.Cancel"]);
                    }));
                    content.CloseComponent();
                }
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
