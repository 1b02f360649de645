/*
 * Result holder whose Error method marks failure, records the message and returns the same
 * instance, so callers can return it in one expression.
 */
namespace valdetor.Engine.Blocks
{
    using valdetor.Engine.FilterAndCalculator;
    using valdetor.Engine.Model.Super;

    public class BlockReturn
    {
        public string? ErrorMessage { get; private set; }

        public bool Success { get; set; }

        public BaseBlock? Block { get; internal set; }

        public BlockReturn Error(string errorMessage)
        {
            ErrorMessage = errorMessage;
            Success = false;
            return this;
        }
    }
}
