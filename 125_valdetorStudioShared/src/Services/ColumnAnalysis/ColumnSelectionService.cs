using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services.ColumnAnalysis
{
	/// <summary>
	/// Service that orchestrates column selection using a tiered approach:
	/// 1. Try exact name matching (common column names)
	/// 2. Try LLM selection for semantic understanding
	/// 3. Fall back to heuristics for remaining ambiguous cases
	/// </summary>
	public class ColumnSelectionService
	{
		private readonly ILogger<ColumnSelectionService> _logger;
		private readonly LlmColumnSelectionService _llmService;

		/// <summary>
		/// Initializes a new instance of ColumnSelectionService
		/// </summary>
		public ColumnSelectionService(
			ILogger<ColumnSelectionService> logger,
			LlmColumnSelectionService llmService)
		{
			_logger = logger;
			_llmService = llmService;
		}

		/// <summary>
		/// Selects columns using a tiered approach (async version)
		/// </summary>
		public async Task<ColumnSelectionResult> SelectColumnsAsync(
			List<DetectedColumn> columns,
			List<string[]> sampleRows,
			Guid tenantId,
			CancellationToken cancellationToken = default)
		{
			_logger.LogInformation("Selecting columns from {Count} detected columns", columns.Count);

			// Check for minimum required columns: at least one DateTime and one String
			var dateTimeColumns = columns.Where(c => c.IsDateTime).ToList();
			var stringColumns = columns.Where(c => c.IsString).ToList();

			if (dateTimeColumns.Count == 0)
			{
				_logger.LogError("No DateTime columns found - cannot proceed with process mining");
				return new ColumnSelectionResult
				{
					HasError = true,
					ErrorMessage = "This file cannot be used for process mining. No date/time columns were detected. Process mining requires a timestamp column to track when events occurred."
				};
			}

			// At least one string column is needed for the activity; without one no tier could
			// fill it.
			if (stringColumns.Count == 0)
			{
				_logger.LogError("No String columns found - cannot proceed with process mining");
				return new ColumnSelectionResult
				{
					HasError = true,
					ErrorMessage = "This file cannot be used for process mining. No text columns were detected. Process mining requires text columns for Activity names."
				};
			}

			// Tier 1: Try exact name matching first (fast, no LLM call)
			var exactMatchResult = TryExactNameMatching(columns);
			// Tier 1 is used alone only when case, activity and timestamp all matched; resource
			// may stay empty.
			if (exactMatchResult.IsComplete)
			{
				_logger.LogInformation("Using exact name matching only - no LLM call needed");
				return exactMatchResult;
			}

			// Tier 2: Try LLM selection for remaining/ambiguous columns
			_logger.LogInformation("Exact matching incomplete, trying LLM selection to fill gaps");
			// The tenant id is passed through; callers without a tenant pass Guid.Empty.
			var llmResult = await _llmService.SelectColumnsAsync(columns, sampleRows, tenantId, cancellationToken);

			// An LLM answer is used only if it is fully valid; a partly wrong answer is dropped
			// whole rather than merged field by field.
			if (llmResult != null && IsValidResult(llmResult, columns))
			{
				// Merge LLM result into exact match result (LLM best effort)
				MergeResults(exactMatchResult, llmResult);
				_logger.LogInformation(
					"After LLM merge: CaseId={CaseId}, Activity={Activity}, Timestamp={Timestamp}, Resource={Resource}",
					exactMatchResult.CaseIdColumn, exactMatchResult.ActivityColumn,
					exactMatchResult.TimestampColumn, exactMatchResult.ResourceColumn);

				if (exactMatchResult.IsComplete)
				{
					return exactMatchResult;
				}
			}

			// Tier 3: Fall back to heuristics for remaining gaps
			_logger.LogWarning("Still missing columns after LLM, using heuristics to fill remaining gaps");
			// Heuristics run when the LLM result was null, invalid or still left gaps; they too
			// fill only empty fields.
			var heuristicResult = SelectColumnsWithHeuristics(columns);
			if (string.IsNullOrEmpty(exactMatchResult.ActivityColumn) &&
			    !string.IsNullOrEmpty(exactMatchResult.CaseIdColumn) &&
			    string.Equals(heuristicResult.ActivityColumn, exactMatchResult.CaseIdColumn, StringComparison.OrdinalIgnoreCase))
			{
				heuristicResult.ActivityColumn = columns.FirstOrDefault(c => c.IsString &&
					!string.Equals(c.Name, exactMatchResult.CaseIdColumn, StringComparison.OrdinalIgnoreCase))?.Name;
			}
			MergeResults(exactMatchResult, heuristicResult);

			_logger.LogInformation(
				"Final result after all tiers: CaseId={CaseId}, Activity={Activity}, Timestamp={Timestamp}, Resource={Resource}",
				exactMatchResult.CaseIdColumn, exactMatchResult.ActivityColumn,
				exactMatchResult.TimestampColumn, exactMatchResult.ResourceColumn);

			// Can still be incomplete, for example when the only string column became the case id
			// and no activity was left.
			return exactMatchResult;
		}

		/// <summary>
		/// Selects columns using a tiered approach (async version without tenant ID)
		/// </summary>
		public async Task<ColumnSelectionResult> SelectColumnsAsync(
			List<DetectedColumn> columns,
			List<string[]> sampleRows,
			CancellationToken cancellationToken = default)
		{
			return await SelectColumnsAsync(columns, sampleRows, Guid.Empty, cancellationToken);
		}

		/// <summary>
		/// Selects columns using a tiered approach (sync wrapper for compatibility)
		/// </summary>
		/// <param name="columns">Detected columns</param>
		/// <param name="sampleRows">Sample rows for context</param>
		/// <returns>Column selection result</returns>
		public ColumnSelectionResult SelectColumns(
			List<DetectedColumn> columns,
			List<string[]> sampleRows)
		{
			// Blocks the calling thread until the async path finishes, including the LLM call.
			return SelectColumnsAsync(columns, sampleRows, Guid.Empty, CancellationToken.None)
				.GetAwaiter().GetResult();
		}

		/// <summary>
		/// Validates that the LLM result is sensible
		/// </summary>
		private bool IsValidResult(ColumnSelectionResult result, List<DetectedColumn> columns)
		{
			// Check that required columns are present
			if (string.IsNullOrEmpty(result.CaseIdColumn) ||
			    string.IsNullOrEmpty(result.ActivityColumn) ||
			    string.IsNullOrEmpty(result.TimestampColumn))
			{
				_logger.LogWarning("LLM result missing required columns");
				return false;
			}

			// Check that selected columns exist in the CSV
			var columnNames = columns.GroupBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
				.ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

			if (!columnNames.ContainsKey(result.CaseIdColumn) ||
			    !columnNames.ContainsKey(result.ActivityColumn) ||
			    !columnNames.ContainsKey(result.TimestampColumn))
			{
				_logger.LogWarning("LLM selected columns that don't exist in CSV");
				return false;
			}

			// Validate timestamp is actually DateTime
			if (!columnNames[result.TimestampColumn].IsDateTime)
			{
				_logger.LogWarning("LLM selected non-DateTime column '{Column}' for Timestamp",
					result.TimestampColumn);
				return false;
			}

			// Validate activity is a String column
			if (!columnNames[result.ActivityColumn].IsString)
			{
				_logger.LogWarning("LLM selected non-String column '{Column}' for Activity",
					result.ActivityColumn);
				return false;
			}

			// Validate resource column if selected
			if (!string.IsNullOrEmpty(result.ResourceColumn) &&
			    !columnNames.ContainsKey(result.ResourceColumn))
			{
				_logger.LogWarning("LLM selected Resource column that doesn't exist");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Merges source result into target, only filling empty fields
		/// </summary>
		private void MergeResults(ColumnSelectionResult target, ColumnSelectionResult source)
		{
			if (string.IsNullOrEmpty(target.CaseIdColumn) && !string.IsNullOrEmpty(source.CaseIdColumn))
			{
				target.CaseIdColumn = source.CaseIdColumn;
				target.CaseIdConfidence = source.CaseIdConfidence;
				_logger.LogInformation("Merged CaseId from lower tier: {CaseId} (confidence: {Confidence})",
					source.CaseIdColumn, source.CaseIdConfidence);
			}

			if (string.IsNullOrEmpty(target.ActivityColumn) && !string.IsNullOrEmpty(source.ActivityColumn))
			{
				target.ActivityColumn = source.ActivityColumn;
				target.ActivityConfidence = source.ActivityConfidence;
				_logger.LogInformation("Merged Activity from lower tier: {Activity} (confidence: {Confidence})",
					source.ActivityColumn, source.ActivityConfidence);
			}

			if (string.IsNullOrEmpty(target.TimestampColumn) && !string.IsNullOrEmpty(source.TimestampColumn))
			{
				target.TimestampColumn = source.TimestampColumn;
				target.TimestampConfidence = source.TimestampConfidence;
				_logger.LogInformation("Merged Timestamp from lower tier: {Timestamp} (confidence: {Confidence})",
					source.TimestampColumn, source.TimestampConfidence);
			}

			if (string.IsNullOrEmpty(target.ResourceColumn) && !string.IsNullOrEmpty(source.ResourceColumn))
			{
				target.ResourceColumn = source.ResourceColumn;
				target.ResourceConfidence = source.ResourceConfidence;
				_logger.LogInformation("Merged Resource from lower tier: {Resource} (confidence: {Confidence})",
					source.ResourceColumn, source.ResourceConfidence);
			}
		}

		/// <summary>
		/// Tier 1: Try to match columns by exact name (common naming conventions)
		/// Case-insensitive matching, checks for common patterns
		/// </summary>
		private ColumnSelectionResult TryExactNameMatching(List<DetectedColumn> columns)
		{
			_logger.LogInformation("Attempting exact name matching for {Count} columns", columns.Count);

			// Expanded alias lists covering common enterprise naming conventions
			var caseIdNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{
				"CaseID", "Case ID", "Case_ID", "caseid", "case_id", "CaseId",
				"Case", "ID", "CaseNumber", "Case Number", "Case_Number", "case-id",
				"CaseNo", "Case No", "case no",
				"SalesOrderLineId", "SalesOrderId", "OrderId", "Order ID", "OrderLineId",
				"PurchaseOrderId", "PurchaseOrderLineId", "PurchaseOrderLineID",
				"PO Number", "PONumber", "DocumentNumber", "DocNumber",
				"Order_ID", "OrderNumber", "Order Number", "Order_Number"
			};

			var activityNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{
				"Activity", "ActivityName", "Activity Name", "Activity_Name", "activity", "activity_name",
				"Event", "EventName", "Event Name", "Task", "TaskName", "Task Name",
				"Action", "Step", "activity-name", "event-name",
				"ActivityType", "Activity Type"
			};

			var timestampNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{
				"Timestamp", "ActivityTime", "Activity Time", "Activity_Time", "timestamp",
				"DateTime", "Date Time", "EventTime", "Event Time", "event_time", "activity_time",
				"Time", "Date", "CompleteTime", "Complete Time", "EndTime", "End Time",
				"StartTime", "Start Time", "activity-time", "event-time",
				"EventDateTime", "Event DateTime", "EventDate", "Event Date",
				"ActivityDate", "Activity Date"
			};

			var resourceNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{
				"Resource", "ResourceName", "Resource Name", "resource",
				"User", "UserName", "User Name", "Agent", "Performer",
				"Employee", "Operator", "Worker", "AssignedTo", "Assigned To",
				"resource-name", "user-name",
				"Owner", "Handler", "Actor"
			};

			// The first matching column in file order wins when several names are in a list.
			var caseIdColumn = columns.FirstOrDefault(c => caseIdNames.Contains(NormalizeColumnName(c.Name)));
			var activityColumn = columns.FirstOrDefault(c => activityNames.Contains(NormalizeColumnName(c.Name)) && c.IsString);
			var timestampColumn = columns.FirstOrDefault(c => timestampNames.Contains(NormalizeColumnName(c.Name)) && c.IsDateTime);
			var resourceColumn = columns.FirstOrDefault(c => resourceNames.Contains(NormalizeColumnName(c.Name)));

			_logger.LogInformation("Exact name matching results: CaseId={CaseId}, Activity={Activity}, Timestamp={Timestamp}, Resource={Resource}",
				caseIdColumn?.Name ?? "NOT FOUND",
				activityColumn?.Name ?? "NOT FOUND",
				timestampColumn?.Name ?? "NOT FOUND",
				resourceColumn?.Name ?? "(none)");

			var result = new ColumnSelectionResult
			{
				CaseIdColumn = caseIdColumn?.Name,
				CaseIdConfidence = caseIdColumn != null ? 100 : 0,
				ActivityColumn = activityColumn?.Name,
				ActivityConfidence = activityColumn != null ? 100 : 0,
				TimestampColumn = timestampColumn?.Name,
				TimestampConfidence = timestampColumn != null ? 100 : 0,
				ResourceColumn = resourceColumn?.Name,
				ResourceConfidence = resourceColumn != null ? 100 : 0
			};

			if (result.IsComplete)
			{
				_logger.LogInformation("Exact name matching SUCCESS (complete): CaseId={CaseId}, Activity={Activity}, Timestamp={Timestamp}, Resource={Resource}",
					result.CaseIdColumn, result.ActivityColumn, result.TimestampColumn, result.ResourceColumn ?? "(none)");
			}
			else
			{
				_logger.LogInformation("Exact name matching PARTIAL: CaseId={CaseId}, Activity={Activity}, Timestamp={Timestamp}, Resource={Resource}",
					result.CaseIdColumn ?? "NOT FOUND",
					result.ActivityColumn ?? "NOT FOUND",
					result.TimestampColumn ?? "NOT FOUND",
					result.ResourceColumn ?? "(none)");
			}

			return result;
		}

		/// <summary>
		/// Tier 3: Use heuristics as fallback when LLM fails or is disabled
		/// </summary>
		private ColumnSelectionResult SelectColumnsWithHeuristics(List<DetectedColumn> columns)
		{
			_logger.LogInformation("Using heuristic column selection for {Count} columns", columns.Count);

			var result = new ColumnSelectionResult();

			// Simple heuristic: Timestamp = first DateTime column
			var dateTimeColumns = columns.Where(c => c.IsDateTime).ToList();
			if (dateTimeColumns.Count > 0)
			{
				result.TimestampColumn = dateTimeColumns[0].Name;
				result.TimestampConfidence = 60; // Lower confidence for heuristic
			}

			// Simple heuristic: CaseId = first non-DateTime column
			var stringColumns = columns.Where(c => !c.IsDateTime).ToList();
			if (stringColumns.Count > 0)
			{
				result.CaseIdColumn = stringColumns[0].Name;
				result.CaseIdConfidence = 50; // Lower confidence for heuristic
			}

			// Simple heuristic: Activity = first string column other than CaseId
			var stringColumnsForActivity = columns.Where(c => c.IsString)
				.Where(c => c.Name != result.CaseIdColumn)
				.ToList();
			if (stringColumnsForActivity.Count > 0)
			{
				result.ActivityColumn = stringColumnsForActivity[0].Name;
				result.ActivityConfidence = 45; // Lower confidence for heuristic
			}

			// Simple heuristic: Resource = next non-DateTime column other than CaseId and Activity (optional)
			var stringColumnsForResource = columns.Where(c => !c.IsDateTime)
				.Where(c => c.Name != result.CaseIdColumn && c.Name != result.ActivityColumn)
				.ToList();
			if (stringColumnsForResource.Count > 0)
			{
				result.ResourceColumn = stringColumnsForResource[0].Name;
				result.ResourceConfidence = 30; // Lower confidence for heuristic
			}

			_logger.LogInformation(
				"Heuristic selection complete: CaseId={CaseId}, Activity={Activity}, Timestamp={Timestamp}, Resource={Resource}",
				result.CaseIdColumn, result.ActivityColumn, result.TimestampColumn, result.ResourceColumn);

			return result;
		}
		/// <summary>
		/// Only trims and turns double spaces into single ones; a single pass leaves four spaces as
		/// two, and a null name throws.
		/// </summary>
		internal static string NormalizeColumnName(string name) => name.Trim().Replace("  ", " ");
	}
}
