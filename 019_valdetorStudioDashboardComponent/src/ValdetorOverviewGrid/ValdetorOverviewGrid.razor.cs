/*
 * Shows a DataTable in an overview grid and turns clicks on its first column into a context menu.
 * On initialization it takes column names from ColumnHeaders or from the table's own columns, and
 * it defaults to an ascending sort on the first column when the parent passes no sort.
 * GetLinkColumn styles the first column as a link only when that column holds strings.
 * HandleSelection drops clicks on later columns and publishes an OpenContextMenu event on the
 * session bus that renders ValdetorOverviewGridContextMenu.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Events;
using valdetor.Studio.Blazor;
using valdetor.Super.Components.Grid.SuperDataTable;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.Studio.DashboardComponents.ValdetorOverviewGrid
{
    public partial class ValdetorOverviewGrid: ComponentBase
    {
        [Parameter]
        public DataTable Data { get; set; }

        [Parameter]
        public List<string> ColumnHeaders { get; set; }

        [Parameter]
        public string AttributeName { get; set; }

        [Parameter]
        public ValdetorNotebook Notebook { get; set; }

        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public string OverviewTitle { get; set; }

        [Parameter]
        public GridSortResult SortOption { get; set; }

		[Inject]
        public ILogger<ValdetorOverviewGrid> Log { get; set; }

        [Inject]
        public ISessionBus SessionBus { get; set; }
		/// <summary>
		/// Stays null when Data is null, and is reset to an empty list if initialization throws.
		/// </summary>
		private List<string> ColumnNames { get; set; }		
		

        protected override void OnInitialized()
        {
            try
            {
                if (Data != null)
                {
                    ColumnNames = new List<string> { };
                    if (ColumnHeaders != null)
                    {
                        // Assigns the caller's list itself, so the headers are used as given and
                        // are not checked against Data's columns.
                        ColumnNames = ColumnHeaders;
                    }
                    else
                    {
                        foreach (DataColumn dataColumn in Data.Columns)
                        {
                            ColumnNames.Add(dataColumn.ColumnName);
                        }
                    }
                    // Writes back into the SortOption parameter, keeping a sort the parent
                    // supplied and otherwise choosing the default.
                    SortOption = SetSortOption();
                }
            }
            catch (Exception ex)
            {
                ColumnNames = new List<string> {};
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            }
        }

        /// <summary>
        /// For a first column typed as string, the result is a one-element list with underline and
        /// pointer classes. A non-string first column, or a table with no columns, yields null
        /// rather than an empty list.
        /// </summary>
        private List<SuperDataTableLinkColumnStyle> GetLinkColumn()
        {
            List<SuperDataTableLinkColumnStyle> linkColumsStyle = new List<SuperDataTableLinkColumnStyle>();
            var datacolumn = Data?.Columns?.OfType<DataColumn>()?.FirstOrDefault();
            if (datacolumn != null &&  datacolumn.DataType == typeof(string))
            {
                var linkStyle = new SuperDataTableLinkColumnStyle()
                {
                    ColumnName = datacolumn.ColumnName,
                    StlyeCSS = "tw-underline tw-cursor-pointer"
                };
                linkColumsStyle.Add(linkStyle);
                return linkColumsStyle;
            }
            return null;
        }

        /// <summary>
        /// Example: with no SortOption and a first column named Id, this returns an ascending sort
        /// on Id. A table without columns returns null.
        /// </summary>
        private GridSortResult SetSortOption()
        {
            if (SortOption != null)
            {
                return SortOption;
            }
            var firstCol = Data?.Columns?.OfType<DataColumn>()?.FirstOrDefault();
            if(firstCol != null)
            {
                return new GridSortResult()
                {
                    Column = firstCol,
                    SortOrder = GridSortOrder.Ascending
                };
            }
            return null;
        }

        private async Task HandleSelection(GridSelectionResult selectionResult)
        {
            try
            {
                if(selectionResult == null)
                {
                    Log?.LogError("Selection is null ValdetorOverviewGrid -> HandleSelection ");
                    return;
                }
                if (Data == null)
                {
                    return;
                }

                // IndexOf returns -1 for a column not in Data, so such selections pass through.
                // Only columns at position 1 or later are ignored.
                if (Data.Columns.IndexOf(selectionResult.Column) > 0)
                {
                      return;
                }
                
                // The lambda captures this instance, so CaseView, Notebook and AttributeName are
                // read when the fragment is rendered, not when it is built.
                RenderFragment renderFragement = builder =>
                {
                    builder.OpenComponent(0, typeof(ValdetorOverviewGridContextMenu));
                    builder.AddAttribute(1, "CaseView", CaseView);
                    builder.AddAttribute(2, "Notebook", Notebook);
                    builder.AddAttribute(3, "AttributeName", AttributeName);
                    builder.AddAttribute(4, "SelectionResult", selectionResult);
                    builder.CloseComponent();
                };
                // With a null SessionBus nothing is published and no menu opens. The mouse event
                // and cell size travel with the menu content.
                SessionBus?.Publish(new OpenContextMenu()
                {
                    Component = renderFragement,
                    MouseEvent = selectionResult.MouseArgs,
                    ElementWidth = selectionResult.CellSize
                });
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failed click leaves the grid
                // unchanged.
                Log?.LogError(ex, $"Cannot get index for selection ValdetorOverviewGrid -> HandleSelection ");
            }
        }
    }
}
