using System;
using System.Globalization;

namespace valdetor.Studio.ActionSteps.Insights
{
    /// <summary>
    /// Helper methods for formatting content values for display in reports.
    /// Handles durations, percentages, numbers, and other common formats.
    /// </summary>
    public static class FormatHelpers
    {
        private const double SecondsPerMinute = 60;
        private const double SecondsPerHour = 3600;
        private const double SecondsPerDay = 86400;
        private const double SecondsPerWeek = 604800;

        /// <summary>
        /// Format a duration value (in seconds) to a human-readable string.
        /// E.g., 86400 -> "1 day", 3600 -> "1 hour"
        /// </summary>
        public static string FormatDuration(double? seconds, int precision = 1)
        {
            // Null, NaN and infinity all render as "N/A", the convention shared by every formatter
            // here.
            if (!seconds.HasValue || double.IsNaN(seconds.Value) || double.IsInfinity(seconds.Value))
                return "N/A";

            var value = seconds.Value;

            // Negative durations are shown as "N/A" rather than with a minus sign.
            if (value < 0)
                return "N/A";

            // Zero is special-cased to read "0 seconds" instead of going through FormatWithUnit.
            if (value == 0)
                return "0 seconds";

            // Each branch picks the largest unit the value reaches: 5400 seconds gives 1.5 hours,
            // 90000 gives about 1 day, 1209600 gives 2 weeks.
            if (value < SecondsPerMinute)
                return FormatWithUnit(value, "second", precision);

            if (value < SecondsPerHour)
                return FormatWithUnit(value / SecondsPerMinute, "minute", precision);

            if (value < SecondsPerDay)
                return FormatWithUnit(value / SecondsPerHour, "hour", precision);

            if (value < SecondsPerWeek)
                return FormatWithUnit(value / SecondsPerDay, "day", precision);

            // Weeks are the largest unit, so a year shows as roughly 52.1 weeks.
            return FormatWithUnit(value / SecondsPerWeek, "week", precision);
        }

        /// <summary>
        /// Format a duration value to days specifically.
        /// </summary>
        public static string FormatDurationAsDays(double? seconds, int precision = 1)
        {
            if (!seconds.HasValue || double.IsNaN(seconds.Value) || double.IsInfinity(seconds.Value))
                return "N/A";

            // Unlike FormatDuration, zero gives "0 days" and small values are not moved to smaller
            // units, e.g. 3600 gives "0 days" at precision 1.
            var days = seconds.Value / SecondsPerDay;
            if (days < 0)
                return "N/A";

            return FormatWithUnit(days, "day", precision);
        }

        /// <summary>
        /// Format a duration value to hours specifically.
        /// </summary>
        public static string FormatDurationAsHours(double? seconds, int precision = 1)
        {
            if (!seconds.HasValue || double.IsNaN(seconds.Value) || double.IsInfinity(seconds.Value))
                return "N/A";

            var hours = seconds.Value / SecondsPerHour;
            if (hours < 0)
                return "N/A";

            return FormatWithUnit(hours, "hour", precision);
        }

        /// <summary>
        /// Format a percentage value (0-1 range is converted to 0-100%).
        /// </summary>
        public static string FormatPercent(double? value, int precision = 1, bool isDecimal = true)
        {
            if (!value.HasValue || double.IsNaN(value.Value) || double.IsInfinity(value.Value))
                return "N/A";

            // With isDecimal, 0.256 gives "25.6%"; without it the value is already a percentage
            // and 25.6 gives the same text.
            var percentValue = isDecimal ? value.Value * 100 : value.Value;
            return $"{percentValue.ToString($"F{precision}", CultureInfo.InvariantCulture)}%";
        }

        /// <summary>
        /// Format a number with thousands separators.
        /// </summary>
        public static string FormatNumber(double? value, int precision = 0)
        {
            if (!value.HasValue || double.IsNaN(value.Value) || double.IsInfinity(value.Value))
                return "N/A";

            // Values within 0.0001 of a whole number are rounded to it and cast to long, so 2.99995
            // shows as "3".
            if (precision == 0 && Math.Abs(value.Value - Math.Round(value.Value)) < 0.0001)
            {
                return ((long)Math.Round(value.Value)).ToString("N0", CultureInfo.InvariantCulture);
            }

            return value.Value.ToString($"N{precision}", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Format an integer with thousands separators.
        /// </summary>
        public static string FormatNumber(int? value)
        {
            if (!value.HasValue)
                return "N/A";

            return value.Value.ToString("N0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Format a long with thousands separators.
        /// </summary>
        public static string FormatNumber(long? value)
        {
            if (!value.HasValue)
                return "N/A";

            return value.Value.ToString("N0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Format a decimal value with specified precision.
        /// </summary>
        public static string FormatDecimal(double? value, int precision = 2)
        {
            if (!value.HasValue || double.IsNaN(value.Value) || double.IsInfinity(value.Value))
                return "N/A";

            return value.Value.ToString($"F{precision}", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Format a change value with sign indicator.
        /// </summary>
        public static string FormatTrend(double? value, int precision = 1)
        {
            if (!value.HasValue || double.IsNaN(value.Value) || double.IsInfinity(value.Value))
                return "N/A";

            // Zero gets a "+" sign; negatives carry their own minus from ToString. The value is
            // taken as already in percent units.
            var sign = value.Value >= 0 ? "+" : "";
            return $"{sign}{value.Value.ToString($"F{precision}", CultureInfo.InvariantCulture)}%";
        }

        /// <summary>
        /// Format a multiplier value (e.g., rework multiplier).
        /// </summary>
        public static string FormatMultiplier(double? value, int precision = 1)
        {
            if (!value.HasValue || double.IsNaN(value.Value) || double.IsInfinity(value.Value))
                return "N/A";

            return $"{value.Value.ToString($"F{precision}", CultureInfo.InvariantCulture)}x";
        }

        /// <summary>
        /// Format a date value.
        /// </summary>
        public static string FormatDate(DateTime? date)
        {
            if (!date.HasValue)
                return "N/A";

            // Only month and year are shown, so two dates in the same month look identical.
            return date.Value.ToString("MMM yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Format a date range.
        /// </summary>
        public static string FormatDateRange(DateTime? start, DateTime? end)
        {
            if (!start.HasValue || !end.HasValue)
                return "N/A";

            return $"{FormatDate(start)} - {FormatDate(end)}";
        }

        /// <summary>
        /// Format a date and time value (for case dates, etc.).
        /// </summary>
        public static string FormatDateTime(DateTime? date)
        {
            if (!date.HasValue)
                return "N/A";

            return date.Value.ToString("MMM d, yyyy HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parse a string to DateTime, returning null if parsing fails.
        /// </summary>
        public static DateTime? ParseDate(string dateString)
        {
            if (string.IsNullOrWhiteSpace(dateString))
                return null;

            // RoundtripKind keeps the Kind from the text, so an ISO string ending in "Z" parses as
            // UTC with no local-time conversion.
            if (DateTime.TryParse(dateString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var result))
                return result;

            return null;
        }

        /// <summary>
        /// Safely convert an object to double, returning null if conversion fails.
        /// </summary>
        public static double? ParseNumber(object value)
        {
            if (value == null)
                return null;

            if (value is double d)
                return d;

            if (value is int i)
                return i;

            if (value is long l)
                return l;

            if (value is decimal m)
                return (double)m;

            if (value is float f)
                return f;

            // NumberStyles.Any accepts thousands separators, currency symbols and parentheses, so
            // "(1,000)" parses as -1000.
            if (value is string s && double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
                return result;

            return null;
        }

        /// <summary>
        /// Escape text for safe HTML display.
        /// </summary>
        public static string EscapeHtml(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            return System.Web.HttpUtility.HtmlEncode(text);
        }

        /// <summary>
        /// Truncate text with ellipsis if too long.
        /// </summary>
        public static string Truncate(string text, int maxLength)
        {
            // A null input returns an empty string; text at or under maxLength is returned
            // unchanged.
            if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
                return text ?? string.Empty;

            // The three-character ellipsis counts toward maxLength, so maxLength below 3 makes
            // Substring throw.
            return text.Substring(0, maxLength - 3) + "...";
        }

        /// <summary>
        /// Format a value with appropriate unit suffix.
        /// Handles pluralization (1 day vs 2 days).
        /// </summary>
        private static string FormatWithUnit(double value, string unit, int precision)
        {
            // Rounding happens before trimming, so 1.04 at precision 1 becomes "1.0" and then "1".
            var formatted = value.ToString($"F{precision}", CultureInfo.InvariantCulture);

            // Remove trailing zeros after decimal if precision allows
            if (precision > 0 && formatted.Contains('.'))
            {
                // Trimming only happens when a decimal point exists, so whole numbers such as "10"
                // keep their zeros.
                formatted = formatted.TrimEnd('0').TrimEnd('.');
            }

            // Handle pluralization
            var pluralSuffix = Math.Abs(value - 1.0) > 0.0001 ? "s" : "";

            return $"{formatted} {unit}{pluralSuffix}";
        }

        /// <summary>
        /// Format a value based on format type string (as used in manifests).
        /// </summary>
        public static string FormatValue(object value, string format)
        {
            if (value == null)
                return "N/A";

            var numericValue = ParseNumber(value);

            // Format names are matched case-insensitively; format must be non-null or this throws.
            return format.ToLowerInvariant() switch
            {
                "number" => FormatNumber(numericValue, precision: 0),
                "integer" => FormatNumber(numericValue is double d ? (int)d : (int?)null),
                "decimal" => FormatDecimal(numericValue),
                "percent" => FormatPercent(numericValue, isDecimal: true),
                "percent_raw" => FormatPercent(numericValue, isDecimal: false),
                "duration" => FormatDuration(numericValue),
                "duration_days" => FormatDurationAsDays(numericValue),
                "duration_hours" => FormatDurationAsHours(numericValue),
                "multiplier" => FormatMultiplier(numericValue),
                "trend" => FormatTrend(numericValue),
                "date" => FormatDate(ParseDate(value.ToString())),
                "datetime" => FormatDateTime(ParseDate(value.ToString())),
                "date_range" => value.ToString() ?? "N/A",
                "string" => value.ToString() ?? "N/A",
                _ => value.ToString() ?? "N/A"
            };
        }
    }
}
