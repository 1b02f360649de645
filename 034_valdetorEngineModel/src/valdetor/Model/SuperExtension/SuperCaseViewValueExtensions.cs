using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Model.Super
{
    /// <summary>
    /// Values of a case column over the cases of a view.
    /// </summary>
    public static class SuperCaseViewValueExtensions
    {
        /// <summary>
        /// The values the view's case rows hold in the column, empty cells left out.
        /// </summary>
        public static IEnumerable<T> GetNonNullValues<T>(this SuperCaseView caseView, string columnName)
        {
            return caseView.Rows
                .Select(row => row.GetValue(columnName))
                .Where(value => value is not null)
                .Select(value => (T)value);
        }
    }
}
