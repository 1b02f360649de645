/*
 * Grid formatter for value-over-time results: it shows date cells as short dates and passes every
 * other cell to the default grid formatter.
 */
using System;
using valdetor.Studio.Blazor.Grid;

namespace valdetor.CalculatorViews.Advanced.ValueOverTime
{
    class ValueOverTimeFormatter : IGridFormatter
    {
        IGridFormatter DefaultFormatter;

        public ValueOverTimeFormatter()
        {
            DefaultFormatter = new DefaultGridFormatter();
        }

        public string Format(object obj, Type type, string columnName)
        {
            // The value is turned into text and parsed back, so the output follows the current
            // culture's short date pattern. A value that does not parse falls through to the
            // default formatter.
            if (obj != null && obj != DBNull.Value && type == typeof(DateTime))
            {
                DateTime date;
                if (DateTime.TryParse(obj.ToString(), out date))
                    return date.ToShortDateString();
            }

            // Shows "-" when the default formatter is missing or returns null.
            return (string)DefaultFormatter?.Format(obj, type, columnName) ?? "-";
        }
    }
}
