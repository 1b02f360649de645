/*
 * Renders a smaller terms prompt inside TermsTemplate at 50% width and height, with fixed English
 * text. It has a clickable "Terms of Service" link, a Cancel button and a Read button. The
 * component takes no action itself: the link and Read both raise OnReadClicked, and Cancel raises
 * OnRejectClicked, so the parent decides what reading or rejecting means.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.Terms
{
    public class TermsComponent : ComponentBase
    {
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        /// <summary>
        /// Raised with the value true by both the underlined link and the Read button. A parent
        /// that does not bind it gets no effect, because invoking an empty EventCallback does
        /// nothing.
        /// </summary>
        [Parameter]
        public EventCallback<bool> OnReadClicked { get; set; }

        /// <summary>
        /// Raised with the value true when Cancel is clicked. Whether that signs out, closes or
        /// navigates is left to the parent.
        /// </summary>
        [Parameter]
        public EventCallback<bool> OnRejectClicked { get; set; }

        /// <summary>
        /// The bool argument is always true, so listeners only learn that the click happened.
        /// </summary>
        private async Task HandleOnRejectClicked()
        {
            await OnRejectClicked.InvokeAsync(true);
        }

        private async Task HandleOnReadClicked()
        {
            await OnReadClicked.InvokeAsync(true);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TermsTemplate>(0);
            builder.AddComponentParameter(1, "Width", "50%");
            builder.AddComponentParameter(2, "Height", "50%");
            // Unlike AcceptTermsComponent, this text is fixed English markup and does not go
            // through the localizer.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "tw-flex tw-flex-col tw-justify-center tw-text-secondary tw-font-Poppins tw-font-medium tw-text-lg tw-text-center");
                content.AddMarkupContent(6, "<span>Please read these Terms of Service carefully using this link provided.</span>\r\n        ");
                content.OpenElement(7, "span");
                content.AddAttribute(8, "class", "tw-underline tw-cursor-pointer");
                // The link and the Read button below share this handler, so either one raises the
                // same callback.
                content.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnReadClicked));
                content.AddContent(10, "Terms of Service");
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(11, "\r\n    ");
                content.AddMarkupContent(12, "<p class=\"tw-text-secondary tw-font-Poppins tw-font-medium tw-text-lg tw-text-center\">Your access to and use of the Service is conditioned on your acceptance of and compliance of these terms</p>\r\n    ");
                content.AddMarkupContent(13, "<p class=\"tw-text-secondary tw-font-Poppins tw-font-medium tw-text-lg tw-text-center\">By accessing or using the Service you agree to be bound by these Terms. If you disagree with any part of the terms then you may not access the Service.</p>\r\n    ");
                content.OpenElement(14, "div");
                content.AddAttribute(15, "class", "tw-flex tw-justify-center tw-space-x-4");
                content.OpenElement(16, "button");
                content.AddAttribute(17, "type", "button");
                // Cancel is listed before Read, so with justify-center and space-x-4 it renders on
                // the left.
                content.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnRejectClicked));
                content.AddAttribute(19, "class", "tw-border-2 tw-border-danger tw-bg-background tw-text-danger tw-capitalize tw-tracking-wide tw-py-2 tw-px-8 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-danger hover:tw-text-white focus:tw-outline-none");
                content.AddMarkupContent(20, "\r\n            Cancel\r\n        ");
                content.CloseElement();
                content.AddMarkupContent(21, "\r\n        ");
                content.OpenElement(22, "button");
                content.AddAttribute(23, "type", "button");
                content.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnReadClicked));
                content.AddAttribute(25, "class", "tw-border-2 tw-border-primary tw-bg-primary tw-text-white tw-capitalize tw-tracking-wide tw-py-2 tw-px-8 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-primary/75 hover:tw-border-primary/75 focus:tw-outline-none");
                content.AddMarkupContent(26, "\r\n            Read\r\n        ");
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
