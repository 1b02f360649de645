/*
 * Holds trend comparison results as either a single TrendValues item or a list of them, on top of
 * the base calculator output.
 */
using System.Collections.Generic;
using valdetor.Engine.FilterAndCalculator.Calculators;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Compare
{
    public class CalculatorTrendOutput : CalculatorOutputBase
    {
        public TrendValues SingleTrendItem { get; set; }

        public List< TrendValues > MultipleTrendItems { get; set; }
	}
}
