/*
 * Shows a value in days with up to two decimals and no other rounding. A TimeSpan uses TotalDays;
 * a DateTime uses only its time of day, so it is always under one day.
 */
using System;

namespace valdetor.Types.Formatters.Time
{
    public class TimeInDaysDisplayFormatter : TimeDisplayFormatter
    {
        public override string Format(DateTime value)
        {
            double days = value.TimeOfDay.TotalDays;
            // The plural form is used only above one, so 1.5 → "1.5 Days" and 0.5 → "0.5 Day".
            if (days > 1)
            {
                return $"{days:0.##} Days";
            }

            return $"{days:0.##} Day";
        }

        public override string Format(TimeSpan value)
        {
            double days = value.TotalDays;
            if (days > 1)
            {
                return $"{days:0.##} Days";
            }

            return $"{days:0.##} Day";
        }
    }
}
