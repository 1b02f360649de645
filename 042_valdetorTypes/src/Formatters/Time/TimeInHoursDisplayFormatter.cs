/*
 * Shows a value as whole hours, rounded by Math.Round's default to-even rule on midpoints: 2.5
 * hours → "2 Hours" and 1.4 → "1 Hour". A DateTime contributes only its time of day.
 */
using System;

namespace valdetor.Types.Formatters.Time
{
    public class TimeInHoursDisplayFormatter : TimeDisplayFormatter
    {
        public override string Format(DateTime value)
        {
            double hours = Math.Round(value.TimeOfDay.TotalHours);
            if (hours > 1)
            {
                return $"{hours:0.##} Hours";
            }

            return $"{hours:0.##} Hour";
        }

        public override string Format(TimeSpan value)
        {
            double hours = Math.Round(value.TotalHours);
            if (hours > 1)
            {
                return $"{hours:0.##} Hours";
            }

            return $"{hours:0.##} Hour";
        }
    }
}
