/*
 * Data-only result type that adds a column count, a layer array, a tree list and a duration type
 * to the base calculator output.
 */
using valdetor.Types;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Pivot
{
    public class CalculatorPivotOutput : CalculatorOutputBase
    {
        public int NumberOfColumns { get; set; }

        public PivotLayer[] PivotArray { get; set; }

        public TreeList Tree { get; set; }

        public valdetor.Engine.SuperMath.TimeSpanDurationTypeEnum DurationType { get; set; }
    }
}
