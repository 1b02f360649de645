/*
 * Holds a bar chart's column mapping and display choices; the dashboard component fills in
 * category and value column names from its data.
 */
using valdetor.SuperCharts;

namespace valdetor.Studio.Dashboard.Panels.BarChart
{
    public class BarChartOptions
    {
        public string CategoryColumnName { get; set; }
        public string ValueColumnName { get; set; }
        public SortBy SortBy { get; set; } = SortBy.Category;
        public SortOrder SortOrder { get; set; }
        public bool RegressionLineEnabled { get; set; }
        public string RegressionLineType { get; set; }
        public string ChartColor { get; set; }
    }
}
