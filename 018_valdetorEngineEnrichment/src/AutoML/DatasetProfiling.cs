using System;
using System.Collections.Generic;

namespace valdetor.Engine.Enrichment.AutoML
{
	/// <summary>
	/// Results of analyzing a dataset for AutoML suitability.
	/// </summary>
	public class DatasetAnalysisResult
	{
		/// <summary>
		/// Total number of cases in the dataset.
		/// </summary>
		public int TotalCases { get; set; }

		/// <summary>
		/// Total number of events across all cases.
		/// </summary>
		public int TotalEvents { get; set; }

		/// <summary>
		/// Earliest case start date.
		/// </summary>
		public DateTime EarliestDate { get; set; }

		/// <summary>
		/// Latest case end date.
		/// </summary>
		public DateTime LatestDate { get; set; }

		/// <summary>
		/// Total duration of the dataset in months.
		/// </summary>
		public double DatasetDurationMonths { get; set; }

		/// <summary>
		/// Average case duration.
		/// </summary>
		public TimeSpan AverageCaseDuration { get; set; }

		/// <summary>
		/// Median case duration.
		/// </summary>
		public TimeSpan MedianCaseDuration { get; set; }

		/// <summary>
		/// 90th percentile case duration.
		/// </summary>
		public TimeSpan P90CaseDuration { get; set; }

		/// <summary>
		/// Minimum case duration.
		/// </summary>
		public TimeSpan MinCaseDuration { get; set; }

		/// <summary>
		/// Maximum case duration.
		/// </summary>
		public TimeSpan MaxCaseDuration { get; set; }

		/// <summary>
		/// Analysis of each activity in the dataset.
		/// </summary>
		public List<ActivityStats> Activities { get; set; } = new();

		/// <summary>
		/// Analysis of numeric attributes.
		/// </summary>
		public List<AttributeStats> NumericAttributes { get; set; } = new();

		/// <summary>
		/// Analysis of categorical attributes.
		/// </summary>
		public List<AttributeStats> CategoricalAttributes { get; set; } = new();

		/// <summary>
		/// Analysis of date attributes.
		/// </summary>
		public List<AttributeStats> DateAttributes { get; set; } = new();

		/// <summary>
		/// Number of unique activities.
		/// </summary>
		public int UniqueActivityCount { get; set; }

		/// <summary>
		/// Overall dataset viability assessment.
		/// </summary>
		public DatasetViability Viability { get; set; }

		/// <summary>
		/// Any warnings about the dataset.
		/// </summary>
		public List<string> Warnings { get; set; } = new();

		/// <summary>
		/// General recommendations for training.
		/// </summary>
		public List<string> Recommendations { get; set; } = new();
	}

	/// <summary>
	/// Statistics for a specific activity in the dataset.
	/// </summary>
	public class ActivityStats
	{
		/// <summary>
		/// Activity name.
		/// </summary>
		public string ActivityName { get; set; } = string.Empty;

		/// <summary>
		/// Number of cases containing this activity.
		/// </summary>
		public int CasesWithActivity { get; set; }

		/// <summary>
		/// Number of cases NOT containing this activity.
		/// </summary>
		public int CasesWithoutActivity { get; set; }

		/// <summary>
		/// Percentage of cases containing this activity.
		/// </summary>
		public double OccurrencePercentage { get; set; }

		/// <summary>
		/// Total occurrences of this activity across all cases.
		/// </summary>
		public int TotalOccurrences { get; set; }

		/// <summary>
		/// Average occurrences per case that contains this activity.
		/// </summary>
		public double AverageOccurrencesPerCase { get; set; }

		/// <summary>
		/// Average time from case start to when this activity occurs.
		/// </summary>
		public TimeSpan AverageTimeToActivity { get; set; }

		/// <summary>
		/// Median time from case start to when this activity occurs.
		/// </summary>
		public TimeSpan MedianTimeToActivity { get; set; }

		/// <summary>
		/// Temporal distribution of when this activity typically occurs.
		/// </summary>
		public TemporalDistribution TemporalBias { get; set; }

		/// <summary>
		/// Whether this activity is a good prediction target.
		/// </summary>
		public bool IsGoodTarget { get; set; }

		/// <summary>
		/// Whether this appears to be an outcome activity.
		/// </summary>
		public bool IsLikelyOutcome { get; set; }

		/// <summary>
		/// Earliest occurrence of this activity.
		/// </summary>
		public DateTime? EarliestOccurrence { get; set; }

		/// <summary>
		/// Latest occurrence of this activity.
		/// </summary>
		public DateTime? LatestOccurrence { get; set; }
	}

	/// <summary>
	/// Statistics for an attribute in the dataset.
	/// </summary>
	public class AttributeStats
	{
		/// <summary>
		/// Attribute name.
		/// </summary>
		public string AttributeName { get; set; } = string.Empty;

		/// <summary>
		/// Data type of the attribute.
		/// </summary>
		public AttributeDataType DataType { get; set; }

		/// <summary>
		/// Percentage of cases missing this attribute.
		/// </summary>
		public double MissingPercentage { get; set; }

		/// <summary>
		/// Number of unique values.
		/// </summary>
		public int UniqueValueCount { get; set; }

		/// <summary>
		/// Minimum value (for numeric attributes).
		/// </summary>
		public double? MinValue { get; set; }

		/// <summary>
		/// Maximum value (for numeric attributes).
		/// </summary>
		public double? MaxValue { get; set; }

		/// <summary>
		/// Mean value (for numeric attributes).
		/// </summary>
		public double? MeanValue { get; set; }

		/// <summary>
		/// Standard deviation (for numeric attributes).
		/// </summary>
		public double? StandardDeviation { get; set; }

		/// <summary>
		/// Top N most common values (for categorical attributes).
		/// </summary>
		public List<(string Value, int Count)> TopValues { get; set; } = new();

		/// <summary>
		/// Percentage of the most common value.
		/// </summary>
		public double? MostCommonValuePercentage { get; set; }

		/// <summary>
		/// Whether this attribute is recommended for inclusion in training.
		/// </summary>
		public bool RecommendedForInclusion { get; set; }

		/// <summary>
		/// Reason for exclusion.
		/// </summary>
		public string ExclusionReason { get; set; }
	}
}
