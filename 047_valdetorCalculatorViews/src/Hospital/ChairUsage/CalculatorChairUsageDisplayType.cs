namespace valdetor.CalculatorViews.Hospital.ChairUsage
{
    public enum CalculatorChairUsageDisplayType
    {
        Grid,
        Chart,
    }
}
