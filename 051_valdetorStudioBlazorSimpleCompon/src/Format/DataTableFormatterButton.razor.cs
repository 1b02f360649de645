/*
 * Opens a column-format dialog for a DataTable. When the dialog opens, the visible columns are
 * collected into ColumnMap by name and type, and the dialog is shown with a forced re-render.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace valdetor.Studio.Blazor.SimpleComponents.Format
{
    public partial class DataTableFormatterButton
    {
        [Microsoft.AspNetCore.Components.Parameter] public Microsoft.AspNetCore.Components.EventCallback<List<valdetor.Types.Formatters.DataTableColumnFormatSettings>> OnSubmit { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public List<valdetor.Types.Formatters.DataTableColumnFormatSettings> ExistingDisplaySettings { get; set; }

        [Microsoft.AspNetCore.Components.Parameter] public System.Data.DataTable Table { get; set; }

        private Dictionary<string, Type> ColumnMap { get; set; }

        public bool FormatDialogVisible { get; private set; }

        private async System.Threading.Tasks.Task OpenFormatDialog()
        {
            // ColumnMap is rebuilt on every open, so columns added to Table since the last open
            // show up.
            ColumnMap = new Dictionary<string, Type>();
            if (Table != null)
                foreach (DataColumn column in Table.Columns)
                {
                    // A column is left out if it has a "Hidden" extended property key, whatever
                    // its value, or if it is named "caseview" in any letter case.
                    if (!column.ExtendedProperties.ContainsKey("Hidden") && !column.ColumnName.Equals("caseview", StringComparison.OrdinalIgnoreCase))
                        ColumnMap.Add(column.ColumnName, column.DataType);
                }

            // With a null Table, the dialog still opens with an empty map.
            FormatDialogVisible = true;
            await Task.Delay(1);
            // The re-render goes through InvokeAsync because it follows an await.
            await InvokeAsync(StateHasChanged);
        }

        [Microsoft.AspNetCore.Components.Parameter]
        public string CssClass { get; set; } = "tw-bg-primary tw-px-4 tw-py-3 tw-rounded-lg tw-text-white tw-text-xs tw-flex tw-justify-center tw-items-center";

        [Microsoft.AspNetCore.Components.Parameter]
        public string ButtonText { get; set; } = "Set Formats";
    }
}
