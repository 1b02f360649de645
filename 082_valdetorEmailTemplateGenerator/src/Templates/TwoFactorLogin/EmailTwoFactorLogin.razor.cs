/*
 * Builds the two-factor sign-in message body in MJML. A padded wrapper holds a bold notice with an
 * instruction, the model's authentication code set large and centred in its own section, and an
 * italic note to ignore unexpected mail. It follows the same three-section shape as the
 * confirmation and reset bodies, but shows a code instead of a link button. Every colour is taken
 * through GetColor.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Email.TemplateModels;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.Email.TemplateGenerator.Templates.TwoFactorLogin
{
    public class EmailTwoFactorLogin : ComponentBase
    {
        #pragma warning restore 1998
        /// <summary>
        /// Elements nest as wrapper &gt; section &gt; column &gt; text. The wrapper opened first is
        /// closed by the last call, so any added section must come before that call.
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
            __builder.AddContent(10, " A request has been received to login your account. ");
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\r\n            ");
            __builder.OpenElement(12, "mj-text");
            __builder.AddAttribute(13, "font-size", "14px");
            __builder.AddAttribute(14, "align", "center");
            __builder.AddAttribute(15, "color", GetColor("bodytext"));
            __builder.AddContent(16, "Use the authentication code below to log in.");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\r\n    ");
            __builder.OpenElement(18, "mj-section");
            __builder.OpenElement(19, "mj-column");
            __builder.OpenElement(20, "mj-text");
            __builder.AddAttribute(21, "font-size", "32px");
            __builder.AddAttribute(22, "font-weight", "900");
            __builder.AddAttribute(23, "align", "center");
            __builder.AddAttribute(24, "color", GetColor("bodytext"));
            // With a null Model the ?. yields null and this block renders empty, leaving a blank
            // gap where the code would be. The code is added as text, so it is encoded rather than
            // treated as markup.
            __builder.AddContent(25, Model?.AuthenticationCode);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(26, "\r\n    ");
            __builder.OpenElement(27, "mj-section");
            __builder.OpenElement(28, "mj-column");
            __builder.OpenElement(29, "mj-text");
            __builder.AddAttribute(30, "font-style", "italic");
            __builder.AddAttribute(31, "align", "center");
            __builder.AddAttribute(32, "color", GetColor("bodytext"));
            __builder.AddContent(33, " If you did not initiate this request, please kindly disregard this email.");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        /// <summary>
        /// Passed in by whoever renders this component; AuthenticationCode is the only field read.
        /// </summary>
        [Parameter]
        public TwoFactorLoginEmailModel? Model { get; set; } = null;
        [Inject]
        public required EmailTemplateDetails TemplateDetails { get; set; }
        /// <summary>
        /// Resolves a colour name against the injected palette. It falls back to ApplicationTheme
        /// when the details, their colour map or the key are missing.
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
