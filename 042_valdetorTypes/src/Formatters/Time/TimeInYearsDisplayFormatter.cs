/*
 * Shows a value in years of 365.2425 days. The DateTime overload rounds its time of day and gets
 * "0 Year". The TimeSpan overload rounds up, so 1 day → "1 Year", 400 days → "2 Years", and zero →
 * "0 Year".
 */
using System;

namespace valdetor.Types.Formatters.Time
{
    [Serializable]
    public class TimeInYearsDisplayFormatter : TimeDisplayFormatter
    {
        public override string Format(DateTime value)
        {
            double years = Math.Round(value.TimeOfDay.TotalDays / 365.2425);
            if (years > 1)
            {
                return $"{years:0.##} Years";
            }

            return $"{years:0.##} Year";
        }

        public override string Format(TimeSpan value)
        {
            double years = Math.Ceiling(value.TotalDays / 365.2425);
            if (years > 1)
            {
                return $"{years:0.##} Years";
            }

            return $"{years:0.##} Year";
        }
    }
}
