namespace valdetor.CalculatorViews.Advanced.CasesByCategoryOverTime;

/// <summary>
/// Display settings of the cases-by-category-over-time view.
/// </summary>
internal class CalculatorCasesByCategoryOverTimeDisplaySettings
{
    /// <summary>
    /// Column key the grid is currently sorted by.
    /// </summary>
    public string SortedColumn { get; set; }

    /// <summary>
    /// True for ascending sort, false for descending.
    /// </summary>
    public bool IsAsc { get; set; }

    /// <summary>
    /// User's chart-type choice.
    /// </summary>
    public CasesByCategoryOverTimeChartType ChartType { get; set; } = CasesByCategoryOverTimeChartType.LineChart;
}
