/*
 * Filters a case view's events by comparing a numeric column of each event's case against
 * CompareValue, or against CompareArray for IsOneOf, as CompareMethod selects. The result is a
 * deferred Where sequence, so the comparisons run only when the caller enumerates it. An unknown
 * method or an unsupported column or array type throws FilterErrorException before any sequence is
 * returned.
 */
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
    public partial class FilterAttributeEvents : IFilter
    {
        private IEnumerable<SuperEventRow> CaseCompareNumber(SuperCaseView caseView)
        {
            IEnumerable<SuperEventRow> newCaseview;

            switch (CompareMethod)
            {
                case CompareMethodEnum.Equal:

                    // ToArray copies the event list now, but the filter still runs later.
                    // object.Equals treats two nulls as equal, and a boxed value only matches the
                    // same runtime type, so an Int32 5 does not equal an Int64 5.
                    newCaseview = caseView.GetAllEvents().ToArray().Where(e => object.Equals(e.Case.GetValue(ColumnName), CompareValue));
                    break;

                case CompareMethodEnum.IsOneOf:
                    {
                        if (ColumnName == null)
                        {
                            throw new ArgumentNullException("ColumnName");
                        }

                        var column = caseView.CaseTable.GetColumn(ColumnName);

                        // The column's declared type decides which array type CompareArray must
                        // be. The as cast yields null both for a mismatched type and for a null
                        // CompareArray, so both cases throw below.
                        if (column.DataType == Model.TypeEnum.Int32)
                        {
                            var lowerListInt = CompareArray as int?[];

                            if (lowerListInt == null)
                            {
                                throw new FilterErrorException($"{GetType()} - CompareArray is not an int array");
                            }

                            // Duplicates are dropped once here, e.g. {3, 3, null} becomes {3,
                            // null}. A null entry lets events whose value is null match.
                            var uniqueLowerList = lowerListInt.Distinct().ToList();

                            newCaseview = caseView.GetAllEvents().Where(e => uniqueLowerList.Contains(e.Case.GetValue(ColumnName)));
                        }
                        else if (column.DataType == Model.TypeEnum.Int64)
                        {
                            var lowerListLong = CompareArray as long?[];

                            if (lowerListLong == null)
                            {
                                throw new FilterErrorException($"{GetType()} - CompareArray is not a long array");
                            }

                            var uniqueLowerList = lowerListLong.Distinct().ToList();

                            newCaseview = caseView.GetAllEvents().Where(e => uniqueLowerList.Contains(e.Case.GetValue(ColumnName)));
                        }
                        else
                        {
                            throw new FilterErrorException($"{GetType()} - IsOneOf only supports Int32 and Int64 for numeric types");
                        }

                        break;
                    }

                case CompareMethodEnum.GreaterThan:

                    // These lambdas read ColumnName and CompareValue through this when the
                    // sequence is enumerated, not when it is built. Changing either in between
                    // changes the result.
                    newCaseview = caseView.GetAllEvents().Where(e => e.Case.GetValue(ColumnName) > CompareValue);
                    break;

                case CompareMethodEnum.GreaterThanOrEqual:

                    newCaseview = caseView.GetAllEvents().Where(e => e.Case.GetValue(ColumnName) >= CompareValue);
                    break;

                case CompareMethodEnum.LessThan:

                    newCaseview = caseView.GetAllEvents().Where(e => e.Case.GetValue(ColumnName) < CompareValue);
                    break;

                case CompareMethodEnum.LessThanOrEqual:

                    newCaseview = caseView.GetAllEvents().Where(e => e.Case.GetValue(ColumnName) <= CompareValue);
                    break;

                default:
                    // Any CompareMethod not handled above, including an undefined enum value,
                    // fails here instead of returning an unfiltered view.
                    throw new FilterErrorException($"{GetType()} -  CompareMethod: {CompareMethod} is unknown");
            }

            return newCaseview;
        }
    }
}
