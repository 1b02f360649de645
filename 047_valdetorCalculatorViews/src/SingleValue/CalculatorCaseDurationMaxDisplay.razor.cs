/*
 * Shows a calculator block's single output value as a TimeSpan under the title "Max".
 * BuildRenderTree draws nothing until a block exists. It wraps the content in a full-size div and
 * adds the block description outside export mode. It calls GetMaxValue only after checking that
 * the output value is non-null.
 */
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Studio.Blazor.SimpleComponents;
using System;

namespace valdetor.CalculatorViews.SingleValue
{
    public class CalculatorCaseDurationMaxDisplay : ValdetorViewBase
    {
        /// <summary>
        /// Casts without checks, so callers must make sure the block is a CalculatorBlock whose
        /// SingleValue holds a boxed TimeSpan; the render path checks only for non-null.
        /// </summary>
        public TimeSpan GetMaxValue()
        {
            var block = ExistingBlock as CalculatorBlock;

            return (TimeSpan)block.OutputData.SingleValue;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ExistingBlock != null)
            {
                builder.OpenElement(0, "div");
                // In export mode the flex classes centre the value; otherwise the div only fills
                // its container.
                builder.AddAttribute(1, "class", "tw-h-full tw-w-full " + (IsExportMode ? "tw-flex tw-items-center tw-justify-center" : ""));

                if (!IsExportMode)
                {
                    builder.OpenComponent<BlockDescription>(2);
                    builder.AddComponentParameter(3, "Description", ExistingBlock.Description);
                    builder.CloseComponent();
                }

                if ((ExistingBlock as CalculatorBlock)?.OutputData?.SingleValue != null)
                {
                    builder.OpenComponent<CommonSingleValueDisplay>(4);
                    builder.AddComponentParameter(5, "Id", $"block-display-{ExistingBlock.BlockId}");
                    builder.AddComponentParameter(6, "Title", "Max");
                    builder.AddComponentParameter(7, "Value", GetMaxValue());
                    builder.CloseComponent();
                }

                builder.CloseElement();
            }
        }
    }
}
