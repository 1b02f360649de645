/*
 * Component for a ValdetorMonday email that receives its model as a parameter and the shared
 * EmailTemplateDetails by injection. Colour lookups check the details' ApplicationColors first and
 * fall back to ApplicationTheme.GetHexColorFromName.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Email.TemplateModels;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.Email.TemplateGenerator.Templates.ValdetorMondays
{
    public partial class EmailValdetorMonday
    {
        [Parameter] public ValdetorMonday Model { get; set; }
        [Inject] public EmailTemplateDetails TemplateDetails { get; set; }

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
