namespace valdetor.CalculatorViews.Performance.CaseStage
{
    public enum CaseStateViewType
    {
        View1,
        View2,
        View3,
        New,
        Edit,
    }
}
