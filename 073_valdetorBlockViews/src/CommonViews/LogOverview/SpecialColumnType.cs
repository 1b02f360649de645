/*
 * Log overview column kinds with fixed values 0 to 7; None is 6.
 */
namespace valdetor.BlockViews.CommonViews.LogOverview
{
    internal enum SpecialColumnType
    {
        CaseId = 0,
        Statistics = 1,
        Variant = 2,
        Activity = 3,
        Time = 4,
        Resource = 5,
        None = 6,
		StartTime = 7
    }
}
