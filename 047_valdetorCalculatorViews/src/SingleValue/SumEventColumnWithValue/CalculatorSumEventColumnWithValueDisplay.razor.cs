/*
 * Shows the result of a sum-with-value calculator block as a single value card titled "Sum",
 * collapsed by default. GetOutput reads the block's stored single value and falls back to 0 when
 * there is no output. BuildRenderTree renders nothing until ExistingBlock is set.
 */
using System;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;

namespace valdetor.CalculatorViews.SingleValue.SumEventColumnWithValue
{
    public class CalculatorSumEventColumnWithValueDisplay : ValdetorViewBase, IDisposable
    {
        public override bool IsCollapsed => true;

        protected override void OnInitialized()
        {
        }

        public double GetOutput()
        {
            try
            {
                CalculatorBlock calculatorBlock = ExistingBlock as CalculatorBlock;
                if (calculatorBlock.OutputData == null)
                {
                    return 0;
                }

                if (calculatorBlock.OutputData.SingleValue == null)
                {
                    return 0;
                }

                // Going through dynamic applies the numeric conversion at run time, so a boxed int
                // 5 becomes 5.0, where a plain (double) unbox of an object holding an int would
                // throw InvalidCastException.
                return (double)(dynamic)calculatorBlock.OutputData.SingleValue;
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }

            // After RaiseException reports an error the method still returns 0, so the card can
            // render.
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
                // In export mode the description is left out and the value is centred both ways in
                // the full-size container.
                builder.AddAttribute(1, "class", "tw-h-full tw-w-full " + (IsExportMode ? "tw-flex tw-items-center tw-justify-center" : ""));
                if (!IsExportMode)
                {
                    builder.OpenComponent<BlockDescription>(2);
                    builder.AddComponentParameter(3, "Description", ExistingBlock.Description);
                    builder.CloseComponent();
                }
                builder.OpenComponent<CommonSingleValueDisplay>(4);
                builder.AddComponentParameter(5, "Id", $"block-display-{ExistingBlock.BlockId}");
                builder.AddComponentParameter(6, "Title", "Sum");
                builder.AddComponentParameter(7, "Value", (object)GetOutput());
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
    }
}
