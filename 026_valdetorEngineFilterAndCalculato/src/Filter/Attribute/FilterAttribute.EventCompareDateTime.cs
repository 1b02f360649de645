/*
 * Filters a case view's rows on a date-time event attribute, keeping each case that has at least
 * one event matching the comparison chosen by CompareMethod. Each branch builds a deferred LINQ
 * query over caseView.Rows that tests every row's Events against ColumnName, CompareValue,
 * LowerValue or UpperValue. When ActivityNameIfEventAttribute is set, only events of that activity
 * are tested. The property values are read when the result is enumerated, not when this method
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute;

public sealed partial class FilterAttribute : IFilter
{
	/// <summary>
	/// Returns the matching case rows, or null when no column is set, so callers must handle null
	/// as well as an empty sequence.
	/// </summary>
	private IEnumerable<SuperCaseRow> EventCompareDateTime(SuperCaseView caseView)
	{
		// Without a column there is nothing to read from each event, so no query is built.
		if (ColumnName == null)
		{
			return null;
		}
		IEnumerable<SuperCaseRow> val;
		switch (CompareMethod)
		{
		case CompareMethodEnum.Equal:
			// A null or empty activity name means events of every activity are tested. A non-empty
			// name limits the test to events with exactly that Activity.
			if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
			{
				if (CompareValue == null)
				{
					// A null CompareValue turns Equal into a test for a missing value. A case is
					// kept when one of the chosen events has no value in the column. The cast to
					// object makes this a plain reference test on the stored value.
					val = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && (object)((SuperRow)p).GetValue(ColumnName) == null).Any());
				}
				else
				{
					// This uses == on the values returned by GetValue, so the match depends on the
					// operator their types resolve to.
					val = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && ((SuperRow)p).GetValue(ColumnName) == CompareValue).Any());
				}
			}
			else if (CompareValue == null)
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => (object)((SuperRow)p).GetValue(ColumnName) == null).Any());
			}
			else
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => ((SuperRow)p).GetValue(ColumnName) == CompareValue).Any());
			}
			break;
		// Every ordered comparison first skips events with a null value. Such an event never
		// matches, and the ordering operator is never applied to null.
		case CompareMethodEnum.GreaterThan:
			if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && (object)((SuperRow)p).GetValue(ColumnName) != null && ((SuperRow)p).GetValue(ColumnName) > CompareValue).Any());
			}
			else
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => (object)((SuperRow)p).GetValue(ColumnName) != null && ((SuperRow)p).GetValue(ColumnName) > CompareValue).Any());
			}
			break;
		case CompareMethodEnum.GreaterThanOrEqual:
			if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && (object)((SuperRow)p).GetValue(ColumnName) != null && ((SuperRow)p).GetValue(ColumnName) >= CompareValue).Any());
			}
			else
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => (object)((SuperRow)p).GetValue(ColumnName) != null && ((SuperRow)p).GetValue(ColumnName) >= CompareValue).Any());
			}
			break;
		case CompareMethodEnum.LessThan:
			if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && (object)((SuperRow)p).GetValue(ColumnName) != null && ((SuperRow)p).GetValue(ColumnName) < CompareValue).Any());
			}
			else
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => (object)((SuperRow)p).GetValue(ColumnName) != null && ((SuperRow)p).GetValue(ColumnName) < CompareValue).Any());
			}
			break;
		case CompareMethodEnum.LessThanOrEqual:
			if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && (object)((SuperRow)p).GetValue(ColumnName) != null && ((SuperRow)p).GetValue(ColumnName) <= CompareValue).Any());
			}
			else
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => (object)((SuperRow)p).GetValue(ColumnName) != null && ((SuperRow)p).GetValue(ColumnName) <= CompareValue).Any());
			}
			break;
		// The Day cases compare only the date parts of both sides. For example, an event at 23:59
		// and a CompareValue at 00:01 on the same day are DayEqual. Both are unboxed to DateTime,
		// so CompareValue must hold a DateTime here.
		case CompareMethodEnum.DayEqual:
			if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && (object)((SuperRow)p).GetValue(ColumnName) != null && ((DateTime)((SuperRow)p).GetValue(ColumnName)).Date == ((DateTime)CompareValue).Date).Any());
			}
			else
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => (object)((SuperRow)p).GetValue(ColumnName) != null && ((DateTime)((SuperRow)p).GetValue(ColumnName)).Date == ((DateTime)CompareValue).Date).Any());
			}
			break;
		case CompareMethodEnum.DayGreaterThan:
			if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
			{
				// DayGreaterThan keeps a case only if an event falls on a later calendar day. A
				// later time on the same day does not count.
				val = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && (object)((SuperRow)p).GetValue(ColumnName) != null && ((DateTime)((SuperRow)p).GetValue(ColumnName)).Date > ((DateTime)CompareValue).Date).Any());
			}
			else
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => (object)((SuperRow)p).GetValue(ColumnName) != null && ((DateTime)((SuperRow)p).GetValue(ColumnName)).Date > ((DateTime)CompareValue).Date).Any());
			}
			break;
		case CompareMethodEnum.DayGreaterThanOrEqual:
			if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && (object)((SuperRow)p).GetValue(ColumnName) != null && ((DateTime)((SuperRow)p).GetValue(ColumnName)).Date >= ((DateTime)CompareValue).Date).Any());
			}
			else
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => (object)((SuperRow)p).GetValue(ColumnName) != null && ((DateTime)((SuperRow)p).GetValue(ColumnName)).Date >= ((DateTime)CompareValue).Date).Any());
			}
			break;
		case CompareMethodEnum.DayLessThan:
			if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && (object)((SuperRow)p).GetValue(ColumnName) != null && ((DateTime)((SuperRow)p).GetValue(ColumnName)).Date < ((DateTime)CompareValue).Date).Any());
			}
			else
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => (object)((SuperRow)p).GetValue(ColumnName) != null && ((DateTime)((SuperRow)p).GetValue(ColumnName)).Date < ((DateTime)CompareValue).Date).Any());
			}
			break;
		case CompareMethodEnum.DayLessThanOrEqual:
			if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && (object)((SuperRow)p).GetValue(ColumnName) != null && ((DateTime)((SuperRow)p).GetValue(ColumnName)).Date <= ((DateTime)CompareValue).Date).Any());
			}
			else
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => (object)((SuperRow)p).GetValue(ColumnName) != null && ((DateTime)((SuperRow)p).GetValue(ColumnName)).Date <= ((DateTime)CompareValue).Date).Any());
			}
			break;
		// Between is inclusive at both ends. The lower bound compares the full stored value with
		// LowerValue. The upper bound compares the event's date, taken at midnight, with
		// UpperValue as given. If UpperValue is midnight of some day, an event at 18:00 that day
		// still passes, because its date equals UpperValue.
		case CompareMethodEnum.Between:
			if (!string.IsNullOrEmpty(ActivityNameIfEventAttribute))
			{
				// Any stops at the first matching event of a case, so the remaining events of that
				// case are not tested.
				val = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityNameIfEventAttribute && (object)((SuperRow)p).GetValue(ColumnName) != null && ((SuperRow)p).GetValue(ColumnName) >= LowerValue && ((DateTime)((SuperRow)p).GetValue(ColumnName)).Date <= (DateTime)UpperValue).Any());
			}
			else
			{
				val = caseView.Rows.Where(c => c.Events.Where(p => (object)((SuperRow)p).GetValue(ColumnName) != null && ((SuperRow)p).GetValue(ColumnName) >= LowerValue && ((DateTime)((SuperRow)p).GetValue(ColumnName)).Date <= (DateTime)UpperValue).Any());
			}
			break;
		default:
			// Any CompareMethod without a branch above ends the filter with an exception rather
			// than returning rows.
			throw new ArgumentNullException("CompareMethod");
		}
		// The query is still deferred here. Enumerating it more than once runs all the comparisons
		// again.
		return val;
	}
}
