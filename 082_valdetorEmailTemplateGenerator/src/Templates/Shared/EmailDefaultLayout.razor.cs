/*
 * Supplies the outer MJML document for any page rendered with this layout. The head carries the
 * font, an optional title and optional preview text; the 900px mj-body then stacks header,
 * sub-body, the page's own Body fragment and footer. OnInitialized runs before the first render
 * and gives the shared BaseUrl a trailing slash for components that read it later.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Email.TemplateModels;

namespace valdetor.Email.TemplateGenerator.Templates.Shared
{
    public class EmailDefaultLayout : LayoutComponentBase
    {
        [Inject]
        public EmailTemplateDetails? TemplateDetails { get; set; }
        #pragma warning restore 1998
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "mjml");
            __builder.OpenElement(1, "mj-head");
            __builder.AddMarkupContent(2, "<mj-font name=\"Poppins\" href=\"https://fonts.googleapis.com/css?family=Poppins\"></mj-font>\r\n        ");
            __builder.AddMarkupContent(3, "<mj-attributes><mj-all font-family=\"Poppins\"></mj-all></mj-attributes>");
            // Only null is tested here, so an empty Title still produces an empty mj-title,
            // whereas EmailSubBody skips blank titles.
            if (TemplateDetails?.Title != null)
            {
                __builder.OpenElement(4, "mj-title");
                __builder.AddContent(5, TemplateDetails?.Title);
                __builder.CloseElement();
            }
            if (TemplateDetails?.Subject != null)
            {
                // Subject becomes the mj-preview text, the short line mail clients show beside the
                // subject in an inbox.
                __builder.OpenElement(6, "mj-preview");
                __builder.AddContent(7, TemplateDetails?.Subject);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\r\n    ");
            __builder.OpenElement(9, "mj-body");
            __builder.AddAttribute(10, "width", "900px");
            __builder.OpenComponent<EmailHeader>(11);
            __builder.CloseComponent();
            __builder.AddMarkupContent(12, "\r\n        ");
            __builder.OpenComponent<EmailSubBody>(13);
            __builder.CloseComponent();
            __builder.AddMarkupContent(14, "\r\n       \r\n            ");
            // Body is the layout's RenderFragment with the page content, placed between the
            // sub-body and the footer.
            __builder.AddContent(15, Body);
            __builder.AddMarkupContent(16, "\r\n      \r\n        ");
            __builder.OpenComponent<EmailFooter>(17);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        protected override void OnInitialized()
        {
            // Appends "/" once: "base" becomes "base/", "base/" is left alone, and null or blank
            // values are skipped. The change is written into the injected object, so any component
            // holding the same instance sees the new value.
            if (!string.IsNullOrWhiteSpace(TemplateDetails?.BaseUrl) && !TemplateDetails.BaseUrl.EndsWith("/"))
            {
                TemplateDetails.BaseUrl = TemplateDetails.BaseUrl + "/";
            }
        }
    }
}
