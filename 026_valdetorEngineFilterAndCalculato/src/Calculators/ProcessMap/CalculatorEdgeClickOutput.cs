/*
 * Carries the cases that an edge click selected, next to the tables inherited from the base
 * output.
 */
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.ProcessMap
{
    public class CalculatorEdgeClickOutput : CalculatorOutputBase
    {

        public SuperCaseView EdgeCaseView { get; set; }
    }
}
