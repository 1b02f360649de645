/*
 * Holds one optional text to find and its optional replacement.
 */
namespace valdetor.Engine.TranformData
{
    public class ReplaceTextPair
    {
        public string? FindText { get; set; }

        public string? ReplaceText { get; set; }
    }
}
