/*
 * Shows a calculator block's first output table as a percent grid, and puts the block description
 * above it unless the view is on a dashboard. OnInitialized subscribes to the block's
 * ExecutedEvent and loads the data once. Each later execution reruns SetData, which replaces Data
 * and Options, and Dispose removes the same handler. Errors from loading, and errors the grid
 * reports through OnException, go to RaiseException. The dashboard-panel methods report no display
 * types and an empty current type and settings.
 */
using System.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Studio.DashboardComponents.ValdetorPercentGrid;

namespace valdetor.CalculatorViews.Frequency.CaseFrequencyByLastEvent
{
    public class CalculatorCaseFrequencyByLastEventDisplay : ValdetorViewBase, IDisposable, ICalculatorDashboardPanel
    {
        private ValdetorPercentGridOptions Options { get; set; }
        private DataTable Data { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                if (ExistingBlock != null)
                {
                    // This subscription pairs with the unsubscribe in Dispose. Without that
                    // pairing, the block's event would keep a reference to this component and keep
                    // calling it after it is gone.
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;
                }

                SetData();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void OnBlockExecuted(object block)
        {
            SetData();
        }

        public void SetData()
        {
            try
            {
                // The as-cast gives null when the block is not a CalculatorBlock, so the next line
                // throws. The catch then hands the error to RaiseException, and Data and Options
                // keep their earlier values.
                var calculatorBlock = ExistingBlock as CalculatorBlock;
                Data = calculatorBlock.OutputData.GetFirstTable();
                // The grid id comes from the block id. For example, block id 42 gives "Grid_42",
                // so grids for different blocks get different ids.
                var id = $"Grid_{ExistingBlock.BlockId}";
                Options = new ValdetorPercentGridOptions { 
                    Id = id,
                    Title = "",
                    TooltipVisible = true,
                    LegendVisible = true,
                    Height = "360"
                };
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// Wraps RaiseException so it can be passed to the grid as its OnException EventCallback in
        /// BuildRenderTree.
        /// </summary>
        private void HandleOnException(Exception ex)
        {
            RaiseException(ex);
        }

        public void Dispose()
        {
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
            }
        }

        /// <summary>
        /// An empty list means this panel offers no other display types on a dashboard.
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
            return string.Empty;
        }

        /// <summary>
        /// The sequence numbers are fixed for each call site so that Blazor's diff can match frames
        /// between renders. The description is left out on dashboards, and the grid is emitted only
        /// once Data is non-null; until then the div stays empty.
        /// </summary>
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
                // A new GUID is generated on every render, so the wrapper div gets a different id
                // each time.
                builder.AddAttribute(4, "id", $"block-display-{Guid.NewGuid()}");
                if (Data != null)
                {
                    builder.OpenComponent<ValdetorPercentGrid>(5);
                    builder.AddComponentParameter(6, "Data", Data);
                    builder.AddComponentParameter(7, "Options", Options);
                    builder.AddComponentParameter(8, "OnException",
                        EventCallback.Factory.Create<Exception>(this, HandleOnException));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
        }
    }
}
