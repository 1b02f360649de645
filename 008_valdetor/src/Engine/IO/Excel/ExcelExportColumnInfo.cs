using System.Data;
using valdetor.Types.Formatters;

namespace valdetor.Engine.IO.Excel
{
    /// <summary>
    /// Describes a single column of an Excel export.
    /// </summary>
    public record ExcelExportColumnInfo
    {
        /// <summary>
        /// The header displayed for the column.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The column's display format from the valdetor dashboard layer. It can be mapped to an Excel number format
        /// via <see cref="ExcelValueFormatter.MapDisplayFormatter"/>.
        /// </summary>
        public DisplayFormat? DisplayFormat { get; set; }

        /// <summary>
        /// The columnar metadata.
        /// </summary>
        public DataColumn Column { get; set; }
    }
}
