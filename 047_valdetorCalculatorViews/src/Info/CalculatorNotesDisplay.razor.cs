/*
 * Splits a calculator block's string output into display lines, giving an empty array for missing
 * or non-string output or after reporting an error.
 */
using System;
using valdetor.BlockViews;

namespace valdetor.CalculatorViews.Info
{
    public partial class CalculatorNotesDisplay : ValdetorViewBase
    {
        public string[] GetLinesOfText()
        {
            try
            {
                var notes = this.ExistingBlock as valdetor.Engine.Blocks.CalculatorBlock;

                if (notes?.OutputData == null)
                    return System.Array.Empty<string>();

                if (!(notes?.OutputData?.SingleValue is string str))
                    return System.Array.Empty<string>();
                // "\r\n" is listed first so it counts as one break; None keeps blank lines, so
                // "a\n\nb" gives three lines.
                return str.Split(
                    new[] { "\r\n", "\r", "\n" },
                    StringSplitOptions.None);
            }
            catch (Exception e)
            {
                RaiseException(e);
            }

            return System.Array.Empty<string>();
        }
    }
}
