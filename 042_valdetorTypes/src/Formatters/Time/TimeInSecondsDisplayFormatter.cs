/*
 * Shows a value as whole seconds, rounded by Math.Round's to-even midpoint rule: 2.5 seconds → "2
 * Seconds" and 0.4 → "0 Second". A DateTime contributes only its time of day, so the result stays
 * below a day's seconds.
 */
using System;

namespace valdetor.Types.Formatters.Time
{
    [Serializable]
    public class TimeInSecondsDisplayFormatter : TimeDisplayFormatter
    {
        public override string Format(DateTime value)
        {
            double seconds = Math.Round(value.TimeOfDay.TotalSeconds);
            if (seconds > 1)
            {
                return $"{seconds:0.##} Seconds";
            }

            return $"{seconds:0.##} Second";
        }

        public override string Format(TimeSpan value)
        {
            double seconds = Math.Round(value.TotalSeconds);
            if (seconds > 1)
            {
                return $"{seconds:0.##} Seconds";
            }

            return $"{seconds:0.##} Second";
        }
    }
}
