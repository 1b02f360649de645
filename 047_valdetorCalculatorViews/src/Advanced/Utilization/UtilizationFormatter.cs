using System;
using valdetor.Shared.Helpers;
using valdetor.Studio.Blazor.Grid;
namespace valdetor.CalculatorViews.Advanced.Utilization
{
    /// <summary>
    ///  UtilizationFormatter class
    /// </summary>
    public class UtilizationFormatter : IGridFormatter
    {
        private IGridFormatter DefaultFormatter;
        /// <summary>
        /// Creates a instance of the <see cref="UtilizationFormatter" /> class.
        /// </summary>
        public UtilizationFormatter()
        {
            this.DefaultFormatter = new DefaultGridFormatter();
        }

        /// <summary>Formats the specified object.</summary>
        /// <param name="obj">The object.</param>
        /// <param name="type">The type.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <returns></returns>
        public string Format(dynamic obj, Type type, string columnName)
        {
            // Null and DBNull cells both show a dash, so empty database values look the same as
            // missing objects.
            if (obj == null)
                return "-";
            if (obj is DBNull)
                return "-";
            // Type is checked before the value is read, so a double column always renders as a
            // percentage, never as a plain number.
            if (type == typeof(double))
                return GetFormatHelper.GetFormattedPercentage(obj, precise: false);
            if (type == typeof(TimeSpan))
                return GetFormatHelper.GetFormattedValue(GetFormatHelper.Parse(typeof(TimeSpan), obj.ToString()));
            TimeSpan result = default;
            // A string column whose text parses as a TimeSpan is shown as a duration; any other
            // string falls through to the default formatter.
            if (type == typeof(string) && TimeSpan.TryParse(obj.ToString(), out result))
                return GetFormatHelper.GetFormattedValue(result);

            // Falls back to a dash if the default formatter returns null.
            return DefaultFormatter?.Format(obj, type, columnName) ?? "-";
        }
    }
}
