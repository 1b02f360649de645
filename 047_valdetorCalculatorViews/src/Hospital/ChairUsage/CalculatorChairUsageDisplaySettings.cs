/*
 * Mutable holder for an optional day, a zone string and a display type.
 */
using System;

namespace valdetor.CalculatorViews.Hospital.ChairUsage
{
    public class CalculatorChairUsageDisplaySettings
    {
        /// <summary>
        /// Null means no day has been set.
        /// </summary>
        public DateTime? SelectedDay { get; set; }

        public string Zone { get; set; }

        public CalculatorChairUsageDisplayType DisplayType { get; set; }
    }
}
