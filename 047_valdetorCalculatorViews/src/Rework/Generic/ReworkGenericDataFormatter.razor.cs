/*
 * Turns grid cell values into display text. Null and DBNull become "-", values of TimeSpan type
 * are parsed again from their text and passed to GetFormatHelper, and all other values go to a
 * DefaultGridFormatter, with "-" used when it returns null.
 */
using valdetor.Shared.Helpers;
using valdetor.Studio.Blazor.Grid;
using System;
using Action = System.Action;

namespace valdetor.CalculatorViews.Rework.Generic
{
    public class ReworkGenericDataFormatter : IGridFormatter
    {
        private IGridFormatter DefaultFormatter;

        public ReworkGenericDataFormatter()
        {
            DefaultFormatter = new DefaultGridFormatter();
        }

        public string Format(object obj, Type type, string columnName)
        {
            if (obj == null) return "-";
            if (obj is DBNull) return "-";

            if (type == typeof(TimeSpan))
            {
                return GetFormatHelper.GetFormattedValue(TimeSpan.Parse(((dynamic)obj).ToString()));
            }

            return DefaultFormatter?.Format((dynamic)obj, type, columnName) ?? "-";
        }
    }
}
