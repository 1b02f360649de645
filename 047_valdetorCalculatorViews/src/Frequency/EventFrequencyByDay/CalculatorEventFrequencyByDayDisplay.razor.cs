/*
 * Draws a calculator block's first output table as a single-series column chart of Count by Date,
 * in a view that reports itself as collapsed. The block's ExecutedEvent is subscribed in
 * OnInitialized and removed in Dispose, and each execution reloads Data through SetData. After the
 * first render, if the block has no display settings yet, a default panel size of 6 by 4 is
 * serialized to JSON, stored on the block and published. The chart height depends on whether the
 * view is on a dashboard. The dashboard-panel methods report no display types and empty settings.
 */
using System.Data;
using System.Text.Json;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.SuperCharts;

namespace valdetor.CalculatorViews.Frequency.EventFrequencyByDay
{
    public class CalculatorEventFrequencyByDayDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        private DataTable Data { get; set; }

        /// <summary>
        /// Overrides the base flag so that this view always reports itself as collapsed.
        /// </summary>
        public override bool IsCollapsed => true;

        protected override void OnInitialized()
        {
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent += OnBlockExecuted;
            }

            SetData();
        }

        private void OnBlockExecuted(object block)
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
            // firstRender is true only on the first render of this component instance, so default
            // settings are considered just once.
            if (firstRender)
            {
                try
                {
                    SetDefaultPanelSettings();
                    // Awaiting a task that is already complete finishes at once and adds no delay.
                    await Task.CompletedTask;
                }
                catch (Exception ex)
                {
                    RaiseException(ex);
                }
            }
        }

        private void SetDefaultPanelSettings()
        {
            try
            {
                // Any non-empty settings string is kept as it is. Only a null or empty string
                // causes the defaults to be written.
                if (string.IsNullOrEmpty(ExistingBlock.DisplaySettings))
                {
                    PanelSettings panelSettings = new PanelSettings
                    {
                        PanelSizeX = 6,
                        PanelSizeY = 4
                    };

                    // The JSON of the PanelSettings becomes the block's DisplaySettings.
                    // PublishDisplaySettings is called only after that value is stored on the
                    // block.
                    var settingsString = JsonSerializer.Serialize(panelSettings);
                    ExistingBlock.DisplaySettings = settingsString;
                    PublishDisplaySettings();
                }
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void SetData()
        {
            try
            {
                // If the block is not a CalculatorBlock, the cast gives null and the next line
                // throws. The catch reports the error, and Data keeps its earlier value.
                var calculatorBlock = ExistingBlock as CalculatorBlock;
                Data = calculatorBlock.OutputData.GetFirstTable();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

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
            return string.Empty;
        }

        /// <summary>
        /// On a dashboard the chart fills its panel with "100%". Anywhere else it gets a fixed
        /// height of "500px".
        /// </summary>
        private string GetChartHeight()
        {
            if (IsDisplayingOnDashboard)
            {
                return "100%";
            }

            return "500px";
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ExistingBlock != null)
            {
                if (!IsDisplayingOnDashboard)
                {
                    builder.OpenComponent<BlockDescription>(0);
                    builder.AddComponentParameter(1, "Description", ExistingBlock.Description);
                    builder.CloseComponent();
                }

                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex-1 tw-p-4");
                builder.AddAttribute(4, "id", $"block-display-{Guid.NewGuid()}");
                if (Data != null)
                {
                    // The chart takes the "Count" column as values and the "Date" column as
                    // categories. It uses the base Colors and a width of 100%.
                    builder.OpenComponent<SingleSeriesChart>(5);
                    builder.AddComponentParameter(6, "ChartType", ValdetorChartType.Column);
                    builder.AddComponentParameter(7, "Data", Data);
                    builder.AddComponentParameter(8, "ValueColumnName", "Count");
                    builder.AddComponentParameter(9, "ValueAxisTitle", "Count");
                    builder.AddComponentParameter(10, "CategoryColumnName", "Date");
                    builder.AddComponentParameter(11, "CategoryAxisTitle", "Date");
                    builder.AddComponentParameter(12, "ChartColors", Colors);
                    builder.AddComponentParameter(13, "Height", GetChartHeight());
                    builder.AddComponentParameter(14, "Width", "100%");
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
        }
    }
}
