/*
 * Names five chart kinds; an unset InsightsChartType field reads as ColumnChart.
 */
namespace valdetor.AMCharts.Services
{
    public enum InsightsChartType
    {
        ColumnChart,
        BarChart,
        LineChart,
        PieChart,
        Histogram
    }
}
