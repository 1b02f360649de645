using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Advanced
{
    /// <summary>
    /// This is the summary analysis of a Three Way Match.
    /// </summary>
    public class ThreeWaySummary
    {
        /// <summary>
        /// The number of errors that were found for the side of the  three way match
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Which of the indexes is the wrong value.
        /// </summary>
        public ThreeWayCompareEnum WrongIndex { get; set; }

        /// <summary>
        /// The index text name that indicates things should have been affected to correct it.
        /// </summary>
        public string WrongText { get; set; }

        /// <summary>
        /// The sum of the absolute value of the differences between the objects
        /// </summary>
        public double AbsDifferenceSummary { get; set; }

        /// <summary>
        /// The sum of the absolute value of the first value.
        /// </summary>
        public double AbsSummary1 { get; set; }

        /// <summary>
        /// The sum of the absolute value of the second value.
        /// </summary>
        public double AbsSummary2 { get; set; }

        /// <summary>
        /// The sum of the absolute value of the third value.
        /// </summary>
        public double AbsSummary3 { get; set; }
    }
}
