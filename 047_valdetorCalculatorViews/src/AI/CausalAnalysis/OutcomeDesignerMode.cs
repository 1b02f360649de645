namespace valdetor.CalculatorViews.AI.CausalAnalysis
{
    public enum OutcomeDesignerMode
    {
        Filter,
        Threshold,
        TopN,
    }
}
