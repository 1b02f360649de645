/*
 * Names three chart kinds; an unset ChartType field reads as XYChart.
 */
namespace valdetor.AMCharts
{
    public enum ChartType
    {
        XYChart,
        PieChart,
        TreeMap
    }
}
