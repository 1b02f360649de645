/*
 * Date-time display formats; the members d, D, f, G and s have the same names as .NET standard
 * date format specifiers, and each Display attribute labels its option.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Shared.Enums
{
    public enum EFormatTextDateTime
    {
        [Display(Name = "Short Date")]
        d,
        [Display(Name = "Long Date")]
        D,
        [Display(Name = "Full Date")]
        f,
        [Display(Name = "General")]
        G,
        [Display(Name = "ISO 8061")]
        s,
        [Display(Name = "ISO DateTime")]
        ISODateTime,
        [Display(Name = "ISO Date")]
        ISODate,
        [Display(Name = "US Date")]
        MMMDYYYY
    }
}
