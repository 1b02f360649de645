/*
 * Options for the overview grid: resizing, Excel export, search and paging are on by default, and
 * the export file name stays null unless set.
 */
using valdetor.Engine.Blocks;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Studio.DashboardComponents.ValdetorOverviewGrid
{
	public class ValdetorOverviewGridOptions : BaseOptions
	{
		public bool AllowResizing { get; set; } = true;
		public bool ExportExcel { get; set; } = true;
		public bool EnableSearch { get; set; } = true;
		public bool EnablePaging { get; set; } = true;

		public string ExportFilename { get; set; }
	}
}
