/*
 * Shows a calculator block's first output table as a line chart of Count per Date. The block
 * description appears above the chart unless the view is on a dashboard. OnInitialized subscribes
 * to ExecutedEvent before loading the table, so each later execution reloads Data through the same
 * SetData, and Dispose removes the handler from ExistingBlock. An error while reading the output
 * goes to RaiseException and leaves Data holding its previous table.
 */
using System;
using System.Data;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Frequency;
using Microsoft.AspNetCore.Components;
using valdetor.SuperCharts;
using Microsoft.AspNetCore.Components.Rendering;


namespace valdetor.CalculatorViews.Frequency.ActiveCaseCountByDay
{
    /// <summary>
    /// Display Active Case Count By Day.
    /// </summary>
    public class CalculatorActiveCaseCountByDayDisplay: ValdetorViewBase, IDisposable
    {
        private DataTable Data { get; set; }

        /// <summary>
        /// Get called on load.
        /// </summary>
        protected override void OnInitialized()
        {
			if (ExistingBlock != null)
			{
				// The subscription is made only when a block exists, which is the same condition
				// Dispose checks before unsubscribing.
				ExistingBlock.ExecutedEvent += OnBlockExecuted;
			}
			SetData();
        }

        /// <summary>
        /// Reloads Data each time the block finishes executing.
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
        /// Set Data.
        /// </summary>
        public void SetData()
        {
	        try
	        {
		        CalculatorBlock existingBlock = this.ExistingBlock as CalculatorBlock;
		        // Any exception here, including one caused by a block that is not a
		        // CalculatorBlock, is passed to RaiseException.
		        Data = existingBlock.OutputData.GetFirstTable();
	        }
	        catch (Exception e)
	        {
		        RaiseException(e);
	        }
        }

        /// <summary>
        /// Render the description and the chart.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ExistingBlock != null)
            {
                if (!IsDisplayingOnDashboard)
                {
                    builder.OpenComponent<BlockDescription>(0);
                    builder.AddAttribute(1, "Description", ExistingBlock.Description);
                    builder.CloseComponent();
                }
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex-1 tw-p-4");
                // A new Guid is made on every render, so this element's id changes each time the
                // component renders.
                builder.AddAttribute(4, "id", $"block-display-{Guid.NewGuid()}");
                // Without data the container div is still rendered, but it is empty.
                if (Data != null)
                {
                    builder.OpenComponent<SingleSeriesChart>(5);
                    builder.AddAttribute(6, "Data", Data);
                    builder.AddAttribute(7, "Height", "550px");
                    builder.AddAttribute(8, "ChartType", ValdetorChartType.Line);
                    // The chart reads its categories from a column named "Date" and its values
                    // from a column named "Count", so the output table must contain both names.
                    builder.AddAttribute(9, "CategoryColumnName", "Date");
                    builder.AddAttribute(10, "ValueColumnName", "Count");
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
        }
    }
}
