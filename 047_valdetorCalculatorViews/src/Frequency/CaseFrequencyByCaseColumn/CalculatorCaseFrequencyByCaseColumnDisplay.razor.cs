/*
 * Shows a calculator block's output table as a percent grid and reloads it each time the block
 * reports that it has executed. OnInitialized subscribes to the block's executed event and loads
 * the data once, and Dispose removes that subscription. SetData takes the first output table and
 * builds grid options keyed by the block id, and BuildRenderTree draws whatever Data and Options
 * hold at render time. Failures in setup and errors reported by the grid are both passed to
 * RaiseException.
 */
using System;
using System.Data;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.Studio.DashboardComponents.ValdetorPercentGrid;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Studio.DashboardComponents;
using valdetor.Studio.Blazor.Grid;
using valdetor.Studio.Blazor.SimpleComponents;

namespace valdetor.CalculatorViews.Frequency.CaseFrequencyByCaseColumn
{
    public class CalculatorCaseFrequencyByCaseColumnDisplay : ValdetorViewBase, IDisposable
    {
        private ValdetorPercentGridOptions Options { get; set; }
        private DataTable Data { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                if (ExistingBlock != null)
                {
                    // Dispose removes the handler again.
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;
                }

                SetData();
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }

        #region Methods

        public void SetData()
        {
            try
            {
                // If ExistingBlock is not a CalculatorBlock, the cast yields null and the next
                // line throws; the catch reports it, and Data and Options keep their earlier
                // values.
                var block = ExistingBlock as CalculatorBlock;
                Data = block.OutputData.GetFirstTable();

                // The id comes from the block id, so block 7 gives "Grid_7" and keeps the same
                // grid id across re-executions.
                var uid = $"Grid_{ExistingBlock.BlockId}";
                Options = new ValdetorPercentGridOptions
                {
                    Id = uid,
                    Title = "",
                    TooltipVisible = true,
                    LegendVisible = true,
                    Height = "360",
                };
                
            }
            catch (Exception e)
            {
                RaiseException(e);
            }
        }
        #endregion

        #region Event Handlers

        private void HandleOnException(Exception ex)
        {
            RaiseException(ex);
        }

        #endregion

        /// <summary>
        /// The block argument is ignored, and the data is always re-read from ExistingBlock.
        /// </summary>
        private void OnBlockExecuted(BaseBlock block) => SetData();

        public void Dispose()
        {
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ExistingBlock == null)
            {
                return;
            }

            if (!IsDisplayingOnDashboard)
            {
                builder.OpenComponent<BlockDescription>(0);
                builder.AddComponentParameter(1, "Description", ExistingBlock.Description);
                builder.CloseComponent();
            }

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex-1 tw-p-4");
            // A new Guid is generated on every render, so this id changes each time the component
            // re-renders.
            builder.AddAttribute(4, "id", $"block-display-{Guid.NewGuid()}");
            // Data stays null when SetData failed before assigning it, and only the empty wrapper
            // div is rendered.
            if (Data != null)
            {
                builder.OpenComponent<valdetor.Studio.DashboardComponents.ValdetorPercentGrid.ValdetorPercentGrid>(5);
                builder.AddComponentParameter(6, "Data", Data);
                builder.AddComponentParameter(7, "Options", Options);
                builder.AddComponentParameter(8, "OnException", EventCallback.Factory.Create<Exception>(this, HandleOnException));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }
}
