/*
 * Fixed English text constants: a blank label, the leading keywords for calculator and filter
 * text, and a message for invalid block settings.
 */
namespace valdetor.Engine.Model.English
{
    public class EnglishWordsHelper
    {
        public const string Blank = "(Blank)";
        public const string CalculatorTextStartShow = "show";
        public const string FilterTextStartSelect = "select";
        public const string FilterTextStartRemove = "remove";

        public const string InvalidBlockSettings = "Invalid block settings";
    }
}
