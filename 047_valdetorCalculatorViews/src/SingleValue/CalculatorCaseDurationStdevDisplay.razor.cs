/*
 * Shows a calculator block's single output as a time span titled Stdev, with the block description
 * above it outside export mode and a centred layout in export mode. The shared single-value
 * display does the formatting.
 */
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Types;
using System;

namespace valdetor.CalculatorViews.SingleValue
{
	public class CalculatorCaseDurationStdevDisplay : ValdetorViewBase
	{
		public TimeSpan GetStdevValue()
		{
			try
			{
				var block = this.ExistingBlock as CalculatorBlock;
				// The unboxing to TimeSpan throws if the block is not a CalculatorBlock or its
				// output or value is null. The catch reports this through RaiseException, and the
				// method then falls through to a zero TimeSpan.
				return (TimeSpan)(block.OutputData.SingleValue);
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}

			return default(TimeSpan);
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
				builder.AddComponentParameter(6, "Title", "Stdev");
				builder.AddComponentParameter(7, "Value", GetStdevValue());
				builder.CloseComponent();
				builder.CloseElement();
			}
		}
	}
}
