namespace valdetor.CalculatorViews.AI.DecisionTree
{
    public enum DecisionTreeViews
    {
        None,
        Grid,
        Chart,
    }
}
