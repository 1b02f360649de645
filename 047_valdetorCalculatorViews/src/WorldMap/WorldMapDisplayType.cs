namespace valdetor.CalculatorViews.WorldMap
{
    public enum WorldMapDisplayType
    {
        Map,
        Grid,
    }
}
