namespace valdetor.Studio.ActionSteps.AIReports.Grc
{
    public class GrcControlResult
    {
    }

    public class GrcCaseViolation
    {
    }

    public class GrcReportSummary
    {
    }

    public class GrcProcessDriftAnalysis
    {
    }

    public class GrcCategoryAnalysis
    {
    }

    public class GrcConsolidatedCaseViolation
    {
    }
}
