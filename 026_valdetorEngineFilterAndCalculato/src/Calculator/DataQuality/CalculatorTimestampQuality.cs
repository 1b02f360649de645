/*
 * Checks event timestamps in a case view for three optional problems: times later than the moment
 * Calculate starts, times equal to one of a few placeholder dates, and two or more events of one
 * case sharing a time. Calculate walks each row once. It counts every event, collects distinct
 * times across the whole view, and fills per-issue lists that stop at MaxRowsToReturn while the
 * counts stay complete. CalculatorTimestampQualityOutput holds these counts and lists, and
 * BuildOutputTables turns them into a summary plus one table per enabled check. The three check
 * switches and the row cap are saved and loaded as JSON.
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
	/// <summary>
	/// One flagged event; in this file IssueType is either "Future" or "Default".
	/// </summary>
	public record TimestampIssue(
		string CaseId,
		string Activity,
		DateTime Timestamp,
		string IssueType
	);

	/// <summary>
	/// One set of events in a case that share an exact time, with Activities joining their names
	/// with commas in event order.
	/// </summary>
	public record SameTimestampGroup(
		string CaseId,
		DateTime Timestamp,
		int EventCount,
		string Activities
	);

	public class CalculatorTimestampQualityOutput : CalculatorOutputBase
	{
		public int TotalEventCount { get; set; }
		public List<TimestampIssue> FutureTimestamps { get; set; } = new List<TimestampIssue>();
		public List<TimestampIssue> DefaultTimestamps { get; set; } = new List<TimestampIssue>();
		public List<SameTimestampGroup> SameTimestampCases { get; set; } = new List<SameTimestampGroup>();
		public int FutureTimestampCount { get; set; }
		public int DefaultTimestampCount { get; set; }
		public int SameTimestampCaseCount { get; set; }
		public int UniqueTimestampCount { get; set; }

		/// <summary>
		/// Percent of events whose time is distinct across the whole view; for example, 4 events
		/// with 3 distinct times give 75, and an output with no events reports 100 instead of
		/// dividing by zero.
		/// </summary>
		public double TimestampUniquenessRatio
		{
			get
			{
				if (TotalEventCount <= 0) return 100;
				return (double)UniqueTimestampCount / TotalEventCount * 100;
			}
		}
	}

	/// <summary>
	/// Checks the event timestamps of a case view: events dated after now, events carrying a
	/// default/zero timestamp, and events of one case that share the same timestamp.
	/// </summary>
	public class CalculatorTimestampQuality : CalculatorBase, ICalculator<CalculatorOutputBase>
	{
		public event CalculateProgressChangedEventHandler ProgressEvent;

		// Values a timestamp takes when the source had none: .NET's default, the Unix epoch and
		// the 1900 zero date of spreadsheets and SQL.
		private static readonly DateTime[] DefaultDates =
		{
			DateTime.MinValue,
			new DateTime(1970, 1, 1),
			new DateTime(1900, 1, 1)
		};

		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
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
			// Only enabled checks are named, joined with commas in a fixed order.
			var checks = new List<string>();
			if (this.CheckFutureTimestamps) checks.Add("future timestamps");
			if (this.CheckDefaultTimestamps) checks.Add("default timestamps");
			if (this.CheckSameTimestamps) checks.Add("events sharing a timestamp within a case");

			return $"Check the event timestamps for {string.Join(", ", checks)}";
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			var result = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
			result.SuggestedOperatorSettings = this.SaveSettingsToString();
			return result;
		}

		public CalculatorOutputBase Calculate(SuperCaseView caseView)
		{
			var output = new CalculatorTimestampQualityOutput();
			// Read once so every event is compared against the same instant; DateTime comparison
			// uses ticks only, so the Kind of either value is not considered.
			var now = DateTime.Now;

			ProgressEvent?.Invoke(10);

			// uniqueTimestamps spans all cases, while sameTimestampCases holds case ids so a case
			// with several shared-time groups counts once.
			var uniqueTimestamps = new HashSet<DateTime>();
			var sameTimestampCases = new HashSet<string>();

			foreach (var superCaseRow in caseView.Rows)
			{
				var caseId = superCaseRow.CaseIdString;
				// Materialized because the events are walked twice, once per event below and again
				// for the per-case grouping.
				var events = superCaseRow.Events.ToList();

				foreach (var evt in events)
				{
					var time = evt.Time;
					output.TotalEventCount++;
					// Every event counts toward the total and the distinct times whether or not
					// any check is enabled.
					uniqueTimestamps.Add(time);

					if (this.CheckFutureTimestamps && time > now)
					{
						output.FutureTimestampCount++;
						// The count keeps rising past the cap; only the listed issues stop at
						// MaxRowsToReturn.
						if (output.FutureTimestamps.Count < this.MaxRowsToReturn)
						{
							output.FutureTimestamps.Add(new TimestampIssue(caseId, evt.Activity, time, "Future"));
						}
					}

					// Matches only the exact instants in DefaultDates, so a time one second after
					// midnight on one of those dates is not flagged.
					if (this.CheckDefaultTimestamps && DefaultDates.Contains(time))
					{
						output.DefaultTimestampCount++;
						if (output.DefaultTimestamps.Count < this.MaxRowsToReturn)
						{
							output.DefaultTimestamps.Add(new TimestampIssue(caseId, evt.Activity, time, "Default"));
						}
					}
				}

				if (this.CheckSameTimestamps)
				{
					// Groups this case's events by exact time; each group of two or more becomes
					// its own entry, so one case can add several rows.
					foreach (var group in events.GroupBy(e => e.Time).Where(g => g.Count() > 1))
					{
						sameTimestampCases.Add(caseId);
						if (output.SameTimestampCases.Count < this.MaxRowsToReturn)
						{
							output.SameTimestampCases.Add(new SameTimestampGroup(
								CaseId: caseId,
								Timestamp: group.Key,
								EventCount: group.Count(),
								Activities: string.Join(", ", group.Select(e => e.Activity))));
						}
					}
				}
			}

			ProgressEvent?.Invoke(70);

			output.UniqueTimestampCount = uniqueTimestamps.Count;
			output.SameTimestampCaseCount = sameTimestampCases.Count;

			BuildOutputTables(output);

			ProgressEvent?.Invoke(100);
			return output;
		}

		private void BuildOutputTables(CalculatorTimestampQualityOutput output)
		{
			// The number of tables varies with the enabled checks: the summary always comes first,
			// then the future, default and same-time tables in that order.
			var tables = new List<DataTable>();

			var summaryTable = new DataTable("TimestampQualitySummary");
			summaryTable.Columns.Add("Metric", typeof(string));
			summaryTable.Columns.Add("Value", typeof(object));

			summaryTable.Rows.Add("Total Events", output.TotalEventCount);
			if (this.CheckFutureTimestamps)
			{
				summaryTable.Rows.Add("Future Timestamps", output.FutureTimestampCount);
			}
			if (this.CheckDefaultTimestamps)
			{
				summaryTable.Rows.Add("Default Timestamps", output.DefaultTimestampCount);
			}
			if (this.CheckSameTimestamps)
			{
				summaryTable.Rows.Add("Cases with Same-Timestamp Events", output.SameTimestampCaseCount);
			}
			// Unique Timestamps and the uniqueness ratio are reported even when every check is
			// off.
			summaryTable.Rows.Add("Unique Timestamps", output.UniqueTimestampCount);
			summaryTable.Rows.Add("Timestamp Uniqueness", $"{output.TimestampUniquenessRatio:F2}%");
			tables.Add(summaryTable);

			if (this.CheckFutureTimestamps)
			{
				tables.Add(BuildIssueTable("FutureTimestamps", output.FutureTimestamps));
			}
			if (this.CheckDefaultTimestamps)
			{
				tables.Add(BuildIssueTable("DefaultTimestamps", output.DefaultTimestamps));
			}
			if (this.CheckSameTimestamps)
			{
				var sameTable = new DataTable("SameTimestampEvents");
				sameTable.Columns.Add("Case Id", typeof(string));
				sameTable.Columns.Add("Timestamp", typeof(DateTime));
				sameTable.Columns.Add("Event Count", typeof(int));
				sameTable.Columns.Add("Activities", typeof(string));
				foreach (var group in output.SameTimestampCases)
				{
					sameTable.Rows.Add(group.CaseId, group.Timestamp, group.EventCount, group.Activities);
				}
				tables.Add(sameTable);
			}

			output.Tables = tables.ToArray();
		}

		/// <summary>
		/// Shared by the future and default tables so both get the same four columns.
		/// </summary>
		private static DataTable BuildIssueTable(string name, List<TimestampIssue> issues)
		{
			var table = new DataTable(name);
			table.Columns.Add("Case Id", typeof(string));
			table.Columns.Add("Activity", typeof(string));
			table.Columns.Add("Timestamp", typeof(DateTime));
			table.Columns.Add("Issue", typeof(string));
			foreach (var issue in issues)
			{
				table.Rows.Add(issue.CaseId, issue.Activity, issue.Timestamp, issue.IssueType);
			}
			return table;
		}

		public void LoadSettingsFromText(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				return;
			}

			// Settings are read by deserializing a whole calculator and copying its four
			// properties; blank text or a null result leaves the current values unchanged.
			var loaded = ValdetorJson.DeserializeObject<CalculatorTimestampQuality>(text);
			if (loaded != null)
			{
				this.CheckFutureTimestamps = loaded.CheckFutureTimestamps;
				this.CheckDefaultTimestamps = loaded.CheckDefaultTimestamps;
				this.CheckSameTimestamps = loaded.CheckSameTimestamps;
				this.MaxRowsToReturn = loaded.MaxRowsToReturn;
			}
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}

		/// <summary>
		/// All three checks default to on and each list to 1000 rows.
		/// </summary>
		public bool CheckFutureTimestamps { get; set; } = true;
		public bool CheckDefaultTimestamps { get; set; } = true;
		public bool CheckSameTimestamps { get; set; } = true;
		public int MaxRowsToReturn { get; set; } = 1000;
	}
}
