/*
 * Shows the DataTable from a dashboard block's output in a grid, together with a title, column
 * formatters and a sort setting. Update reads Data and then loads parameters and colors;
 * OnInitialized and RefreshPanel call it, OnParametersSet only reloads parameters, and UpdatePanel
 * only resets colors. LoadComponentParameters builds the formatters from the block's display
 * settings JSON and rebuilds GridOptions from BlockSettings. It resolves the sort column against
 * whatever Data holds at that moment. HandleOnGridSorted records a sort made in the grid and
 * replaces Data with the sorted table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.Blocks;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Studio.Dashboard.Panels.Grid;
using Newtonsoft.Json;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using valdetor.Studio.Blazor.SimpleComponents.Error;
namespace valdetor.Studio.Dashboard.Panels.Grid
{
    public partial class GridDashboardComponent : DashboardPanelComponentBase
    {
        public DataTable Data { get; set; }

        public GridOptions Options { get; set; }

        public bool ErrorState { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                Update();
                base.OnInitialized();
            }
            catch (System.Exception ex)
            {
                // Failures are logged rather than thrown; if Update throws, base.OnInitialized is
                // skipped.
                MessageService.LogError("Unable to load panel.", ex);
            }
        }

        private void Update()
        {
            // A missing block, output or value leaves Data null, while a non-DataTable value makes
            // this cast throw.
            Data = (DataTable)DashboardBlock?.Output?.OutputValue;
            // Data must be assigned first because LoadComponentParameters looks the sort column up
            // in it.
            LoadComponentParameters();
            SetColors();
        }

        public override async Task UpdatePanel()
        {
            SetColors();
            await Task.CompletedTask;
        }

        protected override void OnParametersSet()
        {
            try
            {
                LoadComponentParameters();
            }
            catch (System.Exception ex)
            {
                MessageService.LogError("Unable to load panel.", ex);
            }
        }

        /// <summary>
        /// Load the component parameters
        /// </summary>
        public override void LoadComponentParameters()
        {
            if (DashboardPanel != null)
                Title = DashboardPanel.Title;
            else
            {
                Title = String.Empty;
            }

            if (!string.IsNullOrWhiteSpace(DashboardBlock?.DisplaySettings))
            {
                // If the stored text is the JSON literal null, the result is null and
                // ColumnFormatters keeps its previous value.
                var displaySettings = System.Text.Json.JsonSerializer.Deserialize<DataColumnDisplaySettings>(DashboardBlock.DisplaySettings);
                if (displaySettings != null)
                {
                    ColumnFormatters = new List<valdetor.Super.Components.Grid.SuperDataTable.SuperDataTableColumnFormatter>();
                    // The empty list from the line above is replaced at once by the list from the
                    // settings.
                    ColumnFormatters = displaySettings.DataColumnSettings;
                }
            }

            // Options is rebuilt on every call, so keys missing from BlockSettings fall back to
            // the defaults, and a sort from HandleOnGridSorted is discarded.
            Options = new GridOptions();

            // An early return here leaves GridSort as it was after the previous call.
            if (BlockSettings == null)
                return;

            if (BlockSettings.TryGetValue("DisplayedColumns", out object displayedColumns))
            {
                if (displayedColumns != null)
                {
                    // The value is formatted as text and parsed as a JSON string array. For
                    // example, ["Name","Total"] gives two names, and a JSON null gives an empty
                    // list.
                    var columns = JsonConvert.DeserializeObject<List<string>>($"{displayedColumns}");
                    Options.DisplayedColumns = columns ?? new List<string>();
                }
                else
                    Options.DisplayedColumns = new List<string>();
            }

            GridSort = null;
            if (BlockSettings.TryGetValue("SortColumnName", out object sortColumnName))
            {
                if (sortColumnName != null)
                {
                    Options.SortColumnName = $"{sortColumnName}";
                    // The match is exact and case-sensitive. With no Data or no match, GridSort
                    // stays null while SortColumnName is kept.
                    var col = Data?.Columns?.OfType<DataColumn>()?.FirstOrDefault(x => x.ColumnName == Options.SortColumnName);
                    if (col != null)
                    {
                        GridSort = new valdetor.Super.Components.Grid.SuperDataTable.GridSortResult() { Column = col };
                    }
                }
            }
            else
            {
                Options.SortColumnName = string.Empty;
            }

            if (BlockSettings.TryGetValue("SortAscending", out object sortAscending))
            {
                if (sortAscending != null)
                {
                    // Both a bool and the text "False" parse to descending; any other unparseable
                    // value means ascending.
                    if (bool.TryParse(sortAscending.ToString(), out var ascending))
                    {
                        Options.SortedAscending = ascending;
                    }
                    else
                    {
                        Options.SortedAscending = true;
                    }
                }
                else
                {
                    Options.SortedAscending = true;
                }

                // A direction is applied to GridSort only when a SortAscending key exists.
                if (GridSort != null)
                {
                    GridSort.SortOrder = (Options.SortedAscending) ?
                        valdetor.Super.Components.Grid.SuperDataTable.GridSortOrder.Ascending :
                        valdetor.Super.Components.Grid.SuperDataTable.GridSortOrder.Descending;
                }
            }
        }

        /// <summary>
        /// The current sorted column and direction
        /// </summary>
        public valdetor.Super.Components.Grid.SuperDataTable.GridSortResult GridSort { get; private set; }

        public List<valdetor.Super.Components.Grid.SuperDataTable.SuperDataTableColumnFormatter> ColumnFormatters { get; private set; }

        /// <summary>
        /// The next LoadComponentParameters call overwrites these options from BlockSettings.
        /// </summary>
        private void HandleOnGridSorted((string column, bool ascending, DataTable newData) args)
        {
            if (Options == null)
                Options = new GridOptions();

            Options.SortColumnName = args.column;
            Options.SortedAscending = args.ascending;

            Data = args.newData;
        }

        public override async Task RefreshPanel()
        {
            Update();
            // The panel renders once with RefreshingPanel true and then again with it false.
            RefreshingPanel = true;
            await InvokeAsync(StateHasChanged);

            RefreshingPanel = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// The grid options
    /// </summary>
    public class GridOptions
    {
        /// <summary>
        /// The list of displayed columns
        /// </summary>
        public List<string> DisplayedColumns { get; set; } = new List<string>();

        public string SortColumnName { get; set; } = string.Empty;

        public bool SortedAscending { get; set; } = true;
    }
}
