/*
 * Renders a DateTime as a short date followed by a short time, both taken from Option.Culture when
 * it is set and from the current culture otherwise.
 */
using System;

namespace valdetor.Types.Formatters.Date
{
    public class ShortDateShortTimeDisplayFormatter : DateDisplayFormatter
    {
        public DisplayFormatterOption Option { get; }

        public ShortDateShortTimeDisplayFormatter(DisplayFormatterOption option)
        {
            Option = option;
        }

        public ShortDateShortTimeDisplayFormatter()
        {
        }

        public override string Format(DateTime date)
        {
            // With a culture, the two patterns are joined by a space into one custom format, e.g.
            // "M/d/yyyy h:mm tt" for en-US. Without one, the two strings are concatenated with a
            // space.
            return Option?.Culture == null
                ? date.ToShortDateString() + " " + date.ToShortTimeString()
                : date.ToString(
                    Option.Culture.DateTimeFormat.ShortDatePattern + " " + Option.Culture.DateTimeFormat.ShortTimePattern, Option.Culture);
        }
    }
}
