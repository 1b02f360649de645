using System;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Hospital.ChairUsage
{
    /// <summary>
    /// Class to hold the utilization time series data for chair usage
    /// </summary>
    public class ChairUsageBin
    {
        public TimeSpan Time { get; set; } // Start of the bin (e.g., 00:00, 00:15, etc.)
        public int Scheduled { get; set; } // Number of visits scheduled during the bin timespan
        /// <summary>
        /// Counts visits, not minutes; a visit spanning three bins adds one to each.
        /// </summary>
        public int Actual {  get; set; } // Number of visits actual during the bin timespane
        public int Capacity { get; set; } // Number of chairs available during the bin timespan
    }
}
