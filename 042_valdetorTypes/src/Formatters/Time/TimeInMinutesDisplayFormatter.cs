/*
 * Shows a value as whole minutes, rounded by Math.Round's to-even midpoint rule: 90.5 minutes →
 * "90 Minutes", and 0.4 → "0 Minute" because the plural form needs more than one. A DateTime
 * contributes only its time of day.
 */
using System;

namespace valdetor.Types.Formatters.Time
{
    public class TimeInMinutesDisplayFormatter : TimeDisplayFormatter
    {
        public override string Format(DateTime value)
        {
            double minutes = Math.Round(value.TimeOfDay.TotalMinutes);
            if (minutes > 1)
            {
                return $"{minutes:0.##} Minutes";
            }

            return $"{minutes:0.##} Minute";
        }

        public override string Format(TimeSpan value)
        {
            double minutes = Math.Round(value.TotalMinutes);
            if (minutes > 1)
            {
                return $"{minutes:0.##} Minutes";
            }

            return $"{minutes:0.##} Minute";
        }
    }
}
