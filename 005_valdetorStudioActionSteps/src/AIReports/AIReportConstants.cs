/*
 * Holds one constant, the default OpenAI model name.
 */
namespace valdetor.Studio.ActionSteps.AIReports;

internal static class AIReportConstants
{
    public const string DefaultOpenAiModel = "gpt-4o-mini";
}
