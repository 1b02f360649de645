/*
 * Renders a calculator block's single output as a number titled Unique Count, with the block
 * description above it outside export mode and a centred layout in export mode. GetOutputValue
 * supplies the value and the shared single-value display formats it; the empty OnInitialized and
 * Dispose add no behaviour.
 */
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using System;

namespace valdetor.CalculatorViews.SingleValue.UniqueCaseColumnValues
{
	public class CalculatorUniqueCaseColumnValuesDisplay : ValdetorViewBase, IDisposable
	{
		protected override void OnInitialized()
		{

		}

		public double GetOutputValue()
		{
			try
			{
				var block = this.ExistingBlock as CalculatorBlock;

                // A missing output or a null value returns 0, so the display shows 0 rather than
                // N/A. Any other failure, such as a block that is not a CalculatorBlock or a value
                // that is not a boxed double, goes to RaiseException and also yields 0.
                if (block.OutputData == null)
                {
                    return 0;
                }

                if (block.OutputData.SingleValue is null)
                {
                    return 0;
                }

                return (double)(block.OutputData.SingleValue);
			}
			catch (Exception ex)
			{
				RaiseException(ex);
			}

			return 0;
        }

		public void Dispose()
		{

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
				builder.AddComponentParameter(6, "Title", "Unique Count");
				builder.AddComponentParameter(7, "Value", GetOutputValue());
				builder.CloseComponent();
				builder.CloseElement();
			}
		}
	}
}
