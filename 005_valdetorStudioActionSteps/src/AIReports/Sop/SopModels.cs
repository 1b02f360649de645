using System;
using System.Collections.Generic;

namespace valdetor.Studio.ActionSteps.AIReports.Sop
{
    /// <summary>
    /// One activity of the process as the SOP describes it, taken from the event log.
    /// </summary>
    public class SopActivity
    {
        public string Name { get; set; } = "";
        public int Frequency { get; set; }
        public TimeSpan AverageDuration { get; set; }
        public string PrimaryResource { get; set; } = "";
    }

    /// <summary>
    /// A resource (role) and the activities it performs; Percentage is its share of all events (0 to 1).
    /// </summary>
    public class SopRole
    {
        public string Name { get; set; } = "";
        public List<string> Activities { get; set; } = new List<string>();
        public int ActivityCount { get; set; }
        public int EventCount { get; set; }
        public double Percentage { get; set; }
    }

    /// <summary>
    /// Shape of the process: counts, the happy path (most common variant) and the top variants.
    /// HappyPathPercentage is a fraction of all cases (0 to 1).
    /// </summary>
    public class SopProcessFlow
    {
        public int TotalActivities { get; set; }
        public int TotalVariants { get; set; }
        public int HappyPathSteps { get; set; }
        public double HappyPathPercentage { get; set; }
        public List<string> HappyPathActivities { get; set; } = new List<string>();
        public List<SopVariant> TopVariants { get; set; } = new List<SopVariant>();
    }

    /// <summary>
    /// A variant of the process ranked by case count (Rank 1 is the most common); Percentage is a fraction of all cases.
    /// </summary>
    public class SopVariant
    {
        public int Rank { get; set; }
        public int Steps { get; set; }
        public int CaseCount { get; set; }
        public double Percentage { get; set; }
        public List<string> Activities { get; set; } = new List<string>();
    }

    /// <summary>
    /// The written parts of the SOP, from the LLM's answer or the fallback text.
    /// </summary>
    public class SopLlmContent
    {
        public string PurposeAndScope { get; set; } = "";
        public string ProcessOverview { get; set; } = "";
        public List<SopDefinition> Definitions { get; set; } = new List<SopDefinition>();
        public Dictionary<string, SopActivityDetail> ActivityDetails { get; set; } = new Dictionary<string, SopActivityDetail>();
        public Dictionary<string, string> ActivityDescriptions { get; set; } = new Dictionary<string, string>();
        public List<SopKpi> Kpis { get; set; } = new List<SopKpi>();
        public List<SopRisk> RisksAndControls { get; set; } = new List<SopRisk>();
    }

    public class SopDefinition
    {
        public string Term { get; set; } = "";
        public string Definition { get; set; } = "";
    }

    /// <summary>
    /// The procedure for one activity: what it is, its steps, and what goes in and comes out.
    /// </summary>
    public class SopActivityDetail
    {
        public string Description { get; set; } = "";
        public List<string> ProceduralSteps { get; set; } = new List<string>();
        public List<string> Inputs { get; set; } = new List<string>();
        public List<string> Outputs { get; set; } = new List<string>();
    }

    public class SopKpi
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string Current { get; set; } = "";
        public string Target { get; set; } = "";
        public string MeasurementFrequency { get; set; } = "";
    }

    public class SopRisk
    {
        public string Description { get; set; } = "";
        public string Likelihood { get; set; } = "";
        public string Impact { get; set; } = "";
        public string Control { get; set; } = "";
        public string Owner { get; set; } = "";
    }
}
