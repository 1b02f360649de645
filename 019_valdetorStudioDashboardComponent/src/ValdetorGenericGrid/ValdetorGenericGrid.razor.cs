/*
 * Grid component that takes rows already shaped as ExpandoObject lists. On initialization it
 * builds its toolbar and context menu from the options, and it does no data conversion or error
 * handling of its own.
 */
using System.Dynamic;
using Microsoft.AspNetCore.Components;


namespace valdetor.Studio.DashboardComponents.ValdetorGenericGrid
{
    public partial class ValdetorGenericGrid
    {
        [Parameter]
        public ValdetorGenericGridOptions Options { get; set; }

        [Parameter]
        public List<ExpandoObject> Data { get; set; }

        [Parameter]
        public EventCallback<(object CaseId, List<ExpandoObject> TableRows, string UseCase)> OnCellDoubleClicked { get; set; }

        [Parameter]
        public string ExportFilename { get; set; }

        private List<string> Tools { get; set; }

        public List<string> ContextMenu { get; set; }

        protected override void OnInitialized()
        {
            // Tools stays null when both search and export are off; the Add calls below rely on
            // the same flags.
            if (Options.EnableSearch || Options.ExportExcel)
                Tools = new List<string>();

            ContextMenu = ["Copy"];

            if (Options.EnableSearch)
                Tools.Add("Search");

            if (Options.ExportExcel)
                Tools.Add("ExcelExport");
        }
    }
}
