/*
 * Record that holds an array of column names alongside a list of aggregation settings.
 */
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using System.Collections.Generic;

namespace valdetor.CalculatorViews.Pivot.PivotOneRow
{
    public record PivotColoumnAndAggregateData
    {
        public string[] ColumnNames { get; set; }
        public List<AggregationSettings> Aggregates { get; set; }
    }

}
