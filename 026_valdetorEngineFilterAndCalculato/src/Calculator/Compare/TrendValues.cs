/*
 * Pairs two aggregate values with the case views they came from, and derives the absolute change
 * and the relative change measured against the first value.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Compare
{
    public class TrendValues : CalculatorOutputBase
    {
        public string Name { get; set; }

		public double AggregateValue1 { get; set; }

		public double AggregateValue2 { get; set; }

		public SuperCaseView CaseView1 { get; set; }

		public SuperCaseView CaseView2 { get; set; }

        public double Change => AggregateValue2 - AggregateValue1;

        public double PercentChange
        {
            get
            {
                if ( Change == 0 )
                    return 0;

                // Only a positive first value gives a finite ratio. For example, 4 to 5 gives 1/4
                // = 0.25. A zero or negative first value with a nonzero change yields positive or
                // negative infinity, by the sign of the change.
                if ( AggregateValue1 > 0 )
                    return Change / AggregateValue1;

                if ( Change > 0 )
                    return double.PositiveInfinity;

                return double.NegativeInfinity;
            }
        }
	}
}
