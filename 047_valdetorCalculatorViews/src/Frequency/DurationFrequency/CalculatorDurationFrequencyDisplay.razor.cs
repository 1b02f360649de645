/*
 * Shows a calculator block's first output table as a percent grid, always below the block
 * description, and offers no dashboard-panel methods. OnInitialized hooks the block's
 * ExecutedEvent so that each execution reruns SetData, and Dispose unhooks it. SetData rebuilds
 * both Data and the grid Options and sends any error to RaiseException.
 */
using System.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Studio.DashboardComponents.ValdetorPercentGrid;

namespace valdetor.CalculatorViews.Frequency.DurationFrequency
{
    public class CalculatorDurationFrequencyDisplay : ValdetorViewBase, IDisposable
    {
        [Inject] private ILogger<CalculatorDurationFrequencyDisplay> Log { get; set; }
        private ValdetorPercentGridOptions Options { get; set; }
        private DataTable Data { get; set; }

        protected override void OnInitialized()
        {
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent += OnBlockExecuted;
            }

            // This call runs even when ExistingBlock is null. In that case the null calculator
            // makes SetData throw inside its try block, and the error is reported through
            // RaiseException.
            SetData();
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

        private void SetData()
        {
            try
            {
                var calculatorBlock = ExistingBlock as CalculatorBlock;
                Data = calculatorBlock.OutputData.GetFirstTable();
                // For example, block id 7 gives grid id "Grid_7".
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
        /// When a block exists, the description is rendered in every context. The markup at
        /// sequence 2 adds the whitespace between the description and the div.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ExistingBlock != null)
            {
                builder.OpenComponent<BlockDescription>(0);
                builder.AddComponentParameter(1, "Description", ExistingBlock.Description);
                builder.CloseComponent();
                builder.AddMarkupContent(2, "\r\n    ");
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "tw-flex-1 tw-p-4");
                // The id is a fresh GUID on every render, so it differs from one render to the
                // next.
                builder.AddAttribute(5, "id", $"block-display-{Guid.NewGuid()}");
                // The grid appears only after SetData has produced a table; until then the div is
                // empty.
                if (Data != null)
                {
                    builder.OpenComponent<ValdetorPercentGrid>(6);
                    builder.AddComponentParameter(7, "Data", Data);
                    builder.AddComponentParameter(8, "Options", Options);
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
        }
    }
}
