namespace valdetor.CalculatorViews.Advanced.ValueOverTime
{
    public enum ValueOverTimeChartType
    {
        Grid,
        LineChart,
        BarChart,
    }
}
