namespace valdetor.CalculatorViews.Performance.CaseStage
{
    public enum CaseStageNotificationType
    {
        Email,
        SMS,
        Teams,
        Manual,
    }
}
