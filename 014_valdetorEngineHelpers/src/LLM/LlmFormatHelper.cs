/*
 * Turns values into short display strings, mainly for JSON handed to a language model.
 * GetTextValueForJson picks a format from the value's runtime type: floating-point numbers get
 * fewer decimals as they grow, dates drop a midnight time, and TimeSpans go through
 * ConvertTimeSpanToText, which prints them in one unit using FormatDouble. GetBestDurationType
 * picks a single unit from the largest of many spans, so CreateJsonFromTable can show a whole
 * column in the same unit. GetTextValue is a separate path keyed on a declared column type, and it
 * writes durations with FormatDuration.
 */
using valdetor.Engine.SuperMath;
using System;

namespace valdetor.Engine.Helpers.LLM
{
    public class LlmFormatHelper
    {
        /// <summary>
        /// Converts a value to string optimized for LLM json use.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="timeSpanDurationTypeEnum">Optional. If not set it will be calculated automatically</param>
        /// <returns></returns>
        public static string GetTextValueForJson(object? value, TimeSpanDurationTypeEnum? timeSpanDurationTypeEnum = null)

        {
            // Null and DBNull both yield an empty string, so missing cells appear as "" rather
            // than being dropped.
            if (value == null) return string.Empty;
            if (value == DBNull.Value) return string.Empty;

            var type = value.GetType();
            string? result = null;

            // Matches the exact runtime type, so int, decimal, string and other unlisted types
            // fall through to the ToString at the end.
            switch (type)
            {
                case Type when type == typeof(double):
                case Type when type == typeof(float):
                    double dVal = Convert.ToDouble(value);
                    // Larger magnitudes get fewer decimals: 25.5 gives "25.50", 3.14159 gives
                    // "3.142", 0.5 gives "0.5000". The decimal separator follows the current
                    // culture.
                    if (Math.Abs(dVal) >= 10)
                    {
                        result = dVal.ToString("0.00");
                    }
                    else if (Math.Abs(dVal) >= 1)
                    {
                        result = dVal.ToString("0.000");
                    }
                    else
                    {
                        result = dVal.ToString("0.0000");
                    }
                    break;

                case Type when type == typeof(bool):
                    if (Convert.ToBoolean(value))
                    {
                        result = "true";
                    }
                    else
                    {
                        result = "false";
                    }
                    break;

                case Type when type == typeof(DateTime):
                    DateTime dt = Convert.ToDateTime(value);
                    // A value at exactly midnight is printed as a date only; any other time adds
                    // hours, minutes and seconds, without fractional seconds or an offset.
                    if (dt.TimeOfDay == TimeSpan.Zero)
                    {
                        result = dt.ToString("yyyy-MM-dd"); // Only date part
                    }
                    else
                    {
                        result = dt.ToString("yyyy-MM-ddTHH:mm:ss"); // Includes time part
                    }
                    break;

                case Type when type == typeof(TimeSpan):
                    // Returns directly because the duration text is final and needs no ToString
                    // fallback.
                    return ConvertTimeSpanToText((TimeSpan)value, timeSpanDurationTypeEnum);
            }

            // Reached for types without a case; value is non-null here, so the empty-string
            // fallback only covers a null ToString result.
            result ??= value?.ToString() ?? string.Empty;
            return result;
        }

        /// <summary>
        /// A unit passed in wins; otherwise the unit comes from this single value, so values in one
        /// column can differ in unit unless the caller supplies one. For example, 90 minutes picks
        /// Hours and prints "1.50 hours".
        /// </summary>
        private static string ConvertTimeSpanToText(TimeSpan timeSpanValue, TimeSpanDurationTypeEnum? timeSpanDurationTypeEnum)
        {
            if (timeSpanDurationTypeEnum == null)
                timeSpanDurationTypeEnum = ChooseBestDurationType(timeSpanValue);

            if (timeSpanDurationTypeEnum != null)
            {
                switch (timeSpanDurationTypeEnum)
                {
                    case TimeSpanDurationTypeEnum.Seconds:
                        return FormatDouble(timeSpanValue.TotalSeconds) + " seconds";

                    case TimeSpanDurationTypeEnum.Minutes:
                        return FormatDouble(timeSpanValue.TotalMinutes) + " minutes";

                    case TimeSpanDurationTypeEnum.Hours:
                        return FormatDouble(timeSpanValue.TotalHours) + " hours";

                    case TimeSpanDurationTypeEnum.Days:
                        return FormatDouble(timeSpanValue.TotalDays) + " days";

                    case TimeSpanDurationTypeEnum.Weeks:
                        return FormatDouble(timeSpanValue.TotalDays / 7.0) + " weeks";

                    // Months and years use a 365.25-day year, so 730.5 days gives "24 months" or
                    // "2 years".
                    case TimeSpanDurationTypeEnum.Months:
                        return FormatDouble(timeSpanValue.TotalDays / 365.25 * 12) + " months";

                    case TimeSpanDurationTypeEnum.Years:
                        return FormatDouble(timeSpanValue.TotalDays / 365.25) + " years";
                }
            }
            // Only reached for an enum value without a case above, because ChooseBestDurationType
            // never returns null.
            return "";

        }

        /// <summary>
        /// Cut-offs: under 60 s seconds, under 60 min minutes, under 24 h hours, under 7 days days,
        /// under 365.25 days weeks, under twelve such years months, otherwise years. Negative spans
        /// fall below every cut-off and come out in seconds.
        /// </summary>
        private static TimeSpanDurationTypeEnum? ChooseBestDurationType(TimeSpan timeSpanValue)
        {
            if (timeSpanValue.TotalSeconds < 60)
            {
                return TimeSpanDurationTypeEnum.Seconds;
            }
            else if (timeSpanValue.TotalMinutes < 60)
            {
                return TimeSpanDurationTypeEnum.Minutes;
            }
            else if (timeSpanValue.TotalHours < 24)
            {
                return TimeSpanDurationTypeEnum.Hours;
            }
            else if (timeSpanValue.TotalDays < 7)
            {
                return TimeSpanDurationTypeEnum.Days;
            }
            else if (timeSpanValue.TotalDays < 365.25)
            {
                return TimeSpanDurationTypeEnum.Weeks;
            }
            else if (timeSpanValue.TotalDays < 365.25 * 12)
            {
                return TimeSpanDurationTypeEnum.Months;
            }
            else
            {
                return TimeSpanDurationTypeEnum.Years;
            }
        }


        /// <summary>
        /// Switches on the declared type, not the value's runtime type, so value must really be of
        /// dataType or the conversions and the TimeSpan cast may throw. It has no bool case, unlike
        /// GetTextValueForJson.
        /// </summary>
        public static string GetTextValue(Type dataType, object? value)
        {
            string? result = null;
            if (value == null || value == DBNull.Value) return string.Empty;

            switch (dataType)
            {
                case Type when dataType == typeof(double):
                case Type when dataType == typeof(float):
                    double dVal = Convert.ToDouble(value);
                    if (Math.Abs(dVal) >= 10)
                    {
                        result = dVal.ToString("0.00");
                    }
                    else if (Math.Abs(dVal) >= 1)
                    {
                        result = dVal.ToString("0.000");
                    }
                    else
                    {
                        result = dVal.ToString("0.0000");
                    }
                    break;

                case Type when dataType == typeof(DateTime):
                    DateTime dt = Convert.ToDateTime(value);
                    if (dt.TimeOfDay == TimeSpan.Zero)
                    {
                        result = dt.ToString("yyyy-MM-dd"); // Only date part
                    }
                    else
                    {
                        result = dt.ToString("yyyy-MM-ddTHH:mm:ss"); // Includes time part
                    }
                    break;

                case Type when dataType == typeof(TimeSpan):
                    TimeSpan ts = (TimeSpan)value;
                    // Picks the largest unit with at least one whole unit: 36 hours gives "1.5
                    // days" and 90 seconds gives "1.5 minutes".
                    if (ts.TotalDays >= 1)
                    {
                        result = FormatDuration(ts.TotalDays, "day");
                    }
                    else if (ts.TotalHours >= 1)
                    {
                        result = FormatDuration(ts.TotalHours, "hour");
                    }
                    else if (ts.TotalMinutes >= 1)
                    {
                        result = FormatDuration(ts.TotalMinutes, "minute");
                    }
                    else
                    {
                        result = FormatDuration(ts.TotalSeconds, "second");
                    }
                    break;


                default:
                    break;
            }

            result ??= value?.ToString() ?? string.Empty;
            return result;
        }

        /// <summary>
        /// The unit is plural unless value is exactly 1, and at most two decimals are printed
        /// without trailing zeros: (1, "day") gives "1 day" and (2.5, "hour") gives "2.5 hours".
        /// </summary>
        public static string FormatDuration(double value, string unit)
        {
            string unitText = value == 1 ? unit : unit + "s";
            return $"{value:0.##} {unitText}";
        }

        /// <summary>
        /// Whole numbers print without decimals (3 gives "3"). Otherwise more decimals are kept as
        /// the magnitude shrinks, so small values keep their digits: 12.34 gives "12.3", 0.05 gives
        /// "0.0500" and 0.005 gives "0.005000".
        /// </summary>
        public static string FormatDouble(double value)
        {
            // Both zero and negative zero return "0" here.
            if (value == 0)
            {
                return "0";
            }

            if (HasNoDecimalValue(value))
            {
                return value.ToString();
            }

            if (Math.Abs(value) >= 10)
            {
                return value.ToString("0.0");
            }
            else if (Math.Abs(value) >= 1)
            {
                return value.ToString("0.00");
            }
            else if (Math.Abs(value) >= 0.1)
            {
                return value.ToString("0.000");
            }
            else if (Math.Abs(value) >= 0.01)
            {
                return value.ToString("0.0000");
            }
            else if (Math.Abs(value) >= 0.001)
            {
                return value.ToString("0.000000");
            }
            else
            {
                return value.ToString("0.0000000");
            }
        }

        private static bool HasNoDecimalValue(double value)
        {
            return (value == Math.Truncate(value));
        }

        public static string FormatPercentage(double value)
        {
            return value.ToString("0.00") + " %";
        }

        /// <summary>
        /// Scales a fraction to percent first: 0.125 gives "12.50 %", whereas
        /// FormatPercentage(12.5) gives the same text.
        /// </summary>
        public static string FormatPercentageFromZeroToOne(double value)
        {
            double valueTimes100 = 100 * value;
            return valueTimes100.ToString("0.00") + " %";
        }

        /// <summary>
        /// Uses only the largest TotalSeconds, so the biggest value stays readable and smaller ones
        /// become fractions. An empty array, or one with only zero or negative spans, gives
        /// Seconds. The cut-offs are 60 s, one hour, one day, one week, a twelfth of a 365-day year
        /// (2,628,000 s) and a 365-day year. These differ from ChooseBestDurationType, where weeks
        /// last up to a full year.
        /// </summary>
        internal static TimeSpanDurationTypeEnum GetBestDurationType(TimeSpan[] timeSpanArray)
        {
            double maxSeconds = 0;
            foreach (var timeSpan in timeSpanArray)
            {
                if (timeSpan.TotalSeconds > maxSeconds)
                {
                    maxSeconds = timeSpan.TotalSeconds;
                }
            }

            if (maxSeconds < 60.0)
            {
                return TimeSpanDurationTypeEnum.Seconds;
            }
            else if (maxSeconds < 3600)
            {
                return TimeSpanDurationTypeEnum.Minutes;
            }
            else if (maxSeconds < 24 * 3600)
            {
                return TimeSpanDurationTypeEnum.Hours;
            }
            else if (maxSeconds < 7 * 24* 3600.0)
            {
                return TimeSpanDurationTypeEnum.Days;
            } else if (maxSeconds < 365 * 24 * 3600.0 / 12)
            {
                return TimeSpanDurationTypeEnum.Weeks;
            }
            else if (maxSeconds < 365 * 24 * 3600.0)
            {
                return TimeSpanDurationTypeEnum.Months;
            }
            else
            {
                return TimeSpanDurationTypeEnum.Years;
            }

        }
    }
}
