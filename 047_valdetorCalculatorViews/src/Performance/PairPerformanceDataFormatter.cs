/*
 * Grid cell formatter for pair performance data that shows "-" for null or DBNull. TimeSpan
 * columns go through a shared formatting helper, and all other values go to the default grid
 * formatter.
 */
using System;
using valdetor.Studio.Blazor.Grid;

namespace valdetor.CalculatorViews.Performance
{
    public class PairPerformanceDataFormatter : IGridFormatter
    {
        private IGridFormatter DefaultFormatter;
        public PairPerformanceDataFormatter()
        {
            DefaultFormatter = new valdetor.Studio.Blazor.Grid.DefaultGridFormatter();
        }
        public string Format(object obj, Type type, string columnName)
        {
            
            
            if (obj == null)
            {
                return "-";
            }
            if (obj is DBNull)
            {
                return "-";
            }
            // The branch is chosen by the column's declared type, and the value is re-parsed from
            // its text, so that text must be readable by TimeSpan.Parse.
            if (type == typeof(TimeSpan))
            {
                return valdetor.Shared.Helpers.GetFormatHelper.GetFormattedValue(TimeSpan.Parse(obj.ToString()));
            }
            // A null result from the default formatter also becomes "-".
            var result = DefaultFormatter?.Format(obj, type, columnName) ?? "-";

            return result;
        }
    }
}
