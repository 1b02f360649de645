/*
 * Turns a DataTable of label, count and fraction rows into dynamic rows for a percent grid, plus
 * its column titles and the largest percent. OnInitialized builds the toolbar list from Options,
 * then calls SetData, which fills DataConverted, ColumnNames and MaxPercent. On an exception,
 * either method sets Error and ErrorMessage, asks for a render and passes the exception to
 * OnException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.DashboardComponents.ValdetorPercentGrid
{
    public partial class ValdetorPercentGrid : ComponentBase
    {
        [Parameter]
        public ValdetorPercentGridOptions Options { get; set; }

        [Parameter]
        public DataTable Data { get; set; }

        [Parameter]
        public List<string> ColumnHeaders { get; set; }

        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        [Parameter]
        public bool HideControls { get; set; } = false;

        private List<string> ColumnNames { get; set; }

        private List<ExpandoObject> DataConverted { get; set; }

        public double MaxPercent { get; set; } = 0;

        private List<string> Tools { get; set; }

        private bool Error { get; set; } = false;

        private string ErrorMessage { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                Error = false;
                if (Options != null)
                {
                    // Tools is created only when at least one tool is on, so with both options off
                    // or no Options it stays null.
                    if (Options.EnableSearch || Options.ExportExcel)
                    {
                        Tools = new List<string>();
                    }

                    if (Options.EnableSearch)
                    {
                        Tools.Add("Search");
                    }

                    if (Options.ExportExcel)
                    {
                        Tools.Add("ExcelExport");
                    }
                }
                SetData();
            }
            catch (Exception e)
            {
                Error = true;
                ErrorMessage = e.Message;
                StateHasChanged();
                OnException.InvokeAsync(e);
            }
        }

        protected void SetData()
        {
            try
            {
                // Reset so a repeated call does not keep a maximum from earlier data; an empty
                // table leaves it at 0.
                MaxPercent = 0;
                if (Data != null)
                {
                    DataConverted = new List<ExpandoObject>();
                    ColumnNames = new List<string>();
                    foreach (DataRow dataRow in Data.Rows)
                    {
                        dynamic row = new ExpandoObject();
                        // Cells are read by position: label, count, then a fraction that must be a
                        // boxed double or the cast throws into the catch below; 0.25 becomes
                        // Percent 25.
                        row.Column1 = dataRow.ItemArray[0];
                        row.Count = dataRow.ItemArray[1];
                        row.Percent = (double)dataRow.ItemArray[2] * 100;
                        MaxPercent = Math.Max((double)MaxPercent, (double)row.Percent);
                        DataConverted.Add(row);
                    }

                    // Non-empty ColumnHeaders replace the table's own column names, and the list
                    // created above is dropped.
                    if (ColumnHeaders != null && ColumnHeaders.Count > 0)
                    {
                        ColumnNames = ColumnHeaders;
                    }
                    else
                    {
                        foreach (DataColumn dataColumn in Data.Columns)
                        {
                            ColumnNames.Add(dataColumn.ColumnName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Same handling as OnInitialized, so a failure here also surfaces through Error,
                // ErrorMessage and OnException.
                Error = true;
                ErrorMessage = e.Message;
                StateHasChanged();
                OnException.InvokeAsync(e);
            }
        }
    }
}
