/*
 * Builds the account-confirmation message body as an MJML fragment. One padded mj-wrapper holds
 * three sections: a bold notice with a short instruction, a 200px button pointing at the model's
 * confirmation link, and an italic note to ignore unrequested mail. Every colour goes through
 * GetColor, so the injected EmailTemplateDetails palette can override theme colours. There is no
 * mjml root or head here, so the output is only valid MJML once an enclosing document wraps it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Email.TemplateModels;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.Email.TemplateGenerator.Templates.ConfirmAccount
{
    public class EmailConfirmAccount : ComponentBase
    {
        #pragma warning restore 1998
        /// <summary>
        /// Each OpenElement must meet its CloseElement. The three mj-section elements nest inside
        /// the single mj-wrapper, which the final CloseElement ends. The integer first arguments
        /// identify each call site for render-tree diffing and are not positions, so new calls need
        /// their own unique, increasing numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "mj-wrapper");
            __builder.AddAttribute(1, "padding", "50px");
            __builder.AddAttribute(2, "background-color", GetColor("containerwrapper-alternate"));
            __builder.OpenElement(3, "mj-section");
            __builder.OpenElement(4, "mj-column");
            __builder.OpenElement(5, "mj-text");
            __builder.AddAttribute(6, "font-size", "16px");
            __builder.AddAttribute(7, "font-weight", "700");
            __builder.AddAttribute(8, "align", "center");
            __builder.AddAttribute(9, "color", GetColor("bodytext"));
            __builder.AddContent(10, " A request has been received to change confirm your account.");
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\r\n            ");
            __builder.OpenElement(12, "mj-text");
            __builder.AddAttribute(13, "font-size", "14px");
            __builder.AddAttribute(14, "align", "center");
            __builder.AddAttribute(15, "color", GetColor("bodytext"));
            __builder.AddContent(16, "To confirm your account click the button below.");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\r\n    ");
            __builder.OpenElement(18, "mj-section");
            __builder.OpenElement(19, "mj-column");
            __builder.OpenElement(20, "mj-button");
            __builder.AddAttribute(21, "background-color", GetColor("primary"));
            __builder.AddAttribute(22, "width", "200px");
            __builder.AddAttribute(23, "font-weight", "700");
            __builder.AddAttribute(24, "color", GetColor("bodytext"));
            // With a null Model the ?. yields null, so the button ends up with no usable link
            // target.
            __builder.AddAttribute(25, "href", Model?.ConfirmationLink);
            __builder.AddContent(26, "Confirm Account");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\r\n    ");
            __builder.OpenElement(28, "mj-section");
            __builder.OpenElement(29, "mj-column");
            __builder.OpenElement(30, "mj-text");
            __builder.AddAttribute(31, "font-style", "italic");
            __builder.AddAttribute(32, "align", "center");
            __builder.AddAttribute(33, "color", GetColor("bodytext"));
            __builder.AddContent(34, " If you did not initiate this request, please kindly disregard this email.");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        /// <summary>
        /// Supplied by whoever renders this component. It stays null unless passed, and
        /// ConfirmationLink is the only field read from it.
        /// </summary>
        [Parameter]
        public ConfirmAccountModel? Model { get; set; } = null;
        /// <summary>
        /// Resolved from dependency injection. Its ApplicationColors map feeds GetColor.
        /// </summary>
        [Inject]
        public required EmailTemplateDetails TemplateDetails { get; set; }
        /// <summary>
        /// An entry in ApplicationColors wins. A null details object, a null map or a missing key
        /// falls through to ApplicationTheme.GetHexColorFromName. For example, if the map holds
        /// only "primary", then "bodytext" comes from the theme.
        /// </summary>
        private string GetColor(string name)
        {
            if (TemplateDetails?.ApplicationColors != null && TemplateDetails.ApplicationColors.TryGetValue(name, out var color))
            {
                return color;
            }
            return ApplicationTheme.GetHexColorFromName(name);
        }
    }
}
