/*
 * Top-level Blazor component for an alerts email, taking a ValdetorAlerts model and a shared
 * EmailTemplateDetails service. During initialization it requires the injected details and writes
 * a template version onto them, so other components that read the same instance see it. Colour
 * names resolve through overrides, then the theme.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Email.Alert.Dto;
using valdetor.Email.TemplateModels;
using System;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.Email.TemplateGenerator.Templates.Alerts
{
    public partial class EmailAlerts
    {
        [Parameter]
        public ValdetorAlerts Model { get; set; }

        [Inject]
        public EmailTemplateDetails TemplateDetails { get; set; }

        protected override void OnInitialized()
        {
            // Initialization fails with ArgumentNullException when no EmailTemplateDetails was
            // injected.
            ArgumentNullException.ThrowIfNull(TemplateDetails, "TemplateDetails in EmailShowDataGrids should never be null");
            // This writes to the injected shared instance, not to a local copy, so it affects
            // every reader of the same details object.
            TemplateDetails.TemplateVersion = "2023.321";
            base.OnInitialized();
        }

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
