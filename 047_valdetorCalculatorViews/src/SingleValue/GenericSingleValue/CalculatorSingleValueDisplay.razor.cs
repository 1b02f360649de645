/*
 * Displays a calculator block's single output value as it is stored, without converting it to a
 * number, under the title Value.
 */
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;

namespace valdetor.CalculatorViews.SingleValue.GenericSingleValue;

public class CalculatorSingleValueDisplay : ValdetorViewBase
{
    public object GetFormattedOutputValue()
    {
        try
        {
            var calculatorBlock = this.ExistingBlock as CalculatorBlock;

            // A missing output or value yields null. The N/A text below is returned only after an
            // exception, for example when the block is not a CalculatorBlock.
            return calculatorBlock.OutputData?.SingleValue ?? null;


        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }

        return "N/A";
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
            builder.AddComponentParameter(6, "Title", "Value");
            // The value is passed as object, so CommonSingleValueDisplay receives whatever type
            // the calculator stored.
            builder.AddComponentParameter(7, "Value", GetFormattedOutputValue());
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
