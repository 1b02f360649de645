/*
 * Renders a DateTime as a long date. It uses Option.Culture's long date pattern with that culture
 * when a culture is set, and the current culture otherwise.
 */
using System;

namespace valdetor.Types.Formatters.Date
{
    public class LongDateDisplayFormatter : DateDisplayFormatter
    {
        public DisplayFormatterOption Option { get; }

        public LongDateDisplayFormatter(DisplayFormatterOption option)
        {
            Option = option;
        }

        /// <summary>
        /// Leaves Option null, so Format falls back to ToLongDateString.
        /// </summary>
        public LongDateDisplayFormatter()
        {
        }

        public override string Format(DateTime date)
        {
            return Option?.Culture == null
                ? date.ToLongDateString()
                : date.ToString(Option.Culture.DateTimeFormat.LongDatePattern, Option.Culture);
        }
    }
}
