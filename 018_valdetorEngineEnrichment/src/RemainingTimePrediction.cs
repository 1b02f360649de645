using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Enrichment
{
	/// <summary>
	/// Helper methods for the Remaining Time Prediction enrichment UI.
	/// </summary>
	public static class RemainingTimePredictionHelper
	{
		/// <summary>
		/// Detect potential closing activities from the event log.
		/// Returns activities that appear to be the last activity in cases (potential closing activities).
		/// </summary>
		public static List<string> DetectClosedActivityCandidates(SuperLog log)
		{
			// A null log or one with no cases yields an empty list, not null, so callers can bind
			// the result directly.
			if (log == null || log.CaseView.Rows.Count == 0)
			{
				return new List<string>();
			}

			// Count the last activity in each case
			var lastActivityCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

			foreach (var caseRow in log.CaseView.Rows)
			{
				// Cases without events have no last activity and add nothing to the counts.
				if (caseRow.Events.Length == 0)
					continue;

				// The last element of Events is taken as the case's final activity.
				var lastEvent = caseRow.Events[caseRow.Events.Length - 1];
				var activityName = lastEvent.Activity ?? "";

				// Empty or null activity names are skipped so they never become candidates.
				if (string.IsNullOrEmpty(activityName))
					continue;

				if (!lastActivityCounts.ContainsKey(activityName))
				{
					lastActivityCounts[activityName] = 0;
				}
				lastActivityCounts[activityName]++;
			}

			// Return last activities that contain common closing keywords, most frequent first
			return lastActivityCounts
				.Where(kvp => IsClosingActivityName(kvp.Key))
				.OrderByDescending(kvp => kvp.Value)
				.Select(kvp => kvp.Key)
				.ToList();
		}

		/// <summary>
		/// Check if an activity name contains common closing keywords.
		/// </summary>
		private static bool IsClosingActivityName(string activityName)
		{
			if (string.IsNullOrEmpty(activityName))
				return false;

			// The patterns are lower case, so the name is lowered first to make the substring
			// match ignore case.
			var lowerName = activityName.ToLowerInvariant();

			foreach (var pattern in ClosingActivityPatterns)
			{
				if (lowerName.Contains(pattern))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Common patterns that indicate an activity could be a closing/completion activity.
		/// </summary>
		private static readonly string[] ClosingActivityPatterns = new[]
		{
			"complete", "completed", "close", "closed", "end", "ended",
			"finish", "finished", "done", "resolved", "cancelled", "canceled",
			"rejected", "approved", "final", "terminate", "terminated"
		};

		/// <summary>
		/// Auto-select numeric attributes for prediction.
		/// Excludes system columns and high-cardinality text fields.
		/// </summary>
		public static List<string> AutoSelectNumericAttributes(SuperLog log)
		{
			if (log == null)
			{
				return new List<string>();
			}

			var attributes = new List<string>();

			foreach (var column in log.CaseTable.ColumnList)
			{
				var columnName = column.ColumnName;

				// Unnamed and internal "~" columns are never offered as features.
				if (string.IsNullOrEmpty(columnName) || IsSystemColumn(columnName))
					continue;

				// Check if it's a numeric type
				var isNumeric = IsNumericType(column.DataType);
				if (!isNumeric)
					continue;

				// Check if it's likely an ID column
				if (IsLikelyIdColumn(columnName))
					continue;

				// Check if it has variance (not constant)
				if (!HasVariance(log, columnName))
					continue;

				attributes.Add(columnName);
			}

			return attributes;
		}

		/// <summary>
		/// Auto-select categorical attributes for prediction.
		/// </summary>
		public static List<string> AutoSelectCategoricalAttributes(SuperLog log, int maxCardinality = 50)
		{
			if (log == null)
			{
				return new List<string>();
			}

			var attributes = new List<string>();

			foreach (var column in log.CaseTable.ColumnList)
			{
				var columnName = column.ColumnName;

				if (string.IsNullOrEmpty(columnName) || IsSystemColumn(columnName))
					continue;

				// Only string types
				if (column.DataType != valdetor.Engine.Model.TypeEnum.String)
					continue;

				// Check if it's likely an ID column
				if (IsLikelyIdColumn(columnName))
					continue;

				// Check cardinality
				var cardinality = GetDistinctValueCount(log, columnName);
				// A count of 0 means every value is null and 1 means the column is constant; both
				// are dropped, as are columns with more distinct values than maxCardinality.
				if (cardinality <= 1 || cardinality > maxCardinality)
					continue;

				attributes.Add(columnName);
			}

			return attributes;
		}

		/// <summary>
		/// Get all available case attributes with recommendations.
		/// </summary>
		public static List<CaseAttributeInfo> GetAvailableCaseAttributes(SuperLog log)
		{
			if (log == null)
			{
				return new List<CaseAttributeInfo>();
			}

			var attributes = new List<CaseAttributeInfo>();

			foreach (var column in log.CaseTable.ColumnList)
			{
				var columnName = column.ColumnName;

				if (string.IsNullOrEmpty(columnName) || IsSystemColumn(columnName))
					continue;

				// Skip the CaseId column
				if (columnName == "CaseId")
					continue;

				var isNumeric = IsNumericType(column.DataType);
				var isCategorical = column.DataType == valdetor.Engine.Model.TypeEnum.String;
				var isLikelyId = IsLikelyIdColumn(columnName);
				// This walks every case row for each column, so the cost grows with columns times
				// cases.
				var distinctCount = GetDistinctValueCount(log, columnName);

				var info = new CaseAttributeInfo
				{
					ColumnName = columnName,
					DisplayName = column.DisplayName ?? columnName,
					DataType = column.DataType,
					IsNumeric = isNumeric,
					IsCategorical = isCategorical,
					IsLikelyId = isLikelyId,
					DistinctValueCount = distinctCount,
					IsRecommended = !isLikelyId && distinctCount > 1 &&
						(isNumeric || distinctCount <= 50)
				};

				attributes.Add(info);
			}

			return attributes;
		}

		/// <summary>
		/// Check if a column is a system column (internal valdetor column).
		/// </summary>
		public static bool IsSystemColumn(string columnName)
		{
			// An empty name counts as a system column, so every caller skips it.
			if (string.IsNullOrEmpty(columnName))
				return true;

			foreach (var prefix in SystemColumnPrefixes)
			{
				if (columnName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Check if a column name looks like an ID column.
		/// </summary>
		public static bool IsLikelyIdColumn(string columnName)
		{
			if (string.IsNullOrEmpty(columnName))
				return false;

			var lowerName = columnName.ToLowerInvariant();

			// Exact match for "id"
			if (lowerName == "id" || lowerName == "caseid" || lowerName == "case_id")
				return true;

			// Ends with common ID patterns
			foreach (var pattern in IdColumnPatterns)
			{
				// The pattern list mixes cases, so each pattern is lowered to match the lowered
				// name.
				if (lowerName.EndsWith(pattern.ToLowerInvariant()))
					return true;

				if (lowerName.EndsWith("_" + pattern.ToLowerInvariant()))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Common patterns that indicate a column is an ID.
		/// </summary>
		private static readonly string[] IdColumnPatterns = new[]
		{
			"id", "_id", "Id", "ID", "guid", "uuid", "key", "code", "number", "no", "num"
		};

		/// <summary>
		/// System column prefixes that are internal to valdetor.
		/// </summary>
		private static readonly string[] SystemColumnPrefixes = new[]
		{
			"~", "~calc~"
		};

		/// <summary>
		/// Check if a type is numeric.
		/// </summary>
		private static bool IsNumericType(valdetor.Engine.Model.TypeEnum dataType)
		{
			return dataType == valdetor.Engine.Model.TypeEnum.Int32 ||
				dataType == valdetor.Engine.Model.TypeEnum.Int64 ||
				dataType == valdetor.Engine.Model.TypeEnum.Int64 ||
				dataType == valdetor.Engine.Model.TypeEnum.Double;
		}

		/// <summary>
		/// Check if a column has variance (not all same value).
		/// </summary>
		private static bool HasVariance(SuperLog log, string columnName)
		{
			// Values are compared by their own equality, not by their text, and nulls are ignored.
			var distinctValues = new HashSet<object>();

			foreach (var caseRow in log.CaseView.Rows)
			{
				var value = caseRow.GetValue(columnName);

				if (value != null)
				{
					distinctValues.Add(value);

					// Returns as soon as a second distinct value appears, so a varied column is
					// seldom scanned in full.
					if (distinctValues.Count > 1)
						return true;
				}
			}

			// Reached only when at most one distinct non-null value exists, so this is false; an
			// all-null column also gives false.
			return distinctValues.Count > 1;
		}

		/// <summary>
		/// Get the count of distinct values for a column.
		/// </summary>
		private static int GetDistinctValueCount(SuperLog log, string columnName)
		{
			// Values are compared by their ToString text, so two values with the same text count
			// once; nulls are not counted.
			var distinctValues = new HashSet<string>();

			foreach (var caseRow in log.CaseView.Rows)
			{
				var value = caseRow.GetValue(columnName);

				if (value != null)
				{
					distinctValues.Add(value.ToString() ?? "");
				}
			}

			return distinctValues.Count;
		}

		/// <summary>
		/// Find potential status columns in the case table.
		/// </summary>
		public static List<string> FindPotentialStatusColumns(SuperLog log)
		{
			if (log == null)
			{
				return new List<string>();
			}

			var statusKeywords = new[] { "status", "state", "stage", "phase", "closed", "completed", "open", "running" };
			var statusColumns = new List<string>();

			foreach (var column in log.CaseTable.ColumnList)
			{
				var columnName = column.ColumnName;

				if (string.IsNullOrEmpty(columnName) || IsSystemColumn(columnName))
					continue;

				// Check for string or boolean type
				if (column.DataType != valdetor.Engine.Model.TypeEnum.String &&
					column.DataType != valdetor.Engine.Model.TypeEnum.Boolean)
					continue;

				var lowerName = columnName.ToLowerInvariant();

				foreach (var keyword in statusKeywords)
				{
					// Matching is by substring, and the break stops a column from being added
					// twice when it holds several keywords.
					if (lowerName.Contains(keyword))
					{
						statusColumns.Add(columnName);
						break;
					}
				}
			}

			return statusColumns;
		}

		/// <summary>
		/// Check if the ~CaseClosed column exists.
		/// </summary>
		public static bool HasCaseClosedColumn(SuperLog log)
		{
			// A null log gives false instead of throwing.
			return log?.CaseTable.HasColumn("~CaseClosed") ?? false;
		}

		/// <summary>
		/// Estimate data sufficiency for training.
		/// </summary>
		public static DataSufficiencyResult EstimateDataSufficiency(SuperLog log, int minCompletedCases = 10,
			string closingActivityName = null)
		{
			if (log == null)
			{
				// Only IsSufficient is set here; all counts stay 0.
				return new DataSufficiencyResult { IsSufficient = false };
			}

			int completedCases = 0;
			int runningCases = 0;
			int totalEventCount = 0;

			foreach (var caseRow in log.CaseView.Rows)
			{
				totalEventCount += caseRow.Events.Length;

				bool isCompleted;

				// With a closing activity, a case counts as completed only when its last activity
				// equals that name, ignoring case; cases with no events count as running.
				if (!string.IsNullOrEmpty(closingActivityName))
				{
					var lastActivity = caseRow.Events.Length > 0
						? caseRow.Events[caseRow.Events.Length - 1].Activity ?? ""
						: "";
					isCompleted = lastActivity.Equals(closingActivityName, StringComparison.OrdinalIgnoreCase);
				}
				else
				{
					// Without a closing activity, a case counts as completed when it has at least
					// two events and a positive duration, so single-event cases always count as
					// running.
					isCompleted = caseRow.Events.Length > 1 && caseRow.GetCaseDuration().TotalSeconds > 0;
				}

				if (isCompleted)
					completedCases++;
				else
					runningCases++;
			}

			// The average is integer division over all cases, running ones included. For example,
			// 45 events over 10 cases gives 4, and it is 0 when no case is completed.
			var avgEventsPerCase = completedCases > 0
				? totalEventCount / log.CaseView.Rows.Count
				: 0;

			// Each completed case contributes about one sample per event after its first, and at
			// least one. With 3 completed cases and an average of 4, this gives 3 * 3 = 9; with an
			// average of 0 or 1, it gives 3 * 1 = 3.
			var estimatedSamples = completedCases * Math.Max(1, avgEventsPerCase - 1);

			return new DataSufficiencyResult
			{
				IsSufficient = completedCases >= minCompletedCases,
				CompletedCaseCount = completedCases,
				RunningCaseCount = runningCases,
				TotalCaseCount = log.CaseView.Rows.Count,
				EstimatedTrainingSamples = estimatedSamples,
				MinimumRequired = minCompletedCases
			};
		}
	}

	/// <summary>
	/// Information about a case attribute for the prediction UI.
	/// </summary>
	public class CaseAttributeInfo
	{
		/// <summary>
		/// The actual column name.
		/// </summary>
		public string ColumnName { get; set; } = "";

		/// <summary>
		/// Display name for the UI.
		/// </summary>
		public string DisplayName { get; set; } = "";

		/// <summary>
		/// Data type of the column.
		/// </summary>
		public valdetor.Engine.Model.TypeEnum DataType { get; set; }

		/// <summary>
		/// Whether this is a numeric column.
		/// </summary>
		public bool IsNumeric { get; set; }

		/// <summary>
		/// Whether this is a categorical column (string type).
		/// </summary>
		public bool IsCategorical { get; set; }

		/// <summary>
		/// Whether this column is likely an ID column.
		/// </summary>
		public bool IsLikelyId { get; set; }

		/// <summary>
		/// Number of distinct values in the column.
		/// </summary>
		public int DistinctValueCount { get; set; }

		/// <summary>
		/// Whether this column is recommended for inclusion.
		/// </summary>
		public bool IsRecommended { get; set; }
	}

	/// <summary>
	/// Result of data sufficiency estimation.
	/// </summary>
	public class DataSufficiencyResult
	{
		/// <summary>
		/// Whether the log has enough data for training.
		/// </summary>
		public bool IsSufficient { get; set; }

		/// <summary>
		/// Number of completed (closed) cases.
		/// </summary>
		public int CompletedCaseCount { get; set; }

		/// <summary>
		/// Number of running (open) cases.
		/// </summary>
		public int RunningCaseCount { get; set; }

		/// <summary>
		/// Total number of cases.
		/// </summary>
		public int TotalCaseCount { get; set; }

		/// <summary>
		/// Estimated number of training samples.
		/// </summary>
		public int EstimatedTrainingSamples { get; set; }

		/// <summary>
		/// Minimum required completed cases.
		/// </summary>
		public int MinimumRequired { get; set; }
	}
}
