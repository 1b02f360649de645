/*
 * Output type for a node click. The node calculator shown here never sets EdgeCaseView.
 */
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.ProcessMap
{
    public class CalculatorNodeClickOutput : CalculatorOutputBase
    {

        public SuperCaseView EdgeCaseView { get; set; }
    }
}
