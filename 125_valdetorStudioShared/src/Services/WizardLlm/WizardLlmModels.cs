using System.Collections.Generic;

namespace valdetor.Studio.Shared.Services.WizardLlm
{
	/// <summary>Outcome of one LLM call: the parsed reply, or why there is none.</summary>
	public class LlmCallResult<T> where T : class
	{
		public bool Success { get; set; }
		public T Result { get; set; }
		public string ErrorMessage { get; set; }

		public static LlmCallResult<T> Ok(T result) => new() { Success = true, Result = result };

		public static LlmCallResult<T> Fail(string errorMessage) => new() { Success = false, ErrorMessage = errorMessage };
	}

	/// <summary>An activity that ends cases, with how many and what share of the cases end on it.</summary>
	public class EndingActivityData
	{
		public string Name { get; set; }
		public int CaseCount { get; set; }
		public double Percentage { get; set; }
	}

	/// <summary>The LLM's reply for case completion (see the case-closure prompt's JSON).</summary>
	public class CaseClosureSuggestion
	{
		public List<CaseClosureActivitySuggestion> SuggestedActivities { get; set; } = new();
		public string Reasoning { get; set; }
	}

	public class CaseClosureActivitySuggestion
	{
		public string ActivityName { get; set; }
		public int Confidence { get; set; }
		public string Reason { get; set; }
	}

	public class ActivityCostData
	{
		public string Name { get; set; }
		public int Frequency { get; set; }
		public double AverageDurationMinutes { get; set; }
	}

	public class CommonSequenceData
	{
		public List<string> Activities { get; set; } = new();
		public int Frequency { get; set; }
	}

	public class ExpectedOrderSuggestion
	{
		public List<string> OrderedActivities { get; set; } = new();
		public string Reasoning { get; set; }
	}

	/// <summary>Case duration percentiles in days.</summary>
	public class PerformanceStatisticsData
	{
		public double MinDays { get; set; }
		public double P25Days { get; set; }
		public double MedianDays { get; set; }
		public double P75Days { get; set; }
		public double MaxDays { get; set; }
	}

	public class ActivityPairDurationData
	{
		public string FromActivity { get; set; }
		public string ToActivity { get; set; }
		public int Frequency { get; set; }
		public double AverageDurationDays { get; set; }
	}

	public class PerformanceSuggestion
	{
		public double? FastThresholdDays { get; set; }
		public double? SlowThresholdDays { get; set; }
		public List<PerformanceActivityPairSuggestion> ActivityPairs { get; set; } = new();
		public string Reasoning { get; set; }
	}

	public class PerformanceActivityPairSuggestion
	{
		public string From { get; set; }
		public string To { get; set; }
		public string AttributeName { get; set; }
	}

	public class WorkingCalendarSuggestion
	{
		public string Preset { get; set; }
		public string Reasoning { get; set; }
	}

	public class ProcessInformationSuggestion
	{
		public string ProcessType { get; set; }
		public string ProcessTypeCode { get; set; }
		public string Industry { get; set; }
		public string SuggestedDisplayName { get; set; }
		public string SuggestedDescription { get; set; }
		public string Reasoning { get; set; }
	}

	public class ProcessInformationSuggestionResult
	{
		public bool Success { get; set; }
		public ProcessInformationSuggestion Suggestion { get; set; }
		public string ErrorMessage { get; set; }

		public static ProcessInformationSuggestionResult Ok(ProcessInformationSuggestion suggestion) => new() { Success = true, Suggestion = suggestion };

		public static ProcessInformationSuggestionResult Fail(string errorMessage) => new() { Success = false, ErrorMessage = errorMessage };
	}
}
