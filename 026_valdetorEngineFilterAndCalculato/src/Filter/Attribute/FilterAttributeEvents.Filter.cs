/*
 * Filters a case view's events by comparing one named attribute against a configured value or list
 * of values, and returns a new case view built from the kept events. Filter first checks the
 * configuration, and for IsOneOf it also checks that the compare array type matches the column's
 * data type. It then sends the work to CaseFilter when the case table holds the attribute, or to
 * EventFilter otherwise. Both of these pick a text, number or date comparison by column data type.
 * When RemoveFilter is set, the matched events are inverted against all events of the view before
 * the result is generated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
    /// <summary>
    /// This filter allows filtering according to an attribute
    /// It either includes or excludes events based on the attribute.
    /// </summary>
    public partial class FilterAttributeEvents : IFilter
    {
        /// <inheritdoc />
        public SuperCaseView Filter(SuperCaseView caseView)
        {
            if (caseView == null)
                throw new ArgumentNullException(nameof(caseView));
            // An empty view is returned as is, before any configuration check, so a badly set up
            // filter does not throw on empty input.
            if (caseView.Rows.Count == 0)
                return caseView;

            var log = caseView.CaseTable.Log;

            if (string.IsNullOrEmpty(ColumnName))
                throw new ArgumentNullException(nameof(ColumnName));
            if (CompareMethod == CompareMethodEnum.Unknown)
                throw new ArgumentNullException(nameof(CompareMethod));

            // A missing attribute raises a warning-level exception, while other configuration
            // faults throw argument exceptions.
            if (!caseView.Log.HasColumn(ColumnName))
                throw new FilterWarningException("Attribute " + ColumnName + " doesn't exist");
            var totalTimer = Stopwatch.StartNew();
            SuperEventRow[] events;

            if ( CompareMethod == CompareMethodEnum.IsOneOf )
            {
                if (CompareArray == null)
                    throw new ArgumentException("CompareArray is null");

                if (!caseView.Log.HasColumn(ColumnName))
                    throw new FilterWarningException("The " + ColumnName + " couldn't be found");
                SuperColumn column;
                // The case table wins when both tables have the column, which matches the
                // isCaseAttribute choice made further down.
                if (caseView.CaseTable.HasColumn(ColumnName))
                    column = caseView.CaseTable.GetColumn(ColumnName);
                else
                    column = log.EventTable.GetColumn(ColumnName);
                // The runtime array type must equal the nullable array exactly, so an int[] for an
                // Int32 column fails because typeof(int[]) differs from typeof(int?[]). DateTime,
                // Boolean, Double and TimeSpan throw, and any type not listed passes unchecked.
                switch (column.DataType)
                {
                    case TypeEnum.String:
                        if (CompareArray.GetType() != typeof(string[]))
                            throw new ArgumentException(string.Format("CompareArray.GetType() is wrong: {0}, should have been: string[]", CompareArray.GetType()));
                        break;
                    case TypeEnum.Int64:
                        if (CompareArray.GetType() != typeof(long?[]))
                            throw new ArgumentException(String.Format("CompareArray.GetType() is wrong: {0}, should have been: Int64?[]", CompareArray.GetType()));
                        break;
                    case TypeEnum.Int32:
                        if (CompareArray.GetType() != typeof(int?[]))
                            throw new ArgumentException(String.Format("CompareArray.GetType() is wrong: {0}, should have been: Int32?[]", CompareArray.GetType()));
                        break;
                    case TypeEnum.DateTime:
                    case TypeEnum.Boolean:
                    case TypeEnum.Double:
                    case TypeEnum.TimeSpan:
                        throw new ArgumentNullException("Multi select is only allowed with string and int datatypes");
                }
                if (CompareArray == null)
                    throw new ArgumentException("No selected compare values");
            }
            else
            {
                // A null CompareValue skips the type check and is passed on to the comparison
                // methods.
                if (CompareValue != null)
                {
                    var compareValueType = TypeHelper.GetTypeEnumSafe(CompareValue.GetType());
                    if (!IsValidType(compareValueType))
                        throw new ArgumentException(String.Format("The CompareValue isn't a valid value type: {0}", compareValueType));
                }
                // GetValidCompareMethods decides which methods fit this column. IsOneOf never
                // reaches this check.
                if (!GetValidCompareMethods(caseView, ColumnName).Contains(CompareMethod))
                    throw new FilterErrorException($"{GetType()} -  CompareMethod: {CompareMethod} is invalid");
            }
            bool isCaseAttribute = caseView.CaseTable.HasColumn(ColumnName);

            events = null;

            if (isCaseAttribute)
                events = CaseFilter(caseView);
            else
                events = EventFilter(caseView);

            // Null here means the column's data type matched no case in the routing switch.
            if (events == null)
            {
                throw new ArgumentException("The filter cannot be run - unknown cause");
            }

            if (RemoveFilter)
            {
                // This inverts the match by RowIndex. For example, view events 1, 2, 3, 4 with
                // matches 2 and 4 leave 1 and 3. The Join keeps the order of GetAllEvents.
                var removekeep = events.Select(p => p.RowIndex).ToArray();

                var caseitems = caseView.GetAllEvents();
                var all = caseitems.Select(p => p.RowIndex).ToArray();
                var newevents = all.Except(removekeep);

                events = caseitems.Join(newevents, e => e.RowIndex, index => index, (e, index) => e).ToArray();
            }

            // The filter timing ends here, so building the case view is not counted in it.
            totalTimer.Stop();

            var sw = Stopwatch.StartNew();

            // Progress is reported as complete before the case view is generated.
            SafelyFireProgressEvent(100);
            var result = log.GenerateCaseViewFromEventRows(events, false);

			Trace.WriteLine($"Filter Time: {totalTimer.ElapsedMilliseconds} ms, Create caseView: {sw.ElapsedMilliseconds} ms");
            return result;
        }

        /// <summary>
        /// Reads the column from the log's event table. Int32, Int64, TimeSpan, Double and Boolean
        /// all share the number comparison, DateTime has its own, and String uses the text
        /// comparison.
        /// </summary>
        private SuperEventRow[] EventFilter(SuperCaseView caseView)
        {
            if (ColumnName == null)
                throw new ArgumentNullException(nameof(ColumnName));

            IEnumerable<SuperEventRow> rows = null;

			SuperColumn column = caseView.CaseTable.Log.EventTable.GetColumn(ColumnName);

			// The column's stored type is checked as well, not only the CompareValue type that
			// Filter checked.
			if (!IsValidType(column.DataType))
				throw new ArgumentException($"The column {ColumnName} isn't a valid value type: {column.DataType}");

            switch (column.DataType)
            {
                case TypeEnum.String:
                    rows = this.EventCompareText(caseView);
                    break;
                case TypeEnum.Int32:
                    rows = EventCompareNumber(caseView);
                    break;
                case TypeEnum.Int64:
                    rows = EventCompareNumber(caseView);
                    break;
                case TypeEnum.TimeSpan:
                case TypeEnum.Double:
                    rows = EventCompareNumber(caseView);
                    break;
                case TypeEnum.Boolean:
                    rows = EventCompareNumber(caseView);
                    break;
                case TypeEnum.DateTime:
                    rows = EventCompareDateTime(caseView);
                    break;
            }
            // Null is returned for an unrouted type so that Filter can raise its error.
            if (rows == null)
                return null;
            return rows.ToArray();
        }

        /// <summary>
        /// Mirrors EventFilter, but reads the column from the case table and uses the case-level
        /// comparisons, which still return event rows.
        /// </summary>
        private SuperEventRow[] CaseFilter(SuperCaseView caseView)
        {
            if (ColumnName == null)
                throw new ArgumentNullException(nameof(ColumnName));

            IEnumerable<SuperEventRow> rows = null;

            var column = caseView.CaseTable.GetColumn(ColumnName);

			if (!IsValidType(column.DataType))
				throw new ArgumentException($"The column {ColumnName} isn't a valid value type: {column.DataType}");

            switch (column.DataType)
            {
                case TypeEnum.String:
                    rows = this.CaseCompareText(caseView);
                    break;
                case TypeEnum.Int32:
                    rows = CaseCompareNumber(caseView);
                    break;
                case TypeEnum.Int64:
                    rows = CaseCompareNumber(caseView);
                    break;
                case TypeEnum.TimeSpan:
                case TypeEnum.Double:
                    rows = CaseCompareNumber(caseView);
                    break;
                case TypeEnum.Boolean:
                    rows = CaseCompareNumber(caseView);
                    break;
                case TypeEnum.DateTime:
                    rows = CaseCompareDateTime(caseView);
                    break;
            }
            if (rows == null)
                return null;
            return rows.ToArray();
        }
    }
}
