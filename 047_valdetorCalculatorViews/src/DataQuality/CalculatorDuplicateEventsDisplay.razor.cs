/*
 * Shows the output tables of a duplicate-events calculator block in a grid and lets the user pick
 * which table to view. During initialization the component subscribes to the block's executed
 * event. Each execution or table change reloads data through SetData, which first restores display
 * settings from the block's JSON string and then picks the selected table from the output. A table
 * change writes the new settings back to the block as JSON and, once the first render has set
 * Ready, publishes them. Dispose removes the subscription added in OnInitialized.
 */
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.DataQuality;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Shared;
using valdetor.Studio.Blazor.Grid;
using valdetor.Studio.Blazor.Grid.DataTable;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Super.Components.Grid.SuperDataTable;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.CalculatorViews.DataQuality
{
    public partial class CalculatorDuplicateEventsDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        DataTable Data { get; set; }

        CalculatorDuplicateEventsDisplaySettings DisplaySettings { get; set; }

        bool Ready { get; set; }

        IGridFormatter Formatter { get; set; }

        public ValdetorDataTableGrid DataTableGridRef { get; set; }

        public List<DataTable> CalculatorTables { get; set; }

        public bool ReloadingGrid { get; private set; }

        protected override void OnInitialized()
        {
            try
            {
                Formatter = new DefaultGridFormatter();
                if (ExistingBlock != null)
                {
                    // Subscribing here makes SetData rerun after every execution of the block, so
                    // Dispose must remove this handler or the block keeps a reference to the
                    // component.
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;
                }

                DisplaySettings = new CalculatorDuplicateEventsDisplaySettings();
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
            // Ready stays false until the first render has loaded data, which keeps
            // UpdateBlockDisplaySettings from publishing settings before then.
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
            if (firstRender)
            {
                try
                {
                    SetData();
                    Ready = true;
                    // The one-millisecond delay makes the method yield before the re-render is
                    // queued through InvokeAsync.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception error)
                {
                    RaiseException(error);
                }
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
                // Data loads only when the block is a CalculatorBlock whose output is a
                // CalculatorDuplicateEventsOutput; otherwise Data and CalculatorTables keep their
                // previous values.
                var output = (ExistingBlock as CalculatorBlock)?.OutputData as CalculatorDuplicateEventsOutput;
                if (output != null)
                {
                    // Settings are reloaded from the block before the table is chosen, so
                    // SelectedTable reflects what the block stored.
                    SetDisplaySettings();
                    CalculatorTables = new List<DataTable>(output.Tables);
                    if (string.IsNullOrEmpty(DisplaySettings.SelectedTable))
                    {
                        // With no stored selection the first table is shown and its name is saved,
                        // so later reloads stay on it; with no first table the name becomes null.
                        Data = output.GetFirstTable();
                        DisplaySettings.SelectedTable = Data?.TableName;
                    }
                    else
                    {
                        // A stored name that matches no output table leaves Data null.
                        Data = output.Tables.FirstOrDefault(x => x.TableName == DisplaySettings.SelectedTable);
                    }
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        private void SetDisplaySettings()
        {
            try
            {
                // Defaults are applied to the Data from the previous load, so on the first call
                // Data is null and the object created in OnInitialized stays unchanged.
                if (string.IsNullOrEmpty(ExistingBlock.DisplaySettings))
                {
                    SetDefaultDisplaySettings();
                }
                else
                {
                    DisplaySettings = JsonSerializer.Deserialize<CalculatorDuplicateEventsDisplaySettings>(ExistingBlock.DisplaySettings);
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        private void SetDefaultDisplaySettings()
        {
            // For a table with columns Id and Name, sorting defaults to Id ascending.
            if (Data != null && Data.Columns.Count > 0)
            {
                DisplaySettings.SortedColumn = Data.Columns[0].ColumnName;
                DisplaySettings.IsAsc = true;
            }
        }

        private void UpdateBlockDisplaySettings()
        {
            try
            {
                if (DisplaySettings != null)
                {
                    string serializedDisplaySettings = JsonSerializer.Serialize(DisplaySettings);
                    // The block is written only when it has no settings or its stored JSON
                    // differs, so unchanged settings are not republished.
                    if (string.IsNullOrEmpty(ExistingBlock.DisplaySettings) ||
                        (ExistingBlock.DisplaySettings != null && !ExistingBlock.DisplaySettings.Equals(serializedDisplaySettings)))
                    {
                        ExistingBlock.DisplaySettings = serializedDisplaySettings;
                        if (Ready)
                        {
                            PublishDisplaySettings();
                        }
                    }
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        private async Task HandleOnTableChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    // ReloadingGrid is true for one render before the table switch and is reset to
                    // false after the data is reloaded.
                    ReloadingGrid = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    DisplaySettings.SelectedTable = $"{args.Value}";
                    // The new selection is saved to the block before SetData because SetData
                    // deserializes the settings back from the block; in the reverse order the old
                    // table name would be restored.
                    UpdateBlockDisplaySettings();
                    SetData();

                    ReloadingGrid = false;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        private List<string> GetValidExportColumns()
        {
            DataTableGridRef?.SetValidDisplayColumns();
            // With no grid reference both sides are null, so null is returned.
            return DataTableGridRef?.ValidDisplayColumns.Select(x => x.ColumnName).ToList() ?? DataTableGridRef?.DisplayedColumnNames;
        }

        private string GetDisplayStyle()
        {
            // Outside a dashboard the panel gets a fixed height class; on a dashboard it gets a
            // near-full-height class.
            if (!IsDisplayingOnDashboard)
            {
                return "tw-h-96";
            }

            return "tw-h-11/12";
        }

        #region Dashboard Methods

        /// <summary>
        /// The panel offers no alternate display types, and GetCurrentDisplayType reports an empty
        /// type to match.
        /// </summary>
        public List<string> GetDashboardPanelDisplayTypes()
        {
            return new List<string>();
        }

        public string GetCurrentDisplayType()
        {
            return string.Empty;
        }

        public string GetCurrentDisplaySettings()
        {
            // Null is returned when the settings object was never created, for example if
            // OnInitialized threw before assigning it.
            return DisplaySettings != null ? JsonSerializer.Serialize(DisplaySettings) : null;
        }

        #endregion
    }

    /// <summary>
    /// Stored as JSON in the block's DisplaySettings string; IsAsc defaults to true, so JSON
    /// without that property still sorts ascending.
    /// </summary>
    public class CalculatorDuplicateEventsDisplaySettings
    {
        public string SelectedTable { get; set; }

        public string SortedColumn { get; set; }

        public bool IsAsc { get; set; } = true;
    }
}
