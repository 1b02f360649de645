/*
 * Selects the events of a case whose case-level column value passes a date/time comparison against
 * CompareValue, with the operator chosen by CompareMethod. Each predicate reads only the event's
 * case row, so an event is kept or dropped according to its case's value, not its own.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine;
using valdetor.Engine.Model;
using valdetor.Engine.Helpers;
using valdetor.Engine.Algorithm;
using valdetor.Engine.Discovery;
using valdetor.Engine.Model.Super;
using valdetor.Types;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
    public partial class FilterAttributeEvents : IFilter
    {
        /// <summary>
        /// The switch picks the predicate right away, but Where is deferred. ColumnName and
        /// CompareValue are read from this instance only when the result is enumerated.
        /// </summary>
        IEnumerable<SuperEventRow> CaseCompareDateTime(SuperCaseView caseView)
        {
            IEnumerable<SuperEventRow> rowValues;
            switch (CompareMethod)
            {
                // object.Equals matches a null case value to a null CompareValue, so Equal is the
                // only branch that can keep events with no value.
                case CompareMethodEnum.Equal:
                    // Case level comparison - apply to all events in the case
                    rowValues = caseView.GetAllEvents().Where(e => object.Equals(((SuperRow)e.Case).GetValue(ColumnName), CompareValue));
                    break;
                // Exact comparisons include the time of day. Events whose case value is null are
                // dropped before the comparison runs.
                case CompareMethodEnum.GreaterThan:
                    rowValues = caseView.GetAllEvents().Where(e => ((SuperRow)e.Case).GetValue(ColumnName) != null && ((SuperRow)e.Case).GetValue(ColumnName) > CompareValue);
                    break;
                case CompareMethodEnum.GreaterThanOrEqual:
                    rowValues = caseView.GetAllEvents().Where(e => ((SuperRow)e.Case).GetValue(ColumnName) != null && ((SuperRow)e.Case).GetValue(ColumnName) >= CompareValue);
                    break;
                case CompareMethodEnum.LessThan:
                    rowValues = caseView.GetAllEvents().Where(e => ((SuperRow)e.Case).GetValue(ColumnName) != null && ((SuperRow)e.Case).GetValue(ColumnName) < CompareValue);
                    break;
                case CompareMethodEnum.LessThanOrEqual:
                    rowValues = caseView.GetAllEvents().Where(e => ((SuperRow)e.Case).GetValue(ColumnName) != null && ((SuperRow)e.Case).GetValue(ColumnName) <= CompareValue);
                    break;
                // The Day variants compare only .Date. For example, values of 23:59 and 00:01 on
                // the same day match DayEqual but not Equal. A value that cannot be cast to
                // DateTime fails during enumeration, not here.
                case CompareMethodEnum.DayEqual:
                    rowValues = caseView.GetAllEvents().Where(e => ((SuperRow)e.Case).GetValue(ColumnName) != null && ((DateTime)((SuperRow)e.Case).GetValue(ColumnName)).Date == ((DateTime)CompareValue).Date);
                    break;
                case CompareMethodEnum.DayGreaterThan:
                    rowValues = caseView.GetAllEvents().Where(e => ((SuperRow)e.Case).GetValue(ColumnName) != null && ((DateTime)((SuperRow)e.Case).GetValue(ColumnName)).Date > ((DateTime)CompareValue).Date);
                    break;
                case CompareMethodEnum.DayGreaterThanOrEqual:
                    rowValues = caseView.GetAllEvents().Where(e => ((SuperRow)e.Case).GetValue(ColumnName) != null && ((DateTime)((SuperRow)e.Case).GetValue(ColumnName)).Date >= ((DateTime)CompareValue).Date);
                    break;
                case CompareMethodEnum.DayLessThan:
                    rowValues = caseView.GetAllEvents().Where(e => ((SuperRow)e.Case).GetValue(ColumnName) != null && ((DateTime)((SuperRow)e.Case).GetValue(ColumnName)).Date < ((DateTime)CompareValue).Date);
                    break;
                case CompareMethodEnum.DayLessThanOrEqual:
                    rowValues = caseView.GetAllEvents().Where(e => ((SuperRow)e.Case).GetValue(ColumnName) != null && ((DateTime)((SuperRow)e.Case).GetValue(ColumnName)).Date <= ((DateTime)CompareValue).Date);
                    break;
                default:
                    // An unrecognised CompareMethod throws at call time rather than returning an
                    // empty sequence.
                    throw new FilterErrorException($"{GetType()} -  CompareMethod: {CompareMethod} is unknown");
            }
            // The caller receives a lazy sequence, and each enumeration runs the filter again.
            return rowValues;
        }
    }
}
