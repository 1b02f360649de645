using System;
using System.Collections.Generic;

namespace valdetor.Studio.ActionSteps.AIReports.ProcessAnalyst
{
    /// <summary>
    /// Overall figures of the event log for the process analyst report; case durations are in hours.
    /// </summary>
    public class ProcessStatistics
    {
        public int TotalCases { get; set; }
        public int TotalEvents { get; set; }
        public int TotalActivities { get; set; }
        public int TotalVariants { get; set; }
        public double AverageEventsPerCase { get; set; }
        public double AverageCaseDurationHours { get; set; }
        public double MedianCaseDurationHours { get; set; }
        public double MinCaseDurationHours { get; set; }
        public double MaxCaseDurationHours { get; set; }
        public List<ActivityStatistic> TopActivities { get; set; } = new List<ActivityStatistic>();
    }

    /// <summary>
    /// An activity with its event count and average duration.
    /// </summary>
    public class ActivityStatistic
    {
        public string Name { get; set; } = "";
        public int Count { get; set; }
        public TimeSpan AverageDuration { get; set; }
    }

    public class BottleneckData
    {
        public bool HasBottleneckData { get; set; }
        public List<BottleneckInfo> Bottlenecks { get; set; } = new List<BottleneckInfo>();
    }

    /// <summary>
    /// An activity where cases wait; ImpactScore weighs how often it occurs per case by how long it takes.
    /// </summary>
    public class BottleneckInfo
    {
        public string ActivityName { get; set; } = "";
        public TimeSpan AverageWaitTime { get; set; }
        public int OccurrenceCount { get; set; }
        public double ImpactScore { get; set; }
    }

    /// <summary>
    /// Activities done more than once per case; rates are fractions (0.5 is 50%).
    /// </summary>
    public class ReworkData
    {
        public bool HasReworkData { get; set; }
        public double OverallReworkRate { get; set; }
        public List<ReworkInfo> ReworkActivities { get; set; } = new List<ReworkInfo>();
    }

    public class ReworkInfo
    {
        public string ActivityName { get; set; } = "";
        public double ReworkRate { get; set; }
        public int TotalOccurrences { get; set; }
        public double AverageRepeats { get; set; }
    }

    /// <summary>
    /// How cases spread over the variants; concentrations and the happy path share are fractions of cases.
    /// </summary>
    public class VariantData
    {
        public bool HasVariantData { get; set; }
        public int TotalVariants { get; set; }
        public int TotalCases { get; set; }
        public double Top5Concentration { get; set; }
        public double Top10Concentration { get; set; }
        public double HappyPathPercentage { get; set; }
        public int HappyPathSteps { get; set; }
    }

    /// <summary>
    /// Conformance of the process; ConformanceRate is a fraction (0 to 1).
    /// </summary>
    public class ConformanceData
    {
        public bool HasConformanceData { get; set; }
        public double ConformanceRate { get; set; }
        public List<string> ViolationTypes { get; set; } = new List<string>();
    }

    /// <summary>
    /// What the LLM wrote for the report: summary, improvements, automation ideas and metrics to follow.
    /// </summary>
    public class LlmAnalysisResult
    {
        public string ExecutiveSummary { get; set; } = "";
        public List<ProcessImprovement> Improvements { get; set; } = new List<ProcessImprovement>();
        public List<string> AutomationOpportunities { get; set; } = new List<string>();
        public List<string> RecommendedMetrics { get; set; } = new List<string>();
    }
}
