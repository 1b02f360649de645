/*
 * Pairs an integer value with a title for a single-number panel.
 */
namespace valdetor.Studio.DashboardComponents.Display.SingleNumber
{
    public class DisplaySingleNumberData
    {
        public int Value { get; set; }
        public string Title { get; set; }
    }
}
