/*
 * Holds one named category as a comparison against Value1, optionally paired with a second
 * comparison against Value2.
 */
using valdetor.Engine.FilterAndCalculator.Filter;

namespace valdetor.Engine.Enrichment.Operators.Lookup
{
    public class CategoryRangeItem
    {
        public string Name { get; set; }

        public CompareMethodEnum CompareMethod1 { get; set; }

        public double Value1 { get; set; }

        /// <summary>
        /// Null here and in Value2 means only the first comparison is set.
        /// </summary>
        public CompareMethodEnum? CompareMethod2 { get; set; }

        public double? Value2 { get; set; }
    }
}
