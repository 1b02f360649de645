/*
 * Filters the cases of a DataObject by comparing a string attribute against a search text or a
 * list of texts, ignoring letter case. The three static methods take the column name as an
 * argument, collect one entry per event paired with its case, and pass that list and a StartsWith,
 * EndsWith or Contains predicate to FilterCasesUsingWhere. The instance methods read the column
 * from ColumnName and give FilterCasesUsingAny a predicate over each case's events. Their
 * FromEvents variants also require the event's Activity to equal ActivityNameIfEventAttribute,
 * while FromCase variants test every event. Every method except ByCaseFilterString first checks
 * that the column exists on the event table, and returns a message result when it does not.
 */
using System;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;


namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
    public sealed partial class FilterAttribute : IFilter
    {
        /// <summary>
        /// Keeps cases by whether an event value in columnName starts with compareValue, ignoring
        /// case. The work has three steps: check that the column exists, build one entry per event
        /// of every case, and then hand the entries and the predicate to FilterCasesUsingWhere.
        /// </summary>
        public static FilterResult ByActivityFilterStringStartsWith( DataObject dataObject, String columnName,
            String compareValue )
        {
            // The lookup is by name on the event table, so a misspelled or case-level column
            // returns early with a message naming the column instead of filtering.
            if ( dataObject.SuperEventList.Table.GetColumn( columnName ) == null )
            {
                return new FilterResult( $" There is no activity attribute with '{columnName}' name defined", dataObject );
            }

            // A null compareValue becomes the empty string, and every string starts with the empty
            // string, so a null search keeps every event whose value is non-null. Otherwise the
            // search text is lowercased once here rather than once per event.
            var lowerCompare = compareValue ==
                               null
                ? ""
                : compareValue.ToLower();
            var caseValues = new System.Collections.Generic.List<eh<SuperCaseRow, string>>();
            var activityColumnType = dataObject.SuperEventList.GetColumn( columnName ).Type;
            // Only a column whose type name is exactly "String" takes the first branch. Every
            // other type, such as a number or a date, goes to default, where values are turned
            // into text with ToString.
            switch ( activityColumnType.Name )
            {
                case "String":
                    var activityColumn = dataObject.SuperEventList.GetColumn( columnName );
                    foreach ( var Case in dataObject.SuperCaseList.GetResult() )
                    {
                        foreach ( var evt in Case.Events )
                        {
                            eh<SuperCaseRow, string> valueFromEvent = null;
                            // When the column belongs to the same table as the case's events, the
                            // value is read straight from the event and cast to string. Otherwise
                            // it is fetched by column name through Case.GetSuperEventValue. In
                            // both paths the same value is passed to the constructor and also set
                            // as compareValue, which the predicate later reads.
                            if ( activityColumn.Table == Case.Events.Table )
                                valueFromEvent =
                                    new eh<SuperCaseRow, string>( Case,
                                        (string)evt.GetValue( activityColumn ) ) {
                                                compareValue = (string)evt.GetValue( activityColumn )
                                            };
                            else
                            {
                                valueFromEvent =
                                    new eh<SuperCaseRow, string>( Case,
                                        Case.GetSuperEventValue( evt, activityColumn.Name ) ) {
                                                compareValue = Case.GetSuperEventValue( evt, activityColumn.Name )
                                            };
                            }

                            // One entry is added per event, so a case with three events
                            // contributes three entries, each carrying the same case.
                            caseValues.Add( valueFromEvent );
                        }
                    }

                    // The value is lowercased before the test, so a search of "Ab" (lowered to
                    // "ab") matches the value "ABC" because "abc" starts with "ab". Entries whose
                    // compareValue is null never match.
                    return dataObject.FilterCasesUsingWhere( caseValues, p =>
                        p.compareValue != null && lowerCompare != null &&
                        p.compareValue.ToLower().StartsWith( lowerCompare ) );

                // Non-string columns are compared by their text form. A null value stays null
                // through the ?. operator and so fails the null check in the predicate.
                default:
                    // convert the column to a string
                    var columnStringValue = dataObject.SuperEventList.Table.Column( columnName ).GetString();
                    foreach ( var Case in dataObject.SuperCaseList.GetResult() )
                    {
                        foreach ( var evt in Case.Events )
                        {
                            // The constructor value comes from columnName, while compareValue is
                            // read through the Name of the column returned by GetString. The
                            // predicate tests only compareValue.
                            var columnFromEvent = new eh<SuperCaseRow, string>( Case,
                                evt.GetValue( columnName )?.ToString() ) {
                                        compareValue =
                                            evt.GetValue( columnStringValue.Name )?.ToString()
                                    };
                            caseValues.Add( columnFromEvent );
                        }
                    }

                    return dataObject.FilterCasesUsingWhere( caseValues, p =>
                        p.compareValue != null && lowerCompare != null &&
                        p.compareValue.ToLower().StartsWith( lowerCompare ) );
            }
        }

        /// <summary>
        /// Same steps as ByActivityFilterStringStartsWith, but an event matches when its lowercased
        /// value ends with the lowercased search. For example, "Report.PDF" matches ".pdf".
        /// </summary>
        public static FilterResult ByActivityFilterStringEndsWith( DataObject dataObject, String columnName,
            String compareValue )
        {
            if ( dataObject.SuperEventList.Table.GetColumn( columnName ) == null )
            {
                return new FilterResult( $" There is no activity attribute with '{columnName}' name defined", dataObject );
            }

            // A null search becomes "", and every non-null string ends with "", so such events all
            // match.
            var lowerCompare = compareValue ==
                               null
                ? ""
                : compareValue.ToLower();
            var caseValues = new System.Collections.Generic.List<eh<SuperCaseRow, string>>();
            var activityColumnType = dataObject.SuperEventList.GetColumn( columnName ).Type;
            switch ( activityColumnType.Name )
            {
                case "String":
                    var activityColumn = dataObject.SuperEventList.GetColumn( columnName );
                    foreach ( var Case in dataObject.SuperCaseList.GetResult() )
                    {
                        foreach ( var evt in Case.Events )
                        {
                            eh<SuperCaseRow, string> valueFromEvent = null;
                            // Same choice as in the StartsWith method: a direct cast when the
                            // column lives on the events' own table, otherwise a lookup by name
                            // through GetSuperEventValue.
                            if ( activityColumn.Table == Case.Events.Table )
                                valueFromEvent =
                                    new eh<SuperCaseRow, string>( Case,
                                        (string)evt.GetValue( activityColumn ) ) {
                                                compareValue = (string)evt.GetValue( activityColumn )
                                            };
                            else
                            {
                                valueFromEvent =
                                    new eh<SuperCaseRow, string>( Case,
                                        Case.GetSuperEventValue( evt, activityColumn.Name ) ) {
                                                compareValue = Case.GetSuperEventValue( evt, activityColumn.Name )
                                            };
                            }

                            caseValues.Add( valueFromEvent );
                        }
                    }

                    // A null compareValue is excluded before ToLower is called on it.
                    return dataObject.FilterCasesUsingWhere( caseValues, p =>
                        p.compareValue != null && lowerCompare != null &&
                        p.compareValue.ToLower().EndsWith( lowerCompare ) );

                default:
                    // convert the column to a string
                    var columnStringValue = dataObject.SuperEventList.Table.Column( columnName ).GetString();
                    foreach ( var Case in dataObject.SuperCaseList.GetResult() )
                    {
                        foreach ( var evt in Case.Events )
                        {
                            var columnFromEvent = new eh<SuperCaseRow, string>( Case,
                                evt.GetValue( columnName )?.ToString() ) {
                                        compareValue =
                                            evt.GetValue( columnStringValue.Name )?.ToString()
                                    };
                            caseValues.Add( columnFromEvent );
                        }
                    }

                    return dataObject.FilterCasesUsingWhere( caseValues, p =>
                        p.compareValue != null && lowerCompare != null &&
                        p.compareValue.ToLower().EndsWith( lowerCompare ) );
            }
        }

        /// <summary>
        /// Same steps as the other two static filters, but an event matches when its lowercased
        /// value contains the lowercased search anywhere. For example, "Invoice Sent" matches "ice
        /// s".
        /// </summary>
        public static FilterResult ByActivityFilterStringContains( DataObject dataObject, String columnName,
            String compareValue )
        {
            if ( dataObject.SuperEventList.Table.GetColumn( columnName ) == null )
            {
                return new FilterResult( $" There is no activity attribute with '{columnName}' name defined", dataObject );
            }

            // With a null search the text is "", and every string contains "", so every event with
            // a non-null value matches.
            var lowerCompare = compareValue ==
                               null
                ? ""
                : compareValue.ToLower();
            var caseValues = new System.Collections.Generic.List<eh<SuperCaseRow, string>>();
            var activityColumnType = dataObject.SuperEventList.GetColumn( columnName ).Type;
            switch ( activityColumnType.Name )
            {
                case "String":
                    var activityColumn = dataObject.SuperEventList.GetColumn( columnName );
                    foreach ( var Case in dataObject.SuperCaseList.GetResult() )
                    {
                        foreach ( var evt in Case.Events )
                        {
                            eh<SuperCaseRow, string> valueFromEvent = null;
                            // Direct read when the column shares the events' table, otherwise a
                            // lookup by name through GetSuperEventValue. compareValue is set to
                            // that same value.
                            if ( activityColumn.Table == Case.Events.Table )
                                valueFromEvent =
                                    new eh<SuperCaseRow, string>( Case,
                                        (string)evt.GetValue( activityColumn ) ) {
                                                compareValue = (string)evt.GetValue( activityColumn )
                                            };
                            else
                            {
                                valueFromEvent =
                                    new eh<SuperCaseRow, string>( Case,
                                        Case.GetSuperEventValue( evt, activityColumn.Name ) ) {
                                                compareValue = Case.GetSuperEventValue( evt, activityColumn.Name )
                                            };
                            }

                            caseValues.Add( valueFromEvent );
                        }
                    }

                    // Only the null test guards the Contains call here. lowerCompare is never null
                    // at this point, because of the substitution above.
                    return dataObject.FilterCasesUsingWhere( caseValues, p =>
                        p.compareValue != null && p.compareValue.ToLower().Contains( lowerCompare ) );

                default:
                    // convert the column to a string
                    var columnStringValue = dataObject.SuperEventList.Table.Column( columnName ).GetString();
                    foreach ( var Case in dataObject.SuperCaseList.GetResult() )
                    {
                        foreach ( var evt in Case.Events )
                        {
                            var columnFromEvent = new eh<SuperCaseRow, string>( Case,
                                evt.GetValue( columnName )?.ToString() ) {
                                        compareValue =
                                            evt.GetValue( columnStringValue.Name )?.ToString()
                                    };
                            caseValues.Add( columnFromEvent );
                        }
                    }

                    return dataObject.FilterCasesUsingWhere( caseValues, p =>
                        p.compareValue != null && p.compareValue.ToLower().Contains( lowerCompare ) );
            }
        }

        /// <summary>
        /// Keeps a case when at least one of its events has Activity equal to
        /// ActivityNameIfEventAttribute and a string value in ColumnName that starts with
        /// compareValue, ignoring case. The column is taken from the ColumnName member, not from an
        /// argument.
        /// </summary>
        public FilterResult ByActivityFilterStringStartsWithFromEvents( DataObject dataObject, String compareValue )
        {
            if ( dataObject.SuperEventList.Table.GetColumn( ColumnName ) == null )
            {
                return new FilterResult( $" There is no activity attribute with '{ColumnName}' name defined", dataObject );
            }

            var lowerCompare = compareValue ==
                               null
                ? ""
                : compareValue.ToLower();
            // The is-string test skips null and non-string values before the as-cast, so ToLower
            // is only called on real strings. Where(...).Any() makes one matching event enough to
            // keep its whole case.
            return dataObject.FilterCasesUsingAny( c => c.Events.Where( p =>
                p.Activity == ActivityNameIfEventAttribute && p.GetValue( ColumnName ) is string &&
                ( p.GetValue( ColumnName ) as string ).ToLower().StartsWith( lowerCompare ) ).Any() );
        }

        /// <summary>
        /// Like the FromEvents variant, but no activity condition: any event of the case whose
        /// ColumnName value is a string starting with the search keeps the case.
        /// </summary>
        public FilterResult ByActivityFilterStringStartsWithFromCase( DataObject dataObject, String compareValue )
        {
            if ( dataObject.SuperEventList.Table.GetColumn( ColumnName ) == null )
            {
                return new FilterResult( $" There is no activity attribute with '{ColumnName}' name defined", dataObject );
            }

            var lowerCompare = compareValue ==
                               null
                ? ""
                : compareValue.ToLower();
            // With a null or empty search, any case holding at least one string value in the
            // column is kept, because every string starts with "".
            return dataObject.FilterCasesUsingAny( c => c.Events.Where( p =>
                p.GetValue( ColumnName ) is string &&
                ( p.GetValue( ColumnName ) as string ).ToLower().StartsWith( lowerCompare ) ).Any() );
        }

        /// <summary>
        /// Keeps a case when one of its events for activity ActivityNameIfEventAttribute has a
        /// string value in ColumnName ending with the search, ignoring case.
        /// </summary>
        public FilterResult ByActivityFilterStringEndsWithFromEvents( DataObject dataObject, String compareValue )
        {
            if ( dataObject.SuperEventList.Table.GetColumn( ColumnName ) == null )
            {
                return new FilterResult( $" There is no activity attribute with '{ColumnName}' name defined", dataObject );
            }

            var lowerCompare = compareValue ==
                               null
                ? ""
                : compareValue.ToLower();
            // Both the activity and the type test must hold for the same event. A match on another
            // activity's event does not keep the case.
            return dataObject.FilterCasesUsingAny( c => c.Events.Where( p =>
                p.Activity == ActivityNameIfEventAttribute && p.GetValue( ColumnName ) is string &&
                ( p.GetValue( ColumnName ) as string ).ToLower().EndsWith( lowerCompare ) ).Any() );
        }

        /// <summary>
        /// Same test as the EndsWith FromEvents variant, applied to every event of the case
        /// whatever its activity.
        /// </summary>
        public FilterResult ByActivityFilterStringEndsWithFromCase( DataObject dataObject, String compareValue )
        {
            if ( dataObject.SuperEventList.Table.GetColumn( ColumnName ) == null )
            {
                return new FilterResult( $" There is no activity attribute with '{ColumnName}' name defined", dataObject );
            }

            var lowerCompare = compareValue ==
                               null
                ? ""
                : compareValue.ToLower();
            // Events whose value in ColumnName is null or not a string never match.
            return dataObject.FilterCasesUsingAny( c => c.Events.Where( p =>
                p.GetValue( ColumnName ) is string &&
                ( p.GetValue( ColumnName ) as string ).ToLower().EndsWith( lowerCompare ) ).Any() );
        }

        /// <summary>
        /// Keeps a case when one of its events for activity ActivityNameIfEventAttribute has a
        /// string value in ColumnName that contains the search, ignoring case.
        /// </summary>
        public FilterResult ByActivityFilterStringContainsFromEvents( DataObject dataObject, String compareValue )
        {
            if ( dataObject.SuperEventList.Table.GetColumn( ColumnName ) == null )
            {
                return new FilterResult( $" There is no activity attribute with '{ColumnName}' name defined", dataObject );
            }

            var lowerCompare = compareValue ==
                               null
                ? ""
                : compareValue.ToLower();
            // Example: a search of "ERR", lowered to "err", matches the value "Server error" on an
            // event with the configured activity.
            return dataObject.FilterCasesUsingAny( c => c.Events.Where( p =>
                p.Activity == ActivityNameIfEventAttribute && p.GetValue( ColumnName ) is string &&
                ( p.GetValue( ColumnName ) as string ).ToLower().Contains( lowerCompare ) ).Any() );
        }

        /// <summary>
        /// Contains test over all events of the case, with no activity condition.
        /// </summary>
        public FilterResult ByActivityFilterStringContainsFromCase( DataObject dataObject, String compareValue )
        {
            if ( dataObject.SuperEventList.Table.GetColumn( ColumnName ) == null )
            {
                return new FilterResult( $" There is no activity attribute with '{ColumnName}' name defined", dataObject );
            }

            var lowerCompare = compareValue ==
                               null
                ? ""
                : compareValue.ToLower();
            // An empty or null search matches any string value, so only cases without any string
            // in the column are dropped.
            return dataObject.FilterCasesUsingAny( c => c.Events.Where( p =>
                p.GetValue( ColumnName ) is string &&
                ( p.GetValue( ColumnName ) as string ).ToLower().Contains( lowerCompare ) ).Any() );
        }

        /// <summary>
        /// Keeps a case when one of its events for activity ActivityNameIfEventAttribute has a
        /// value in ColumnName equal, ignoring case, to one of the texts in list.
        /// </summary>
        public FilterResult ByActivityFilterStringFromEvent( DataObject dataObject, String[] list )
        {
            if ( dataObject.SuperEventList.Table.GetColumn( ColumnName ) == null )
            {
                return new FilterResult( $" There is no activity attribute with '{ColumnName}' name defined", dataObject );
            }

            var uniqueLowerList = new System.Collections.Generic.List<string>();
            // A null or empty list returns a result built from dataObject alone, with no filtering
            // applied.
            if ( list == null || list.Length == 0 )
            {
                return new FilterResult( dataObject );
            }

            // Each entry must be non-null, since ToLower is called on it directly. Duplicates that
            // differ only in case collapse, for example {"Open","OPEN","Closed"} becomes
            // {"open","closed"}.
            foreach ( var value in list )
            {
                if ( !uniqueLowerList.Contains( value.ToLower() ) )
                    uniqueLowerList.Add( value.ToLower() );
            }

            // Null and non-string values are compared as "". Such an event matches only when the
            // list itself contained an empty string.
            return dataObject.FilterCasesUsingAny( c => c.Events.Where( p =>
                p.Activity == ActivityNameIfEventAttribute && uniqueLowerList.Contains( p.GetValue( ColumnName ) == null
                    ? ""
                    : ( p.GetValue( ColumnName ) as string ?? "" ).ToLower() ) ).Any() );
        }

        /// <summary>
        /// Same exact-match test against a lowercased, de-duplicated list, but over every event of
        /// the case regardless of activity.
        /// </summary>
        public FilterResult ByActivityFilterStringFromCase( DataObject dataObject, String[] list )
        {
            if ( dataObject.SuperEventList.Table.GetColumn( ColumnName ) == null )
            {
                return new FilterResult( $" There is no activity attribute with '{ColumnName}' name defined", dataObject );
            }

            var uniqueLowerList = new System.Collections.Generic.List<string>();
            if ( list == null || list.Length == 0 )
                return new FilterResult( dataObject );
            foreach ( var value in list )
            {
                if ( !uniqueLowerList.Contains( value.ToLower() ) )
                    uniqueLowerList.Add( value.ToLower() );
            }

            // A single event whose lowercased value is in the list is enough to keep its case.
            return dataObject.FilterCasesUsingAny( c => c.Events.Where( p =>
                uniqueLowerList.Contains( p.GetValue( ColumnName ) == null
                    ? ""
                    : ( p.GetValue( ColumnName ) as string ?? "" ).ToLower() ) ).Any() );
        }

        /// <summary>
        /// Tests a value on the case itself, read by c.GetValue(ColumnName), rather than values on
        /// its events. No check is made that the column exists on the event table.
        /// </summary>
        public FilterResult ByCaseFilterString( DataObject dataObject, String[] list )
        {
            var uniqueLowerList = new System.Collections.Generic.List<string>();
            // Here too, a null or empty list returns a result built from dataObject without
            // filtering.
            if ( list == null || list.Length == 0 )
                return new FilterResult( dataObject );
            foreach ( var value in list )
            {
                if ( !uniqueLowerList.Contains( value.ToLower() ) )
                    uniqueLowerList.Add( value.ToLower() );
            }

            // A case is kept when its lowercased value equals one of the list entries. A null
            // value is compared as "", so it matches only when the list held an empty string.
            return dataObject.FilterCasesUsingAny( c =>
                uniqueLowerList?.Contains( c.GetValue( ColumnName ) == null
                    ? ""
                    : c.GetValue( ColumnName )?.ToLower() ) );
        }
    }
}
