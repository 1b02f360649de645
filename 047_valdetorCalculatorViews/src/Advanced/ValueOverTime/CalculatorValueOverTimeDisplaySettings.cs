/*
 * Holds a value-over-time view's sort column, sort direction and chart type, kept on the block as
 * JSON.
 */
namespace valdetor.CalculatorViews.Advanced.ValueOverTime
{
    internal class CalculatorValueOverTimeDisplaySettings {
        #region Properties
        public string SortedColumn { get; set; }
        public bool IsAsc { get; set; }
        public ValueOverTimeChartType ChartType { get; set; }

        #endregion
    }
}
