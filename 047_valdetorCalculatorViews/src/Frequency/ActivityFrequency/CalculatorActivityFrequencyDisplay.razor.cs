/*
 * Shows a calculator block's first output table in a percent grid sized by display mode. The block
 * description appears above the grid only outside dashboard and export views. OnInitialized
 * subscribes to ExecutedEvent and then loads the data, and each execution reloads both Data and
 * the grid Options through SetData; Dispose detaches the handler. GetHeight supplies the
 * container's CSS height, and export mode also hides the grid's controls.
 */
using System;
using System.Data;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Frequency;
using Microsoft.AspNetCore.Components;
using valdetor.Studio.DashboardComponents.ValdetorPercentGrid;
using Microsoft.AspNetCore.Components.Rendering;


namespace valdetor.CalculatorViews.Frequency.ActivityFrequency
{
    /// <summary>
    /// Display Activity Frequency.
    /// </summary>
    public class CalculatorActivityFrequencyDisplay: ValdetorViewBase, IDisposable
    {
        private ValdetorPercentGridOptions Options { get; set; }
        private DataTable Data { get; set; }

        /// <summary>
        /// Get called on load.
        /// </summary>
        protected override void OnInitialized()
        {
			// The subscription is made only when a block exists, which is the same check Dispose
			// uses before unsubscribing.
			if (ExistingBlock != null)
			{
				ExistingBlock.ExecutedEvent += OnBlockExecuted;
			}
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

        /// <summary>
        /// Set Data.
        /// </summary>
        private void SetData()
        {
	        try
	        {
		        var existingBlock = this.ExistingBlock as CalculatorBlock;
		        Data = existingBlock.OutputData.GetFirstTable();
				// The grid id comes from BlockId, so it stays the same across reloads of one
				// block, unlike the container id, which gets a new Guid on every render.
				var id = $"Grid_{ExistingBlock.BlockId}";
				// The Height given here goes to the grid itself, while the surrounding div takes
				// its height from GetHeight.
				Options = new ValdetorPercentGridOptions()
				{
                    Id = id,
                    Title = "",
                    TooltipVisible = true,
                    LegendVisible = true,
                    Height = "360"
                };
	        }
	        catch (Exception e)
	        {
		        // If either the table or the options cannot be built, the exception is passed to
		        // RaiseException.
		        RaiseException(e);
	        }
        }

        /// <summary>
        /// Get Height for each mode.
        /// </summary>
        private string GetHeight()
        {
            // Export mode is checked first, then dashboard mode, and both fill the parent element;
            // any other view gets a fixed 400px.
            if (IsExportMode)
                return "100%";
            if (IsDisplayingOnDashboard)
                return "100%";
            return "400px";
        }

        /// <summary>
        /// Render the description and the percent grid.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ExistingBlock != null)
            {
                // The description is left out on dashboards and in exports, where only the grid is
                // wanted.
                if (!IsDisplayingOnDashboard && !IsExportMode)
                {
                    builder.OpenComponent<BlockDescription>(0);
                    builder.AddAttribute(1, "Description", ExistingBlock.Description);
                    builder.CloseComponent();
                }
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex-1 tw-p-4");
                builder.AddAttribute(4, "id", $"block-display-{Guid.NewGuid()}");
                builder.AddAttribute(5, "style", $"height: {GetHeight()};");
                if (Data != null)
                {
                    builder.OpenComponent<ValdetorPercentGrid>(6);
                    builder.AddAttribute(7, "Data", Data);
                    builder.AddAttribute(8, "Options", Options);
                    // In export mode the grid's interactive controls are hidden.
                    builder.AddAttribute(9, "HideControls", IsExportMode);
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
        }
    }
}
