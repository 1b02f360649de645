/*
 * Shows a value as whole weeks, from days divided by 7 and then rounded: 10 days → 1.43 → "1 Week"
 * and 11 days → 1.57 → "2 Weeks". A DateTime's time of day is under a week, so it rounds to "0
 * Week".
 */
using System;

namespace valdetor.Types.Formatters.Time
{
    public class TimeInWeeksDisplayFormatter : TimeDisplayFormatter
    {
        public override string Format(DateTime value)
        {
            double weeks = Math.Round(value.TimeOfDay.TotalDays / 7);
            if (weeks > 1)
            {
                return $"{weeks:0.##} Weeks";
            }

            return $"{weeks:0.##} Week";
        }

        public override string Format(TimeSpan value)
        {
            double weeks = Math.Round(value.TotalDays / 7);
            if (weeks > 1)
            {
                return $"{weeks:0.##} Weeks";
            }

            return $"{weeks:0.##} Week";
        }
    }
}
