/*
 * Carries the column chart settings that ColumnChartDashboardComponent fills from the table's
 * first two column names and panel settings before rendering the chart.
 */
using valdetor.SuperCharts;

namespace valdetor.Studio.Dashboard.Panels.ColumnChart
{
    public class ColumnChartOptions
    {
        public string CategoryColumnName { get; set; }

        public string ValueColumnName { get; set; }

        public SortBy SortBy { get; set; } = SortBy.Value;

        public SortOrder SortOrder { get; set; }

        public bool RegressionLineEnabled { get; set; }

        public string RegressionLineType { get; set; }

        public string ChartColor { get; set; }
    }
}
