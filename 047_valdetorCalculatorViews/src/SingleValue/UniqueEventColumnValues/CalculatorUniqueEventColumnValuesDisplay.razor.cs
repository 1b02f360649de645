/*
 * Renders a calculator block's single output as a number titled Unique Count, with the block
 * description above it outside export mode and a centred layout in export mode. The shared
 * single-value display formats the value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using System;

namespace valdetor.CalculatorViews.SingleValue.UniqueEventColumnValues
{
	public class CalculatorUniqueEventColumnValuesDisplay : ValdetorViewBase, IDisposable
    {
        protected override void OnInitialized()
		{

		}

		public double GetOutputValue()
		{
            try
            {
				var block = this.ExistingBlock as CalculatorBlock;

                // Unlike the case-column display, a null output or value is not mapped to 0 before
                // the cast. The unboxing throws, RaiseException reports it and 0 is returned, as
                // for any other lookup or cast failure.
                return (double)(block.OutputData.SingleValue);
            }
			catch (Exception ex)
			{
                RaiseException(ex);
				return 0;
			}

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
