/*
 * Produces the password-reset message body in MJML. One padded wrapper on the alternate container
 * colour holds a bold notice with an instruction, a 200px button linking to the model's reset
 * link, and an italic line asking the reader to ignore unrequested mail. Colours are looked up by
 * name through GetColor. The component emits no mjml root or head, so it needs an enclosing
 * document to form complete MJML.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Email.TemplateModels;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.Email.TemplateGenerator.Templates.PasswordReset
{
    public class EmailResetPassword : ComponentBase
    {
        #pragma warning restore 1998
        /// <summary>
        /// Message text is added with AddContent as text frames and attributes with AddAttribute,
        /// so both are encoded when rendered to HTML; AddMarkupContent carries only the whitespace
        /// runs. The last CloseElement ends the mj-wrapper opened first.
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
            __builder.AddContent(10, " A request has been received to change the password for your account. ");
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\r\n            ");
            __builder.OpenElement(12, "mj-text");
            __builder.AddAttribute(13, "font-size", "14px");
            __builder.AddAttribute(14, "align", "center");
            __builder.AddAttribute(15, "color", GetColor("bodytext"));
            __builder.AddContent(16, "To reset you password click the button below.");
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
            // This reads the ResetEmailModel property. When that property is null the href value
            // is null and the button has no destination.
            __builder.AddAttribute(25, "href", this.ResetEmailModel?.ResetLink);
            __builder.AddContent(26, "Reset Password");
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
        /// The only model input; ResetLink is the one field read from it.
        /// </summary>
        [Parameter]
        public ResetEmailModel? ResetEmailModel { get; set; } = null;
        [Inject]
        public required EmailTemplateDetails TemplateDetails { get; set; }
        /// <summary>
        /// Palette override first, ApplicationTheme second. A null TemplateDetails, a null
        /// ApplicationColors or an absent key all reach the fallback, so a partial palette mixes
        /// both sources.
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
