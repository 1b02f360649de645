/*
 * Renders a DateTime with the standard "f" pattern (long date, short time) in the current culture.
 */
using System;

namespace valdetor.Types.Formatters.Date
{
    public class LongDateShortTimeDisplayFormatter : DateDisplayFormatter
    {
        public override string Format(DateTime date)
        {
            return date.ToString("f");
        }
    }
}
