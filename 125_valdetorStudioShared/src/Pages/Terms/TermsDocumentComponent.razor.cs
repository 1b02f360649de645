/*
 * Embeds the terms-of-service PDF at full width, filling its flex container. The file is served as
 * a static web asset of the shared library under _content. It shows through an object element,
 * with a nested iframe and a download link as fallback content for browsers that cannot show the
 * PDF inline.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Shared.Pages.Terms
{
    public class TermsDocumentComponent : ComponentBase
    {
        private const string TermsOfServiceFile = "_content/valdetor.Studio.Shared/terms/terms-of-service.pdf";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex-1 tw-w-full");
            builder.OpenElement(2, "object");
            // The #view=FitH fragment asks PDF viewers to fit the page width to the frame.
            builder.AddAttribute(3, "data", TermsOfServiceFile + "#view=FitH");
            builder.AddAttribute(4, "type", "application/pdf");
            builder.AddAttribute(5, "class", "tw-w-full tw-h-full tw-border-4");
            builder.OpenElement(6, "iframe");
            builder.AddAttribute(7, "src", TermsOfServiceFile + "#view=FitH");
            builder.AddAttribute(8, "class", "tw-w-full tw-h-full tw-border-4");
            builder.AddMarkupContent(9, "\r\n            This browser does not support PDFs. Please download the PDF to view it:\r\n            ");
            builder.OpenElement(10, "a");
            // The download link uses the bare path without the view fragment.
            builder.AddAttribute(11, "href", TermsOfServiceFile);
            builder.AddContent(12, "Download PDF");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
