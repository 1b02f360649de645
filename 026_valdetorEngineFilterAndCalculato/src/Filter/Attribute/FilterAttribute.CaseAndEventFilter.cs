/*
 * Validates and routes attribute filtering over a case view, using the shared ColumnName and
 * CompareArray fields. IsValidIsOnOf resolves the column and checks that CompareArray's runtime
 * array type matches the column's data type, throwing on any mismatch. EventFilter and CaseFilter
 * each resolve the column from one table, reject types that IsValidType refuses, and then hand off
 * by data type to a text, number or date-time comparison helper that yields case rows.
 */
using System;
using System.Collections.Generic;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
	/// <summary>
	/// This filter is executed on a attribute value
	/// As a single value
	/// Or as a list, if specified in the FunctionCall
	/// </summary>
	public sealed partial class FilterAttribute : IFilter
	{
		/// <summary>
		/// We check to se if we have contains/not_contains with a array
		/// We check to se if it is not text or int or long, in that case we throw a exception
		/// </summary>
		private void IsValidIsOnOf(SuperCaseView caseView, SuperLog log)
		{
			if (CompareArray == null)
			{
				throw new ArgumentException($"CompareArray is null");
			}
			if (ColumnName == null)
			{
				throw new ArgumentNullException("ColumnName");
			}
			// The case table is checked first, so a name present in both tables is typed by its
			// case column; only otherwise is the log's event table, cast to SuperTable, searched.
			var column = caseView.CaseTable.HasColumn(ColumnName) ? caseView.CaseTable.GetColumn(ColumnName) :  ((SuperTable) log.EventTable).GetColumn(ColumnName);
			// The array's runtime type must equal the expected type exactly; for example, a String
			// column with a long?[] CompareArray throws, as does an Int32 column with a long?[]
			// one.
			switch (column.DataType)
			{
				case Model.TypeEnum.String:
					if (CompareArray.GetType() != typeof(string[]))
					{
						throw new ArgumentException($"CompareArray.GetType() is wrong: {CompareArray.GetType()}, should have been: string[]");
					}
					break;
				case Model.TypeEnum.Int64:
					if (CompareArray.GetType() != typeof(long?[]))
					{
						throw new ArgumentException($"CompareArray.GetType() is wrong: {CompareArray.GetType()}, should have been: Int64?[]");
					}
					break;
				case Model.TypeEnum.Int32:
					if (CompareArray.GetType() != typeof(int?[]))
					{
						throw new ArgumentException($"CompareArray.GetType() is wrong: {CompareArray.GetType()}, should have been: Int32?[]");
					}
					break;
				// These types cannot be used for multi-select, so they are rejected here whatever
				// the array holds.
				case Model.TypeEnum.DateTime:
				case Model.TypeEnum.Boolean:
				case Model.TypeEnum.Double:
				case Model.TypeEnum.TimeSpan:
				case Model.TypeEnum.Unknown:
					throw new ArgumentNullException($"Multi select is only allowed with string and int datatypes");
			}
			if (CompareArray == null)
			{
				throw new ArgumentException("No selected compare values");
			}
		}
		
		private IEnumerable<SuperCaseRow> EventFilter(SuperCaseView caseView)
		{
			if (ColumnName == null)
			{
				throw new ArgumentNullException("ColumnName");
			}
			IEnumerable<SuperCaseRow> rv = null;
			// Event columns are always looked up in the event table of the log reached through the
			// case table, with no fallback to the case table.
			var column = ((SuperTable) caseView.CaseTable.Log.EventTable).GetColumn(ColumnName);
			
			if (IsValidType(column.DataType) == false)
			{
				throw new ArgumentException($"The column {ColumnName} isn't a valid value type: {column.DataType}");
			}
			
			// Only String and DateTime have their own comparers; Int64, Double, TimeSpan, Int32
			// and Boolean all share the number comparison.
			switch (column.DataType)
			{
				case Model.TypeEnum.String:
					rv = EventCompareText(caseView);
					break;
				case Model.TypeEnum.Int64:
				case Model.TypeEnum.Double:
				case Model.TypeEnum.TimeSpan:
					rv = EventCompareNumber(caseView);
					break;
				case Model.TypeEnum.DateTime:
					rv = EventCompareDateTime(caseView);
					break;
				case Model.TypeEnum.Int32:
					rv = EventCompareNumber(caseView);
					break;
				case Model.TypeEnum.Boolean:
					rv = EventCompareNumber(caseView);
					break;
				default:
					break;
			}

			return rv;
		}
		
		private IEnumerable<SuperCaseRow> CaseFilter(SuperCaseView caseView)
		{
			if (ColumnName == null)
			{
				throw new ArgumentNullException("ColumnName");
			}
			IEnumerable<SuperCaseRow> rv = null;
			// Case columns are looked up only in the case table itself.
			var column = caseView.CaseTable.GetColumn(ColumnName);
			
			if (IsValidType(column.DataType) == false)
			{
				throw new ArgumentException($"The column {ColumnName} isn't a valid value type: {column.DataType}");
			}
			
			// Uses the same type-to-comparer mapping as EventFilter, but calls the case-level
			// helpers.
			switch (column.DataType)
			{
				case Model.TypeEnum.String:
					rv = CaseCompareText(caseView);
					break;
				case Model.TypeEnum.Int64:
				case Model.TypeEnum.Double:
				case Model.TypeEnum.TimeSpan:
					rv = CaseCompareNumber(caseView);
					break;
				case Model.TypeEnum.DateTime:
					rv = CaseCompareDateTime(caseView);
					break;
				case Model.TypeEnum.Int32:
					rv = CaseCompareNumber(caseView);
					break;
				case Model.TypeEnum.Boolean:
					rv = CaseCompareNumber(caseView);
					break;
				default:
					break;
			}

			return rv;
		}
	}
}
