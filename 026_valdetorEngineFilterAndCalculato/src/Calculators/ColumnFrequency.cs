using valdetor.Engine.Model.Super;
using System;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
    /// <summary>
    /// Frequency of one value in a column, with its count and percentage.
    /// </summary>
    public class ColumnFrequency
    {
        public ColumnFrequency()
        {
        }

        /// <summary>
        /// Creates a ColumnFrequency object that includes the value, count and percent
        /// </summary>
        /// <param name="value"></param>
        /// <param name="count"></param>
        /// <param name="percent"></param>
        public ColumnFrequency(dynamic value, int count, double percent)
        {
            Value = value;
            Count = count;
            Percent = percent;
        }

        /// <summary>
        /// Object that contains the counted value
        /// </summary>
        /// <value></value>
        public dynamic Value { get; set; }

        /// <summary>
        /// Not set by either constructor, so it stays zero unless assigned.
        /// </summary>
        public int StringIndex { get; set;  }

        /// <summary>
        /// The number of cases that this value is found in
        /// </summary>
        /// <value></value>
        public int Count { get; set; }

        /// <summary>
        /// The percentage of cases that have this item contained in the case
        /// </summary>
        /// <value></value>
        public double Percent { get; set; }
    }
}
