/*
 * Carries two plain, settable averages: late days and working capital.
 */
namespace valdetor.Engine.FilterAndCalculator.Calculators.WhatIf
{
    public class WorkingCapitalStats
    {
        public double AverageLateDays { get; set; }

        public double AverageWorkingCapital { get; set; }
    }
}
