/*
 * Renders the title block below the header from the shared EmailTemplateDetails. A large Title
 * band and a SubTitle band sit on the primary colour, followed by a padded BodyText section on the
 * alternate container colour. Each section appears only when its text is not null or whitespace,
 * and they are independent, so any subset may render and all-blank values render nothing. No
 * wrapper encloses them; the layout places them straight into mj-body.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Email.TemplateModels;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.Email.TemplateGenerator.Templates.Shared
{
    public class EmailSubBody : ComponentBase
    {
        [Inject]
        public EmailTemplateDetails? TemplateDetails { get; set; }
        /// <summary>
        /// Looks the name up in ApplicationColors first and otherwise asks ApplicationTheme, so a
        /// missing TemplateDetails still yields theme colours.
        /// </summary>
        private string GetColor(string name)
        {
            if (TemplateDetails?.ApplicationColors != null && TemplateDetails.ApplicationColors.TryGetValue(name, out var color))
            {
                return color;
            }
            return ApplicationTheme.GetHexColorFromName(name);
        }
        #pragma warning restore 1998
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The ?. inside IsNullOrWhiteSpace makes a null TemplateDetails read as blank, so each
            // section is skipped rather than throwing.
            if (!string.IsNullOrWhiteSpace(TemplateDetails?.Title))
            {
                __builder.OpenElement(0, "mj-section");
                __builder.AddAttribute(1, "padding", "10px");
                __builder.AddAttribute(2, "background-color", GetColor("primary"));
                __builder.OpenElement(3, "mj-column");
                __builder.AddAttribute(4, "padding", "0px");
                __builder.OpenElement(5, "mj-text");
                __builder.AddAttribute(6, "align", "center");
                __builder.AddAttribute(7, "font-size", "26px");
                __builder.AddAttribute(8, "font-weight", "700");
                // The title uses the headertext colour against the primary background, while the
                // subtitle and body below use bodytext.
                __builder.AddAttribute(9, "color", GetColor("headertext"));
                __builder.AddContent(10, TemplateDetails?.Title);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(TemplateDetails?.SubTitle))
            {
                __builder.OpenElement(11, "mj-section");
                __builder.AddAttribute(12, "padding", "5px");
                __builder.AddAttribute(13, "background-color", GetColor("primary"));
                __builder.OpenElement(14, "mj-column");
                __builder.AddAttribute(15, "padding", "0px");
                __builder.OpenElement(16, "mj-text");
                __builder.AddAttribute(17, "align", "center");
                __builder.AddAttribute(18, "font-size", "20px");
                __builder.AddAttribute(19, "font-weight", "500");
                __builder.AddAttribute(20, "color", GetColor("bodytext"));
                // No ?. is needed here, because the check above fails for a null TemplateDetails
                // and this branch runs only with it set.
                __builder.AddContent(21, TemplateDetails.SubTitle);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(TemplateDetails?.BodyText))
            {
                __builder.OpenElement(22, "mj-section");
                __builder.AddAttribute(23, "padding", "50px");
                __builder.AddAttribute(24, "background-color", GetColor("containerwrapper-alternate"));
                __builder.OpenElement(25, "mj-column");
                __builder.AddAttribute(26, "padding", "0px");
                __builder.OpenElement(27, "mj-text");
                __builder.AddAttribute(28, "font-size", "16px");
                __builder.AddAttribute(29, "color", GetColor("bodytext"));
                // BodyText is added as a text frame, so HTML inside it is encoded and shows
                // literally rather than being interpreted.
                __builder.AddContent(30, TemplateDetails?.BodyText);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
    }
}
