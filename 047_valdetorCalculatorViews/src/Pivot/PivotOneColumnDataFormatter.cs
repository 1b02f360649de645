/*
 * Turns pivot grid cell values into display text: null and DBNull show as a dash, TimeSpan values
 * are parsed from their string and reformatted, doubles or floats in the Percent column get
 * percent format, and anything else goes to the default grid formatter.
 */
using valdetor.Shared.Helpers;
using valdetor.Studio.Blazor.Grid;
using System;

namespace valdetor.CalculatorViews.Pivot
{
    public class PivotOneColumnDataFormatter : IGridFormatter
    {
        private IGridFormatter DefaultFormatter;

        public PivotOneColumnDataFormatter()
        {
            DefaultFormatter = new DefaultGridFormatter();
        }

        public string Format(object obj, Type type, string columnName)
        {
            if (obj == null)
                return "-";

            if (obj is DBNull)
                return "-";

            if (type == typeof(TimeSpan))
            {
                return GetFormatHelper.GetFormattedValue(typeof(TimeSpan), GetFormatHelper.Parse(typeof(TimeSpan), ((dynamic)obj).ToString()));
            }

            if (type == typeof(double) || type == typeof(float))
            {
                // The match is exact and case-sensitive, so other double columns fall through to
                // the default formatter.
                if (columnName == "Percent")
                    return ((dynamic)obj).ToString("P");
            }

            // The dash also covers the default formatter returning null.
            return DefaultFormatter?.Format((dynamic)obj, type, columnName) ?? "-";
        }


    }
}
