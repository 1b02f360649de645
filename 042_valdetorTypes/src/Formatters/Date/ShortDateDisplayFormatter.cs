/*
 * Renders a DateTime as a short date. It uses Option.Culture's short date pattern with that
 * culture when one is set, and the current culture's otherwise.
 */
using System;

namespace valdetor.Types.Formatters.Date
{
    public class ShortDateDisplayFormatter : DateDisplayFormatter
    {
        public DisplayFormatterOption Option { get; }

        public ShortDateDisplayFormatter(DisplayFormatterOption option)
        {
            Option = option;
        }

        /// <summary>
        /// Leaves Option null, so Format uses ToShortDateString.
        /// </summary>
        public ShortDateDisplayFormatter()
        {
        }

        public override string Format(DateTime date)
        {
            return Option?.Culture == null
                ? date.ToShortDateString()
                : date.ToString(Option.Culture.DateTimeFormat.ShortDatePattern, Option.Culture);
        }
    }
}
