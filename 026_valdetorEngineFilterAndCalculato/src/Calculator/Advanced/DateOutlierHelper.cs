/*
 * Turns dates into sorted tick counts and takes the 25th and 75th percentiles. It widens their gap
 * by 1.5 interquartile ranges on each side to get outlier bounds, which are clamped to DateTime's
 * range.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
    public class DateOutlierHelper
    {
        public static (DateTime lower, DateTime upper) GetDateOutlierBounds(List<DateTime> dates)
        {
            var data = dates.Select(d => (double)d.Ticks).OrderBy(t => t).ToList();
            double q1 = GetPercentile(data, 25);
            double q3 = GetPercentile(data, 75);
            double iqr = q3 - q1;
            double lowerBound = q1 - 1.5 * iqr;
            // Example: Q1 on day 10 and Q3 on day 20 give a 10-day range and bounds at day -5 and
            // day 35.
            double upperBound = q3 + 1.5 * iqr;

            var lowerDate = ToDateClamped(lowerBound);
            var upperDate = ToDateClamped(upperBound);

            return (lowerDate, upperDate);
        }

        private static DateTime ToDateClamped(double ticks)
        {
            // A fence below tick 0 or past the maximum would make the constructor throw, so it is
            // pinned to the end value.
            if (ticks <= DateTime.MinValue.Ticks) return DateTime.MinValue;
            if (ticks >= DateTime.MaxValue.Ticks) return DateTime.MaxValue;
            return new DateTime((long)ticks);
        }

        private static double GetPercentile(List<double> sortedData, double percentile)
        {
            int n = sortedData.Count;
            if (n == 0)
            {
                throw new InvalidOperationException("Cannot compute percentile for an empty list.");
            }

            // This is a one-based position with linear interpolation: for n = 4 and the 25th
            // percentile the index is 1.75, giving data[0] + 0.75 × (data[1] − data[0]).
            double index = (n - 1) * (percentile / 100.0) + 1;

            if (index == 1)
            {
                return sortedData[0];
            }
            else if (index == n)
            {
                return sortedData[n - 1];
            }
            else
            {
                int lowerIndex = (int)index;
                double fraction = index - lowerIndex;
                return sortedData[lowerIndex - 1] + fraction * (sortedData[lowerIndex] - sortedData[lowerIndex - 1]);
            }
        }
    }
}
