/*
 * Two flags filled by CompareLogs.DeepCompare when comparing two case rows.
 */
namespace valdetor.Engine.FilterAndCalculator.Compare
{
    public class CaseDeepCompareResult
    {
        public bool DifferentNumberOfEvents { get; internal set; }

        public bool DifferentEventValues { get; internal set; }
	}
}
