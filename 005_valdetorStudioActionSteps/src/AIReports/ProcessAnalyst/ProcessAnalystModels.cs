namespace valdetor.Studio.ActionSteps.AIReports.ProcessAnalyst
{
    public class ProcessStatistics
    {
    }

    public class BottleneckData
    {
    }

    public class VariantData
    {
    }

    public class ReworkData
    {
    }

    public class ConformanceData
    {
    }

    public class LlmAnalysisResult
    {
    }
}
