/*
 * Output type for the main duration-pairs calculation; it declares no members of its own beyond
 * CalculatorOutputBase.
 */
using static System.Net.Mime.MediaTypeNames;
using valdetor.Engine.Helpers.LLM;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Follows;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Performance
{
    public class CalculatorMainDurationPairsOutput : CalculatorOutputBase
    {
    }
}
