/*
 * Adds tree data to a calculator output that starts with a Success result and no tables.
 */
using valdetor.Types;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
    public class CalculatorTreeLevelOutput : CalculatorOutputBase
    {
        public TreeList TreeData { get; set; } 

        public CalculatorTreeLevelOutput() :base()
        {
        }
    }
}
