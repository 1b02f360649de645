/*
 * Describes one activity of a process map: its index, name, case and event counts, its event rows
 * and an optional duration per entry, from which the mean, sum, median, standard deviation and
 * maximum are derived.
 */
using valdetor.Engine.Model.Super;
using System;
using System.Linq;
using valdetor.Engine.SuperMath;


namespace valdetor.Engine.FilterAndCalculator.ProcessMap
{
    public class ActivityNode
    {
        public int CacheIndex { get; set; }
        public string Name { get; set; }

        public int CaseCount { get; set; }
        public int EventCount { get; set; }

        public TimeSpan?[] Durations { get; set; }

        public SuperEventRow[] EventRows { get; set; }

        public TimeSpan DurationMean => SuperStatistics.Mean(NoneNullDurations);

        public TimeSpan DurationSum => SuperStatistics.Sum(NoneNullDurations);

        public TimeSpan DurationMedian => SuperStatistics.Median(NoneNullDurations);

        public TimeSpan DurationStdev => SuperStatistics.StandardDeviation(NoneNullDurations);

        public TimeSpan DurationMax => SuperStatistics.Max(NoneNullDurations);

        /// <summary>
        /// Drops the null entries of Durations so the statistics above see only known durations,
        /// and a null Durations array yields an empty array. Each statistic rebuilds this array on
        /// every access.
        /// </summary>
        public TimeSpan[] NoneNullDurations
        {
            get
            {
                if (Durations != null)
                {
                    return Durations.Where(p => p.HasValue && p.HasValue).Select(p => p.Value).ToArray();
                }
                return Array.Empty<TimeSpan>();
            }
        }
    }
}
