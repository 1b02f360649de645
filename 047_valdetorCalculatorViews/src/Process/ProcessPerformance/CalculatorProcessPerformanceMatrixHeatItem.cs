/*
 * Record with two column labels, a count, a percent, a heat colour string and a case view object,
 * all settable.
 */
using System;

namespace valdetor.CalculatorViews.Process.ProcessPerformance
{
    public record CalculatorProcessPerformanceMatrixHeatItem
    {
        public String Column1 { get; set; }

        public String Column2 { get; set; }

        public object Count { get; set; }

        public object Percent { get; set; }

        public String HeatColor { get; set; }

        public object CaseView { get; set; }
    }
}
