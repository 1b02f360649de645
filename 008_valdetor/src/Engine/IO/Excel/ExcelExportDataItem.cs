/*
 * Bundles what one exported worksheet needs: its sheet name and title, the source DataTable, and a
 * list of per-column display format settings.
 */
using System.Collections.Generic;
using System.Data;
using valdetor.Types.Formatters;

namespace valdetor.Engine.IO.Excel
{
    public record ExcelExportDataItem
    {
        public string SheetName { get; set; }

        public string SheetTitle { get; set; }

        public DataTable Table { get; set; }

        /// <summary>
        /// Per-column display format settings.
        /// </summary>
        public List<DataTableColumnFormatSettings> DataColumnSettings { get; set; }
    }
}
