using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Enrichment.AutoML.Algorithms;

namespace valdetor.Engine.Enrichment.AutoML
{
	/// <summary>
	/// Complete results from AutoML training pipeline.
	/// Contains all analysis, comparison, and model information.
	/// </summary>
	public class AutoMLTrainingResult
	{
		#region Status

		/// <summary>
		/// Whether training completed successfully.
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// Error message if training failed.
		/// </summary>
		public string ErrorMessage { get; set; }

		#endregion

		#region Pipeline Results

		/// <summary>
		/// Step 1: Dataset analysis results.
		/// </summary>
		public DatasetAnalysisResult DatasetAnalysis { get; set; }

		/// <summary>
		/// Step 2: Activity recommendations for target selection.
		/// </summary>
		public ActivityRecommendation TargetActivityRecommendation { get; set; }

		/// <summary>
		/// Step 4: Feature selection results.
		/// </summary>
		public FeatureSelectionResult FeatureSelection { get; set; }

		/// <summary>
		/// Step 5-7: All algorithm comparison results.
		/// </summary>
		public List<AlgorithmComparisonResult> AlgorithmResults { get; set; } = new();

		#endregion

		#region Best Model

		/// <summary>
		/// The best performing algorithm name.
		/// </summary>
		public string BestAlgorithmName { get; set; } = string.Empty;

		/// <summary>
		/// Configuration of the best model.
		/// </summary>
		public AlgorithmConfig BestConfiguration { get; set; }

		/// <summary>
		/// In-sample months of the best model.
		/// </summary>
		public int BestInSampleMonths { get; set; }

		/// <summary>
		/// Out-of-sample months of the best model.
		/// </summary>
		public int BestOutOfSampleMonths { get; set; }

		/// <summary>
		/// Best model training result.
		/// </summary>
		public AlgorithmTrainingResult BestResult { get; set; }

		#endregion

		#region Metrics Summary

		/// <summary>
		/// Best F1 score achieved.
		/// </summary>
		public double ClassificationF1 { get; set; }

		/// <summary>
		/// Best accuracy achieved.
		/// </summary>
		public double ClassificationAccuracy { get; set; }

		/// <summary>
		/// Best precision achieved.
		/// </summary>
		public double ClassificationPrecision { get; set; }

		/// <summary>
		/// Best recall achieved.
		/// </summary>
		public double ClassificationRecall { get; set; }

		/// <summary>
		/// Best AUC achieved.
		/// </summary>
		public double ClassificationAUC { get; set; }

		/// <summary>
		/// Best regression MAE achieved (in seconds).
		/// </summary>
		public double RegressionMAE { get; set; }

		/// <summary>
		/// Best regression RMSE achieved (in seconds).
		/// </summary>
		public double RegressionRMSE { get; set; }

		/// <summary>
		/// Best R-squared achieved.
		/// </summary>
		public double RegressionRSquared { get; set; }

		#endregion

		#region Serialized Models

		/// <summary>
		/// Serialized classifier ML.NET model bytes.
		/// </summary>
		public byte[] ClassifierModelBytes { get; set; } = Array.Empty<byte>();

		/// <summary>
		/// Serialized regressor ML.NET model bytes.
		/// </summary>
		public byte[] RegressorModelBytes { get; set; } = Array.Empty<byte>();

		/// <summary>
		/// Activity list for remapping predictions.
		/// </summary>
		public List<string> ActivityList { get; set; } = new();

		#endregion

		#region Training Metadata

		/// <summary>
		/// Target activity name.
		/// </summary>
		public string TargetActivity { get; set; } = string.Empty;

		/// <summary>
		/// Numeric features used by the model.
		/// </summary>
		public List<string> NumericFeaturesUsed { get; set; } = new();

		/// <summary>
		/// Categorical features used by the model.
		/// </summary>
		public List<string> CategoricalFeaturesUsed { get; set; } = new();

		/// <summary>
		/// Total configurations tested.
		/// </summary>
		public int TotalConfigurationsTested { get; set; }

		/// <summary>
		/// Configurations skipped due to errors.
		/// </summary>
		public int ConfigurationsSkipped { get; set; }

		/// <summary>
		/// Total training time.
		/// </summary>
		public TimeSpan TotalTrainingTime { get; set; }

		/// <summary>
		/// Timestamp when training completed.
		/// </summary>
		public DateTime TrainingTimestamp { get; set; }

		#endregion

		#region Dataset Stats

		/// <summary>
		/// Total number of cases in dataset.
		/// </summary>
		public int TotalCases { get; set; }

		/// <summary>
		/// Number of positive cases (with target activity).
		/// </summary>
		public int PositiveCasesUsed { get; set; }

		/// <summary>
		/// Number of negative cases (without target activity).
		/// </summary>
		public int NegativeCasesUsed { get; set; }

		/// <summary>
		/// Total prefix samples in the best training run.
		/// </summary>
		public int TotalPrefixSamples { get; set; }

		#endregion

		#region Log

		/// <summary>
		/// Training log messages.
		/// </summary>
		public List<string> TrainingLog { get; set; } = new();

		/// <summary>
		/// Warnings generated during training.
		/// </summary>
		public List<string> Warnings { get; set; } = new();

		#endregion

		#region Reports

		/// <summary>
		/// File path to the saved HTML report (if saved to file).
		/// Null if report was not saved to file.
		/// </summary>
		public string? ReportFilePath { get; set; }

		/// <summary>
		/// HTML report content as string.
		/// Can be used to display in browser or save to file.
		/// </summary>
		public string? ReportHtml { get; set; }

		#endregion

		/// <summary>
		/// Create a failed result.
		/// </summary>
		public static AutoMLTrainingResult Fail(string errorMessage)
		{
			// TrainingTimestamp is set in UTC even on failure, so failed runs can still be ordered
			// by time next to successful ones. Every other property keeps its initializer or
			// default value, so the lists are empty rather than null.
			return new AutoMLTrainingResult
			{
				Success = false,
				ErrorMessage = errorMessage,
				TrainingTimestamp = DateTime.UtcNow
			};
		}

		/// <summary>
		/// Generate summary text for display.
		/// </summary>
		public string GenerateSummary()
		{
			// A failed result is built by Fail, which leaves every metric at its default.
			// Returning early here keeps zeros from being printed as if they were real scores.
			if (!Success)
			{
				// ErrorMessage may be null, and string interpolation renders null as empty text,
				// so the message can end with just the colon.
				return $"Training failed: {ErrorMessage}";
			}

			// F1, accuracy, precision and recall use the P1 format, which multiplies by 100, so
			// they are expected as fractions from 0 to 1; for example, 0.8734 prints as "87.3 %"
			// in the current culture. AUC and R-squared are printed as plain numbers.
			var lines = new List<string>
			{
				$"=== AutoML Training Complete ===",
				$"Target Activity: {TargetActivity}",
				$"Best Algorithm: {BestAlgorithmName}",
				$"Best Window: {BestInSampleMonths}mo / {BestOutOfSampleMonths}mo",
				"",
				"Classification Metrics:",
				$"  F1 Score: {ClassificationF1:P1}",
				$"  Accuracy: {ClassificationAccuracy:P1}",
				$"  Precision: {ClassificationPrecision:P1}",
				$"  Recall: {ClassificationRecall:P1}",
				$"  AUC: {ClassificationAUC:F3}",
				"",
				"Regression Metrics:",
				$"  MAE: {FormatDuration(RegressionMAE)}",
				$"  R-squared: {RegressionRSquared:F3}",
				"",
				$"Configurations Tested: {TotalConfigurationsTested}",
				$"Total Training Time: {TotalTrainingTime.TotalMinutes:F1} minutes"
			};

			// The comparison block appears only when more than one algorithm was run, because with
			// a single algorithm it would only repeat the best-model lines above.
			if (AlgorithmResults.Count > 1)
			{
				lines.Add("");
				lines.Add("Algorithm Comparison:");
				// Rows are ranked by F1 only, matching how the winner is described. MAE is shown
				// for context but does not affect the order, and OrderByDescending is stable, so
				// ties keep their original list order.
				foreach (var algo in AlgorithmResults.OrderByDescending(a => a.BestF1Score))
				{
					// BestMAE goes through FormatDuration, so the exception rule for NaN or
					// out-of-range seconds applies to every algorithm row as well.
					lines.Add($"  {algo.AlgorithmName}: F1={algo.BestF1Score:P1}, MAE={FormatDuration(algo.BestMAE)}");
				}
			}

			// Lines are joined with the platform newline, so the separator differs between Windows
			// and other systems.
			return string.Join(System.Environment.NewLine, lines);
		}

		/// <summary>
		/// Generates a comprehensive HTML report with all training details.
		/// </summary>
		/// <param name="datasetName">Optional name for the dataset to include in report title.</param>
		/// <returns>HTML string containing the full AutoML training report.</returns>
		public string ToHtmlReport(string datasetName = null)
		{
			// Report building is handed to AutoMLReportGenerator, which receives this whole
			// instance, so the report reflects the property values at the moment of the call.
			return AutoMLReportGenerator.GenerateReport(this, datasetName);
		}

		/// <summary>
		/// Generates a compact HTML summary report suitable for dashboard embedding.
		/// </summary>
		/// <param name="datasetName">Optional name for the dataset.</param>
		/// <returns>HTML string containing the summary report.</returns>
		public string ToHtmlSummary(string datasetName = null)
		{
			// This is the compact variant of the report. The dataset name is passed through
			// unchanged and may be null.
			return AutoMLReportGenerator.GenerateSummaryReport(this, datasetName);
		}

		/// <summary>
		/// Saves the HTML report to a file.
		/// </summary>
		/// <param name="filePath">Path to save the HTML file.</param>
		/// <param name="datasetName">Optional name for the dataset.</param>
		public void SaveHtmlReport(string filePath, string datasetName = null)
		{
			// The file write is done by AutoMLReportGenerator. This method does not set
			// ReportFilePath or ReportHtml itself.
			AutoMLReportGenerator.SaveReport(this, filePath, datasetName);
		}

		/// <summary>
		/// Saves the HTML summary report to a file.
		/// </summary>
		/// <param name="filePath">Path to save the HTML file.</param>
		/// <param name="datasetName">Optional name for the dataset.</param>
		public void SaveHtmlSummary(string filePath, string datasetName = null)
		{
			// As with SaveHtmlReport, ReportFilePath is left unchanged by this call.
			AutoMLReportGenerator.SaveSummaryReport(this, filePath, datasetName);
		}

		/// <summary>
		/// Formats a duration given in seconds using the largest unit that is at least one whole
		/// unit. For example, 90000 seconds is 1.04 days and prints as "1.0 days", 5400 seconds
		/// prints as "1.5 hours", and 300 seconds prints as "5 minutes".
		/// </summary>
		private static string FormatDuration(double seconds)
		{
			// TimeSpan.FromSeconds throws for NaN and for values beyond the TimeSpan range, so an
			// MAE that was never computed properly surfaces here as an exception rather than as
			// text.
			var ts = TimeSpan.FromSeconds(seconds);
			// The checks run from largest unit to smallest so that each value lands in exactly one
			// branch. A negative input fails both checks and prints as negative minutes.
			if (ts.TotalDays >= 1)
				return $"{ts.TotalDays:F1} days";
			if (ts.TotalHours >= 1)
				return $"{ts.TotalHours:F1} hours";
			// The F0 format rounds the value, so anything under 30 seconds prints as "0 minutes".
			return $"{ts.TotalMinutes:F0} minutes";
		}
	}

	/// <summary>
	/// Result for a single algorithm with its best window configuration.
	/// </summary>
	public class AlgorithmComparisonResult
	{
		/// <summary>
		/// Algorithm name.
		/// </summary>
		public string AlgorithmName { get; set; } = string.Empty;

		/// <summary>
		/// Best F1 score achieved by this algorithm.
		/// </summary>
		public double BestF1Score { get; set; }

		/// <summary>
		/// Best accuracy achieved by this algorithm.
		/// </summary>
		public double BestAccuracy { get; set; }

		/// <summary>
		/// Best precision achieved by this algorithm.
		/// </summary>
		public double BestPrecision { get; set; }

		/// <summary>
		/// Best recall achieved by this algorithm.
		/// </summary>
		public double BestRecall { get; set; }

		/// <summary>
		/// Best AUC achieved by this algorithm.
		/// </summary>
		public double BestAUC { get; set; }

		/// <summary>
		/// Best MAE achieved by this algorithm (in seconds).
		/// </summary>
		public double BestMAE { get; set; }

		/// <summary>
		/// Configuration that achieved the best F1 score.
		/// </summary>
		public AlgorithmConfig BestConfiguration { get; set; }

		/// <summary>
		/// Number of window configurations tested for this algorithm.
		/// </summary>
		public int ConfigurationsTested { get; set; }

		/// <summary>
		/// Number of configurations skipped for this algorithm.
		/// </summary>
		public int ConfigurationsSkipped { get; set; }

		/// <summary>
		/// Total training time for this algorithm.
		/// </summary>
		public TimeSpan TrainingTime { get; set; }

		/// <summary>
		/// Whether this algorithm is the winner (best F1 score).
		/// </summary>
		public bool IsWinner { get; set; }

		/// <summary>
		/// Results for each configuration tested.
		/// </summary>
		public List<ConfigurationResult> ConfigurationResults { get; set; } = new();
	}

	/// <summary>
	/// Result for a single window configuration test.
	/// </summary>
	public class ConfigurationResult
	{
		/// <summary>
		/// Algorithm name.
		/// </summary>
		public string AlgorithmName { get; set; } = string.Empty;

		/// <summary>
		/// In-sample months for this configuration.
		/// </summary>
		public int InSampleMonths { get; set; }

		/// <summary>
		/// Out-of-sample months for this configuration.
		/// </summary>
		public int OutOfSampleMonths { get; set; }

		/// <summary>
		/// Full algorithm configuration.
		/// </summary>
		public AlgorithmConfig Configuration { get; set; }

		/// <summary>
		/// F1 Score.
		/// </summary>
		public double F1Score { get; set; }

		/// <summary>
		/// Accuracy.
		/// </summary>
		public double Accuracy { get; set; }

		/// <summary>
		/// Precision.
		/// </summary>
		public double Precision { get; set; }

		/// <summary>
		/// Recall (Sensitivity).
		/// </summary>
		public double Recall { get; set; }

		/// <summary>
		/// AUC (Area Under ROC Curve).
		/// </summary>
		public double AUC { get; set; }

		/// <summary>
		/// MAE (Mean Absolute Error) in seconds.
		/// </summary>
		public double MAE { get; set; }

		/// <summary>
		/// Whether this configuration was skipped.
		/// </summary>
		public bool Skipped { get; set; }

		/// <summary>
		/// Reason for skip (if skipped).
		/// </summary>
		public string SkipReason { get; set; }

		/// <summary>
		/// Whether this is the winning configuration for its algorithm.
		/// </summary>
		public bool IsWinner { get; set; }

		/// <summary>
		/// Training time for this configuration.
		/// </summary>
		public TimeSpan TrainingTime { get; set; }
	}
}
