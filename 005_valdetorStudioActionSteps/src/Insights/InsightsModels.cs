namespace valdetor.Studio.ActionSteps.Insights
{
    public class InsightsSectionResult
    {
    }

    public class ExtractedMetric
    {
    }

    public class MetricSpec
    {
    }

    public class InsightsSectionSpec
    {
    }

    public class InsightsSectionDefinition
    {
    }

    public class InsightsBlockResult
    {
    }

    public class InsightsReportOutput
    {
    }

    public class InsightsReportOptions
    {
    }

    public class InterpretationGuide
    {
    }


    public class InsightsNotebookResult
    {
    }

    public class InsightsTemplateValidationResult
    {
    }
}
