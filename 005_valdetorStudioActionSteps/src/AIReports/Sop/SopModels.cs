namespace valdetor.Studio.ActionSteps.AIReports.Sop
{
    public class SopActivity
    {
    }

    public class SopRole
    {
    }

    public class SopProcessFlow
    {
    }

    public class SopLlmContent
    {
    }

    public class SopRisk
    {
    }

    public class SopKpi
    {
    }

    public class SopDefinition
    {
    }

    public class SopActivityDetail
    {
    }
}
