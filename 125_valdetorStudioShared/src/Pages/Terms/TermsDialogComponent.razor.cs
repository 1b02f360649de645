/*
 * Shows the terms PDF in a SuperDialog that takes up 90% of the width and height, with a localized
 * header and a Close button. The dialog is always passed IsDialogShown true, so this component
 * never hides itself. Closing, through the dialog's own close or the footer button, only publishes
 * a ToggleTermsOfServiceDialogEvent on the session bus. Any subscriber to that event then decides
 * whether the dialog stays rendered.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Shared.Events;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Pages.Terms
{
    public class TermsDialogComponent : ComponentBase
    {
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public ComponentBus.ISessionBus SessionBus { get; set; }

        /// <summary>
        /// The null-conditional call means nothing is published when SessionBus is null, and then
        /// the dialog has no way to close.
        /// </summary>
        private void HandleOnCloseDialog()
        {
            SessionBus?.Publish(new ToggleTermsOfServiceDialogEvent());
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "90%");
            builder.AddComponentParameter(2, "Height", "90%");
            // Fixed at true, so visibility depends on whether the parent renders this component at
            // all.
            builder.AddComponentParameter(3, "IsDialogShown", true);
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnCloseDialog));
            builder.AddAttribute(5, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(6, "span");
                header.AddAttribute(7, "class", "tw-font-Poppins tw-font-bold tw-text-2xl tw-text-primary");
                header.AddContent(8, L["Nav.TermsOfService"]);
                header.CloseElement();
            }));
            builder.AddAttribute(9, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(10, "div");
                body.AddAttribute(11, "class", "tw-flex tw-h-full");
                body.OpenComponent<TermsDocumentComponent>(12);
                body.CloseComponent();
                body.CloseElement();
            }));
            builder.AddAttribute(13, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(14, "div");
                footer.AddAttribute(15, "class", "tw-flex tw-justify-end");
                footer.OpenElement(16, "button");
                footer.AddAttribute(17, "class", "tw-bg-primary tw-w-40 tw-h-12 tw-rounded-lg tw-text-white tw-text-sm tw-flex tw-justify-center tw-items-center");
                // Routes to the same handler as the dialog's OnCloseDialog, so both ways of
                // closing publish the same event.
                footer.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCloseDialog));
                footer.AddContent(19, L["Action.Close"]);
                footer.CloseElement();
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
