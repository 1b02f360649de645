/*
 * Holds the result of CalculatorOccupancyOverTime: resource names, per-bin weekday statistics,
 * per-day traces and peaks, utilization rows and the resource-by-hour matrix, all filled by
 * Calculate. Lists start empty, so an early return leaves them empty rather than null.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Advanced.OccupancyOverTime
{
    public class CalculatorOccupancyOverTimeOutput : CalculatorOutputBase
    {
        /// <summary>
        /// Sorted resource names; ResourceDisplayNames, ResourceUtilizations and
        /// ResourceByHourMatrix rows are built in this order.
        /// </summary>
        public List<string> Resources { get; set; } = new();
        public List<string> ResourceDisplayNames { get; set; } = new();
        public int TotalCases { get; set; }
        /// <summary>
        /// At least 1 whenever any case is kept, even if no weekday appears in the data.
        /// </summary>
        public int TotalWeekdays { get; set; }

        // Time bin labels (e.g. "08:00", "08:05", ...)
        public List<string> TimeBinLabels { get; set; } = new();

        // Per-time-bin weekday averages and 90th percentiles
        public List<double> WeekdayAverage { get; set; } = new();
        /// <summary>
        /// Both lists hold one value per bin, in the same order as TimeBinLabels.
        /// </summary>
        public List<double> WeekdayP90 { get; set; } = new();

        // Per-day occupancy traces
        public List<DailyOccupancyTrace> DailyTraces { get; set; } = new();

        // Utilization
        public List<ResourceUtilizationResult> ResourceUtilizations { get; set; } = new();
        /// <summary>
        /// Mean of the per-resource utilization percentages.
        /// </summary>
        public double OverallUtilizationPercent { get; set; }

        // Resource-hour matrix: [resource index][hour 0-23]
        public List<List<double>> ResourceByHourMatrix { get; set; } = new();

        // Daily peaks
        public List<DailyPeakResult> DailyPeaks { get; set; } = new();
        public double AveragePeakConcurrent { get; set; }
        /// <summary>
        /// Highest bin count seen on any day, weekends included.
        /// </summary>
        public int MaxConcurrent { get; set; }
    }

    public class DailyOccupancyTrace
    {
        public string DateLabel { get; set; } = string.Empty;
        /// <summary>
        /// Raw per-bin case counts for that single day.
        /// </summary>
        public List<double> Values { get; set; } = new();
        public bool IsWeekend { get; set; }
    }

    public class ResourceUtilizationResult
    {
        public string ResourceName { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public double UtilizationPercent { get; set; }
        public double CasesPerWeekday { get; set; }
        public int TotalCases { get; set; }
    }

    public class DailyPeakResult
    {
        public string DateLabel { get; set; } = string.Empty;
        public int PeakCount { get; set; }
        public bool IsWeekend { get; set; }
    }
}
