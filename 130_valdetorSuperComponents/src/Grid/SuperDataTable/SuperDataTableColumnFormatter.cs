using static System.Runtime.InteropServices.JavaScript.JSType;
using valdetor.Types.Formatters;

namespace valdetor.Super.Components.Grid.SuperDataTable
{
    /// <summary>
    /// Matched to a grid column by ColumnName, ignoring case; Format replaces the type-based
    /// default formatting of that column's cells.
    /// </summary>
    public class SuperDataTableColumnFormatter
    {
        public string ColumnName { get; set; }

        /// <summary>
        /// The display name of the column. If this is provided, it will override the column name in the UI.
        /// </summary>
        public string DisplayName { get; set; }

        public DisplayFormat Format { get; set; }
    }
}
