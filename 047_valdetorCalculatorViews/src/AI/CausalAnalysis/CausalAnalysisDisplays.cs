namespace valdetor.CalculatorViews.AI.CausalAnalysis
{
    public enum CausalAnalysisDisplays
    {
    }
}
