/*
 * Orders severity from None (0) to Critical (4), so numeric comparison follows severity.
 */
namespace valdetor.Studio.ActionSteps.AIReports.Grc;

public enum GrcSeverity
{
    None,
    Low,
    Medium,
    High,
    Critical
}
