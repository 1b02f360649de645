using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Studio.Shared.Services.AutoConfig
{
	/// <summary>
	/// Data a step loads from the log before asking for a recommendation. A step that finds too
	/// little data clears HasSufficientData and says why; the orchestrator then skips it.
	/// </summary>
	public class AutoConfigStepData
	{
		public string StepName { get; set; }
		public bool HasSufficientData { get; set; } = true;
		public string InsufficientDataReason { get; set; }
	}

	/// <summary>
	/// A step's recommendation. Success stays true unless getting it threw; IsEnabled says whether
	/// the feature is switched on, and Settings holds the step's own settings type.
	/// </summary>
	public class AutoConfigRecommendation
	{
		public string StepName { get; set; }
		public bool Success { get; set; } = true;
		public string ErrorMessage { get; set; }
		public bool IsEnabled { get; set; }
		public string Reasoning { get; set; }
		public object Settings { get; set; }
	}

	/// <summary>Outcome of one step of an automatic configuration run.</summary>
	public class AutoConfigStepResult
	{
		public string StepName { get; set; }
		public bool Success { get; set; }
		public bool IsEnabled { get; set; }
		public string Reasoning { get; set; }
		public string ErrorMessage { get; set; }
		public TimeSpan Duration { get; set; }
	}

	/// <summary>Results of every step of a run: configured are the successful enabled steps.</summary>
	public class AutoConfigSummary
	{
		public List<AutoConfigStepResult> StepResults { get; set; } = new();
		public int ConfiguredCount => StepResults.Count(r => r.Success && r.IsEnabled);
		public int FailedCount => StepResults.Count(r => !r.Success);
		public TimeSpan TotalDuration => TimeSpan.FromTicks(StepResults.Sum(r => r.Duration.Ticks));
	}

	/// <summary>Progress of a run, reported before each phase of each step.</summary>
	public class AutoConfigProgress
	{
		public string StepName { get; set; }
		public string Status { get; set; }
		public int CurrentStep { get; set; }
		public int TotalSteps { get; set; }
	}
}

namespace valdetor.Studio.Shared.Services.AutoConfig.Steps
{
	public class CaseClosureStepData : AutoConfigStepData
	{
		public string ActivityColumnName { get; set; }
		public int TotalCaseCount { get; set; }
		public List<EndingActivityInfo> EndingActivities { get; set; } = new();
	}

	public class EndingActivityInfo
	{
		public string Name { get; set; }
		public int CaseCount { get; set; }
		public double Percentage { get; set; }
		public bool IsSuggested { get; set; }
		public int? AiConfidence { get; set; }
		public string AiReason { get; set; }
	}

	public class CaseClosureSettings
	{
		public List<string> SelectedActivities { get; set; } = new();
	}

	public class ActivityColorsStepData : AutoConfigStepData
	{
		public Guid DatasetId { get; set; }
		public List<string> Activities { get; set; } = new();
	}

	public class ActivityColorAssignment
	{
		public string ActivityName { get; set; }
		public string Color { get; set; }
	}

	public class ActivityColorsSettings
	{
		public List<ActivityColorAssignment> Assignments { get; set; } = new();
	}

	public class ActivityCostsStepData : AutoConfigStepData
	{
		public Guid DatasetId { get; set; }
		public List<ActivityStatistics> Activities { get; set; } = new();
	}

	public class ActivityStatistics
	{
		public string Name { get; set; }
		public int Frequency { get; set; }
		public double AverageDurationMinutes { get; set; }
	}

	public class ActivityCostAssignment
	{
		public string ActivityName { get; set; }
		public decimal Cost { get; set; }
		public decimal EstimatedTimeMinutes { get; set; }
	}

	public class ActivityCostsSettings
	{
		public List<ActivityCostAssignment> Assignments { get; set; } = new();
	}

	public class ExpectedOrderStepData : AutoConfigStepData
	{
		public List<string> Activities { get; set; } = new();
		public List<ActivitySequence> CommonSequences { get; set; } = new();
	}

	public class ActivitySequence
	{
		public List<string> Activities { get; set; } = new();
		public int Frequency { get; set; }
	}

	public class ExpectedOrderSettings
	{
		public List<string> OrderedActivities { get; set; } = new();
	}

	public class FreezeTimeStepData : AutoConfigStepData
	{
		public DateTime CurrentDate { get; set; }
		public DateTime MinTimestamp { get; set; }
		public DateTime MaxTimestamp { get; set; }
	}

	public class FreezeTimeSettings
	{
		public bool IsEnabled { get; set; }
		public DateTime FreezeDate { get; set; }
	}

	public class PerformanceStepData : AutoConfigStepData
	{
		public List<string> Activities { get; set; } = new();
		public DurationStatistics CaseDurationStats { get; set; }
		public List<ActivityPairDuration> ActivityPairDurations { get; set; } = new();
	}

	public class DurationStatistics
	{
		public TimeSpan Min { get; set; }
		public TimeSpan P25 { get; set; }
		public TimeSpan Median { get; set; }
		public TimeSpan P75 { get; set; }
		public TimeSpan Max { get; set; }
	}

	public class ActivityPairDuration
	{
		public string FromActivity { get; set; }
		public string ToActivity { get; set; }
		public int Frequency { get; set; }
		public TimeSpan AverageDuration { get; set; }
	}

	public class ActivityPair
	{
		public string FromActivity { get; set; }
		public string ToActivity { get; set; }
		public string AttributeName { get; set; }
	}

	public class PerformanceSettings
	{
		public bool TrackCaseDuration { get; set; }
		public TimeSpan FastThreshold { get; set; }
		public TimeSpan SlowThreshold { get; set; }
		public List<ActivityPair> ActivityPairs { get; set; } = new();
	}

	public class WorkingCalendarStepData : AutoConfigStepData
	{
		public Dictionary<int, int> HourlyDistribution { get; set; } = new();
		public Dictionary<DayOfWeek, int> DayOfWeekDistribution { get; set; } = new();
		public DateTime MinTimestamp { get; set; }
		public DateTime MaxTimestamp { get; set; }
	}

	public class WorkingCalendarSettings
	{
		public string Preset { get; set; }
	}
}
