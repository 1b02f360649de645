/*
 * Shows a calculator block's single output as a time span titled Mean, placed under the block
 * description outside export mode and centred in export mode. GetMeanValue reads the value from
 * the block's output, and the shared single-value display formats it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Types;
using System;

namespace valdetor.CalculatorViews.SingleValue
{
	public class CalculatorCaseDurationMeanDisplay : ValdetorViewBase
	{
		public TimeSpan GetMeanValue()
		{
			var block = this.ExistingBlock as CalculatorBlock;
			var value = block?.OutputData?.SingleValue;
			// A missing block, output or value gives TimeSpan.Zero. An uncomputed block therefore
			// shows a zero duration rather than the N/A text the shared display uses for null.
			return value == null ? TimeSpan.Zero : (TimeSpan)value;
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			if (ExistingBlock != null)
			{
				builder.OpenElement(0, "div");
				builder.AddAttribute(1, "class", "tw-h-full tw-w-full " + (IsExportMode ? "tw-flex tw-items-center tw-justify-center" : ""));
				if (!IsExportMode)
				{
					builder.OpenComponent<BlockDescription>(2);
					builder.AddComponentParameter(3, "Description", ExistingBlock.Description);
					builder.CloseComponent();
				}
				builder.OpenComponent<CommonSingleValueDisplay>(4);
				builder.AddComponentParameter(5, "Id", $"block-display-{ExistingBlock.BlockId}");
				builder.AddComponentParameter(6, "Title", "Mean");
				builder.AddComponentParameter(7, "Value", GetMeanValue());
				builder.CloseComponent();
				builder.CloseElement();
			}
		}
	}
}
