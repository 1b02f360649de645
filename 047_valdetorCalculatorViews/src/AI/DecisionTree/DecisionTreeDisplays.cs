namespace valdetor.CalculatorViews.AI.DecisionTree
{
    public enum DecisionTreeDisplays
    {
        Sentence,
        Stats,
        OutcomeLikelihood,
        OutcomeValue,
    }
}
