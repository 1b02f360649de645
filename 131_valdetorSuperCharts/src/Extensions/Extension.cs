/*
 * Compares values by serializing both to JSON, and converts this library's TimeUnit and
 * DurationFormat enums into AMCharts time units and into duration format strings read from each
 * member's Description attribute.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace valdetor.SuperCharts.Extensions
{
    public static class Extension
    {
        /// <summary>
        /// Two values count as equal when their Newtonsoft JSON text matches exactly, so their
        /// types need not match: an int 1 and a long 1 both give "1" and compare equal, and two
        /// nulls both give "null".
        /// </summary>
        public static bool IsEqualTo<S, T>(this S source, T target)
        {
            var sourceString = JsonConvert.SerializeObject(source);
            var targetString = JsonConvert.SerializeObject(target);
            return sourceString.Equals(targetString, StringComparison.Ordinal);
        }

        /// <summary>
        /// Maps each named unit one to one; None and any undefined value fall through to
        /// Millisecond.
        /// </summary>
        public static AMCharts.TimeUnit ToAMChartTimeUnit(this TimeUnit timeUnit)
        {
            switch (timeUnit)
            {
                case TimeUnit.Milliseconds:
                    return AMCharts.TimeUnit.Millisecond;
                case TimeUnit.Seconds:
                    return AMCharts.TimeUnit.Second;
                case TimeUnit.Minutes:
                    return AMCharts.TimeUnit.Minute;
                case TimeUnit.Hours:
                    return AMCharts.TimeUnit.Hour;
                case TimeUnit.Days:
                    return AMCharts.TimeUnit.Day;
                case TimeUnit.Weeks:
                    return AMCharts.TimeUnit.Week;
                case TimeUnit.Months:
                    return AMCharts.TimeUnit.Month;
                case TimeUnit.Years:
                    return AMCharts.TimeUnit.Year;
            }

            return AMCharts.TimeUnit.Millisecond;
        }

        /// <summary>
        /// Looks up the enum field by its name and returns its Description text, e.g. Days gives "d
        /// 'days'"; None has no attribute and an undefined numeric value finds no field, and both
        /// return an empty string.
        /// </summary>
        public static string AsDurationFormat(this TimeUnit timeUnit)
        {
            var result = typeof(TimeUnit).GetField(timeUnit.ToString());

            if (result != null)
            {
                var attributes = (DescriptionAttribute[])result.GetCustomAttributes(typeof(DescriptionAttribute), false);
                return attributes == null || attributes.Length == 0 ? string.Empty : attributes[0].Description;
            }

            return string.Empty;
        }

        public static string AsDurationFormat(this DurationFormat durationFormat)
        {
            var result = typeof(DurationFormat).GetField(durationFormat.ToString());

            if (result != null)
            {
                var attributes = (DescriptionAttribute[])result.GetCustomAttributes(typeof(DescriptionAttribute), false);
                return attributes.Length == 0 ? string.Empty : attributes[0].Description;
            }

            return string.Empty;
        }
    }
}
