/*
 * Formats row headers for the grid: column index 0 shows "Total", and any other column's value is
 * rendered by a default grid formatter, passed no column name.
 */
using System;
using valdetor.Studio.Blazor.Grid;

namespace valdetor.CalculatorViews.Advanced.CasesByCategoryOverTime {
    internal class CasesByCategoryOverTimeRowHeaderFormatter : IRowHeaderFormatter {

        private IGridFormatter DefaultFormatter { get; set; }
        public CasesByCategoryOverTimeRowHeaderFormatter() {
            DefaultFormatter = new DefaultGridFormatter();
        }
        public string Format(int columnIndex, object value, Type dataType) {
            if (columnIndex == 0)
                return "Total";

            return DefaultFormatter.Format(value, dataType, null);
        }
    }
}
