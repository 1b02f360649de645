/*
 * Filters the rows of a case view by a date-time column. The CompareMethod member picks the test:
 * each row's ColumnName value is compared with CompareValue, or with LowerValue and UpperValue for
 * Between. The result is a deferred LINQ query, so these members are read when the caller
 * enumerates it, not when the method returns.
 */
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
    public sealed partial class FilterAttribute
    {
        /// <summary>
        /// Only the switch runs on the call, so an unknown CompareMethod throws at once. Failing
        /// casts of row values or bounds surface only during enumeration.
        /// </summary>
        private IEnumerable<SuperCaseRow> CaseCompareDateTime(SuperCaseView caseView)
        {
            IEnumerable<SuperCaseRow> results;

            switch (CompareMethod)
            {
                case CompareMethodEnum.Equal:
                    // Unlike the other cases, rows with no value are not dropped first. The
                    // comparison alone decides whether they match.
                    results = caseView.Rows.Where(c => ((SuperRow)c).GetValue(ColumnName) == CompareValue);
                    break;

                case CompareMethodEnum.GreaterThan:
                    // Each row is paired with its value so GetValue runs once per row. Rows whose
                    // value is null are dropped before the comparison, and the same pattern is
                    // used in every case below.
                    results = caseView.Rows.Select(c => new { c = c, value = ((SuperRow)c).GetValue(ColumnName) })
                         .Where(a => a.value != null && a.value > CompareValue).Select(a => a.c);
                    break;

                case CompareMethodEnum.GreaterThanOrEqual:
                    results = caseView.Rows.Select(c => new { c = c, value = ((SuperRow)c).GetValue(ColumnName) })
                        .Where(a => a.value != null && a.value >= CompareValue).Select(a => a.c);
                    break;

                case CompareMethodEnum.LessThan:
                    results = caseView.Rows.Select(c => new { c = c, value = ((SuperRow)c).GetValue(ColumnName) })
                        .Where(a => a.value != null && a.value < CompareValue).Select(a => a.c);
                    break;

                case CompareMethodEnum.LessThanOrEqual:
                    results = caseView.Rows.Select(c => new { c = c, value = ((SuperRow)c).GetValue(ColumnName) })
                        .Where(a => a.value != null && a.value <= CompareValue).Select(a => a.c);
                    break;

                // The Day cases compare calendar days only. A row at 23:59 and a CompareValue at
                // 00:01 of the same day pass DayEqual but fail DayGreaterThan, and the null check
                // must come first because casting a null value to DateTime would throw.
                case CompareMethodEnum.DayEqual:
                    results = caseView.Rows.Select(c => new { c = c, value = ((SuperRow)c).GetValue(ColumnName) })
                        .Where(a => a.value != null && ((DateTime)a.value).Date == ((DateTime)CompareValue).Date).Select(a => a.c);
                    break;

                case CompareMethodEnum.DayGreaterThan:
                    results = caseView.Rows.Select(c => new { c = c, value = ((SuperRow)c).GetValue(ColumnName) })
                        .Where(a => a.value != null && ((DateTime)a.value).Date > ((DateTime)CompareValue).Date).Select(a => a.c);
                    break;

                case CompareMethodEnum.DayGreaterThanOrEqual:
                    results = caseView.Rows.Select(c => new { c = c, value = ((SuperRow)c).GetValue(ColumnName) })
                        .Where(a => a.value != null && ((DateTime)a.value).Date >= ((DateTime)CompareValue).Date).Select(a => a.c);
                    break;

                case CompareMethodEnum.DayLessThan:
                    results = caseView.Rows.Select(c => new { c = c, value = ((SuperRow)c).GetValue(ColumnName) })
                        .Where(a => a.value != null && ((DateTime)a.value).Date < ((DateTime)CompareValue).Date).Select(a => a.c);
                    break;

                case CompareMethodEnum.DayLessThanOrEqual:
                    results = caseView.Rows.Select(c => new { c = c, value = ((SuperRow)c).GetValue(ColumnName) })
                        .Where(a => a.value != null && ((DateTime)a.value).Date <= ((DateTime)CompareValue).Date).Select(a => a.c);
                    break;

                // Neither bound is checked for null here. If LowerValue falls on a later day than
                // UpperValue, no row can satisfy both tests and the result is empty.
                case CompareMethodEnum.Between:
                    // The row value and both bounds are cut to their day, so both bound days are
                    // taken in whole, whatever time of day the bounds carry.
                    results = caseView.Rows.Select(c => new { c = c, value = ((SuperRow)c).GetValue(ColumnName) })
                        .Where(a => a.value != null)
                        .Where(a => ((DateTime)a.value).Date >= ((DateTime)LowerValue).Date && ((DateTime)a.value).Date <= ((DateTime)UpperValue).Date).Select(a => a.c);
                    break;

                default:
                    // The message holds the runtime type and the unknown method value.
                    throw new FilterErrorException($"{GetType()} -  CompareMethod: {CompareMethod} is unknown");
            }

            // Enumerating the result more than once runs the query again against the current rows
            // and members.
            return results;
        }
    }
}
