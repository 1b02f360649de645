using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Process
{
    /// <summary>
    /// Output of a directly-follows process calculation, carrying the case view it was computed
    /// over.
    /// </summary>
    public class DirectFollowProcessOutput : CalculatorOutputBase
    {
        /// <summary>
        /// Gets or sets the case view.
        /// </summary>
        public SuperCaseView CaseView { get; set; }
    }
}
