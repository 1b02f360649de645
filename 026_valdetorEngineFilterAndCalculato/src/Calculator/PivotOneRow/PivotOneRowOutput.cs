/*
 * Output type deriving from CalculatorOutputBase that adds no members; its parameterless
 * constructor sets nothing.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.FilterAndCalculator.Calculator.PivotOneRow
{
    public class PivotOneRowOutput : CalculatorOutputBase
    {
        public PivotOneRowOutput()
        {
        }
    }
}
