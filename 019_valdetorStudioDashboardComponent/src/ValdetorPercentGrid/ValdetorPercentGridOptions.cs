/*
 * Settings for the percent grid; resizing, Excel export, search and paging default to on, and
 * OnInitialized reads search and export.
 */
namespace valdetor.Studio.DashboardComponents.ValdetorPercentGrid
{
    public class ValdetorPercentGridOptions : BaseOptions
    {
        public string ExportFilename { get; set; }

        public bool AllowResizing { get; set; } = true;

        public bool ExportExcel { get; set; } = true;

        public bool EnableSearch { get; set; } = true;

        public bool EnablePaging { get; set; } = true;
    }
}
