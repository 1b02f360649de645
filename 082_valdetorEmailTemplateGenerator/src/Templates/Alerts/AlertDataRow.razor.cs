/*
 * Computes how a single alert row's priority bar is split for rendering, and resolves colour names
 * for the markup. On initialization the alert's PriorityScore is capped at 100 and scaled onto 14
 * segments. Colours come from the injected template details first and fall back to the application
 * theme.
 */
using Microsoft.AspNetCore.Components;
using valdetor.Email.TemplateModels;
using System;
using valdetor.Email.Alert.Dto;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.Email.TemplateGenerator.Templates.Alerts
{
    public partial class AlertDataRow
    {
        [Inject]
        public EmailTemplateDetails TemplateDetails { get; set; }

        [Parameter]
        public AlertItem Model { get; set; }

        /// <summary>
        /// Number of the 14 bar segments that are filled; it stays 0 when Model is null.
        /// </summary>
        public double BarPercentage { get; private set; }
        /// <summary>
        /// Unfilled segments, so that filled plus unfilled is always 14 once a model is set.
        /// </summary>
        public double RemainingBarPercentage { get; private set; }

        protected override void OnInitialized()
        {
            var newPrioritySCore = 0.0;
            if (Model is null)
            {
                return;
            }

            // Scores of 100 or more are capped at 100, so the filled count never goes above 14.
            if (Model.PriorityScore >= 100)
            {
                newPrioritySCore = 100;
            }
            else
            {
                newPrioritySCore = Model.PriorityScore;
            }

            // Floor rounds down, so a score of 57 gives 0.57 * 14 = 7.98, which becomes 7 filled
            // and 7 remaining.
            BarPercentage = Math.Floor((newPrioritySCore / 100) * 14);
            RemainingBarPercentage = 14 - BarPercentage;
        }

        /// <summary>
        /// Looks the name up in the injected colour overrides, and uses the theme's colour only
        /// when there is no override.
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
