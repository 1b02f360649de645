/*
 * Formats grid cells: DateTime-typed values become short date strings, and all other values go to
 * a default grid formatter, with "-" when that returns null.
 */
using System;
using valdetor.Studio.Blazor.Grid;

namespace valdetor.CalculatorViews.Advanced.CasesByCategoryOverTime {
    internal class CasesByCategoryOverTimeFormatter : IGridFormatter {
        private IGridFormatter DefaultFormatter;

        public CasesByCategoryOverTimeFormatter() {
            DefaultFormatter = new DefaultGridFormatter();
        }

        #region Format
        public string Format(object obj, Type type, string columnName) {
            // Null, DBNull or date text that fails to parse falls through to the default
            // formatter.
            if (obj != null && !(obj is DBNull) && type == typeof(DateTime))
                if (DateTime.TryParse(obj.ToString(), out var result))
                    return result.ToShortDateString();

            return (DefaultFormatter?.Format(obj, type, columnName)) ?? "-";
        }
        #endregion

    }

}
