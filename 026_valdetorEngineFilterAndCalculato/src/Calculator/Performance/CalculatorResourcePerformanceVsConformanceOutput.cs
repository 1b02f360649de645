/*
 * Data carriers for a calculator output that reports cases in named groups, pairing each group's
 * case and conformance counts and percentage with a duration and the group's own case view,
 * exposed as an array on the output.
 */
using System;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Performance
{
    public class PerformanceVsPerfromanceGroupInfo
    {
        public string GroupName { get; set; }

        public int CaseCount { get; set; }

        public int ConformanceCount { get; set; }

        public double ConformancePercent { get; set; }

        public TimeSpan Performance { get; set; }

        public SuperCaseView CaseView { get; set; }
    }

    public class CalculatorResourcePerformanceVsConformanceOutput : CalculatorOutputBase
    {
        /// <summary>
        /// The list of performance and case info grouped
        /// </summary>
        public PerformanceVsPerfromanceGroupInfo[] GroupInfos { get; set; }
    }
}
