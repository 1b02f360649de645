/*
 * Time-of-day window with a chair count, which FillCapacity adds to each bin it covers.
 */
using System;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Hospital.ChairUsage
{
    public class CapacityGroup
    {
        public required TimeSpan StartTime { get; set; }
        public required TimeSpan EndTime { get; set; }
        public int NumberOfChairs { get; set; }
    }
}
