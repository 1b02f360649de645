/*
 * Shows a calculator block's first output table as a percent grid and reloads it each time the
 * block reports that it has run. OnInitialized subscribes to the block's ExecutedEvent and loads
 * the data once. Each later execution calls SetData again, which reads the table again and builds
 * new grid options keyed by the block id. Dispose removes the same handler. Errors from loading or
 * from the grid all go to RaiseException, and the dashboard panel members report no display types
 * or settings.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Blocks;
using System;
using System.Collections.Generic;
using valdetor.BlockViews;
using System.Data;
using valdetor.Studio.DashboardComponents.ValdetorPercentGrid;

namespace valdetor.CalculatorViews.Frequency.CaseFrequencyByFirstEvent
{
    public class CalculatorCaseFrequencyByFirstEventDisplay : ValdetorViewBase, IDisposable, ICalculatorDashboardPanel
    {
        private ValdetorPercentGridOptions Options { get; set; }
        private DataTable Data { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                if (ExistingBlock != null)
                {
                    // The handler is attached before the first SetData so that later executions
                    // reload the table; Dispose detaches exactly this handler.
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;
                }
                SetData();
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        public void SetData()
        {
            try
            {
                // The as cast gives null for a block that is not a CalculatorBlock; the exception
                // that follows is caught below and passed to RaiseException.
                var calculatorBlock = ExistingBlock as CalculatorBlock;
                Data = calculatorBlock.OutputData.GetFirstTable();
                // Builds the grid id from the block id, so a block with BlockId 7 gets "Grid_7"
                // and each block's grid has its own id.
                var id = $"Grid_{ExistingBlock.BlockId}";
                Options = new ValdetorPercentGridOptions()
                {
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

        private void HandleOnException(Exception ex)
        {
            RaiseException(ex);
        }

        /// <summary>
        /// Runs on each execution of the block and replaces both Data and Options with values built
        /// from the new output.
        /// </summary>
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

        /// <summary>
        /// An empty list means the panel offers no other display types; the current type and
        /// settings are likewise empty strings.
        /// </summary>
        public List<string> GetDashboardPanelDisplayTypes()
        {
            return new List<string>() { };
        }

        public string GetCurrentDisplayType()
        {
            return string.Empty;
        }

        public string GetCurrentDisplaySettings()
        {
            return string.Empty;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ExistingBlock != null)
            {
                // The block description appears only when the panel is not shown on a dashboard.
                if (!IsDisplayingOnDashboard)
                {
                    builder.OpenComponent<BlockDescription>(0);
                    builder.AddComponentParameter(1, "Description", ExistingBlock.Description);
                    builder.CloseComponent();
                }
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex-1 tw-p-4");
                // A new Guid is made on every render, so this id differs from one render to the
                // next.
                builder.AddAttribute(4, "id", $"block-display-{Guid.NewGuid()}");
                // The grid is added only after a table has loaded; until then the div stays empty.
                if (Data != null)
                {
                    builder.OpenComponent<ValdetorPercentGrid>(5);
                    builder.AddComponentParameter(6, "Data", Data);
                    builder.AddComponentParameter(7, "Options", Options);
                    builder.AddComponentParameter(8, "OnException", EventCallback.Factory.Create<Exception>(this, HandleOnException));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
        }
    }
}
