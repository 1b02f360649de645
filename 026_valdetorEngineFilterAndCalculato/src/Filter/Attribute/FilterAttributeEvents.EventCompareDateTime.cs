/*
 * Selects the events of a case whose date-time value in column ColumnName satisfies CompareMethod
 * against CompareValue. Plain comparisons use the full value, while the Day variants compare only
 * the calendar date part of both sides.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
    public partial class FilterAttributeEvents : IFilter
    {
        /// <summary>
        /// Returns a lazy LINQ sequence over caseView.GetAllEvents(). ColumnName and CompareValue
        /// are read through this each time the result is enumerated, so changing them afterwards
        /// changes the result.
        /// </summary>
        private IEnumerable<SuperEventRow> EventCompareDateTime(SuperCaseView caseView)
        {
            switch (CompareMethod)
            {
                case CompareMethodEnum.Equal:
                    // A null CompareValue matches events with no value in the column; otherwise
                    // equality is exact, time of day included.
                    if (CompareValue == null)
                        return caseView.GetAllEvents().Where(
                            e => (object)e.GetValue(ColumnName) == null);

                    return caseView.GetAllEvents().Where(
                            e => object.Equals(e.GetValue(ColumnName), CompareValue));
                case CompareMethodEnum.GreaterThan:
                    // The ordering cases drop events whose column value is null, whatever the
                    // compare value.
                    return caseView.GetAllEvents().Where(
                            e => (object)e.GetValue(ColumnName) != null && e.GetValue(ColumnName) > CompareValue);
                case CompareMethodEnum.GreaterThanOrEqual:
                    return caseView.GetAllEvents().Where(
                            e => (object)e.GetValue(ColumnName) != null && e.GetValue(ColumnName) >= CompareValue);
                case CompareMethodEnum.LessThan:
                    return caseView.GetAllEvents().Where(
                            e => (object)e.GetValue(ColumnName) != null && e.GetValue(ColumnName) < CompareValue);
                case CompareMethodEnum.LessThanOrEqual:
                    return caseView.GetAllEvents().Where(
                            e => (object)e.GetValue(ColumnName) != null && e.GetValue(ColumnName) <= CompareValue);
                // Day cases cut both sides to midnight, so events at 23:59 and 00:10 on the same
                // day match DayEqual though they differ under Equal. CompareValue must hold a
                // DateTime for the cast.
                case CompareMethodEnum.DayEqual:
                    return caseView.GetAllEvents().Where(
                        e => (object)e.GetValue(ColumnName) != null && ((DateTime)e.GetValue(ColumnName)).Date == ((DateTime)CompareValue).Date);
                case CompareMethodEnum.DayGreaterThan:
                    return caseView.GetAllEvents().Where(
                        e => (object)e.GetValue(ColumnName) != null && ((DateTime)e.GetValue(ColumnName)).Date > ((DateTime)CompareValue).Date);
                case CompareMethodEnum.DayGreaterThanOrEqual:
                    return caseView.GetAllEvents().Where(
                        e => (object)e.GetValue(ColumnName) != null && ((DateTime)e.GetValue(ColumnName)).Date >= ((DateTime)CompareValue).Date);
                case CompareMethodEnum.DayLessThan:
                    return caseView.GetAllEvents().Where(
                        e => (object)e.GetValue(ColumnName) != null && ((DateTime)e.GetValue(ColumnName)).Date < ((DateTime)CompareValue).Date);
                case CompareMethodEnum.DayLessThanOrEqual:
                    return caseView.GetAllEvents().Where(
                        e => (object)e.GetValue(ColumnName) != null && ((DateTime)e.GetValue(ColumnName)).Date <= ((DateTime)CompareValue).Date);
            }
            // Reached for any CompareMethod not listed above.
            throw new ArgumentNullException(nameof(CompareMethod));
        }
    }
}
