namespace valdetor.Studio.ActionSteps.AIReports.CapacityReport
{
    public class CapacityReportConfig
    {
    }

    public class CapacityReportOutput
    {
    }

    public class PacuReportOutput
    {
    }
}
