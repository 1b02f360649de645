using System.ComponentModel.DataAnnotations;

namespace valdetor.AutomatedActions.Models
{

    /// <summary>
    /// Action Trigger By type
    /// </summary>
    public enum ActionTriggerByType
    {
        /// <summary>
        /// Triggered manual
        /// </summary>
        Manual = 0,

        /// <summary>
        /// Trigger by scheduler
        /// </summary>
        Scheduler = 1
    }
}

namespace valdetor.AutomatedActions
{
    /// <summary>
    /// The Display names are the labels shown for each trigger kind.
    /// </summary>
    public enum ActionTriggerTypeEnum
    {
        /// <summary>
        /// Value is On Schedule
        /// </summary>
        [Display(Name = "On Schedule")]
        Schedule = 0,
        /// <summary>
        /// Value is On Dataset Update
        /// </summary>
        [Display(Name = "On Dataset Update")]
        DatasetUpdate = 1,
        /// <summary>
        /// Value is On Enrichment Complete
        /// </summary>
        [Display(Name = "On Enrichment Complete")]
        EnrichmentComplete = 2
    }
}
