namespace valdetor.Shared.Helpers;

/// <summary>
/// Helper class for formatting TimeSpan values with appropriate units
/// </summary>
public class TimeSpanFormatHelper
{
    /// <summary>
    /// Formats a TimeSpan value with appropriate units based on its magnitude
    /// </summary>
    /// <param name="duration">The TimeSpan to format</param>
    /// <returns>A formatted string with value and unit (e.g., "19.8 days", "3.7 hours", "45 minutes")</returns>
    public static string FormatTimeSpanValue(TimeSpan duration)
    {
        // Exactly zero returns the word "Zero", not a number with a unit.
        if (duration == TimeSpan.Zero)
        {
            return "Zero";
        }

        // The largest unit whose absolute total reaches 1 is used, so negative durations keep
        // their sign; anything under one second falls to milliseconds.
        double value;
        string unit;

        // Determine the appropriate unit and value based on magnitude
        if (Math.Abs(duration.TotalDays) >= 1)
        {
            value = duration.TotalDays;
            unit = "days";
        }
        else if (Math.Abs(duration.TotalHours) >= 1)
        {
            value = duration.TotalHours;
            unit = "hours";
        }
        else if (Math.Abs(duration.TotalMinutes) >= 1)
        {
            value = duration.TotalMinutes;
            unit = "minutes";
        }
        else if (Math.Abs(duration.TotalSeconds) >= 1)
        {
            value = duration.TotalSeconds;
            unit = "seconds";
        }
        else
        {
            value = duration.TotalMilliseconds;
            unit = "ms";
        }

        // Format with appropriate decimal places
        if (Math.Abs(value - Math.Truncate(value)) > 0.05)
        {
            // Reached when the fractional part exceeds 0.05: 1.5 days gives "1.5 days", 2.03 hours
            // gives "2 hours", 1.97 hours gives "2.0 hours".
            return $"{value:0.0} {unit}";
        }
        else
        {
            return $"{value:0} {unit}";
        }
    }
}
