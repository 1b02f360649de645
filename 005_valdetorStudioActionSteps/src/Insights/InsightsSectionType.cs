/*
 * Enumerates twelve section types numbered from 1, so TrendAnalysis is 12.
 */
namespace valdetor.Studio.ActionSteps.Insights;

public enum InsightsSectionType
{
    /// <summary>
    /// Starting at 1 leaves 0 unused, so a default-valued field matches no member.
    /// </summary>
    EventLogQuality = 1,
    ProcessOverview,
    AttributeAnalysis,
    BottleneckAnalysis,
    CaseDuration,
    VariantAnalysis,
    RootCauseAnalysis,
    ConformanceChecking,
    ResourcePerformance,
    CycleTime,
    ReworkAndLoops,
    TrendAnalysis
}
