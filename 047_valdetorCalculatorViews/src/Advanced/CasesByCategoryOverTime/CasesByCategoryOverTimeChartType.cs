namespace valdetor.CalculatorViews.Advanced.CasesByCategoryOverTime
{
    public enum CasesByCategoryOverTimeChartType
    {
        Grid,
        LineChart,
        StackedBarChart,
    }
}
