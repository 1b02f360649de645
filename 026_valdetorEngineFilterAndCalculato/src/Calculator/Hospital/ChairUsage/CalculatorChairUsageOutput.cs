/*
 * Chair usage calculator output, with the binned chair time series, the capacity groups, the
 * utilization fractions and the visit counts.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using System;
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Hospital.ChairUsage
{
    public class CalculatorChairUsageOutput : CalculatorOutputBase
    {
        public UtilizationBins ChairBins { get; set; } = new UtilizationBins();

        public List<CapacityGroup> CapacityGroups { get; set; } = new List<CapacityGroup>();

        public CalculatorChairUsageOutput()
        {
        }

        /// <summary>
        /// Both values are read from ChairBins, so they hold the bin-aligned window once the bins
        /// are initialized.
        /// </summary>
        public TimeSpan StartTime => ChairBins.StartTime;
        public TimeSpan EndTime => ChairBins.EndTime;

        public double ScheduledUtilization { get; set; }
        public double ActualUtilization { get; set; }
        /// <summary>
        /// Only code in this assembly can set the counts.
        /// </summary>
        public int ScheduledVisitCount { get; internal set; }
        public int ActualVisitCount { get; internal set; }
    }
}
