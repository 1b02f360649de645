using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Trainers.FastTree;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Enrichment
{
	/// <summary>
	/// Configuration for walk-forward validation.
	/// </summary>
	public class WalkForwardConfig
	{
		/// <summary>
		/// In-sample periods to test (months of training data before cutoff).
		/// Default: 3, 6, 9 months.
		/// </summary>
		public int[] InSampleMonths { get; set; } = new[] { 3, 6, 9 };

		/// <summary>
		/// Out-of-sample periods to test (months after cutoff to predict).
		/// Default: 1, 2, 3 months.
		/// </summary>
		public int[] OutOfSampleMonths { get; set; } = new[] { 1, 2, 3 };

		/// <summary>
		/// FastTree tree counts to test.
		/// Default: 50, 100.
		/// </summary>
		public int[] NumberOfTrees { get; set; } = new[] { 50, 100 };

		/// <summary>
		/// FastTree leaf counts to test.
		/// Default: 10, 20.
		/// </summary>
		public int[] NumberOfLeaves { get; set; } = new[] { 10, 20 };

		/// <summary>
		/// Minimum completed cases required for training.
		/// </summary>
		public int MinCompletedCases { get; set; } = 10;

		/// <summary>
		/// Minimum training samples (case-step pairs) required.
		/// </summary>
		public int MinTrainingSamples { get; set; } = 100;
	}

	/// <summary>
	/// Result from a single configuration test.
	/// </summary>
	public class ConfigurationTestResult
	{
		/// <summary>
		/// In-sample months used.
		/// </summary>
		public int InSampleMonths { get; set; }

		/// <summary>
		/// Out-of-sample months used.
		/// </summary>
		public int OutOfSampleMonths { get; set; }

		/// <summary>
		/// Number of FastTree trees.
		/// </summary>
		public int NumberOfTrees { get; set; }

		/// <summary>
		/// Number of FastTree leaves.
		/// </summary>
		public int NumberOfLeaves { get; set; }

		/// <summary>
		/// R-squared score on validation set.
		/// </summary>
		public double RSquared { get; set; }

		/// <summary>
		/// Mean Absolute Error on validation set.
		/// </summary>
		public double MAE { get; set; }

		/// <summary>
		/// Root Mean Squared Error on validation set.
		/// </summary>
		public double RMSE { get; set; }

		/// <summary>
		/// Number of closed cases used for training.
		/// </summary>
		public int ClosedCasesUsed { get; set; }

		/// <summary>
		/// Number of open cases tested.
		/// </summary>
		public int OpenCasesTested { get; set; }

		/// <summary>
		/// Training sample count.
		/// </summary>
		public int TrainingSamples { get; set; }

		/// <summary>
		/// The t_cutoff date used.
		/// </summary>
		public DateTime TCutoff { get; set; }

		/// <summary>
		/// Whether this was the winning configuration.
		/// </summary>
		public bool IsWinner { get; set; }

		/// <summary>
		/// Whether this configuration was skipped (insufficient data).
		/// </summary>
		public bool Skipped { get; set; }

		/// <summary>
		/// Reason for skipping (if applicable).
		/// </summary>
		public string? SkipReason { get; set; }
	}

	/// <summary>
	/// Result from walk-forward validation search.
	/// </summary>
	public class WalkForwardResult
	{
		/// <summary>
		/// R-squared of the winning configuration.
		/// </summary>
		public double BestRSquared { get; set; }

		/// <summary>
		/// MAE of the winning configuration (seconds).
		/// </summary>
		public double BestMAE { get; set; }

		/// <summary>
		/// RMSE of the winning configuration (seconds).
		/// </summary>
		public double BestRMSE { get; set; }

		/// <summary>
		/// Best in-sample months configuration.
		/// </summary>
		public int BestInSampleMonths { get; set; }

		/// <summary>
		/// Best out-of-sample months configuration.
		/// </summary>
		public int BestOutOfSampleMonths { get; set; }

		/// <summary>
		/// Best number of trees.
		/// </summary>
		public int BestNumberOfTrees { get; set; }

		/// <summary>
		/// Best number of leaves.
		/// </summary>
		public int BestNumberOfLeaves { get; set; }

		/// <summary>
		/// Serialized ML.NET model bytes.
		/// </summary>
		public byte[] ModelBytes { get; set; } = Array.Empty<byte>();

		/// <summary>
		/// List of activities in the log.
		/// </summary>
		public List<string> ActivityList { get; set; } = new List<string>();

		/// <summary>
		/// All configuration test results (for transparency).
		/// </summary>
		public List<ConfigurationTestResult> AllResults { get; set; } = new List<ConfigurationTestResult>();

		/// <summary>
		/// Number of closed cases used.
		/// </summary>
		public int CompletedCasesUsed { get; set; }

		/// <summary>
		/// Number of open cases tested.
		/// </summary>
		public int OpenCasesTested { get; set; }

		/// <summary>
		/// Timestamp of training.
		/// </summary>
		public DateTime TrainingTimestamp { get; set; }

		/// <summary>
		/// Number of configurations tested.
		/// </summary>
		public int ConfigurationsTested { get; set; }

		/// <summary>
		/// Whether training was successful.
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// Error message if training failed.
		/// </summary>
		public string? ErrorMessage { get; set; }

		/// <summary>
		/// Numeric features used.
		/// </summary>
		public List<string> NumericFeaturesUsed { get; set; } = new List<string>();

		/// <summary>
		/// Categorical features used.
		/// </summary>
		public List<string> CategoricalFeaturesUsed { get; set; } = new List<string>();

		/// <summary>
		/// Earliest date in the log.
		/// </summary>
		public DateTime? EarliestDate { get; set; }

		/// <summary>
		/// Latest date in the log.
		/// </summary>
		public DateTime? LatestDate { get; set; }

		/// <summary>
		/// Total activities available.
		/// </summary>
		public int TotalActivities { get; set; }

		/// <summary>
		/// Total cases in the log.
		/// </summary>
		public int TotalCases { get; set; }
	}
}
