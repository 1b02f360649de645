using valdetor.Engine.FilterAndCalculator.Calculator;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Procurement
{
    /// <summary>
    /// The purchase-order three-way match: the mismatching cases by value and by quantity, and
    /// one summary slot per ThreeWayCompareEnum value for each.
    /// </summary>
    public class ThreeWayMatchResult : CalculatorOutputBase
    {
        public ThreeWayMatchResult()
        {
            SummaryValues = new ThreeWaySummary[5];
            SummaryQuantities = new ThreeWaySummary[5];
            for (int i = 0; i < 5; i++)
            {
                SummaryValues[i] = new ThreeWaySummary();
                SummaryQuantities[i] = new ThreeWaySummary();
            }
        }

        public ThreeWaySummary[] SummaryValues { get; set; }

        public ThreeWayRow[] WrongValues { get; set; }

        public ThreeWaySummary[] SummaryQuantities { get; set; }

        public ThreeWayRow[] WrongQuantities { get; set; }
    }
}
