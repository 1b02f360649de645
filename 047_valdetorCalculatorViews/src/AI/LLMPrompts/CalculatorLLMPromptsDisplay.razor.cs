/*
 * Reads the single output value of the view's calculator block as prompt text, giving null when
 * the block is missing, has no output, or reading throws.
 */
using valdetor.BlockViews;
using valdetor.Engine.Blocks;

namespace valdetor.CalculatorViews.AI.LLMPrompts;

public partial class CalculatorLLMPromptsDisplay : ValdetorViewBase
{
    /// <summary>
    /// The setter ignores assignments, and each read works the value out again from the block.
    /// </summary>
    public string? Prompt { get { return GetText(); } set { } }

    public string? GetText()
    {
        try
        {
            var currentBlock = ExistingBlock as CalculatorBlock;

            if (currentBlock?.OutputData == null)
                return null;

            string? value = currentBlock?.OutputData?.SingleValue;

            return currentBlock?.OutputData?.SingleValue;
        }
        catch (Exception ex)
        {
            RaiseException(ex);
            return null;
        }
    }
}
