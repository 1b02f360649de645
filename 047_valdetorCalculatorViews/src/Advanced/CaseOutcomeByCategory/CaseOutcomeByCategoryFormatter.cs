using valdetor.Studio.Blazor.Grid;
using valdetor.Shared.Helpers;

namespace valdetor.CalculatorViews.Advanced.CaseOutcomeByCategory
{
    /// <summary>
    /// Shows the calculator's Percentage column, a fraction of the category's cases (0.25), as a
    /// percentage; the category and the counts go through the default formatter.
    /// </summary>
    class CaseOutcomeByCategoryFormatter : IGridFormatter
    {
        private IGridFormatter DefaultFormatter = new DefaultGridFormatter();

        public string Format(object obj, System.Type type, string columnName)
        {
            if (obj == null || obj is System.DBNull)
            {
                return "-";
            }

            if (columnName == "Percentage" && obj is double fraction)
            {
                return GetFormatHelper.GetFormattedPercentage(fraction, isDecimal: true);
            }

            return DefaultFormatter.Format(obj, type, columnName) ?? "-";
        }
    }
}
