/*
 * Converts a DataTable parameter into a list of ExpandoObject rows for the grid, and builds the
 * toolbar and context menu lists from the options. Tables under 50,000 rows are converted during
 * initialization. Larger ones set DeferredLoading, so the conversion runs in OnAfterRenderAsync on
 * the first render instead. GridLoading is toggled and StateHasChanged called around the work.
 * Each lifecycle step catches exceptions, stores the message in Error and ErrorMessage,
 * re-renders, then raises OnException.
 */
using System.Data;
using System.Dynamic;
using Microsoft.AspNetCore.Components;
using valdetor.Studio.Blazor.SimpleComponents.Error;

namespace valdetor.Studio.DashboardComponents.ValdetorGenericGrid
{
    public partial class ValdetorGenericDatatableGrid
    {
        [Parameter]
        public DataTable GridData { get; set; }

        [Parameter]
        public ValdetorGenericGridOptions Options { get; set; }

        [Parameter]
        public EventCallback<(string UseCase, object CaseIdValue, List<ExpandoObject> TableRows)> OnCellDoubleClicked { get; set; }

        [Parameter]
        public string IDPostFix { get; set; }

        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        /// <summary>
        /// Reset to an empty list on every initialization, and left empty when GridData is null or
        /// has no rows.
        /// </summary>
        public IEnumerable<ExpandoObject> Data { get; set; }

        [Parameter]
        public string ExportFilename { get; set; }

        /// <summary>
        /// Stays null unless search or Excel export is enabled; it then holds "Search",
        /// "ExcelExport" or both.
        /// </summary>
        private List<string> Tools { get; set; }

        public List<string> ContextMenu { get; set; }

        /// <summary>
        /// This indicates whether we should defer loading the grid until OnAfterRenderAsync to prevent errors.
        /// </summary>
        public bool DeferredLoading { get; set; }

        public bool GridLoading { get; set; }

        public bool Error { get; set; } = false;

        public string ErrorMessage { get; set; }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                Error = false;
                Data = new List<ExpandoObject>();
                if (GridData == null)
                    return;

                if (GridData.Rows.Count == 0)
                    return;

                GridLoading = true;
                if (Options.EnableSearch || Options.ExportExcel)
                    Tools = new List<string>();
                ContextMenu = ["Copy"];

                // These Add calls are guarded by the same flags that created Tools above, so they
                // never run on a null list.
                if (Options.EnableSearch)
                    Tools.Add("Search");

                if (Options.ExportExcel)
                    Tools.Add("ExcelExport");

                // Example: a 10,000-row table is converted here, while a 60,000-row table is left
                // for OnAfterRenderAsync.
                if (GridData.Rows.Count < 50_000)
                {
                    await SetData();
                }
                else
                {
                    DeferredLoading = true;
                }
                GridLoading = false;
            }
            catch (Exception ex)
            {
                Error = true;
                ErrorMessage = ex.Message;
                // Yields once, then re-renders so the error state is shown, and only then passes
                // the exception to the parent.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                await OnException.InvokeAsync(ex);
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    if (DeferredLoading)
                    {
                        GridLoading = true;
                        await InvokeAsync(StateHasChanged);
                        await SetData();
                        GridLoading = false;
                        await InvokeAsync(StateHasChanged);
                    }
                    // Cleared on the first render whether or not deferred loading ran.
                    DeferredLoading = false;
                }
            }
            catch (Exception ex)
            {
                Error = true;
                ErrorMessage = ex.Message;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                await OnException.InvokeAsync(ex);
            }
        }

        /// <summary>
        /// Process the given dataset into the grid.
        /// </summary>
        public async Task SetData()
        {
            // Called from both lifecycle paths. It marks loading and re-renders before the
            // conversion so the loading state can appear, then re-renders again with the converted
            // rows.
            try
            {
                GridLoading = true;
                await InvokeAsync(StateHasChanged);
                Data = ConvertToExpandoObjectList(GridData);
                GridLoading = false;
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Error = true;
                ErrorMessage = ex.Message;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                await OnException.InvokeAsync(ex);
            }
        }

        /// <summary>
        /// Returns one ExpandoObject per row and never returns null; a null or empty table gives an
        /// empty list.
        /// </summary>
        public IEnumerable<ExpandoObject> ConvertToExpandoObjectList(DataTable table)
        {
            if (table != null && table.Rows.Count > 0)
            {
                var expandoObjectList = new List<ExpandoObject>();

                foreach (DataRow row in table.Rows)
                {
                    var expandoObject = new ExpandoObject();
                    // Each key is the column name with every character that is not a letter or
                    // digit removed, and each value is the cell's ToString() text (DBNull becomes
                    // an empty string). TryAdd keeps the first column when names collapse to the
                    // same key: "Case Id" and "Case-Id" both become "CaseId", so the second is
                    // skipped.
                    foreach (DataColumn col in row.Table.Columns)
                    {
                        ((IDictionary<string, object>)expandoObject).TryAdd(new string(col.ColumnName.Where(char.IsLetterOrDigit).ToArray()), row[col].ToString());
                    }
                    expandoObjectList.Add(expandoObject);
                }

                return expandoObjectList;
            }
            return new List<ExpandoObject>();
        }
    }
}
