/*
 * A calculator result that carries histogram bins together with the duration units used for its X
 * and Y axes.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Statistics
{
    public class CalculatorOutputHistogram : CalculatorOutputBase
    {
        public HistogramBins Histogram { get; set; }
        public TimeSpanDurationTypeEnum XDurationType { get; set; }
        public TimeSpanDurationTypeEnum YDurationType { get; set; }
    }
}
