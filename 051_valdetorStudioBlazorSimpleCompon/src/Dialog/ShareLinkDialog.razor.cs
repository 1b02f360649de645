/*
 * Shows a SuperDialog with a title, a read-only field holding ShareLink, and Cancel and Copy
 * buttons in the footer. Visibility is a two-way parameter: ShareLinkVisible drives IsDialogShown,
 * and both buttons hide the dialog by setting it false and raising ShareLinkVisibleChanged. Copy
 * writes the link through the injected ClipboardService, closes the dialog and then posts a
 * success toast through MessageService. An exception anywhere on that path produces an error
 * message instead.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Shared.Services;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Toast;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace valdetor.Studio.Blazor.SimpleComponents.Dialog
{
    /// <summary>
    /// A dialog that is showed when sharing a link or URL from valdetor.
    /// </summary>
    public class ShareLinkDialog : ComponentBase
    {
        /// <summary>
        /// The clipboard write comes first, so if it throws, the dialog stays open and only the
        /// error is shown. A null ShareLink is copied as an empty string. The success toast lasts
        /// 3000 ms and appears only after the close has completed. The catch also covers failures
        /// raised while closing or showing the toast.
        /// </summary>
        private async Task CopyLinkToClipboard()
        {
            try
            {
                await Clipboard.WriteTextAsync(ShareLink ?? string.Empty);
                await CloseShareLinkDialog();
                MessageService.ShowToast(new ToastMessage()
                {
                    Content = "Link Copied!",
                    Type = EToastType.Success,
                    Timeout = 3000
                });
            }
            catch
            {
                MessageService.ShowError("Cannot write text to clipboard", null);
            }
        }

        private async Task CloseShareLinkDialog()
        {
            // The local flag is set before notifying the parent, so this component's own render
            // already hides the dialog even when the parent does not bind the value back.
            ShareLinkVisible = false;
            await ShareLinkVisibleChanged.InvokeAsync(ShareLinkVisible);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "IsDialogShown", ShareLinkVisible);
            builder.AddComponentParameter(2, "Width", "450px");
            // The dialog's built-in close button is hidden, leaving the footer buttons as the
            // dismissal controls rendered here.
            builder.AddComponentParameter(3, "HideCloseButton", true);
            builder.AddAttribute(4, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(5, "p");
                header.AddAttribute(6, "class", "tw-text-xl tw-font-semibold");
                header.AddContent(7, Title);
                header.CloseElement();
            }));
            builder.AddAttribute(8, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(9, "div");
                body.AddAttribute(10, "class", "tw-flex tw-w-full tw-items-center tw-space-x-2 tw-p-1");
                body.AddMarkupContent(11, "<div><i class=\"fas fa-link\"></i></div>\r\n            ");
                body.OpenElement(12, "input");
                body.AddAttribute(13, "type", "text");
                // A valueless attribute renders as the boolean readonly attribute, so the link can
                // be selected but not edited.
                body.AddAttribute(14, "readonly");
                body.AddAttribute(15, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                body.AddAttribute(16, "value", ShareLink);
                body.CloseElement();
                body.AddMarkupContent(17, "\r\n            <input type=\"hidden\" autofocus>");
                body.CloseElement();
            }));
            builder.AddAttribute(18, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(19, "div");
                footer.AddAttribute(20, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");
                footer.OpenComponent<SuperButton>(21);
                // Cancel passes the close method directly as its handler and uses the outline
                // style with the danger colour.
                footer.AddComponentParameter(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseShareLinkDialog));
                footer.AddComponentParameter(23, "ButtonStyle", ButtonStyle.Outline);
                footer.AddComponentParameter(24, "ButtonClassColor", "danger");
                footer.AddAttribute(25, "ChildContent", (RenderFragment)(content => content.AddContent(26, CancelText)));
                footer.CloseComponent();
                footer.AddMarkupContent(27, "\r\n            ");
                footer.OpenComponent<SuperButton>(28);
                // Copy sets no style parameters, so it keeps SuperButton's defaults.
                footer.AddComponentParameter(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyLinkToClipboard));
                footer.AddAttribute(30, "ChildContent", (RenderFragment)(content => content.AddContent(31, CopyText)));
                footer.CloseComponent();
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Text for cancel button
        /// </summary>
        [Parameter]
        public string CancelText { get; set; } = "Cancel";
        /// <summary>
        /// Text for cancel copy to clipboard button
        /// </summary>
        [Parameter]
        public string CopyText { get; set; } = "Copy";
        /// <summary>
        /// The share link or URL
        /// </summary>
        [Parameter]
        public string ShareLink { get; set; }
        /// <summary>
        /// Controlls the visibility of the share link dialog
        /// </summary>
        [Parameter]
        public bool ShareLinkVisible { get; set; }

        [Parameter]
        public string Title { get; set; }

        /// <summary>
        /// Supplied by dependency injection and used for both the success toast and the clipboard
        /// error message.
        /// </summary>
        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Supplied by dependency injection. It performs the actual clipboard write in
        /// CopyLinkToClipboard.
        /// </summary>
        [Inject]
        public required valdetor.Shared.Services.ClipboardService Clipboard { get; set; }

        public List<System.Guid> Subscriptions { get; set; }

        /// <summary>
        /// Raised only from CloseShareLinkDialog, always with false.
        /// </summary>
        [Parameter]
        public EventCallback<bool> ShareLinkVisibleChanged { get; set; }
    }
}
