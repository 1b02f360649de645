/*
 * Collects the outcome of a test run against one model: timing, model identity, per-test results,
 * detected capabilities, recommendations and warnings. The counters, AllTestsPassed and GetSummary
 * are recomputed from TestResults on every read, so they always match the current list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Llm.Models;

namespace valdetor.Engine.Llm.Testing
{
	/// <summary>
	/// Represents a comprehensive report from basic model testing.
	/// Contains all test results, discovered capabilities, and recommendations.
	/// </summary>
	public class BasicModelTestReport
	{
		public bool Success { get; set; } = true;
		public string ErrorMessage { get; set; }
		public DateTime TestStartTime { get; set; }
		public DateTime TestEndTime { get; set; }
		/// <summary>
		/// Computed on each read; if TestEndTime is left at its default while TestStartTime is set,
		/// the result is negative.
		/// </summary>
		public TimeSpan TotalDuration => TestEndTime - TestStartTime;

		public List<string> AvailableModels { get; set; } = new List<string>();
		public string ModelId { get; set; } = string.Empty;
		public string ModelDisplayName { get; set; } = string.Empty;
		public string ProviderId { get; set; } = string.Empty;

		public List<TestResult> TestResults { get; set; } = new List<TestResult>();
		public ModelCapabilities DetectedCapabilities { get; set; } = new ModelCapabilities();

		public List<string> Recommendations { get; set; } = new List<string>();
		public List<string> Warnings { get; set; } = new List<string>();

		/// <summary>
		/// Failed and Warning results both make this false, while an empty TestResults list makes
		/// it true.
		/// </summary>
		public bool AllTestsPassed => TestResults.All(t => t.Status == TestStatus.Passed || t.Status == TestStatus.Skipped);
		public int PassedCount => TestResults.Count(t => t.Status == TestStatus.Passed);
		public int FailedCount => TestResults.Count(t => t.Status == TestStatus.Failed);
		public int SkippedCount => TestResults.Count(t => t.Status == TestStatus.Skipped);
		public int WarningCount => TestResults.Count(t => t.Status == TestStatus.Warning);

		public string GetSummary()
		{
			// For example, 3 Passed, 1 Failed, 0 Skipped and 2 Warning results give "3 Passed, 1
			// Failed, 0 Skipped, 2 Warnings".
			return $"{PassedCount} Passed, {FailedCount} Failed, {SkippedCount} Skipped, {WarningCount} Warnings";
		}
	}
}
