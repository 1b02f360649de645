/*
 * Groups one pivot row's category values with its case view, case rows, event rows and aggregation
 * results; it is a plain property holder with no logic.
 */
using System;
using System.Collections.Generic;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Pivot
{
    public class SuperPivotRow
    {
        public SuperCaseView CaseView { get; set; }
        public Dictionary<String, object> CategoryValues { get; set; }
        public SuperCaseRow[] Cases { get; set;  }
        public AggregationResult[] AggregationResults { get; set; }
        public SuperEventRow[] Events { get; internal set; }
    }
}
