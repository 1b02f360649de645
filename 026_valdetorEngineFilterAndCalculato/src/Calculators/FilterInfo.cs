using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
    /// <summary>
    /// Pairs the case views a filter keeps and leaves out.
    /// </summary>
    public class FilterInfo
    {
        public FilterInfo()
        {
        }

        /// <summary>
        /// The view of cases that are both in this filter and match the incoming case view
        /// </summary>
        /// <value></value>
		public SuperCaseView InCaseView { get; set; }

        /// <summary>
        /// The view of cases that are both in this filter and are not contained in the incoming case view
        /// </summary>
        /// <value></value>
        public SuperCaseView OutCaseView { get; set; }
    }
}
