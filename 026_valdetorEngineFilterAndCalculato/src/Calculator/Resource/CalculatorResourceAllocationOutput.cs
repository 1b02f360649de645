/*
 * Holds the result of a resource allocation: the filled bins, the heaviest category and the ideal
 * work per resource, alongside the tables carried by the base output. It also derives two fairness
 * scores from the bins' workloads, each scaled by the mean load so that 0 means every bin holds
 * equal work.
 */
using System;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Resource
{
    public class CalculatorResourceAllocationOutput : CalculatorOutputBase
    {
        public CalculatorResourceAllocationOutput()
        {
        }

        /// <summary>
        /// Used for the empty result, which passes null for the base's second argument and supplies
        /// only the table.
        /// </summary>
        public CalculatorResourceAllocationOutput(string operatorName, DataTable table) : base(operatorName, null,
            table)
        {
        }

        public WorkBin[] ResourceBins { get; set; }
        /// <summary>
        /// Only code in the same assembly can set this, as Calculate does.
        /// </summary>
        public WorkPiece MaxWorkForOneGroup { get; internal set; }
        public double IdealWorkPerResource { get; internal set; }

        /// <summary>
        /// Returns the spread between the highest and lowest work load relative to the average work load, where 0 is perfectly balanced.
        /// The return tuple also contains the min and max WorkBin
        /// </summary>
        public (double, WorkBin, WorkBin) CalculateWorstFairnessScore()
        {
            if (ResourceBins == null || ResourceBins.Length == 0)
                return (0f, null, null);
            var workLoads = ResourceBins.Select(p => p.GetWorkLoad()).ToArray();
            var averageWorkLoad = workLoads.Mean();
            var maxBin = ResourceBins.OrderByDescending(p => p.GetWorkLoad()).First();
            var minBin = ResourceBins.OrderBy(p => p.GetWorkLoad()).First();
            // For workloads 10, 20 and 30 the mean is 20, giving (30 − 10) / 20 = 1.0; a mean of 0
            // gives NaN or infinity.
            return ((maxBin.GetWorkLoad()-minBin.GetWorkLoad())/ averageWorkLoad, minBin, maxBin);
        }

        public double CalculateAverageFairnessScore()
        {
            if (ResourceBins == null || ResourceBins.Length == 0)
                return 0;
            var workLoads = ResourceBins.Select(p => p.GetWorkLoad()).ToArray();
            var averageWorkLoad = workLoads.Mean();

            // Mean absolute deviation over mean: for workloads 10, 20 and 30 the deviations are
            // 10, 0 and 10, their mean is about 6.67, and the score is about 0.33.
            return workLoads.Select(p => Math.Abs(p -averageWorkLoad)).ToArray().Mean()/averageWorkLoad;
        }

 
    }
}
