using valdetor.Studio.Blazor.Grid;
using valdetor.Shared.Helpers;

namespace valdetor.CalculatorViews.Advanced.Rate
{
    /// <summary>
    /// Custom formatter that formats double values as percentages
    /// </summary>
    class CalculatorRateFormatter : IGridFormatter
    {
        private IGridFormatter DefaultFormatter;

        public CalculatorRateFormatter()
        {
            DefaultFormatter = new DefaultGridFormatter ();
        }

        public string Format(object obj, System.Type type, string columnName)
        {
            // Null and DBNull both mean no value and show the same dash.
            if (obj == null)
            {
                return "-";
            }

            if (obj is System.DBNull)
            {
                return "-";
            }

            // Format double values as percentages
            if (type == typeof (double))
            {
                // Doubles go through their string form, so a value like 0.25 is parsed back before
                // formatting; isDecimal true treats it as a fraction rather than an already scaled
                // percent.
                return GetFormatHelper.GetFormattedPercentage (double.Parse (obj.ToString ()), isDecimal: true);
            }

            // For all other types, delegate to default formatter
            var result = DefaultFormatter?.Format (obj, type, columnName);

            // A null from the default formatter also shows as a dash, so no cell is left blank.
            return result ?? "-";
        }
    }
}
