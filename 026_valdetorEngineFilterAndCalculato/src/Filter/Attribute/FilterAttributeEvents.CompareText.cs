/*
 * Filters the events of a case view by comparing a text attribute named by ColumnName against
 * CompareValue or CompareArray, lowercasing both sides so that matches ignore case.
 * CaseCompareText reads the attribute from each event's owning case, so every event of a matching
 * case passes together. EventCompareText reads it from the event row itself. Both choose the
 * comparison from CompareMethod and check the compare value before building the query. They then
 * return a deferred LINQ sequence over caseView.GetAllEvents().
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Collections;
using System.Runtime.CompilerServices;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Model;
using valdetor.Types;
// ReSharper disable RedundantAnonymousTypePropertyName

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
	public partial class FilterAttributeEvents : IFilter
	{
        private IEnumerable<SuperEventRow> CaseCompareText(SuperCaseView caseView)
        {
            switch (CompareMethod)
            {
                case CompareMethodEnum.Equal:
					// A null CompareValue stands for an unset attribute: an event passes when its
					// case's value is null or an empty string.
					if (CompareValue == null)
						return caseView.GetAllEvents().Where(e => string.IsNullOrEmpty((string)e.Case.GetValue(ColumnName)));
					{
						var lowerCompare = (CompareValue as string)?.ToLower();
						if (lowerCompare == null)
							throw new FilterErrorException($"{GetType()} - CompareValue is not a string");
						// Case values that are not strings never match. For example, CompareValue
						// "Open" matches case values "open" and "OPEN".
						return caseView.GetAllEvents().Where(e => e.Case.GetValue(ColumnName) is string && (e.Case.GetValue(ColumnName) as string).ToLower() == lowerCompare);
					}

				case CompareMethodEnum.IsOneOf:
                    var arrayToCompareTo = CompareArray as string[];
                    if (arrayToCompareTo == null)
                        throw new FilterErrorException($"{GetType()} - CompareArray is not a string array");
                    // Null entries become "", so the array ["A", null] turns into ["a", ""]. That
                    // list matches empty-string case values but not null ones, because a null
                    // value lowercases to null and the list holds no null.
                    var uniqueLowerList = arrayToCompareTo.Select(p => p == null ? "" : p.ToLower()).Distinct().ToList();
                    return caseView.GetAllEvents().Where(e => uniqueLowerList.Contains(((string)e.Case.GetValue(ColumnName))?.ToLower()));

                case CompareMethodEnum.BeginsWith:
                    if (CompareValue == null)
                        throw new FilterErrorException($"{GetType()} - CompareValue is null");
                    var lowerCBeginWith = (CompareValue as string)?.ToLower();
                    if (lowerCBeginWith == null)
                        throw new FilterErrorException($"{GetType()} - CompareValue is not a string");
                    // BeginsWith, EndsWith and Contains share one pattern: a null or non-string
                    // compare value is rejected when the method is called. Each lowercased case
                    // string is then tested, so "Ab" begins case value "ABC".
                    return caseView.GetAllEvents().Where(e => e.Case.GetValue(ColumnName) is string && (e.Case.GetValue(ColumnName) as string).ToLower().StartsWith(lowerCBeginWith));

                case CompareMethodEnum.EndsWith:
                    if (CompareValue == null)
                        throw new FilterErrorException($"{GetType()} - CompareValue is null");
                    var lowerEndWith = (CompareValue as string)?.ToLower();
                    if (lowerEndWith == null)
                        throw new FilterErrorException($"{GetType()} - CompareValue is not a string");
                    return caseView.GetAllEvents().Where(e => e.Case.GetValue(ColumnName) is string && (e.Case.GetValue(ColumnName) as string).ToLower().EndsWith(lowerEndWith));

                case CompareMethodEnum.Contains:
                    if (CompareValue == null)
                        throw new FilterErrorException($"{GetType()} - CompareValue is null");
                    var lowerContains = (CompareValue as string)?.ToLower();
                    if (lowerContains == null)
                        throw new FilterErrorException($"{GetType()} - CompareValue is not a string");
                    return caseView.GetAllEvents().Where(e => e.Case.GetValue(ColumnName) is string && (e.Case.GetValue(ColumnName) as string).ToLower().Contains(lowerContains));
                // Any other CompareMethod is rejected at call time, before a query exists.
                default:
                    throw new FilterErrorException($"{GetType()} -  CompareMethod: {CompareMethod} is unknown");
            }
        }

        /// <summary>
        /// Unlike the case-level variant, this one reads ColumnName from each event's own values
        /// and requires ColumnName before any comparison is chosen.
        /// </summary>
        private IEnumerable<SuperEventRow> EventCompareText(SuperCaseView caseView)
        {
            if (ColumnName == null)
                throw new ArgumentNullException("ColumnName");
            switch (CompareMethod)
            {
                case CompareMethodEnum.Equal:
                    // Here a null CompareValue matches only events whose value is null. Empty
                    // strings do not pass, unlike the case-level Equal.
                    if (CompareValue == null)
                        return caseView.GetAllEvents().Where(e => e.GetValue(ColumnName) == null);
					{
						var lowerCompare = (CompareValue as string)?.ToLower();

						// The anonymous pair keeps each event next to its value, so the value is
						// read once per event. Values that are not strings become null and are
						// excluded by the Where.
						var result = caseView.GetAllEvents().Select(e => new
						{
							e = e,
							value = e.GetValue(ColumnName) as string
						}).Where(a => a.value != null && a.value.ToLower() == lowerCompare).Select(a => a.e);
						result.ToArray();
						return result;
					}

				case CompareMethodEnum.IsOneOf:
                    var arrayToCompareTo = CompareArray as string[];
                    // Null entries stay null here, so an array such as ["a", null] also lets
                    // through events with no string value. Their lowercased value is null, and
                    // Contains finds the null entry.
                    var uniqueLowerList = arrayToCompareTo?.Select(p => p?.ToLower()).Distinct().ToList();

                    return caseView.GetAllEvents().Select(e => new
                    {
                        e = e,
                        value = e.GetValue(ColumnName) as string
                    }).Select(a => new
                    {
                        e = a.e,
                        value = a.value?.ToLower()
                    }).Where(a => uniqueLowerList.Contains(a.value)).Select(a => a.e);

                // A null CompareValue is rejected when the method is called. Only events with a
                // string value are then tested, by a lowercase prefix comparison.
                case CompareMethodEnum.BeginsWith:
                    if (CompareValue == null)
                        throw new ArgumentNullException("CompareValue");
                    var lowerCBeginWith = (CompareValue as string)?.ToLower();
                    return caseView.GetAllEvents().Select(e => new
                    {
                        e = e,
                        value = e.GetValue(ColumnName) as string
                    }).Where(a => a.value != null && a.value.ToLower().StartsWith(lowerCBeginWith)).Select(a => a.e);

                // Same pattern as BeginsWith, with a lowercase suffix test. For example, "XY" ends
                // event value "abxy".
                case CompareMethodEnum.EndsWith:
                    if (CompareValue == null)
                        throw new ArgumentNullException("CompareValue");
                    var lowerEndWith = ((CompareValue as string)?.ToLower());
                    return caseView.GetAllEvents().Select(e => new
                    {
                        e = e,
                        value = e.GetValue(ColumnName) as string
                    }).Where(a => a.value != null && a.value.ToLower().EndsWith(lowerEndWith)).Select(a => a.e);

                // Same pattern again, with a lowercase substring test anywhere in the event's
                // value.
                case CompareMethodEnum.Contains:
                    if (CompareValue == null)
                        throw new ArgumentNullException("CompareValue");
                    var lowerContains = (CompareValue as string)?.ToLower();
                    return caseView.GetAllEvents().Select(e => new
                    {
                        e = e,
                        value = e.GetValue(ColumnName) as string
                    }).Where(a => a.value != null && a.value.ToLower().Contains(lowerContains)).Select(a => a.e);
                default:
                    throw new ArgumentNullException("CompareMethod");


            }
        }
    }
}
