/*
 * Lists three report types, numbered 0 to 2 by default.
 */
namespace valdetor.Studio.ActionSteps.Insights;

public enum InsightsReportType
{
    User,
    Developer,
    BaseKnowledge
}
