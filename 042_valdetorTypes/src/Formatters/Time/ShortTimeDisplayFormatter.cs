/*
 * Applies the format string "t" to both DateTime and TimeSpan. For a DateTime this is the current
 * culture's short time, e.g. "3:45 PM" under en-US.
 */
using System;

namespace valdetor.Types.Formatters.Time
{
    public class ShortTimeDisplayFormatter : TimeDisplayFormatter
    {
        public override string Format(DateTime value)
        {
            return value.ToString("t");
        }

        public override string Format(TimeSpan value)
        {
            return value.ToString("t");
        }
    }
}
