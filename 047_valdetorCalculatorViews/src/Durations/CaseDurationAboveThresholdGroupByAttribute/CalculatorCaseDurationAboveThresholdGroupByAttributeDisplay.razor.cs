/*
 * Shows a calculator block's output in a paged, Excel-exportable grid and keeps it current. On
 * initialization it builds the grid options, subscribes to the block's executed event and loads
 * the first output table into Data. Each later execution reloads Data and re-renders, and Dispose
 * removes the subscription.
 */
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Studio.DashboardComponents;
using valdetor.Studio.DashboardComponents.ValdetorGenericGrid;
using System;
using System.Data;
using valdetor.Studio.Helpers;

namespace valdetor.CalculatorViews.Durations.CaseDurationAboveThresholdGroupByAttribute
{
    public partial class CalculatorCaseDurationAboveThresholdGroupByAttributeDisplay : ValdetorViewBase, IDisposable
    {
        public ValdetorGenericGridOptions Options { get; set; }

        public DataTable Data { get; set; }

        protected override void OnInitialized()
        {
            // The grid Id embeds the block id so each block's grid gets its own element id.
            var options = new ValdetorGenericGridOptions()
            {
                Id = $"CaseDurationAboveThresholdGroupByAttribute_{ExistingBlock.BlockId}",
                AutoFit = false,
                TooltipVisible = true,
                Height = "250px",
                AllowPaging = true,
                ExportExcel = true
            };

            Options = options;

            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent += OnBlockExecuted;
            }

            SetData();
        }

        /// <summary>
        /// InvokeAsync runs StateHasChanged on the renderer's context, since the block may raise
        /// ExecutedEvent from another thread.
        /// </summary>
        private void OnBlockExecuted(BaseBlock block)
        {
            SetData();
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Data changes only when the output holds exactly one table; otherwise the previous table
        /// stays displayed.
        /// </summary>
        public void SetData()
        {
            CalculatorBlock block = ExistingBlock as CalculatorBlock;
            if (block.OutputData.HasSingleTable())
            {
                Data = block.OutputData.GetFirstTable();
            }
        }

        /// <summary>
        /// Unsubscribing stops the block from calling back into a view that has been removed.
        /// </summary>
        public void Dispose()
        {
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
            }
        }
    }
}
