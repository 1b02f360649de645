/*
 * Shows a value as whole months of 30.436875 days, which is the years formatter's 365.2425 divided
 * by 12. For example, 45 days → 1.48 → "1 Month" and 61 days → 2.004 → "2 Months".
 */
using System;

namespace valdetor.Types.Formatters.Time
{
    public class TimeInMonthsDisplayFormatter : TimeDisplayFormatter
    {
        public override string Format(DateTime value)
        {
            // A time of day is under one day, so this overload rounds to "0 Month".
            double months = Math.Round(value.TimeOfDay.TotalDays / 30.436875);
            if (months > 1)
            {
                return $"{months:0.##} Months";
            }

            return $"{months:0.##} Month";
        }

        public override string Format(TimeSpan value)
        {
            double months = Math.Round(value.TotalDays / 30.436875);
            if (months > 1)
            {
                return $"{months:0.##} Months";
            }

            return $"{months:0.##} Month";
        }
    }
}
