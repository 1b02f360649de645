/*
 * Pairs a named kind of line break with how often it was counted.
 */
namespace valdetor.Engine.IO.Csv
{
    public class NewLineCount
    {
        public NewLineCount(string newLineName, int count)
        {
            NewLineName = newLineName;
            Count = count;
        }

        public string NewLineName { get; set; }
        public int Count { get; set; }

    }
}
