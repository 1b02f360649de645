/*
 * Builds a frequency table for one attribute column, counting for each distinct non-null value the
 * cases and events that carry it, plus one null row for the remainder. Calculate first runs
 * IsCaseViewValid. It then takes the case-attribute path if the case table has the column, and the
 * event-attribute path otherwise. Both paths feed CreateTable, which adds percentages and sorts
 * the rows. The column name is the only setting, saved and loaded as JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	public class CalculatorFrequencyByAttribute : CalculatorBase, ICalculator<CalculatorOutputBase>
	{
		/// <summary>
		/// The only persisted setting; it must be set before IsCaseViewValid or Calculate, because
		/// validation throws ArgumentNullException when it is null.
		/// </summary>
		[JsonProperty]
		public string ColumnName { get; set; }

		public event CalculateProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// Returns an error result when neither table has the column, and throws ArgumentException
		/// for any column type other than Boolean, String, Int64 or DateTime.
		/// </summary>
		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
			var result = new CalculatorResult(BlockResultTypeEnum.Success);

			if (ColumnName == null)
				throw new ArgumentNullException("ColumnName");
			var log = caseView.CaseTable.Log;

			var caseColumnExist = log.CaseTable.HasColumn(ColumnName);
			var eventColumnExist = log.EventTable.HasColumn(ColumnName);
			if (!caseColumnExist && !eventColumnExist)
			{
				result.AddErrorMessage("Column name: " + ColumnName + " doesn't exist");
				return result;
			}

			SuperColumn column;
			// The case table wins when both tables have the column; Calculate picks the same way,
			// so the column checked here is the one counted.
			if (caseColumnExist)
				column = log.CaseTable.GetColumn(ColumnName);
			else
				column = log.EventTable.GetColumn(ColumnName);

			switch (column.DataType)
			{
				case TypeEnum.Boolean:
				case TypeEnum.String:
				case TypeEnum.Int64:
				case TypeEnum.DateTime:
					return result;
			}

			throw new ArgumentException($"CalculatorHistogram - Not a valid column type: {column.ColumnName}, Source: {column.Source}");
		}

		public CalculatorFrequencyByAttribute(string columnName)
		{
			ColumnName = columnName;
		}

		public CalculatorFrequencyByAttribute()
		{
		}

		public string ToEnglish(SuperCaseView caseView)
		{
			return null;
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
		}

		public CalculatorOutputBase Calculate(SuperCaseView caseView)
		{
			var result = this.IsCaseViewValid(caseView);
			if (!result.IsOk)
				return new CalculatorOutputBase
				{
					OperatorName = GetType().Name,
					Result = result
				};
			var log = caseView.CaseTable.Log;

			var hasCaseColumn = (ColumnName != null) && log.CaseTable.HasColumn(ColumnName);
			var hasEventColumn = (ColumnName != null) && log.EventTable.HasColumn(ColumnName);

			if (ColumnName == null)
			{
				var badResult = new CalculatorResult(BlockResultTypeEnum.Error);
				badResult.AddErrorMessage("Column name cannot be null");
				return new CalculatorOutputBase
				{
					OperatorName = GetType().Name,
					Result = badResult
				};
			}

			SuperColumn column;
			if (hasCaseColumn)
				column = log.CaseTable.GetColumn(ColumnName);
			else
				column = log.EventTable.GetColumn(ColumnName);

			DataTable dt;

			if (hasCaseColumn)
			{
				// Counts cases per case-attribute value; cases whose value is null are left out
				// here and end up in the null entry below.
				var caseCounts = from c in caseView.Rows where (c.GetValue(ColumnName) != null) group c by c.GetValue(ColumnName) into grp select new CaseAndEventFrequency
				{
					Value = grp.Key,
					CaseCount = grp.Count()
				};

				// Counts events per value of their owning case's attribute; events with no case,
				// or whose case value is null, fall to the null entry.
				var eventCounts = from c in caseView.GetAllEvents()
								  let caseRow = c.Case
								  where caseRow != null && caseRow.GetValue(ColumnName ?? string.Empty) != null
								  group c by caseRow.GetValue(ColumnName ?? string.Empty) into grp
								  select new CaseAndEventFrequency
								  {
									  Value = grp.Key,
									  EventCount = grp.Count()
								  };

				// Left join on value, so every value with cases is kept; a value with no events
				// gets EventCount 0.
				var query = (from row in caseCounts
							 join eventRow in eventCounts on row.Value equals eventRow.Value into gj
							 from subRow in gj.DefaultIfEmpty()
							 select new CaseAndEventFrequency
							 {
								 Value = row.Value,
								 CaseCount = row.CaseCount,
								 EventCount = subRow != null ? subRow.EventCount : 0
							 }).ToList();

				// add in the entries with no case attributes
				var missingCaseCount = caseView.Rows.Count - query.Sum(p => p.CaseCount);
				// The null entry is the remainder: with 10 cases of which 7 have a value,
				// CaseCount is 10 - 7 = 3. Events are derived the same way, and the entry is added
				// only if either count is positive.
				var missingEventCount = caseView.GetEventCount() - query.Sum(p => p.EventCount);
				var nullEntry = new CaseAndEventFrequency
				{
					Value = null,
					CaseCount = missingCaseCount,
					EventCount = missingEventCount
				};
				if (nullEntry.CaseCount > 0 || nullEntry.EventCount > 0)
					query.Add(nullEntry);

				// Passing false sorts rows by event count, descending, in both branches.
				dt = CreateTable(column, query, false, caseView);
			}
			else
			{
				// Each case counts once per distinct value among its events, so a case with events
				// A, A, B adds 1 to A and 1 to B; case counts can sum past the total case count.
				var caseCounts = from c in caseView.Rows
								 from p in c.Events.Select(a => a.GetValue(ColumnName)).Distinct() where p != null
								 select p into v group v by v into grp select new CaseAndEventFrequency
								 {
									 Value = grp.Key,
									 CaseCount = grp.Count()
								 };

				// Counts every event per value, so the A, A, B case above adds 2 to A and 1 to B.
				var eventCounts = from c in caseView.Rows
								  from p in c.Events.Select(a => a.GetValue(ColumnName)) where p != null
								  select p into v group v by v into grp select new CaseAndEventFrequency
								  {
									  Value = grp.Key,
									  EventCount = grp.Count()
								  };

				var query = (from row in caseCounts
							 join eventRow in eventCounts on row.Value equals eventRow.Value into gj
							 from subRow in gj.DefaultIfEmpty()
							 select new CaseAndEventFrequency
							 {
								 Value = row.Value,
								 CaseCount = row.CaseCount,
								 EventCount = subRow != null ? subRow.EventCount : 0
							 }).ToList();

				// add in the entries with no event attributes
				var casesWithMissingEvents = caseView.Rows.Where(c => c.Events.Any(p => p.GetValue(ColumnName) == null));
				// A case enters the null entry if any of its events has a null value, even when
				// its other events carry values, so it can also appear in a value row.
				var nullEntry = new CaseAndEventFrequency
				{
					Value = null,
					CaseCount = casesWithMissingEvents.Count(),
					EventCount = caseView.GetAllEvents().Where(p => p.GetValue(ColumnName) == null).Count(),
				};
				if (nullEntry.CaseCount > 0 || nullEntry.EventCount > 0)
					query.Add(nullEntry);

				dt = CreateTable(column, query, false, caseView);
			}

			try
			{
				// Progress is reported once, at 100; an exception thrown by a subscriber is logged
				// and the result is still returned.
				ProgressEvent?.Invoke(100);
			}
			catch (Exception error)
			{
				Log.Error(error, error.Message ?? "");
			}

			return new CalculatorOutputBase(GetType().Name ?? "", null, dt);
		}

		private DataTable CreateTable(SuperColumn column, List<CaseAndEventFrequency> frequencyList, bool caseTable, SuperCaseView caseView)
		{
			var dt = new DataTable();
			AddColumn(dt, ColumnName ?? string.Empty, typeof(string), column.DisplayName ?? string.Empty);
			AddColumn(dt, "CaseCount", typeof(long), "Case Count");
			AddColumn(dt, "CasePercent", typeof(double), "Case Percent");
			AddColumn(dt, "EventCount", typeof(long), "Activity Count");
			AddColumn(dt, "EventPercent", typeof(double), "Activity Percent");

			IOrderedEnumerable<CaseAndEventFrequency> sortedList;
			if (caseTable)
				sortedList = from p in frequencyList orderby p.CaseCount descending select p;
			else
				sortedList = from p in frequencyList orderby p.EventCount descending select p;

			var totalCases = caseView.Rows.Count;
			var totalEvents = caseView.GetEventCount();

			foreach (var item in sortedList)
			{
				var row = dt.NewRow();
				row[ColumnName ?? string.Empty] = item.Value;
				row["CaseCount"] = item.CaseCount;
				// Percents are fractions of the whole view, not scaled by 100: 3 of 12 cases gives
				// 0.25. An empty view gives 0 instead of dividing by zero.
				row["CasePercent"] = totalCases > 0 ? (double)item.CaseCount / (double)totalCases : 0;
				row["EventCount"] = item.EventCount;
				row["EventPercent"] = totalEvents > 0 ? (double)item.EventCount / (double)totalEvents : 0;

				dt.Rows.Add(row);
			}

			return dt;
		}

		private static void AddColumn(DataTable dataTable, string columnName, Type type, string displayName)
		{
			dataTable.Columns.Add(columnName, type).Caption = displayName;
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}

		public void LoadSettingsFromText(string text)
		{
			// Only ColumnName is copied over; text that deserializes to null leaves the current
			// setting unchanged.
			var config = JsonConvert.DeserializeObject<CalculatorFrequencyByAttribute>(text);
			if (config != null)
			{
				ColumnName = config.ColumnName;
			}
		}

		/// <summary>
		/// Lists the visible case-table columns of the four counted types, leaving out the case id
		/// column; event-table columns are not offered.
		/// </summary>
		public static string[] GetValidCaseColumns(SuperCaseView caseView)
		{
			return caseView.CaseTable.ColumnList.Where(column => ((column.DataType == TypeEnum.String ||
												  column.DataType == TypeEnum.Boolean ||
												  column.DataType == TypeEnum.Int64 ||
												  column.DataType == TypeEnum.DateTime) &&
												 column.Hidden == false)
												 && column.ColumnName != caseView.CaseTable.Log.CaseTable.CaseIdColumnName).Select(column => column.ColumnName).ToArray();
		}
	}
}
