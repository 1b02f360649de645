/*
 * Shared email header component that resolves colour names through the injected template details
 * or the theme. Its HeaderModel is a plain property, not a Parameter, and starts as an empty new
 * instance, so it is never null by default.
 */
using valdetor.Email.TemplateModels;
using Microsoft.AspNetCore.Components;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.Email.TemplateGenerator.Templates.Shared
{
    public partial class EmailHeader
    {
        [Inject]
        public EmailTemplateDetails TemplateDetails { get; set; }

        public ValdetorEmailHeaderModel HeaderModel { get; set; } = new ValdetorEmailHeaderModel();

        /// <summary>
        /// Uses the override map when it is present and contains the name, and otherwise uses
        /// ApplicationTheme.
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
