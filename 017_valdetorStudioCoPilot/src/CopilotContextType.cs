/*
 * Lists the six contexts a Copilot instance can work in, each with a display name and a
 * description for the UI, numbered 0 to 5 so that an unset value means General.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.CoPilot
{
    /// <summary>
    /// The context a Copilot instance works in.
    /// </summary>
    public enum CopilotContextType
    {
        [Display(Name = "General", Description = "General-purpose Copilot with no specific context")]
        General = 0,

        [Display(Name = "Notebook Analysis", Description = "Copilot for analyzing notebooks with calculations, filters, and activities")]
        Notebook = 1,

        [Display(Name = "Dashboard", Description = "Copilot for analyzing dashboards and investigation data")]
        Dashboard = 2,

        [Display(Name = "Data Designer", Description = "Copilot for ETL operations and data schema design")]
        DataDesigner = 3,

        [Display(Name = "Enrichment", Description = "Copilot for enrichment operations and Python operators")]
        Enrichment = 4,

        /// <summary>
        /// The value here is 5, while CoPilotSettingsEnum.Actions is 6, so the two cannot be
        /// converted by casting the number.
        /// </summary>
        [Display(Name = "Actions", Description = "Copilot for Python actions and automation")]
        Actions = 5
    }
}
