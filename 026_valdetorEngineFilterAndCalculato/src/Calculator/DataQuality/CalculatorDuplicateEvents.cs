/*
 * Counts events that repeat within a case, matching on case id and activity and, when
 * IncludeTimestamp is set, on the exact timestamp as well. Calculate flattens every row's events
 * into one list and groups it by that key. Each group of two or more is a duplicate group, and its
 * members beyond the first add to the duplicate count. Counts cover every group, while the group
 * and case detail lists stop at MaxRowsToReturn entries. BuildOutputTables then turns the filled
 * output into a summary table, a group table and a case table, and the two settings travel as JSON
 * through SaveSettingsToString and LoadSettingsFromText.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.DataQuality
{
	public class CalculatorDuplicateEvents : CalculatorBase, ICalculator<CalculatorOutputBase>
	{
		public event CalculateProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// Simplified events-only calculator - no process context needed
		/// </summary>
		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
			// Rejects a missing view or one with no events before Calculate runs;
			// ValidateAndSuggest below accepts any view and only returns the current settings.
			if (caseView == null)
			{
				return new CalculatorResult(false).AddErrorMessage("CaseView is null");
			}
			if (caseView.GetEventCount() == 0)
			{
				return new CalculatorResult(false).AddErrorMessage("No events in dataset");
			}
			return new CalculatorResult(true);
		}

		public string ToEnglish(SuperCaseView caseView)
		{
			var includeTimestamp = this.IncludeTimestamp ? "CaseId, Activity, and Timestamp" : "CaseId and Activity";

			return $"Find duplicate events based on {includeTimestamp}";
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			var result = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
			result.SuggestedOperatorSettings = this.SaveSettingsToString();
			return result;
		}

		public CalculatorOutputBase Calculate(SuperCaseView caseView)
		{
			var output = new CalculatorDuplicateEventsOutput();

			ProgressEvent?.Invoke(10);

			// Build list of all events
			var allEvents = new List<(string CaseId, string Activity, DateTime Timestamp, SuperEventRow Event)>();

			foreach (var superCaseRow in caseView.Rows)
			{
				foreach (var evt in superCaseRow.Events)
				{
					// The case id is the row's string form, so rows that share that string pool
					// their events under one key.
					allEvents.Add((superCaseRow.CaseIdString, evt.Activity, evt.Time, evt));
				}
			}

			output.TotalEventCount = allEvents.Count;
			// Both grouping keys below are cast to object so the conditional has a single type;
			// anonymous types compare field by field, so events with equal values land in one
			// group.
			ProgressEvent?.Invoke(30);

			// Find duplicate events using dynamic grouping based on settings
			// Group by (CaseId, Activity) or (CaseId, Activity, Timestamp) depending on IncludeTimestamp setting
			var grouped = this.IncludeTimestamp
				? allEvents.GroupBy(e => (object)new { e.CaseId, e.Activity, e.Timestamp })
				: allEvents.GroupBy(e => (object)new { e.CaseId, e.Activity });
			ProgressEvent?.Invoke(50);

			// Get groups with more than 1 occurrence (duplicates)
			var duplicateGroups = grouped.Where(g => g.Count() > 1).ToList();

			// Track cases affected
			var affectedCases = new Dictionary<string, int>();

			// Process duplicate groups
			foreach (var group in duplicateGroups)
			{
				var first = group.First();
				// Example: three events of case A with activity X form a group of 3, which adds 2
				// to DuplicateEventCount and 2 to case A's tally.
				var duplicateCount = group.Count() - 1; // Excess events beyond first

				output.DuplicateEventCount += duplicateCount;

				// Track affected case
				if (!affectedCases.ContainsKey(first.CaseId))
				{
					affectedCases[first.CaseId] = 0;
				}
				affectedCases[first.CaseId] += duplicateCount;

				// Add event details (limit to prevent huge outputs)
				if (output.Duplicates.Count < this.MaxRowsToReturn)
				{
					output.Duplicates.Add(new DuplicateEventGroup(
						CaseId: first.CaseId,
						Activity: first.Activity,
						Timestamp: this.IncludeTimestamp ? first.Timestamp : null,
						Count: group.Count()
					));
				}
			}

			ProgressEvent?.Invoke(70);

			// Create affected cases list
			output.CasesWithDuplicates = affectedCases.Count;
			// Example: 10 events with one group of 3 give 10 - 2 = 8 unique events, since the
			// first event of each group is kept as unique.
			output.UniqueEventCount = output.TotalEventCount - output.DuplicateEventCount;

			// Limit affected cases output as well
			foreach (var kvp in affectedCases.Take(this.MaxRowsToReturn))
			{
				// Finds each listed case's row by scanning caseView.Rows; a case with no matching
				// row reports 0 total events.
				var caseRow = caseView.Rows.FirstOrDefault(r => r.CaseIdString == kvp.Key);
				var totalEventsInCase = caseRow?.Events.Count() ?? 0;
				output.AffectedCases.Add(new CaseWithDuplicates(
					CaseId: kvp.Key,
					DuplicateEventCount: kvp.Value,
					TotalEvents: totalEventsInCase
				));
			}

			// Build output DataTables
			BuildOutputTables(output);

			ProgressEvent?.Invoke(100);
			return output;
		}

		private void BuildOutputTables(CalculatorDuplicateEventsOutput output)
		{
			// Table 1: Summary statistics
			var summaryTable = new DataTable("DuplicateEventsSummary");
			summaryTable.Columns.Add("Metric", typeof(string));
			summaryTable.Columns.Add("Value", typeof(object));

			summaryTable.Rows.Add("Total Events", output.TotalEventCount);
			summaryTable.Rows.Add("Duplicate Events", output.DuplicateEventCount);
			summaryTable.Rows.Add("Unique Events", output.UniqueEventCount);
			summaryTable.Rows.Add("Cases with Duplicates", output.CasesWithDuplicates);
			summaryTable.Rows.Add("Duplicate Percentage", $"{output.DuplicatePercentage:F2}%");

			// Table 2: Duplicate event groups
			var duplicatesTable = new DataTable("DuplicateEvents");
			duplicatesTable.Columns.Add("Case Id", typeof(string));
			duplicatesTable.Columns.Add("Activity", typeof(string));
			// The Timestamp column exists only when IncludeTimestamp is set, and each row added
			// below must pass its values in this same column order.
			if (this.IncludeTimestamp)
			{
				duplicatesTable.Columns.Add("Timestamp", typeof(DateTime));
			}
			duplicatesTable.Columns.Add("Occurrence Count", typeof(int));

			foreach (var duplicate in output.Duplicates)
			{
				if (this.IncludeTimestamp)
				{
					duplicatesTable.Rows.Add(duplicate.CaseId, duplicate.Activity, duplicate.Timestamp, duplicate.Count);
				}
				else
				{
					duplicatesTable.Rows.Add(duplicate.CaseId, duplicate.Activity, duplicate.Count);
				}
			}

			// Table 3: Cases with duplicates
			var affectedCasesTable = new DataTable("AffectedCases");
			affectedCasesTable.Columns.Add("Case Id", typeof(string));
			affectedCasesTable.Columns.Add("Duplicate Event Count", typeof(int));
			affectedCasesTable.Columns.Add("Total Events in Case", typeof(int));

			foreach (var affectedCase in output.AffectedCases)
			{
				affectedCasesTable.Rows.Add(affectedCase.CaseId, affectedCase.DuplicateEventCount, affectedCase.TotalEvents);
			}

			// Assign tables to output
			output.Tables = new DataTable[] { summaryTable, duplicatesTable, affectedCasesTable };
		}

		public void LoadSettingsFromText(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				return;
			}

			// Settings are read by deserializing a whole calculator and copying its two
			// properties; blank text or a null result leaves the current values unchanged.
			var loaded = ValdetorJson.DeserializeObject<CalculatorDuplicateEvents>(text);
			if (loaded != null)
			{
				this.IncludeTimestamp = loaded.IncludeTimestamp;
				this.MaxRowsToReturn = loaded.MaxRowsToReturn;
			}
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}

		/// <summary>
		/// IncludeTimestamp: When true, duplicates are detected based on Case + Activity + Timestamp.
		/// When false, duplicates are detected based on Case + Activity only (ignores timestamp).
		/// </summary>
		public bool IncludeTimestamp { get; set; } = true;
		public int MaxRowsToReturn { get; set; } = 1000;
	}
}
