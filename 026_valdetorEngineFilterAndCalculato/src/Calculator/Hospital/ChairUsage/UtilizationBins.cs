/*
 * Splits a time-of-day window into fixed-width bins. For each bin it counts how many scheduled and
 * actual visits overlap it and how many chairs are available. Initialize must run first: it aligns
 * the window to bin boundaries and builds the bins, and AddVisit throws while the array is still
 * empty. FillCapacity adds chair counts from capacity groups. The Calculate methods turn the
 * per-bin counts into minutes by multiplying by the bin width, and utilization is scheduled or
 * actual minutes divided by capacity minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Hospital.ChairUsage
{
    public class UtilizationBins
    {

        /// <summary>
        /// Bins are the "number of chairs utilized" for each bin
        /// </summary>
        public ChairUsageBin[] Bins { get; set; } = Array.Empty<ChairUsageBin>();

        public TimeSpan BinSize { get; set; } = TimeSpan.FromMinutes(15);
        public TimeSpan StartTime { get;  internal set; }
        public TimeSpan EndTime { get; internal set; }

        public void Initialize(TimeSpan binSize, TimeSpan startTime, TimeSpan endTime)
        {

            StartTime = startTime;
            EndTime = endTime;

            // The check runs on the raw times, before alignment.
            if (EndTime <= StartTime)
            {
                throw new ArgumentException("EndTime must be greater than StartTime.");
            }
            // With 15-minute bins, a window of 08:07 to 09:50 becomes 08:00 to 10:00.
            StartTime = AlignToBinBoundary(StartTime, binSize, roundDown: true);
            EndTime = AlignToBinBoundary(EndTime, binSize, roundDown: false);


            BinSize = binSize;

            // Both ends are aligned, so the span divides exactly: 120 / 15 gives 8 bins, starting
            // at 08:00, 08:15 and so on up to 09:45.
            int numberOfBins = CalculateNumberOfBins(StartTime, EndTime, BinSize);
            Bins = new ChairUsageBin[numberOfBins];

            for (int i = 0; i < numberOfBins; i++)
            {
                TimeSpan binStart = StartTime.Add(TimeSpan.FromTicks(BinSize.Ticks * i));
                Bins[i] = new ChairUsageBin
                {
                    Time = binStart,
                    Scheduled = 0,
                    Actual = 0,
                    Capacity = 0
                };
            }
        }


        /// <summary>
        /// Times are offsets on the same scale as StartTime, and any bin the visit touches counts
        /// as a whole bin.
        /// </summary>
        public void AddVisit(TimeSpan visitStart, TimeSpan visitDuration, bool isScheduled)
        {
            if (Bins.Length == 0)
            {
                throw new InvalidOperationException("Bins have not been initialized. Call Initialize() first.");
            }

            TimeSpan visitEnd = visitStart + visitDuration;

            int firstBinIndex = TimeToBinIndex(visitStart);
            // With StartTime 08:00, a 30-minute visit at 08:20 ends at 08:50. The first index is
            // 20/15 truncated to 1, and this gives ceil(50/15) = 4, so bins 1, 2 and 3 are
            // incremented.
            int lastBinIndex = (int)Math.Ceiling((visitEnd - StartTime).TotalMinutes / BinSize.TotalMinutes); // exclusive

            // Clamp to valid range
            firstBinIndex = Math.Max(firstBinIndex, 0);
            lastBinIndex = Math.Min(lastBinIndex, Bins.Length);

            for (int i = firstBinIndex; i < lastBinIndex; i++)
            {
                if (isScheduled)
                {
                    Bins[i].Scheduled++;
                }
                else
                {
                    Bins[i].Actual++;
                }
            }
        }

        public int TimeToBinIndex(TimeSpan time)
        {
            // The cast truncates toward zero, and the result is not checked against the array
            // length.
            return (int)((time - StartTime).TotalMinutes / BinSize.TotalMinutes);
        }


        /// <summary>
        /// Writes one line per bin, headed by that bin's start time.
        /// </summary>
        public void ConsolePrint()
        {
            for (int i = 0; i < Bins.Length; i++)
            {
                TimeSpan binTime = StartTime.Add(TimeSpan.FromTicks(BinSize.Ticks * i));
                Console.WriteLine($"{binTime:hh\\:mm\\:ss} - Count: {Bins[i]}");
            }
        }

        /// <summary>
        /// Calculate the number of bins needed to cover a span of time when divided by a bin width of Timespan
        /// </summary>
        private static int CalculateNumberOfBins(TimeSpan startTime, TimeSpan endTime, TimeSpan binSize)
        {
                return (int)((endTime - startTime).TotalMinutes / binSize.TotalMinutes);
        }

        /// <summary>
        /// The remainder is taken from zero ticks, so boundaries fall on multiples of the bin width
        /// from midnight, not from StartTime. For 08:07 with 15-minute bins, the remainder is 7
        /// minutes: rounding down gives 08:00, and rounding up adds 8 minutes to give 08:15.
        /// </summary>
        private static TimeSpan AlignToBinBoundary(TimeSpan time, TimeSpan binSize, bool roundDown)
        {
            long binTicks = binSize.Ticks;

            long remainder = time.Ticks % binTicks;

            if (roundDown)
            {
                return time.Subtract(TimeSpan.FromTicks(remainder));
            }

            // Round up to the next bin boundary
            if (remainder != 0)
            {
                return time.Add(TimeSpan.FromTicks(binTicks - remainder));
            }

            // Already aligned
            return time;
        }


        public void FillCapacity(List<CapacityGroup> capacityGroups)
        {
            // Overlapping groups add together, so two groups of 3 chairs over the same time give a
            // capacity of 6.
            foreach (var group in capacityGroups)
            {
                IncrementBinCapacity(group.StartTime, group.EndTime, group.NumberOfChairs);
            }
        }


        private void IncrementBinCapacity(TimeSpan startTime, TimeSpan endTime, int incrementCount)
        {
            // Calculate bin indices
            int startBinIndex = TimeToBinIndex(startTime);
            // The end index is exclusive. A group's times must fall inside the initialized window,
            // because the indices are used without clamping.
            int endBinIndex = TimeToBinIndex(endTime);

            // Increment capacity for each bin in the range
            for (int i = startBinIndex; i < endBinIndex; i++)
            {
                Bins[i].Capacity += incrementCount;
            }
        }

        /// <summary>
        /// Calculates the total capacity available in minutes.
        /// </summary>
        public int CalculateTotalCapacityMinutes()
        {
            // Four bins of 3 chairs at 15 minutes each give 12 × 15 = 180 minutes.
            return (int)(Bins.Sum(b => b.Capacity) *  BinSize.TotalMinutes);
        }

        internal int CalculateTotalScheduledMinutes()
        {
            return (int)(Bins.Sum(b => b.Scheduled) * BinSize.TotalMinutes);
        }
        internal int CalculateTotalActualMinutes()
        {
            return (int)(Bins.Sum(b => b.Actual) * BinSize.TotalMinutes);
        }


        /// <summary>
        /// Calculates the scheduled utilization as a fraction of total capacity.
        /// </summary>
        internal double CalculateScheduledUtilization()
        {
            double totalCapacity = CalculateTotalCapacityMinutes();
            double totalScheduled = CalculateTotalScheduledMinutes();
            // With no capacity filled, the double division returns NaN or infinity instead of
            // throwing. Because visits count whole bins, the result can be larger than the true
            // share of time in use.
            return (double)totalScheduled / totalCapacity;
        }

        /// <summary>
        /// Calculates the actual utilization as a fraction of total capacity.
        /// </summary>
        internal double CalculateActualUtilization()
        {
            double totalCapacity = CalculateTotalCapacityMinutes();
            double totalActual = CalculateTotalActualMinutes();
            return (double)totalActual / totalCapacity;
        }


    }
}
