using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Advanced
{
    /// <summary>
    /// This is the result of a Three Way Match analysis
    /// </summary>
    public class ThreeWayMatchResult : CalculatorOutputBase
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ThreeWayMatchResult ()
        {
            // Both summary arrays start with five non-null entries, so callers can write to any
            // slot without checking for null first.
            this.SummaryQuantities = new ThreeWaySummary[5];
            for (int i = 0; i < this.SummaryQuantities.Length; i++)
            {
                this.SummaryQuantities[i] = new ThreeWaySummary();
            }

            // The wrong-row arrays are not set here and stay null until they are assigned.
            this.SummaryValues = new ThreeWaySummary[5];
            for (int i = 0; i < this.SummaryValues.Length; i++)
            {
                this.SummaryValues[i] = new ThreeWaySummary();
            }

        }

        /// <summary>
        /// Summary Values data for the three way match
        /// </summary>
        public ThreeWaySummary[] SummaryValues { get; set; }

        /// <summary>
        /// The actual difference in the values for the three way match
        /// </summary>
        public ThreeWayRow[] WrongValues { get; set; }

        /// <summary>
        /// The summary quantities for the three way match.
        /// </summary>
        public ThreeWaySummary[] SummaryQuantities { get; set; }

        /// <summary>
        /// The actual difference in the quantitys for the three way match
        /// </summary>
        public ThreeWayRow[] WrongQuantities { get; set; }

    }
}
