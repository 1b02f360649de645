/*
 * Turns pivot summary values into display strings: null or DBNull shows as a dash, a double in a
 * TimeSpan column is read as hours, and numbers get separators; other values go to the default
 * formatter.
 */
using System;
using valdetor.Shared.Helpers;
using valdetor.Studio.DashboardComponents.PivotSummaryGrid;

namespace valdetor.CalculatorViews.Pivot
{
    public class PivotTwoColumnSummaryDataFormatter : ISummaryDataFormatter
    {
        private ISummaryDataFormatter DefaultFormatter = null;

        public PivotTwoColumnSummaryDataFormatter () : base ()
        {
            DefaultFormatter = new DefaultSummaryDataFormatter();
        }

        public string Format(object obj, Type type)
        {
            if (obj == null)
                return "-";

            if (obj is System.DBNull)
                return "-";

            if (type == typeof (System.TimeSpan))
            {
                // A TimeSpan column only converts a Double value, so a 1.5 becomes 1.5 hours; any
                // other value falls through to the checks below.
                if (((dynamic) obj).GetType() == typeof (System.Double))
                    return GetFormatHelper.GetFormattedValue(System.TimeSpan.FromHours((dynamic) obj));
            }

            if (type == typeof (System.Double) || type == typeof (System.Single))
                return ((dynamic) obj).ToString("n2");

            if (type == typeof (System.Int32) || type == typeof (System.Int64))
                return ((dynamic) obj).ToString("n");

            return DefaultFormatter.Format((dynamic) obj, type);
        }
    }
}
