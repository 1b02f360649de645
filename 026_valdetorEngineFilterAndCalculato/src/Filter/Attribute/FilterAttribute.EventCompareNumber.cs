/*
 * Selects the cases of a case view that have at least one event whose numeric attribute in
 * ColumnName satisfies CompareMethod against CompareValue, CompareArray, or LowerValue and
 * UpperValue. When ActivityNameIfEventAttribute is set, only events of that activity are examined;
 * otherwise every event of the case counts. Each branch returns a deferred LINQ query over
 * caseView.Rows, so the per-event comparisons run only when the caller enumerates the result. The
 * IsOneOf configuration errors and an unhandled compare method throw at call time instead.
 */
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
	/// <summary>
	/// The filter condition that is used to filter cases based off of attribute values.
	/// This is designed specifically to execute on the new Super Model
	/// </summary>
	public sealed partial class FilterAttribute : IFilter
	{
		private IEnumerable<SuperCaseRow> EventCompareNumber(SuperCaseView caseView)
		{
			// A null result means no column was configured, which is distinct from an empty result
			// where no case matched.
			if (ColumnName == null)
				return null;

			switch (CompareMethod)
			{
				case CompareMethodEnum.Equal:
					if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
					{
						// With a null CompareValue, Equal selects cases that have at least one
						// considered event where the attribute has no value.
						if (CompareValue == null)
							return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && p.GetValue(ColumnName) == null).Any());
						else
							return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && p.GetValue(ColumnName) != null && p.GetValue(ColumnName) == CompareValue).Any());
					}
					else
					{
						if (CompareValue == null)
							return caseView.Rows.Where(c => c.Events.Where(p => p.GetValue(ColumnName) == null).Any());
						else
							return caseView.Rows.Where(c => c.Events.Where(p => p.GetValue(ColumnName) != null && p.GetValue(ColumnName) == CompareValue).Any());
					}
				// Events with no value for the column are never counted as unequal, so a case
				// whose considered events all lack the value is not selected.
				case CompareMethodEnum.NotEqual:
					if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
					{
						// With a null CompareValue, NotEqual selects cases that have at least one
						// considered event carrying any value for the column.
						if (CompareValue == null)
							return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && p.GetValue(ColumnName) != null).Any());
						else
							return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && p.GetValue(ColumnName) != null && p.GetValue(ColumnName) != CompareValue).Any());
					}
					else
					{
						if (CompareValue == null)
							return caseView.Rows.Where(c => c.Events.Where(p => p.GetValue(ColumnName) != null).Any());
						else
							return caseView.Rows.Where(c => c.Events.Where(p => p.GetValue(ColumnName) != null && p.GetValue(ColumnName) != CompareValue).Any());
					}
				case CompareMethodEnum.IsOneOf:
					{
						if (ColumnName == null)
							throw new ArgumentNullException("ColumnName");

						var col = caseView.CaseTable.Log.EventTable.GetColumn(ColumnName);

						// The column's declared type in the log's event table decides which array
						// type CompareArray must hold. Types other than Int32 and Int64 throw.
						if (col.DataType == valdetor.Engine.Model.TypeEnum.Int32)
						{
							// The as-cast succeeds only for an int?[]. A plain int[] gives null
							// here and throws, because array covariance does not apply to value
							// types.
							var nls = CompareArray as int?[];
							if (nls == null)
								throw new FilterErrorException($"{GetType()} - CompareArray is not an int array");

							// Duplicates are dropped once per call. The lambdas capture the
							// resulting list, so it is not rebuilt for each event.
							var uniqueLowerList = nls.Distinct().ToList();
							if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
							{
								return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && uniqueLowerList.Contains(p.GetValue(ColumnName))).Any());
							}
							else
							{
								return caseView.Rows.Where(c => c.Events.Where(p => uniqueLowerList.Contains(p.GetValue(ColumnName))).Any());
							}
						}
						else if (col.DataType == valdetor.Engine.Model.TypeEnum.Int64)
						{
							var nls = CompareArray as long?[];
							if (nls == null)
								throw new FilterErrorException($"{GetType()} - CompareArray is not a long array");
							var uniqueLowerList = nls.Distinct().ToList();
							if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
							{
								return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && uniqueLowerList.Contains(p.GetValue(ColumnName))).Any());
							}
							else
							{
								return caseView.Rows.Where(c => c.Events.Where(p => uniqueLowerList.Contains(p.GetValue(ColumnName))).Any());
							}
						}
						else
							throw new FilterErrorException($"{GetType()} - IsOneOf only supports Int32 and Int64 for numeric types");
					}
				// The ordered comparisons below skip events with a null value, so only events that
				// carry a value can satisfy them.
				case CompareMethodEnum.GreaterThan:
					if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
					{
						return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && p.GetValue(ColumnName) != null && p.GetValue(ColumnName) > CompareValue).Any());
					}
					else
					{
						return caseView.Rows.Where(c => c.Events.Where(p => p.GetValue(ColumnName) != null && p.GetValue(ColumnName) > CompareValue).Any());
					}
				case CompareMethodEnum.GreaterThanOrEqual:
					if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
						return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && p.GetValue(ColumnName) != null && p.GetValue(ColumnName) >= CompareValue).Any());
					else
						return caseView.Rows.Where(c => c.Events.Where(p => p.GetValue(ColumnName) != null && p.GetValue(ColumnName) >= CompareValue).Any());
				case CompareMethodEnum.LessThan:
					if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
						return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && p.GetValue(ColumnName) != null && p.GetValue(ColumnName) < CompareValue).Any());
					else
						return caseView.Rows.Where(c => c.Events.Where(p => p.GetValue(ColumnName) != null && p.GetValue(ColumnName) < CompareValue).Any());
				case CompareMethodEnum.LessThanOrEqual:
					if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
						return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && p.GetValue(ColumnName) != null && p.GetValue(ColumnName) <= CompareValue).Any());
					else
						return caseView.Rows.Where(c => c.Events.Where(p => p.GetValue(ColumnName) != null && p.GetValue(ColumnName) <= CompareValue).Any());
				// Both bounds are inclusive. With LowerValue 10 and UpperValue 20, an event value
				// of 20 matches and 21 does not.
				case CompareMethodEnum.Between:
					if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
						return caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && p.GetValue(ColumnName) != null && p.GetValue(ColumnName) >= LowerValue && p.GetValue(ColumnName) <= UpperValue).Any());
					else
						return caseView.Rows.Where(c => c.Events.Where(p => p.GetValue(ColumnName) != null && p.GetValue(ColumnName) >= LowerValue && p.GetValue(ColumnName) <= UpperValue).Any());
				// Any compare method not handled above throws instead of returning a query.
				default:
					throw new ArgumentNullException("CompareMethod");
			}
		}
	}
}
