/*
 * Filters a case view's rows by comparing one numeric column with this filter's settings, with the
 * comparison chosen by CompareMethod. Most branches return a deferred LINQ Where over
 * caseView.Rows, so CompareValue, LowerValue and UpperValue are read only when the result is
 * enumerated. IsOneOf instead looks up the column's type and builds its lookup list when the
 * method is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
    public sealed partial class FilterAttribute : IFilter
    {
        /// <summary>
        /// Returns the matching rows without copying them. An unknown CompareMethod throws
        /// FilterErrorException.
        /// </summary>
        private IEnumerable<SuperCaseRow> CaseCompareNumber( SuperCaseView caseView )
        {
            switch (CompareMethod)
            {
                case CompareMethodEnum.Equal:
                    return caseView.Rows.Where( c => c.GetValue( ColumnName ) == CompareValue );
                case CompareMethodEnum.NotEqual:
                    return caseView.Rows.Where( c => c.GetValue( ColumnName ) != CompareValue );
                case CompareMethodEnum.IsOneOf:
                    // The column lookup below needs ColumnName, so a null name fails here before
                    // any row is touched.
                    if (ColumnName == null)
                        throw new ArgumentNullException( nameof( ColumnName ) );
                    var column = caseView.CaseTable.GetColumn( ColumnName );
                    if (column.DataType == valdetor.Engine.Model.TypeEnum.Int32)
                    {
                        // The as cast gives null when CompareArray has another element type, for
                        // example a long?[] on an Int32 column, and that case throws instead of
                        // matching nothing.
                        var lowerArray = CompareArray as int?[];
                        if (lowerArray == null)
                            throw new FilterErrorException( $"{GetType().ToString()} - CompareArray is not an int array" );
                        // Duplicates are dropped once, so {3, 3, 5} becomes [3, 5], and a row
                        // holding 5 is kept.
                        var uniqueLowerList = lowerArray.Distinct().ToList();
                        return caseView.Rows.Where( c => uniqueLowerList.Contains( c.GetValue( ColumnName ) ) );
                    }
                    else if (column.DataType == valdetor.Engine.Model.TypeEnum.Int64)
                    {
                        var lowerArray = CompareArray as long?[];
                        if (lowerArray == null)
                            throw new FilterErrorException( $"{GetType().ToString()} - CompareArray is not a long array" );
                        var uniqueLowerList = lowerArray.Distinct().ToList();
                        return caseView.Rows.Where( c => uniqueLowerList.Contains( c.GetValue( ColumnName ) ) );
                    }
                    else
                        throw new FilterErrorException( $"{GetType().ToString()} - IsOneOf only supports Int32 and Int64 for numeric types" );
                case CompareMethodEnum.GreaterThan:
                    return caseView.Rows.Where( c => c.GetValue( ColumnName ) > CompareValue );
                case CompareMethodEnum.GreaterThanOrEqual:
                    return caseView.Rows.Where( c => c.GetValue( ColumnName ) >= CompareValue );
                case CompareMethodEnum.LessThan:
                    return caseView.Rows.Where( c => c.GetValue( ColumnName ) < CompareValue );
                case CompareMethodEnum.LessThanOrEqual:
                    return caseView.Rows.Where( c => c.GetValue( ColumnName ) <= CompareValue );
                case CompareMethodEnum.Between:
                    // Each row is paired with its value so GetValue runs once per row. Null values
                    // are removed before the range test, so the cast to bool only sees non-null
                    // values. Both ends are inclusive: with bounds 2 and 4, the values 2 and 4
                    // match.
                    return caseView.Rows.Select( c => new
                    {
                        c = c,
                        value = c.GetValue( ColumnName )
                    } ).Where( a => a.value != null ).Where( a => (bool)(a.value >= LowerValue && a.value <= UpperValue) ).Select( a => a.c );
                default:
                    throw new FilterErrorException( $"{GetType().ToString()} -  CompareMethod: {CompareMethod} is unknown" );
            }
        }
    }
}
