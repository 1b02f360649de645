namespace valdetor.CalculatorViews.Pivot
{
    public enum PivotChartType
    {
        Grid,
        VerticalGrid,
        Bar,
        Column,
        Pie,
        Tree,
    }
}
