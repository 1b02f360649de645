/*
 * Renders the closing band of the e-mail: one mj-wrapper in the primary colour with up to three
 * centred rows. These are a fixed tagline when ShowValdetorDetials is true, a link to BaseUrl when
 * it is set, and a small version line when TemplateVersion is set. Each row tests only its own
 * field, so when none apply the wrapper is emitted empty. GetUrl shortens BaseUrl to the text
 * shown for that link.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Email.TemplateModels;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.Email.TemplateGenerator.Templates.Shared
{
    public class EmailFooter : ComponentBase
    {
        [Inject]
        public EmailTemplateDetails? TemplateDetails { get; set; }

        /// <summary>
        /// Same lookup as in the templates: a palette entry first, then the theme colour for that
        /// name.
        /// </summary>
        private string GetColor(string name)
        {
            if (TemplateDetails?.ApplicationColors != null && TemplateDetails.ApplicationColors.TryGetValue(name, out var color))
            {
                return color;
            }
            return ApplicationTheme.GetHexColorFromName(name);
        }

        private string? GetUrl()
        {
            string? doamin;
            if (!string.IsNullOrWhiteSpace(TemplateDetails?.BaseUrl))
            {
                try
                {
                    doamin = new Uri(TemplateDetails.BaseUrl).Host;
                }
                catch (Exception)
                {
                    doamin = TemplateDetails?.BaseUrl;
                }
            } else
            {
                return string.Empty;
            }           
            return doamin;
        }

        public ValdetorEmailFooterModel FooterModel { get; set; } = new ValdetorEmailFooterModel();
        #pragma warning restore 1998
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "mj-wrapper");
            __builder.AddAttribute(1, "background-color", GetColor("primary"));
            // A null TemplateDetails counts as false, so the tagline is hidden.
            if (TemplateDetails?.ShowValdetorDetials ?? false)
            {
                __builder.OpenElement(2, "mj-section");
                __builder.AddAttribute(3, "padding", "0px");
                __builder.OpenElement(4, "mj-column");
                __builder.OpenElement(5, "mj-text");
                __builder.AddAttribute(6, "align", "center");
                __builder.AddAttribute(7, "color", GetColor("bodytext"));
                __builder.AddAttribute(8, "font-weight", "700");
                __builder.AddContent(9, "AI-Driven Process Mining and Automation");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(TemplateDetails?.BaseUrl))
            {
                __builder.OpenElement(10, "mj-section");
                __builder.AddAttribute(11, "padding", "0px");
                __builder.OpenElement(12, "mj-column");
                __builder.AddAttribute(13, "padding", "0px");
                __builder.OpenElement(14, "mj-text");
                __builder.AddAttribute(15, "align", "center");
                __builder.AddAttribute(16, "font-size", "12px");
                __builder.AddAttribute(17, "color", GetColor("bodytext"));
                __builder.OpenElement(18, "a");
                // The anchor sets the bodytext colour inline and removes the underline, so the
                // link text matches the surrounding footer text instead of a default link style.
                __builder.AddAttribute(19, "style", "color:" + GetColor("bodytext") + ";text-decoration: none;");
                // The href is the full BaseUrl, while the visible text is only the host from
                // GetUrl.
                __builder.AddAttribute(20, "href", TemplateDetails?.BaseUrl);
                __builder.AddContent(21, GetUrl());
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(TemplateDetails?.TemplateVersion))
            {
                __builder.OpenElement(22, "mj-section");
                __builder.AddAttribute(23, "padding", "0px");
                __builder.OpenElement(24, "mj-column");
                __builder.AddAttribute(25, "padding", "0px");
                __builder.OpenElement(26, "mj-text");
                __builder.AddAttribute(27, "align", "center");
                __builder.AddAttribute(28, "font-size", "9px");
                __builder.AddAttribute(29, "color", GetColor("bodytext"));
                // The version string is appended after a fixed label and added as text, so it is
                // encoded rather than read as markup.
                __builder.AddContent(30, "Version: " + TemplateDetails?.TemplateVersion);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
