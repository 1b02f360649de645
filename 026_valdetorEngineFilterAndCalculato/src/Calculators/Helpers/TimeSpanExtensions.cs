/*
 * Summary statistics (mean, max, min, median and standard deviation) over a sequence of TimeSpans.
 * Each one returns zero for an empty sequence. Results are computed in seconds as doubles and
 * turned back into TimeSpans through SecondsToTimespanSafe. That method maps NaN and infinity to
 * zero and clamps values to the range a TimeSpan can hold. Every statistic enumerates its input
 * more than once, so a lazy sequence is evaluated repeatedly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Helpers
{
    public static class TimeSpanExtensions
    {
        public static TimeSpan Mean(this IEnumerable<TimeSpan> timeSpans)
        {
            if (timeSpans.Count() == 0)
                return SecondsToTimespanSafe(0.0);

            return SecondsToTimespanSafe(timeSpans.Average(t => t.TotalSeconds));
        }

        public static TimeSpan Max(this IEnumerable<TimeSpan> timeSpans)
        {
            if (timeSpans.Count() == 0)
                return SecondsToTimespanSafe(0.0);

            // The long cast drops fractional seconds toward zero, so a maximum of 90.7 s comes
            // back as 90 s.
            return SecondsToTimespanSafe((long)timeSpans.Max(t => t.TotalSeconds));
        }

        public static TimeSpan Min(this IEnumerable<TimeSpan> timeSpans)
        {
            if (timeSpans.Count() == 0)
                return SecondsToTimespanSafe(0.0);

            // Same truncation as Max; -1.5 s becomes -1 s because the cast rounds toward zero.
            return SecondsToTimespanSafe((long)timeSpans.Min(t => t.TotalSeconds));
        }

        public static TimeSpan Median(this IEnumerable<TimeSpan> timeSpans)
        {
            if (timeSpans.Count() == 0)
                return SecondsToTimespanSafe(0.0);

            var sortedNumbers = timeSpans.OrderBy(t => t).ToArray();

            // For an even count, the two middle values are averaged. For example, 10, 20, 30 and
            // 40 s use indexes 2 and 1 and give 25 s.
            if (sortedNumbers.Length % 2 == 0)
            {
                var middleIndexHigh = sortedNumbers.Length / 2;
                return SecondsToTimespanSafe((sortedNumbers[middleIndexHigh].TotalSeconds + sortedNumbers[middleIndexHigh - 1].TotalSeconds) / 2);
            }
            else
            {
                var middleIndex = sortedNumbers.Length / 2;
                // For an odd count, the middle element is returned unchanged, with no conversion
                // through seconds; for three items this is index 1.
                return sortedNumbers[middleIndex];
            }
        }

        /// <summary>
        /// as_sample true divides the squared deviations by n - 1, so a single value gives zero.
        /// False divides by n, the population deviation.
        /// </summary>
        public static TimeSpan Stdev(this IEnumerable<TimeSpan> timeSpans, bool as_sample = true)
        {
            if (timeSpans.Count() == 0)
                return SecondsToTimespanSafe(0.0);

            TimeSpan mean = timeSpans.Mean();
            // The deviation is measured from the mean after its round trip through
            // SecondsToTimespanSafe, not from the raw double average.
            double sum = timeSpans.Select(value => (value.TotalSeconds - mean.TotalSeconds) * (value.TotalSeconds - mean.TotalSeconds)).Sum();

            if (as_sample)
            {
                int denominator = timeSpans.Count() - 1;

                if (denominator > 0)
                    return SecondsToTimespanSafe(Math.Sqrt(sum / denominator));
                else
                    return TimeSpan.Zero;
            }

            return SecondsToTimespanSafe(Math.Sqrt(sum / timeSpans.Count()));
        }

        /// <summary>
        /// Since .NET does not provide overloaded constructor or method to convert seconds into TimeSpan 
        /// we use the static FromSeconds method.It converts seconds into a TimeSpan precision where 1 tick 
        /// unit of TimeSpan = 100 nanoseconds.It rounds the seconds and manipulates the ticks.
        /// </summary>
        public static TimeSpan SecondsToTimespanSafe (this double seconds)
        {
            if (double.IsNaN(seconds) || double.IsInfinity(seconds))
            {
                return TimeSpan.Zero;
            }
            // Clamping keeps TimeSpan.FromSeconds within the range it accepts, so an oversized
            // result becomes the largest or smallest TimeSpan instead of failing.
            if (seconds > TimeSpan.MaxValue.TotalSeconds)
            {
                seconds = TimeSpan.MaxValue.TotalSeconds;
            }
            if (seconds < TimeSpan.MinValue.TotalSeconds)
            {
                seconds = TimeSpan.MinValue.TotalSeconds;
            }
            return TimeSpan.FromSeconds(seconds);
        }
    }
}
