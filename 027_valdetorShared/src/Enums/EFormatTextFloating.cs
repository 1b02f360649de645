/*
 * Floating-point display formats; G, C0, C2, F and P0 have the same names as .NET numeric format
 * strings, while the members starting with A are the named Auto options.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Shared.Enums
{
    public enum EFormatTextFloating
    {
        [Display(Name = "General")]
        G,
        [Display(Name = "Currency")]
        C0,
        [Display(Name = "Currency")]
        C2,
        [Display(Name = "Fixed-Point")]
        F,
        [Display(Name = "Percentage")]
        P0,
        [Display(Name = "Auto")]
        A,
        [Display(Name = "Auto Fixed")]
        A1,
        [Display(Name = "Auto Currency")]
        AC,
        [Display(Name = "Auto Currency Fixed")]
        A1C
    }
}
