using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using valdetor.Engine.ProcessMap;
using System;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Process
{
    /// <summary>
    /// Result of CalculatorProcessMap: the finished layout, the case view it was built from, and
    /// how long building it took, which is also its single value.
    /// </summary>
    public class CalculatorProcessMapOutput : CalculatorOutputBase
    {
        /// <summary>
        /// The case view that was the basis for the calculation.
        /// </summary>
        public SuperCaseView CaseView { get; set; }

        /// <summary>
        /// The resulting Layout that was generated
        /// </summary>
        public ProcessMapLayout Layout { get; set; }

        /// <summary>
        /// The amount of time it took to generate the layout.
        /// </summary>
        public TimeSpan LayoutDuration { get; set; }

    }
}
