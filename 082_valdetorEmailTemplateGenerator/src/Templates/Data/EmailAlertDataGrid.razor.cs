/*
 * Component that takes a list of ShowData models and requires the injected EmailTemplateDetails.
 * On initialization it throws when the details are missing, then stamps the template version onto
 * the shared details object. GetColor prefers the per-template colour map and otherwise asks
 * ApplicationTheme.
 */
using valdetor.Email.TemplateModels;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.Email.TemplateGenerator.Templates.Data
{
    public partial class EmailShowDataGrids
    {
        [Parameter]
        public List<ShowData> Model { get; set; }

        [Inject]
        private EmailTemplateDetails TemplateDetails { get; set; }

        protected override void OnInitialized()
        {
            ArgumentNullException.ThrowIfNull(TemplateDetails, "TemplateDetails in EmailShowDataGrids should never be null");
            // This overwrites the version on the injected shared object, so the last component to
            // initialize decides the value.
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
