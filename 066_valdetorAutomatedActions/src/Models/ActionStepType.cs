using System.ComponentModel.DataAnnotations;

namespace valdetor.AutomatedActions.Models
{
    /// <summary>
    /// Kind of work a step performs. Display names are user-facing labels; Unknown (0) is the
    /// default for an unset value.
    /// </summary>
    public enum ActionStepType
    {
        /// <summary>
        /// Value is Unknown
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Value is  Script Action
        /// </summary>
        [Display(Name =" Script Action")]
        ScriptAction = 1,
        /// <summary>
        /// Value is ValdetorEmail
        /// </summary>
        [Display(Name = "Valdetor Email")]
        ValdetorEmail = 2,
        /// <summary>
        /// Value is PowerBI
        /// </summary>
        [Display(Name = "Move Data to PowerBI")]
        PowerBI = 3,
        /// <summary>
        /// Value is ImportSQL
        /// </summary>
        [Display(Name = "Import SQL Data")]
        ImportSQL = 4,
        /// <summary>
        /// Value is ValdetorAlertEmail
        /// </summary>
        [Display(Name = "Valdetor Alert Email")]
        ValdetorAlertEmail = 5
    }
}
