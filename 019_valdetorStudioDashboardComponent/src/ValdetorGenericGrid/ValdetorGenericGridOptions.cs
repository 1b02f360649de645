/*
 * Settings read by the grid components on top of BaseOptions; the grids shown use EnableSearch and
 * ExportExcel to choose toolbar items.
 */
namespace valdetor.Studio.DashboardComponents.ValdetorGenericGrid
{
    public class ValdetorGenericGridOptions : BaseOptions
    {
        public List<string> ColumnNames { get; set; }

        public bool EnableFiltering { get; set; }

        public bool EnableGrouping { get; set; }

        public bool AllowPaging { get; set; }

        public string CaseIdColumnName { get; set; }

        /// <summary>
        /// These four default to true, while filtering, grouping and paging default to off.
        /// </summary>
        public bool AutoFit { get; set; } = true;

        public bool ExportExcel { get; set; } = true;

        public bool EnableSearch { get; set; } = true;

        public bool AllowResizing { get; set; } = true;
    }
}
