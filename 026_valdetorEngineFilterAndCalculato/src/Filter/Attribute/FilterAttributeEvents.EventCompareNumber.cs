/*
 * Filters a case view's events by one column, keeping those whose value matches CompareValue or
 * CompareArray under the rule chosen by CompareMethod. Argument and type checks run when the
 * method is called. The event filtering itself is a deferred LINQ query, so GetValue runs each
 * time the caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
    public partial class FilterAttributeEvents : IFilter
    {
        private IEnumerable<Model.Super.SuperEventRow> EventCompareNumber( Model.Super.SuperCaseView caseView )
        {
            switch ( CompareMethod )
            {
                case CompareMethodEnum.Equal:
                    // A null CompareValue keeps only events whose column value is null; a non-null
                    // CompareValue excludes null values and keeps values equal to it under
                    // object.Equals.
                    if ( CompareValue == null )
                        return caseView.GetAllEvents().Where( e => e.GetValue( ColumnName ) == null );
                    else
                        return caseView.GetAllEvents().Where( e => ( e.GetValue( ColumnName ) != null ) && object.Equals( e.GetValue( ColumnName ), CompareValue ) );
                case CompareMethodEnum.IsOneOf:
                    if ( ColumnName == null )
                        throw new ArgumentNullException( "ColumnName" );
                    // IsOneOf looks up the column in the event table so it can check that
                    // CompareArray's element type matches the column's stored type.
                    Model.Super.SuperColumn column = caseView.CaseTable.Log.EventTable.GetColumn( ColumnName );
                    if ( column.DataType == Model.TypeEnum.Int32 )
                    {
                        var array = CompareArray as Int32?[];
                        if ( array == null )
                            throw new FilterErrorException( $"{GetType()} - CompareArray is not an int array" );
                        // Duplicates are dropped before the per-event Contains scan; for example,
                        // {3, 3, null} becomes {3, null}. Because the list keeps null, events with
                        // a null value then match as well.
                        var uniqueLowerList = array.Distinct().ToList();

                        return caseView.GetAllEvents().Where( e => uniqueLowerList.Contains( e.GetValue( ColumnName ) ) );
                    }
                    else if ( column.DataType == Model.TypeEnum.Int64 )
                    {
                        var array = CompareArray as Int64?[];
                        if ( array == null )
                            throw new FilterErrorException( $"{GetType()} - CompareArray is not a long array" );
                        var uniqueLowerList = array.Distinct().ToList();

                        return caseView.GetAllEvents().Where( e => uniqueLowerList.Contains( e.GetValue( ColumnName ) ) );
                    }
                    else
                        throw new FilterErrorException( $"{GetType()} - IsOneOf only supports Int32 and Int64 for numeric types" );
                case CompareMethodEnum.GreaterThan:
                    // The value is read once per event and paired with it, so the null check and
                    // the comparison use the same read. Events with a null value are always
                    // dropped.
                    return
                        caseView.GetAllEvents().Select( e => new
                        {
                            e = e,
                            value = e.GetValue( ColumnName )
                        } ).Where( a => ( a.value != null ) && ( a.value > CompareValue ) )
                        .Select( a => a.e );
                case CompareMethodEnum.GreaterThanOrEqual:
                    return
                        caseView.GetAllEvents().Select( e => new
                        {
                            e = e,
                            value = e.GetValue( ColumnName )
                        } ).Where( a => ( a.value != null ) && ( a.value >= CompareValue ) )
                        .Select( a => a.e );
                case CompareMethodEnum.LessThan:
                    return
                        caseView.GetAllEvents().Select( e => new
                        {
                            e = e,
                            value = e.GetValue( ColumnName )
                        } ).Where( a => ( a.value != null ) && ( a.value < CompareValue ) )
                        .Select( a => a.e );
                case CompareMethodEnum.LessThanOrEqual:
                    return
                        caseView.GetAllEvents().Select( e => new
                        {
                            e = e,
                            value = e.GetValue( ColumnName )
                        } ).Where( a => ( a.value != null ) && ( a.value <= CompareValue ) )
                        .Select( a => a.e );
                default:
                    // Any compare method not handled above throws instead of returning an empty
                    // result.
                    throw new ArgumentNullException( "CompareMethod" );
            }
        }
    }
}
