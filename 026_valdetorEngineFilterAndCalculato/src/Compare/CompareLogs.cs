/*
 * Compares two case views in two ways. CompareTwoLogs fills a CompareResults with the cases and
 * the case and event columns each view removes, adds and shares, plus activity frequencies.
 * DeepCompare checks whether two single cases hold matching events, using the private
 * CompareEventValues for per-column equality. The case and column sets come from LINQ Except and
 * Join. Both methods are static and keep no state between calls.
 */
using valdetor.Engine.Model.Super;
using System;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Compare
{
	public class CompareLogs
	{
		public static CompareResults CompareTwoLogs(SuperCaseView originalView, SuperCaseView newView)
		{
			var compareResults = new CompareResults();
			// Except uses the rows' default equality and returns distinct elements, while the Join
			// below pairs rows by CaseIdString; a case id present twice in either view gives one
			// SameCases entry per matching pair.
			compareResults.RemovedCases = originalView.Rows.Except(newView.Rows).ToArray();
			compareResults.NewCases = newView.Rows.Except(originalView.Rows).ToArray();
			var sameCases = originalView.Rows.Join(newView.Rows, row1 => row1.CaseIdString, row2 => row2.CaseIdString,
				(row1, row2) => row1);
			compareResults.SameCases = sameCases.ToArray();
			compareResults.OriginalCaseColumnNames = ((SuperTable)originalView.CaseTable).ColumnList.Select(p => p.ColumnName).
				Where(n => n != null).Cast<string>();
			compareResults.NewCaseColumnNames = ((SuperTable)newView.CaseTable).ColumnList.Select(p => p.ColumnName).
				Where(n => n != null).Cast<string>();
			// Set difference on names: with original [A,B,C] and new [B,C,D], removed is [A],
			// added is [D] and same is [B,C]. These stay deferred queries, re-run on every
			// enumeration.
			compareResults.RemovedCaseColumnNames = compareResults.OriginalCaseColumnNames.Except(
				compareResults.NewCaseColumnNames);
			compareResults.AddedCaseColumnNames = compareResults.NewCaseColumnNames.Except(compareResults.OriginalCaseColumnNames);
			var sameCaseColumnNames = compareResults.OriginalCaseColumnNames.Join(compareResults.NewCaseColumnNames,
				name1 => name1, name2 => name2, (name1, name2) => name1);
			compareResults.SameCaseColumnNames = sameCaseColumnNames.ToArray();

			compareResults.OriginalEventColumnNames = ((SuperTable)((SuperTable)originalView.CaseTable).Log.EventTable).ColumnList.Select(p => p.ColumnName).
				Where(n => n != null).Cast<string>();
			compareResults.NewEventColumnNames = ((SuperTable)((SuperTable)newView.CaseTable).Log.EventTable).ColumnList.Select(p => p.ColumnName).
				Where(n => n != null).Cast<string>();
			compareResults.RemovedEventColumnNames = compareResults.OriginalEventColumnNames.Except(compareResults.NewEventColumnNames);
			compareResults.AddedEventColumnNames = compareResults.NewEventColumnNames.Except(compareResults.OriginalEventColumnNames);
			var sameEventColumnNames = compareResults.OriginalEventColumnNames.Join(compareResults.NewEventColumnNames,
				name1 => name1, name2 => name2, (name1, name2) => name1);
			compareResults.SameEventColumnNames = sameEventColumnNames.ToArray();

			// Runs only after all column sets are built; a null activity column name in either
			// view throws and aborts the whole comparison.
			compareResults.OriginalActivities = originalView.GetFrequencies(originalView.Log.EventTable.ActivityColumnName ?? throw new InvalidOperationException("ActivityColumnName is null in original view"));
			compareResults.NewActivities = newView.GetFrequencies(newView.Log.EventTable.ActivityColumnName ?? throw new InvalidOperationException("ActivityColumnName is null in new view"));
			return compareResults;
		}

		public static CaseDeepCompareResult DeepCompare(SuperCaseRow caseRow1, SuperCaseRow caseRow2)
		{
			var result = new CaseDeepCompareResult();
			var sameNumberOfEvents = caseRow1.EventCount == caseRow2.EventCount;
			result.DifferentNumberOfEvents = !sameNumberOfEvents;
			// When the counts differ, event values are not compared, so DifferentEventValues stays
			// false.
			if (sameNumberOfEvents)
			{
				// Each event of caseRow2 can match only one event of caseRow1.
				var remaining = caseRow2.Events.Cast<SuperEventRow>().ToList();
				foreach (var row in caseRow1.Events)
				{
					// Matching ignores order: events x,y against y,x succeed because each match is
					// removed, so a duplicate in caseRow1 needs its own duplicate in caseRow2.
					var index = remaining.FindIndex(r => CompareEventValues(row, r));
					if (index < 0)
					{
						result.DifferentEventValues = true;
						return result;
					}
					remaining.RemoveAt(index);
				}
			}

			return result;
		}

		/// <summary>
		/// Compares the column values for the 2 event rows passed in.
		/// </summary>
		/// <param name="e1">SuperEventRow #1 to compare</param>
		/// <param name="e2">SuperEventRow #2 to compare</param>
		/// <returns>True if equal, false if one or more values dont match</returns>
		private static bool CompareEventValues(SuperEventRow e1, SuperEventRow e2)
		{
			foreach (var column in e1.Table.ColumnList)
			{
				// Skipped so events differing only in this column still count as equal; columns
				// found only in e2's table are never checked.
				if (column.ColumnName != "InternalCaseId")
				{
					if (e1.GetValue(column.ColumnName) != e2.GetValue(column.ColumnName))
						return false;
				}
			}

			return true;
		}
	}
}
