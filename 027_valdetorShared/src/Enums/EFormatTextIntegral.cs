/*
 * Integer display formats: N0 for numeric, plus two Auto choices.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Shared.Enums
{
    public enum EFormatTextIntegral
    {
        [Display(Name = "Numeric")]
        N0,
        [Display(Name = "Auto")]
        A,
        [Display(Name = "Auto Fixed")]
        A1
    }
}
