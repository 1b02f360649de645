/*
 * Renders the single numeric output of a calculator block through CommonSingleValueDisplay under
 * the title Unique Count, adding the block description only when not in export mode.
 */
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;

namespace valdetor.CalculatorViews.SingleValue.EventCount;

public class CalculatorEventCountDisplay : ValdetorViewBase
{
    /// <summary>
    /// Returns 0 for a block with no output data or no single value, and also after any exception,
    /// which is first passed to RaiseException. The stored value must be a boxed Double for the
    /// cast to succeed.
    /// </summary>
    public Double GetOutputValue()
    {
        try
        {
            var calculatorBlock = this.ExistingBlock as CalculatorBlock;

            if (calculatorBlock.OutputData == null)
            {
                return 0;
            }

            if (calculatorBlock.OutputData.SingleValue == null)
            {
                return 0;
            }

            return (Double)calculatorBlock.OutputData.SingleValue;
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }

        return 0;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (ExistingBlock != null)
        {
            builder.OpenElement(0, "div");
            // In export mode the flex classes center the value card in the full-size container,
            // since the description is left out.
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
