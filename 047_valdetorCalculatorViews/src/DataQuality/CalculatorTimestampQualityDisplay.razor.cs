/*
 * Shows the tables produced by a timestamp-quality calculator block in a grid and lets the user
 * pick which table to view. The selected table, sort column and direction are stored as JSON on
 * the block. SetData re-reads that JSON on each load, and a table change writes it back before
 * reloading. Data loads after the first render and again on each block execution, until Dispose
 * unsubscribes.
 */
using valdetor.Studio.Blazor.Grid;
using valdetor.Studio.Blazor.Grid.DataTable;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.DataQuality;
using valdetor.Shared;
using valdetor.Super.Components.Grid.SuperDataTable;

namespace valdetor.CalculatorViews.DataQuality
{
    public partial class CalculatorTimestampQualityDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        private DataTable Data { get; set; }

        private CalculatorTimestampQualityDisplaySettings DisplaySettings { get; set; }

        /// <summary>
        /// False until the first render has loaded data; UpdateBlockDisplaySettings publishes
        /// settings only once this is true.
        /// </summary>
        private bool Ready { get; set; }

        private IGridFormatter Formatter { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                Formatter = new DefaultGridFormatter();
                if (ExistingBlock != null)
                {
                    // Each block execution reloads the grid data; Dispose removes this handler, so
                    // the two must stay matched.
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;
                }

                DisplaySettings = new CalculatorTimestampQualityDisplaySettings();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }

            Ready = false;
        }

        private void OnBlockExecuted(BaseBlock block)
        {
            SetData();
        }

        public void Dispose()
        {
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    // Data is loaded after the first render, not during initialization; the short
                    // delay yields before the forced re-render shows the grid.
                    SetData();
                    Ready = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }

        }

        private void HandleOnException(Exception ex)
        {
            RaiseException(ex);
        }

        private void SetData()
        {
            try
            {
                // If the block is not a CalculatorBlock or its output is of another type, nothing
                // changes and the previous Data stays.
                var calculator = (ExistingBlock as CalculatorBlock)?.OutputData as CalculatorTimestampQualityOutput;
                if (calculator != null)
                {
                    // Settings are re-read from the block's JSON on every load, so any unsaved
                    // change to DisplaySettings is overwritten here.
                    SetDisplaySettings();
                    CalculatorTables = calculator.Tables.ToList();

                    if (string.IsNullOrEmpty(DisplaySettings.SelectedTable))
                    {
                        // With no stored selection, the first table is shown and its name
                        // recorded; if there is none, SelectedTable stays null and the next load
                        // tries the first table again.
                        Data = calculator.GetFirstTable();
                        DisplaySettings.SelectedTable = Data?.TableName;
                    }
                    else
                    {
                        // A stored name that matches no table leaves Data null.
                        Data = calculator.Tables.FirstOrDefault(x => x.TableName == DisplaySettings.SelectedTable);
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SetDisplaySettings()
        {
            try
            {
                // With no stored JSON, the current settings are kept and only the sort is set, to
                // the first column of the already loaded Data, ascending.
                if (string.IsNullOrEmpty(ExistingBlock.DisplaySettings))
                {
                    SetDefaultDisplaySettings();
                    return;
                }

                // A malformed JSON string goes to RaiseException and leaves the previous settings
                // in place.
                DisplaySettings = JsonSerializer.Deserialize<CalculatorTimestampQualityDisplaySettings>(ExistingBlock.DisplaySettings);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SetDefaultDisplaySettings()
        {
            if (Data != null && Data.Columns.Count > 0)
            {
                DisplaySettings.SortedColumn = Data.Columns[0].ColumnName;
                DisplaySettings.IsAsc = true;
            }
        }

        /// <summary>
        /// Serializes DisplaySettings and updates the associated block properties if different.
        /// </summary>
        private void UpdateBlockDisplaySettings()
        {
            try
            {
                if (DisplaySettings != null)
                {
                    var jsonDisplaySettings = JsonSerializer.Serialize(DisplaySettings);
                    // Writes only when the block has no stored settings or they differ, so
                    // unchanged settings cause no publish.
                    if (string.IsNullOrEmpty(ExistingBlock.DisplaySettings) || (ExistingBlock.DisplaySettings != null && !ExistingBlock.DisplaySettings.Equals(jsonDisplaySettings)))
                    {
                        ExistingBlock.DisplaySettings = jsonDisplaySettings;
                        if(Ready)
                            PublishDisplaySettings();
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        #region Grid properties

        public ValdetorDataTableGrid DataTableGridRef { get; set; }

        public List<DataTable> CalculatorTables { get; set; }

        public bool ReloadingGrid { get; private set; }

        #endregion

        #region EventCallbacks

        private async Task HandleOnTableChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    ReloadingGrid = true;

                    await Task.Delay(1); //yield on this thread so that Loading component can do its work.
                    await InvokeAsync(StateHasChanged);

                    // A null value formats to an empty string, which makes SetData fall back to
                    // the first table.
                    DisplaySettings.SelectedTable = $"{args.Value}";
                    // Must come before SetData: SetData re-reads settings from the block, so
                    // saving first keeps the new selection.
                    UpdateBlockDisplaySettings();

                    SetData();

                    ReloadingGrid = false;
                    await Task.Delay(1); //yield on this thread so that Loading component can do its work.
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        #endregion

        #region Grid functions
        private List<string> GetValidExportColumns()
        {
            DataTableGridRef?.SetValidDisplayColumns();
            // Returns null when no grid reference has been captured.
            return DataTableGridRef?.ValidDisplayColumns.Select(x => x.ColumnName).ToList() ?? DataTableGridRef?.DisplayedColumnNames;
        }

        #endregion
        /// <summary>
        /// Returns CSS utility classes: a fixed height outside a dashboard, a fraction of the panel
        /// inside one.
        /// </summary>
        private string GetDisplayStyle()
        {
            if (!IsDisplayingOnDashboard)
            {
                return "tw-h-96";
            }

            return "tw-h-11/12";
        }
        /// <summary>
        /// This panel offers no alternative display types.
        /// </summary>
        public List<string> GetDashboardPanelDisplayTypes()
        {
            var result = new List<string>();
            return result;
        }

        public string GetCurrentDisplayType()
        {
            return string.Empty;
        }

        public string GetCurrentDisplaySettings()
        {
            if (DisplaySettings != null)
                return JsonSerializer.Serialize(DisplaySettings);

            // Null when no settings exist yet.
            return null;
        }
    }
}
