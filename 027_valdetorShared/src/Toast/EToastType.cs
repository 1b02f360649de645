using System.ComponentModel.DataAnnotations;

namespace valdetor.Super.Components.Toast;

public enum EToastType
{
    Information,
    Success,
    Warning,
    Error,

    // Other spellings the callers use for the same kinds; the display names keep the title the
    // same whichever name the value is printed with.
    [Display(Name = nameof(Information))]
    Info = Information,
    [Display(Name = nameof(Success))]
    success = Success,
    [Display(Name = nameof(Error))]
    Danger = Error
}
