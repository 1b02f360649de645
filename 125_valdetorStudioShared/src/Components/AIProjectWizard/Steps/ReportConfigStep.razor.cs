/*
 * Gives the report-configuration wizard step a localized description of whichever report type the
 * shared wizard state has selected. The description is read from State on each call, so it follows
 * the current selection without any stored copy.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Components.AIProjectWizard.Models;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.AIProjectWizard.Steps
{
    /// <summary>
    /// Wizard step: configure report type and email notification settings.
    /// </summary>
    public partial class ReportConfigStep : ComponentBase
    {
        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; } = null!;

        [Parameter]
        public AIProjectWizardState State { get; set; } = null!;

        /// <summary>
        /// Gets the human-readable description for the selected report type.
        /// </summary>
        private string GetReportDescription()
        {
            // Any report type not listed here, including an unset value, yields an empty string,
            // so no description text is shown.
            return State.SelectedReportType switch
            {
                AIReportType.InsightsReport => L["AIWizard.Report.Description.Insights"],
                AIReportType.ProcessAnalystReport => L["AIWizard.Report.Description.ProcessAnalyst"],
                AIReportType.GrcReport => L["AIWizard.Report.Description.Grc"],
                _ => ""
            };
        }
    }
}
