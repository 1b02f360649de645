using System;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
    /// <summary>
    /// Frequency of one value counted both by the cases it appears in and by its events.
    /// </summary>
    public class CaseAndEventFrequency
    {
        public CaseAndEventFrequency()
        {
        }

        /// <summary>
        /// Creates a CaseAndEventFrequency object that includes the value, case and event counts and percents
        /// </summary>
        /// <param name="value"></param>
        /// <param name="caseCount"></param>
        /// <param name="casePercent"></param>
        /// <param name="eventCount"></param>
        /// <param name="eventPercent"></param>
        public CaseAndEventFrequency(dynamic value, int caseCount, double casePercent, int eventCount, double eventPercent)
        {
            Value = value;
            CaseCount = caseCount;
            CasePercent = casePercent;
            EventCount = eventCount;
            EventPercent = eventPercent;
        }

        /// <summary>
        /// Object that contains the counted value
        /// </summary>
        /// <value></value>
        public dynamic Value { get; set; }

        /// <summary>
        /// The number of cases that this value is found in
        /// </summary>
        /// <value></value>
        public int CaseCount { get; set; }

        /// <summary>
        /// The percentage of cases that have this item contained in the case
        /// </summary>
        /// <value></value>
        public double CasePercent { get; set; }

        /// <summary>
        /// Event figures default to zero so an object built with the empty constructor reports no
        /// events.
        /// </summary>
        public int EventCount { get; set; } = 0;

        /// <summary>
        /// The percentage of events that have this item contained in the case
        /// </summary>
        /// <value></value>
        public double EventPercent { get; set; } = 0;
    }
}
