using valdetor.Engine.FilterAndCalculator.Calculators.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{



    /// <summary>
    /// Timing statistics for every observed occurrence of one activity directly following another.
    /// </summary>
    public class DirectFollowMatrixItem
    {
        public List<DirectFollowPair> FollowPairsList { get; set; }

        /// <summary>
        /// Average time between last and activity in the list
        /// </summary>
        public TimeSpan FollowAverageTime { get; private set; }

        /// <summary>
        /// The max time between the last activity in the list
        /// </summary>
        public TimeSpan FollowMaxTime { get; private set; }

        /// <summary>
        /// The median time between the first and last activity in the list
        /// </summary>
        public TimeSpan FollowMedianTime { get; private set; }

        /// <summary>
        /// The standard deviation time between the last and activity in the list
        /// </summary>
        public TimeSpan FollowStdevTime { get; private set; }

        /// <summary>
        /// The total number of times we've seen this time
        /// </summary>
        public int FollowCount => FollowPairsList.Count;

        public DirectFollowMatrixItem()
        {
            FollowPairsList = new List<DirectFollowPair>();
        }

        public void CalculateValues()
        {
            // With no pairs all times stay at TimeSpan.Zero.
            if (FollowPairsList.Count > 0)
            {
                var followAvgTime = FollowPairsList.Average(p => p.Duration.TotalSeconds);
                FollowAverageTime = followAvgTime.SecondsToTimespanSafe();

                var maxTimeSpan = FollowPairsList.Max(p => p.Duration.TotalSeconds);
                FollowMaxTime = maxTimeSpan.SecondsToTimespanSafe();

                // Takes the upper middle element for even counts with no averaging; durations 1,
                // 3, 5 and 9 seconds give 5.
                var medianPair = FollowPairsList.OrderBy(p => p.Duration.TotalSeconds).Skip(FollowPairsList.Count / 2).Take(1).ToArray();
                FollowMedianTime = medianPair[0].Duration;

                // With exactly one pair the sample formula divides zero by zero, giving NaN
                // seconds.
                FollowStdevTime = CalculateStdev(FollowPairsList).SecondsToTimespanSafe();
            }

        }

        public static double CalculateStdev(List<DirectFollowPair> followPairsList, bool as_sample = true)
        {
            var meanSeconds = followPairsList.Average(p => p.Duration.TotalSeconds);
            // Sum of squared differences from the mean in seconds; durations 2 and 4 give 1 + 1 =
            // 2.
            var sum = followPairsList.Select(value => (value.Duration.TotalSeconds - meanSeconds) * (value.Duration.TotalSeconds - meanSeconds)).Sum();
            if (as_sample)
            {
                var count = followPairsList.Count();
                // Sample standard deviation divides by n minus 1; for 2 and 4 this is the square
                // root of 2 over 1, about 1.41 seconds.
                return Math.Sqrt(sum / (count - 1));
            }

            return Math.Sqrt(sum / followPairsList.Count());
        }
    }
}
