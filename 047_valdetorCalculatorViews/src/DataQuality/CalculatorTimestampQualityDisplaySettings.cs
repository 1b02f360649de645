/*
 * Holds the grid settings stored as JSON on the calculator block.
 */
namespace valdetor.CalculatorViews.DataQuality
{
    public class CalculatorTimestampQualityDisplaySettings
    {
        public string SelectedTable { get; set; }
        public string SortedColumn { get; set; }
        public bool IsAsc { get; set; } = true;
    }
}
