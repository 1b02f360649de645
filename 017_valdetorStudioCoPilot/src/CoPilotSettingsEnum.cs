using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.CoPilot
{
    /// <summary>
    /// How much data is shared with the Copilot.
    /// </summary>
    public enum CoPilotSettingsEnum
    {
        /// <summary>
        /// Each level shares more than the one before it, so code may compare levels numerically.
        /// </summary>
        [Display(Name = "Off", Description = "Disables the Copilot and the window will not be shown.")]
        Level_0 = 0,

        /// <summary>
        /// Level_1 keeps the Copilot visible while sharing nothing, unlike Level_0, which hides it.
        /// </summary>
        [Display(Name = "No Data", Description = "No data is shared with the Copilot. It can be used to ask generic questions about process mining but will not be able to provide any responses about the data.")]
        Level_1 = 1,

        [Display(Name = "Activity and Attribute Names", Description = "Only the names of activities and attributes are shared with the Copilot so it can respond to questions about the dataset.")]
        Level_2 = 2,

        /// <summary>
        /// Calculated values are shared here, but raw record values are shared only at Level_4.
        /// </summary>
        [Display(Name = "Activities, Attributes, and Calculated Values", Description = "The names of activities and attributes as well as all calculated values are shared with the Copilot so it can respond to questions about the dataset. Calculate values include things like time between activities, durations, payment timeliness, etc.")]
        Level_3 = 3,

        [Display(Name = "All Data", Description = "All information is shared with the Copilot so it can respond to specific questions about the data as well as process mining insights.")]
        Level_4 = 4,

        /// <summary>
        /// The copilot panels' default: the panel's own base knowledge is shared, and where it cannot be loaded the
        /// Copilot answers from the assistant's instructions alone.
        /// </summary>
        [Display(Name = "Panel Knowledge", Description = "The knowledge of the page the Copilot sits on is shared; without it the Copilot answers from its instructions alone.")]
        PrimaryWithFallback = 5,

        /// <summary>
        /// The Python actions copilot: the Python environment of the action is shared.
        /// </summary>
        [Display(Name = "Actions", Description = "The Python environment of the action is shared with the Copilot.")]
        Actions = 6,

        /// <summary>
        /// Another name for Level_0 (Copilot off).
        /// </summary>
        None = Level_0
    }
}
