/*
 * Alert schedule options; each Display attribute gives the name shown for that option.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Shared.Enums
{
    public enum EAlertSchedule
    {
        [Display(Name = "valdetor Mondays")]
        valdetorMondays,
        [Display(Name = "Daily")]
        Daily,
        [Display(Name = "Every Weekday")]
        EveryWeekday
    }
}
