/*
 * Lays out the new-user welcome message in two MJML sections inside one padded wrapper. The first
 * holds a heading, a password-reset link drawn as a table-cell button, and a setup summary listing
 * whichever of the model's login URL, tenant name and role name are filled in. The second gives
 * sign-in guidance with a training row, a translation row and a closing contact block.
 * TemplateDetails drives colours through GetColor, and one flag checked in four places decides
 * whether branded text and rows appear.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Email.TemplateModels;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.Email.TemplateGenerator.Templates.Welcome
{
    /// <summary>
    /// Renders the welcome e-mail body as MJML elements, which the layout wraps and Mjml.Net later
    /// turns into HTML. The vendor-specific lines, the training button and the contact section
    /// appear only when ShowValdetorDetials is true.
    /// </summary>
    public class WelcomeUserEmail : ComponentBase
    {

        /// <summary>
        /// Builds the tree top to bottom in one pass, nesting wrapper &gt; section &gt; column &gt;
        /// text, tables and spacers. Each if-block opens and closes its own elements, so the
        /// balance holds whichever branches run. Sequence numbers are literals tied to their call
        /// sites, so a skipped branch leaves a gap rather than shifting later numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "mj-wrapper");
            __builder.AddAttribute(1, "padding", "50px");
            __builder.AddAttribute(2, "background-color", GetColor("containerwrapper-alternate"));
            __builder.OpenElement(3, "mj-section");
            __builder.OpenElement(4, "mj-column");
            // This heading sets no color attribute, so it takes MJML's default text colour instead
            // of a palette entry.
            __builder.OpenElement(5, "mj-text");
            __builder.AddAttribute(6, "font-size", "28px");
            __builder.AddAttribute(7, "font-weight", "900");
            __builder.AddAttribute(8, "align", "center");
            __builder.AddContent(9, " Welcome ");
            // ?? binds tighter than ?:, so a null TemplateDetails counts as false. With the flag
            // true, the three AddContent calls read "Welcome", then the team phrase, then "!".
            // With it false, the middle call adds an empty string and only the two outer pieces
            // remain.
            __builder.AddContent(10, TemplateDetails?.ShowValdetorDetials ?? false ? "to the valdetor team" : "");
            __builder.AddContent(11, "! ");
            __builder.CloseElement();
            if (TemplateDetails?.ShowValdetorDetials ?? false)
            {
                // Raw markup is inserted exactly as written, so its size, weight and alignment are
                // fixed and it takes no palette colour.
                __builder.AddMarkupContent(12, "<mj-text font-size=\"16px\" font-weight=\"700\" align=\"center\"> Thank you for choosing our platform to help you on your process improvement and operational efficiency journey. </mj-text>");
            }
            __builder.AddMarkupContent(13, "<mj-spacer height=\"15px\"></mj-spacer>\r\n            ");
            // mj-table holds plain HTML rows. The first row is the instruction text. The second
            // nests a 180px table whose single cell carries the primary background and an
            // inline-block anchor; together they act as the button. The anchor's border uses the
            // same primary colour, so its edge blends into the cell.
            __builder.OpenElement(14, "mj-table");
            __builder.OpenElement(15, "tr");
            __builder.OpenElement(16, "td");
            __builder.AddAttribute(17, "style", "width:60%;font-weight:700; color:" + GetColor("headertext") + ";");
            __builder.AddMarkupContent(18, "<mj-text align=\"center\" font-size=\"14px\">In order to get started, please confirm your new account and choose a new password by clicking the \"Reset Password\" button below.</mj-text>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(19, "\r\n                ");
            __builder.OpenElement(20, "tr");
            __builder.OpenElement(21, "td");
            __builder.OpenElement(22, "table");
            __builder.AddAttribute(23, "border", "0");
            __builder.AddAttribute(24, "cellspacing", "0");
            __builder.AddAttribute(25, "cellpadding", "0");
            __builder.AddAttribute(26, "width", "180px");
            __builder.AddAttribute(27, "align", "center");
            __builder.OpenElement(28, "tr");
            __builder.OpenElement(29, "td");
            __builder.AddAttribute(30, "align", "center");
            __builder.AddAttribute(31, "style", "background-color: " + GetColor("primary") + ";");
            __builder.OpenElement(32, "a");
            __builder.AddAttribute(33, "rel", "noopener");
            // Model?.ResetLink is null when no model is passed, which leaves the button without a
            // destination. target _blank with rel noopener opens the link in a new tab without
            // giving that page a handle to the opening window.
            __builder.AddAttribute(34, "href", Model?.ResetLink);
            __builder.AddAttribute(35, "target", "_blank");
            __builder.AddAttribute(36, "style", "font-size: 13px;  color: " + GetColor("bodytext") + "; font-weight: 700; text-decoration: none; padding: 10px 10px; border: 1px solid " + GetColor("primary") + "; display: inline-block;");
            __builder.AddContent(37, "Reset Password");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(38, "\r\n            <mj-spacer height=\"15px\"></mj-spacer>\r\n            ");
            __builder.AddMarkupContent(39, "<mj-text font-size=\"16px\" align=\"center\">Here’s your setup overview:</mj-text>");
            // Each of the three setup lines appears only when its value is not blank, so the
            // overview heading above stands alone when all three are empty. Past this check Model
            // is non-null, which is why Model.HomeUrl needs no ?..
            if (!string.IsNullOrWhiteSpace(Model?.HomeUrl))
            {
                __builder.OpenElement(40, "mj-text");
                __builder.AddAttribute(41, "font-size", "16px");
                __builder.AddAttribute(42, "align", "center");
                // The bold label is raw markup, while the value beside it is added as encoded
                // text, so HomeUrl shows as plain text rather than a clickable link.
                __builder.AddMarkupContent(43, "<span style=\"font-weight:700;\">LOGIN URL:</span> ");
                __builder.AddContent(44, Model.HomeUrl);
                __builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(Model?.TenantName))
            {
                __builder.OpenElement(45, "mj-text");
                __builder.AddAttribute(46, "font-size", "16px");
                __builder.AddAttribute(47, "align", "center");
                __builder.AddMarkupContent(48, "<span style=\"font-weight:700;\">SYSTEM:</span> ");
                __builder.AddContent(49, Model.TenantName);
                __builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(Model?.RoleName))
            {
                __builder.OpenElement(50, "mj-text");
                __builder.AddAttribute(51, "font-size", "16px");
                __builder.AddAttribute(52, "align", "center");
                __builder.AddMarkupContent(53, "<span style=\"font-weight:700;\">ROLE:</span> ");
                __builder.AddContent(54, Model.RoleName);
                __builder.CloseElement();
            }
            // These two closes end the first mj-column and mj-section. The wrapper opened at the
            // top stays open for the second section.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(55, "\r\n    ");
            __builder.OpenElement(56, "mj-section");
            __builder.OpenElement(57, "mj-column");
            __builder.AddMarkupContent(58, "<mj-text font-size=\"16px\" font-weight=\"700\" align=\"center\"> In order to get started, please have each user follow the instructions below to get signed in:</mj-text>\r\n            <mj-spacer height=\"15px\"></mj-spacer>");
            // The training row repeats the text-cell-plus-button pattern, with the text cell at
            // 60% width. Its button points at a fixed external address rather than anything from
            // the model.
            if (TemplateDetails?.ShowValdetorDetials ?? false)
            {
                __builder.OpenElement(59, "mj-table");
                __builder.OpenElement(60, "tr");
                __builder.OpenElement(61, "td");
                __builder.AddAttribute(62, "style", "width:60%;font-weight:700; color:" + GetColor("headertext") + ";");
                __builder.AddMarkupContent(63, "<mj-text font-size=\"14px\">Once they are all setup we recommend registering and completing our training courses to help you get the most out of the platform.</mj-text>");
                __builder.CloseElement();
                __builder.AddMarkupContent(64, "\r\n                        ");
                __builder.OpenElement(65, "td");
                __builder.OpenElement(66, "table");
                __builder.AddAttribute(67, "border", "0");
                __builder.AddAttribute(68, "cellspacing", "0");
                __builder.AddAttribute(69, "cellpadding", "0");
                __builder.AddAttribute(70, "width", "180px");
                __builder.AddAttribute(71, "align", "center");
                __builder.OpenElement(72, "tr");
                __builder.OpenElement(73, "td");
                __builder.AddAttribute(74, "align", "center");
                __builder.AddAttribute(75, "style", "background-color: " + GetColor("primary") + ";");
                __builder.OpenElement(76, "a");
                __builder.AddAttribute(77, "rel", "noopener");
                __builder.AddAttribute(78, "href", "https://training.vendor.example/");
                __builder.AddAttribute(79, "target", "_blank");
                __builder.AddAttribute(80, "style", "font-size: 13px;  color: " + GetColor("bodytext") + "; font-weight: 700; text-decoration: none; padding: 10px 10px; border: 1px solid " + GetColor("primary") + "; display: inline-block;");
                __builder.AddContent(81, "valdetor Training ");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // The translate row is always rendered. Only the training row before it depends on
            // ShowValdetorDetials.
            __builder.OpenElement(82, "mj-table");
            __builder.OpenElement(83, "tr");
            __builder.OpenElement(84, "td");
            __builder.AddAttribute(85, "style", "width:60%;font-weight:700; color:" + GetColor("headertext") + ";");
            __builder.AddMarkupContent(86, "<mj-text font-size=\"14px\">If you wish to use the platform in another language you can use Google Chrome and install the Google Translate extension and select your language of choice.</mj-text>");
            __builder.CloseElement();
            __builder.AddMarkupContent(87, "\r\n                    ");
            // This second cell takes whatever width remains beside the 60% text cell and holds the
            // same 180px button table used above.
            __builder.OpenElement(88, "td");
            __builder.OpenElement(89, "table");
            __builder.AddAttribute(90, "border", "0");
            __builder.AddAttribute(91, "cellspacing", "0");
            __builder.AddAttribute(92, "cellpadding", "0");
            __builder.AddAttribute(93, "width", "180px");
            __builder.AddAttribute(94, "align", "center");
            __builder.OpenElement(95, "tr");
            __builder.OpenElement(96, "td");
            __builder.AddAttribute(97, "align", "center");
            __builder.AddAttribute(98, "style", "background-color: " + GetColor("primary") + ";");
            __builder.OpenElement(99, "a");
            __builder.AddAttribute(100, "rel", "noopener");
            __builder.AddAttribute(101, "href", "https://chrome.google.com/webstore/detail/google-translate/aapbdbdomjkkjkaonfhkkikfgjllcleb?hl=en");
            __builder.AddAttribute(102, "target", "_blank");
            __builder.AddAttribute(103, "style", "font-size: 13px;  color: " + GetColor("bodytext") + "; font-weight: 700; text-decoration: none; padding: 10px 10px; border: 1px solid " + GetColor("primary") + "; display: inline-block;");
            __builder.AddContent(104, "Get Google Translate");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // Closes the second column and section. The optional contact block below then opens
            // its own section inside the still-open wrapper.
            __builder.CloseElement();
            __builder.CloseElement();
            // With the flag on, a whole extra section is added as fixed markup: a contact line
            // with a mail link, a 75px spacer and a small italic notice. None of it goes through
            // GetColor, so it keeps MJML's default colours.
            if (TemplateDetails?.ShowValdetorDetials ?? false)
            {
                __builder.AddMarkupContent(105, "<mj-section><mj-column><mj-text font-style=\"italic\" align=\"center\"> In the meantime if you have any questions please do not hesitate to contact us anytime at <a rel=\"noopener\" href=\"mailto:support@vendor.example\" target=\"_blank\" style=\"display: inline-block;\">support@vendor.example</a> , we’re here to help.</mj-text>\r\n                <mj-spacer height=\"75px\"></mj-spacer>\r\n                <mj-text font-size=\"10px\" font-style=\"italic\" align=\"center\">CONFIDENTIALITY NOTICE: The contents of this email message and any attachments are intended solely for the addressee(s) and may contain confidential and/or privileged information and may be legally protected from disclosure. If you are not the intended recipient of this message or their agent, or if this message has been addressed to you in error, please immediately alert the sender by reply email and then delete this message and any attachments. If you are not the intended recipient, you are hereby notified that any use, dissemination, copying, or storage of this message or its attachments is strictly prohibited.</mj-text></mj-column></mj-section>");
            }
            // Ends the mj-wrapper opened first, which encloses both sections and, when present,
            // the contact section.
            __builder.CloseElement();
        }
        #pragma warning restore 1998
        /// <summary>
        /// Nullable injected details. Every read uses ?. or a false default, so a null value hides
        /// branded content and leaves all colours to ApplicationTheme.
        /// </summary>
        [Inject]
        public EmailTemplateDetails? TemplateDetails { get; set; }
        /// <summary>
        /// Optional parameter with each field read guarded. A null Model renders the fixed text
        /// with no reset link and no setup lines.
        /// </summary>
        [Parameter]
        public WelcomeUserEmailModel? Model { get; set; } = null;
        /// <summary>
        /// Returns the ApplicationColors entry for the name when there is one, otherwise the
        /// theme's value. This template asks for "containerwrapper-alternate", "headertext",
        /// "primary" and "bodytext".
        /// </summary>
        private string GetColor(string name)
        {
            if(TemplateDetails?.ApplicationColors != null && TemplateDetails.ApplicationColors.TryGetValue(name, out var color))
            {
                return color;
            }
            return ApplicationTheme.GetHexColorFromName(name);
        }
    }
}
