/*
 * Carries the culture the date formatters use; a null Culture means the current culture.
 */
using System.Globalization;

namespace valdetor.Types.Formatters
{
    public class DisplayFormatterOption
    {
        public CultureInfo Culture { get; set; }
    }
}
