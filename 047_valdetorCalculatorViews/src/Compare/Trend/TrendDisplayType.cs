namespace valdetor.CalculatorViews.Compare.Trend
{
    public enum TrendDisplayType
    {
        Trend,
        TrendLine,
        Grid,
    }
}
