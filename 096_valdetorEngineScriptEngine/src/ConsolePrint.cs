/*
 * Writes console reports and text dumps of a process-mining log held as a SuperLog with a case
 * table and an event table, viewed through a SuperCaseView of case rows that each carry their
 * events. Most printers write a header of column names and then one comma-terminated line per case
 * or per event, choosing columns by their Hidden flag, ColumnType, IsDerived flag or Source.
 * Printers with a row limit count cases, events or variants as they print and return as soon as
 * the limit is reached. The DataTable helpers print a plain table, a ConsoleTools DataGrid, or the
 * same text as a string. The filter and calculator wrappers time the call with a Stopwatch, print
 * the result and hand the output back to the caller. The class keeps no state, so its methods can
 * be called in any order.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using DustInTheWind.ConsoleTools.Controls.Tables;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;

namespace valdetor.Engine.ScriptEngine
    {
    /// <summary>
    /// Holds only static methods, so it is used without creating an instance.
    /// </summary>
    public class ConsolePrint
        {
        /// <summary>
        /// Prints the fixed Activity and ActivityTime labels, then every visible case column except
        /// the case id, then every visible event column except the activity, time and resource
        /// columns, which are already covered by the fixed labels. Both column lists are sorted by
        /// ColumnName.
        /// </summary>
        public static void ShowOverview ( SuperCaseView caseView )
            {
            var caseTable = caseView.CaseTable;
            var log = caseTable.Log;
            var eventTable = caseTable.Log.EventTable;

            Console.WriteLine( "OverView" );

            Console.WriteLine( "Activity" );
            Console.WriteLine( "ActivityTime" );
            // The Resource label is written only when the event table names a resource column.
            if ( !string.IsNullOrEmpty( eventTable.ResourceColumnName ) )
                {
                Console.WriteLine( "Resource" );
                }

            Console.WriteLine( "Cases" );
            foreach ( var column in caseTable.ColumnList.OrderBy( p => p.ColumnName ) )
                {
                if ( !column.Hidden && column.ColumnName != caseTable.CaseIdColumnName )
                    {
                    Console.WriteLine( $"{column.ColumnName} (case) - {column.DataType}" );
                    }
                }

            Console.WriteLine( "Events" );
            foreach ( var column in eventTable.ColumnList.OrderBy( p => p.ColumnName ) )
                {
                // A column is skipped if it is hidden or if its name equals the activity, time or
                // resource column name.
                if ( ! column.Hidden
                    && column.ColumnName != eventTable.ActivityColumnName
                    && column.ColumnName != eventTable.TimeColumnName
                    && column.ColumnName != eventTable.ResourceColumnName )
                    {
                    Console.WriteLine( $"{column.ColumnName} - {column.DataType}" );
                    }
                }
            }

        public static void ShowCaseViewInfo ( SuperCaseView caseView, string message = null )
            {
            // The message is put straight in front of "Cases:", so the caller supplies any
            // separator. A null message prints as nothing. The event total comes from enumerating
            // GetAllEvents.
            Console.WriteLine( $"{message}Cases: {caseView.Rows.Count}, Events: {caseView.GetAllEvents().Count()}" );
            }

        /// <summary>
        /// Writes one line per event of the given case, with the case's values first and the
        /// event's values after them. The header names every column of both tables. Without
        /// showAll, the value lines carry only Data-type columns.
        /// </summary>
        public static void ShowCase ( SuperCaseRow caseRow, bool showAll = false )
            {
            // A null row is rejected before its Table and Log are read.
            ArgumentNullException.ThrowIfNull( caseRow, nameof( caseRow ) );

            SuperLog log = caseRow.Table.Log;
            // show the columns
            foreach ( var column in log.CaseTable.ColumnList )
                {
                Console.Write( column.DisplayName + " (" + column.ColumnName + ")," );
                }
            foreach ( var column in log.EventTable.ColumnList )
                {
                Console.Write( column.DisplayName + " (" + column.ColumnName + ")," );
                }
            Console.WriteLine();

            // The case values are written again on each event line, so a case with 3 events gives
            // 3 lines that begin with the same case fields.
            foreach ( var eventRow in caseRow.Events )
                {
                foreach ( var column in log.CaseTable.ColumnList )
                    {
                    if ( showAll || column.ColumnType == SuperColumnType.Data )
                        {
                        Console.Write( string.Format( "{0},", caseRow.GetValue( column.ColumnName ) ) );
                        }
                    }

                foreach ( var column in log.EventTable.ColumnList )
                    {
                    if ( showAll || column.ColumnType == SuperColumnType.Data )
                        {
                        Console.Write( string.Format( "{0},", eventRow.GetValue( column.ColumnName ) ) );
                        }
                    }
                Console.WriteLine();
                }
            }

        /// <summary>
        /// Prints Data and System columns for the events of the first maxRows cases in view order.
        /// The limit counts cases, not lines, so 10 cases of 5 events each print 50 event lines.
        /// </summary>
        public static void ShowCases ( SuperCaseView caseView, int maxRows = 10 )
            {
            SuperLog log = caseView.CaseTable.Log;
            Console.WriteLine();
            Console.WriteLine( "Show Cases" );
            Console.WriteLine();
            // show the columns
            foreach ( var column in log.CaseTable.ColumnList )
                {
                if ( column.ColumnType == SuperColumnType.Data || column.ColumnType == SuperColumnType.System )
                    {
                    Console.Write( column.DisplayName + " (" + column.ColumnName + ")," );
                    }
                }
            foreach ( var column in log.EventTable.ColumnList )
                {
                if ( column.ColumnType == SuperColumnType.Data || column.ColumnType == SuperColumnType.System )
                    {
                    Console.Write( column.DisplayName + " (" + column.ColumnName + ")," );
                    }
                }
            Console.WriteLine();

            int count = 0;
            // The limit is checked only after a whole case has been written, so a maxRows of 0 or
            // less still prints the first case.
            foreach ( var caseRow in caseView.Rows )
                {
                foreach ( var eventRow in caseRow.Events )
                    {
                    foreach ( var column in log.CaseTable.ColumnList )
                        {
                        if ( column.ColumnType == SuperColumnType.Data || column.ColumnType == SuperColumnType.System )
                            {
                            Console.Write( string.Format( "{0},", caseRow.GetValue( column.ColumnName ) ) );
                            }
                        }

                    foreach ( var column in log.EventTable.ColumnList )
                        {
                        if ( column.ColumnType == SuperColumnType.Data || column.ColumnType == SuperColumnType.System )
                            {
                            Console.Write( string.Format( "{0},", eventRow.GetValue( column.ColumnName ) ) );
                            }
                        }
                    Console.WriteLine();
                    }
                count++;
                if ( count >= maxRows )
                    {
                    return;
                    }
                }
            }

        /// <summary>
        /// Like ShowCases, but writes one line per case with case values only and no event data.
        /// The header lists every case column, while the values are limited to Data and System
        /// columns.
        /// </summary>
        public static void ShowCaseAttributes ( SuperCaseView caseView, int maxRows = 10 )
            {
            SuperLog log = caseView.CaseTable.Log;
            Console.WriteLine();
            Console.WriteLine( "Show Cases" );
            Console.WriteLine();
            // show the columns
            foreach ( var column in log.CaseTable.ColumnList )
                {
                Console.Write( column.DisplayName + " (" + column.ColumnName + ")," );
                }
            Console.WriteLine();

            int count = 0;
            foreach ( var caseRow in caseView.Rows )
                {
                foreach ( var column in log.CaseTable.ColumnList )
                    {
                    if ( column.ColumnType == SuperColumnType.Data || column.ColumnType == SuperColumnType.System )
                        {
                        Console.Write( string.Format( "{0},", caseRow.GetValue( column.ColumnName ) ) );
                        }
                    }
                Console.WriteLine();
                // The count is checked after the line is written, so at least one case is printed
                // when the view has any rows.
                count++;
                if ( count >= maxRows )
                    {
                    return;
                    }
                }
            }

        /// <summary>
        /// For each of the first maxRows cases, writes every event as a block of "DisplayName
        /// (ColumnName) : value" lines, one line per requested column. Requested names the view
        /// does not have are skipped without a message.
        /// </summary>
        public static void ShowAFewCasesUsingSpecifColumns ( SuperCaseView caseView, string[] columnNames, int maxRows = 2 )
            {
            int count = 0;
            foreach ( var caseRow in caseView.Rows )
                {
                Console.WriteLine();
                Console.WriteLine( "Case: " + caseRow.CaseIdString );
                foreach ( var eventRow in caseRow.Events )
                    {
                    foreach ( var columnName in columnNames )
                        {
                        if ( caseView.HasColumn( columnName ) )
                            {
                            // A name that passes HasColumn but is not found by the log's GetColumn
                            // throws at this point.
                            var column = caseView.Log.GetColumn( columnName );
                            ArgumentNullException.ThrowIfNull( column, "column" );
                            // Case-sourced values are read from the case row and marked "(CASE)",
                            // so they appear again in every event block of that case.
                            if ( column.Source == SourceEnum.Case )
                                {
                                Console.WriteLine( string.Format( "{0} ({1}) : {2} (CASE)", column.DisplayName, column.ColumnName, caseRow.GetValue( columnName ) ) );
                                }
                            else
                                {
                                Console.WriteLine( string.Format( "{0} ({1}) : {2}", column.DisplayName, column.ColumnName, eventRow.GetValue( columnName ) ) );
                                }
                            }
                        }

                    Console.WriteLine();
                    }
                count++;
                if ( count >= maxRows )
                    {
                    return;
                    }
                }
            }

        /// <summary>
        /// Prints the case and event totals, the visible case column captions, then visible case
        /// values for the first maxRows cases after sorting by sortColumnName.
        /// </summary>
        public static void ShowCaseGrid ( SuperCaseView caseView, string sortColumnName, bool sorAscending, int maxRows )
            {
            SuperLog log = caseView.CaseTable.Log;
            Console.WriteLine();
            Console.WriteLine( $"Cases: {caseView.Rows.Count}, Events: {caseView.GetAllEvents().Count()}" );

            foreach ( var column in log.CaseTable.ColumnList )
                {
                if ( ! column.Hidden )
                    {
                    Console.Write( column.DisplayName + "," );
                    }
                }
            Console.WriteLine();

            IOrderedEnumerable<SuperCaseRow> caseEnumerator;
            // OrderBy and OrderByDescending are lazy, so the whole view is sorted when the foreach
            // starts, before the row limit is applied.
            if ( sorAscending )
                {
                caseEnumerator = caseView.Rows.OrderBy( c => c.GetValue( sortColumnName ) );
                }
            else
                {
                caseEnumerator = caseView.Rows.OrderByDescending( c => c.GetValue( sortColumnName ) );
                }

            int count = 0;
            foreach ( var caseRow in caseEnumerator )
                {
                foreach ( var column in log.CaseTable.ColumnList )
                    {
                    if ( ! column.Hidden )
                        {
                        Console.Write( string.Format( "{0},", caseRow.GetValue( column.ColumnName ) ) );
                        }
                    }
                Console.WriteLine();
                count++;
                // Returning here skips the trailing blank line, which is therefore written only
                // when the view has fewer than maxRows cases.
                if ( count >= maxRows )
                    {
                    return;
                    }
                }
            Console.WriteLine();
            }

        /// <summary>
        /// Flattens every event of the view, sorts the events by one column and writes the visible
        /// case values followed by the visible event values for the first maxRows events.
        /// </summary>
        public static void ShowEventGrid ( SuperCaseView caseView, string sortColumnName, bool sorAscending, int maxRows )
            {
            SuperLog log = caseView.CaseTable.Log;

            foreach ( var column in log.CaseTable.ColumnList )
                {
                if ( ! column.Hidden )
                    {
                    Console.Write( column.DisplayName + "," );
                    }
                }
            foreach ( var column in log.EventTable.ColumnList )
                {
                if ( ! column.Hidden )
                    {
                    Console.Write( column.DisplayName + "," );
                    }
                }
            Console.WriteLine();

            // The sort column must exist in the log. Otherwise the method throws after the header
            // has already been written.
            SuperColumn? sortColumn = log.GetColumn( sortColumnName );
            ArgumentNullException.ThrowIfNull( sortColumn, "sortColumn" );

            IOrderedEnumerable<SuperEventRow> eventEnumerator;
            if ( sorAscending )
                {
                // Event-sourced columns are read from the event itself. Case-sourced columns are
                // read from the event's parent case, so all events of one case share the same sort
                // key.
                if ( sortColumn.Source == SourceEnum.Event )
                    {
                    eventEnumerator = caseView.GetAllEvents().OrderBy( e => e.GetValue( sortColumnName ) );
                    }
                else
                    {
                    // An event with no case gets a null key, and the default comparer puts null
                    // keys before all others when sorting ascending.
                    eventEnumerator = caseView.GetAllEvents().OrderBy( e => e.Case?.GetValue( sortColumnName ) );
                    }
                }
            else
                {
                if ( sortColumn.Source == SourceEnum.Event )
                    {
                    eventEnumerator = caseView.GetAllEvents().OrderByDescending( e => e.GetValue( sortColumnName ) );
                    }
                else
                    {
                    eventEnumerator = caseView.GetAllEvents().OrderByDescending( e => e.Case?.GetValue( sortColumnName ) );
                    }
                }

            int count = 0;
            foreach ( var eventRow in eventEnumerator )
                {
                foreach ( var column in log.CaseTable.ColumnList )
                    {
                    if ( ! column.Hidden )
                        {
                        // Printing needs the parent case, so an event without one throws here,
                        // part way through the output.
                        ArgumentNullException.ThrowIfNull( eventRow.Case, "eventRow.Case" );
                        Console.Write( string.Format( "{0},", eventRow.Case.GetValue( column.ColumnName ) ) );
                        }
                    }
                foreach ( var column in log.EventTable.ColumnList )
                    {
                    if ( ! column.Hidden )
                        {
                        Console.Write( string.Format( "{0},", eventRow.GetValue( column.ColumnName ) ) );
                        }
                    }
                Console.WriteLine();
                count++;
                if ( count >= maxRows )
                    {
                    return;
                    }
                }
            }

        /// <summary>
        /// Lists every column of both tables, hidden ones included, in four groups: case base
        /// columns, case derived columns, event base columns and event derived columns. Each line
        /// shows the name, source, data type, column type and display format.
        /// </summary>
        public static void ShowColumns ( SuperLog log )
            {
            Console.WriteLine();
            Console.WriteLine( "--- Case Columns ---" );
            foreach ( var column in log.CaseTable.ColumnList.Where( p => ! p.IsDerived ) )
                {
                Console.WriteLine( $"{column.DisplayName} [{column.ColumnName}]({column.Source})-({column.DataType})-(ColumnType={column.ColumnType})--(DisplayFormat={column.DisplayFormat})" );
                }
            Console.WriteLine( "--- Case Columns - Derived ---" );
            foreach ( var column in log.CaseTable.ColumnList.Where( p => p.IsDerived ) )
                {
                Console.WriteLine( $"{column.DisplayName} [{column.ColumnName}]({column.Source})-({column.DataType})-(ColumnType={column.ColumnType})--(DisplayFormat={column.DisplayFormat})" );
                }
            Console.WriteLine( "--- Event Columns ---" );
            foreach ( var column in log.EventTable.ColumnList.Where( p => ! p.IsDerived ) )
                {
                Console.WriteLine( $"{column.DisplayName} [{column.ColumnName}]({column.Source})-({column.DataType})-(ColumnType={column.ColumnType})--(DisplayFormat={column.DisplayFormat})" );
                }

            Console.WriteLine( "--- Event Columns - Derived ---" );
            foreach ( var column in log.EventTable.ColumnList.Where( p => p.IsDerived ) )
                {
                Console.WriteLine( $"{column.DisplayName} [{column.ColumnName}]({column.Source})-({column.DataType})-(ColumnType={column.ColumnType})--(DisplayFormat={column.DisplayFormat})" );
                }
            Console.WriteLine( "--- End Columns ---" );
            Console.WriteLine();
            }

        /// <summary>
        /// Lists only Data-type columns. Hidden columns are removed from the event list but are
        /// still shown in the case list.
        /// </summary>
        public static void ShowDataColumns ( SuperLog log )
            {
            Console.WriteLine();
            Console.WriteLine( "--- Case Columns ---" );
            foreach ( var column in log.CaseTable.ColumnList.Where( p => p.ColumnType == SuperColumnType.Data ) )
                {
                Console.WriteLine( $"{column.DisplayName} [{column.ColumnName}]({column.Source})-({column.DataType})-(ColumnType={column.ColumnType})--(DisplayFormat={column.DisplayFormat})" );
                }

            Console.WriteLine( "--- Event Columns ---" );
            foreach ( var column in log.EventTable.ColumnList.Where( p => !p.Hidden && p.ColumnType == SuperColumnType.Data ) )
                {
                Console.WriteLine( $"{column.DisplayName} [{column.ColumnName}]({column.Source})-({column.DataType})-(ColumnType={column.ColumnType})--(DisplayFormat={column.DisplayFormat})" );
                }
            Console.WriteLine();
            }

        /// <summary>
        /// Renders the table through the ConsoleTools DataGrid with its header row visible. A null
        /// table prints nothing.
        /// </summary>
        public static void ShowNiceDataTable ( DataTable table, int maxRows = 0 )
            {
            if ( table == null )
                {
                return;
                }
            var dataTable = table;
            // A positive maxRows trims a copy of the table, so the caller's table keeps all its
            // rows. A value of 0 or less shows every row.
            if ( maxRows > 0 )
                {
                dataTable = ReduceRows( table, maxRows );
                }

            var dataGrid = DataGrid.BuildFrom( dataTable );
            dataGrid.HeaderRow.IsVisible = true;
            dataGrid.Display();
            }

        /// <summary>
        /// Writes the table name and size, then column headers and row values. A column counts as
        /// hidden when its "Hidden" extended property holds any non-null value, even false.
        /// </summary>
        public static void ShowDataTable ( DataTable table, int maxRows = 0, bool showHidden = false )
            {
            if ( table == null )
                {
                return;
                }
            Console.WriteLine();
            Console.WriteLine( $"Table: {table.TableName} [Rows: {table.Rows.Count}, Columns: {table.Columns.Count}] ---------------------------------" );
            foreach ( DataColumn column in table.Columns )
                {
                // The non-short-circuit "|" gives the same result as "||" here, because both
                // operands are plain booleans.
                if ( column.ExtendedProperties[ "Hidden" ] == null | showHidden )
                    {
                    string caption = column.Caption != null ? column.Caption : column.ColumnName;
                    Console.Write( $"{caption}[{column.ColumnName}]({column.DataType})," );
                    }
                }
            Console.WriteLine();
            int count = 0;
            foreach ( DataRow row in table.Rows )
                {
                foreach ( DataColumn column in table.Columns )
                    {
                    if ( column.ExtendedProperties[ "Hidden" ] == null )
                        {
                        Console.Write( $"{row[ column.ColumnName ]}," );
                        }
                    else if ( showHidden )
                        {
                        if ( row[ column.ColumnName ] is SuperCaseView caseView )
                            {
                            Console.Write( $"Cases: {caseView.Rows.Count}," );
                            }
                        }
                    }
                Console.WriteLine();
                count++;
                // A maxRows of 0 or less means no limit. For example, maxRows 3 returns right
                // after the third row is written.
                if ( maxRows > 0 && count >= maxRows )
                    {
                    return;
                    }
                }
            }

        /// <summary>
        /// Builds the same text as ShowDataTable with showHidden off and returns it instead of
        /// printing it. Hidden columns are always left out, and a null table gives an empty string.
        /// </summary>
        public static string DataTableToText ( DataTable table, int maxRows = 0 )
            {
            if ( table == null )
                {
                return "";
                }

            StringBuilder text = new StringBuilder( 0 );

            text.AppendLine();
            text.AppendLine( $"Table: {table.TableName} [Rows: {table.Rows.Count}, Columns: {table.Columns.Count}] ---------------------------------" );
            foreach ( DataColumn column in table.Columns )
                {
                if ( column.ExtendedProperties[ "Hidden" ] == null )
                    {
                    string caption = column.Caption != null ? column.Caption : column.ColumnName;
                    text.Append( $"{caption}[{column.ColumnName}]({column.DataType})," );
                    }
                }
            text.AppendLine();
            int count = 0;
            foreach ( DataRow row in table.Rows )
                {
                foreach ( DataColumn column in table.Columns )
                    {
                    if ( column.ExtendedProperties[ "Hidden" ] == null )
                        {
                        text.Append( $"{row[ column.ColumnName ]}," );
                        }
                    }
                text.AppendLine();
                count++;
                if ( maxRows > 0 && count >= maxRows )
                    {
                    return text.ToString();
                    }
                }
            return text.ToString();
            }

        /// <summary>
        /// Returns a copy of the table with only its first maxRows rows, and leaves the original
        /// untouched.
        /// </summary>
        private static DataTable ReduceRows ( DataTable table, int maxRows )
            {
            DataTable returnTable = table.Copy();
            // Rows are removed from the end backwards so the lower indices stay valid. For
            // example, 10 rows with maxRows 3 removes indices 9 down to 3 and keeps 0 to 2. When
            // maxRows is at least the row count, the loop does not run.
            for ( int rowLoop = table.Rows.Count - 1; rowLoop >= maxRows; rowLoop-- )
                {
                returnTable.Rows.RemoveAt( rowLoop );
                }
            return returnTable;
            }

        /// <summary>
        /// Prints the case and event counts before and after applying the filter, then the elapsed
        /// time, and returns the filtered view so the caller can chain further steps.
        /// </summary>
        public static SuperCaseView ShowFilterStats ( IFilter filter, SuperCaseView caseView )
            {
            // The stopwatch starts before the "Before" counts and stops after the "After" counts,
            // so the reported time includes counting both views as well as the filter itself.
            var sw = Stopwatch.StartNew();
            ShowCaseViewStats( "Before", caseView );

            var outputCaseView = filter.Filter( caseView );
            ShowCaseViewStats( "After", outputCaseView );

            Console.WriteLine( $"Filter {filter.GetType()} in : {sw.ElapsedMilliseconds} ms" );
            return outputCaseView;
            }

        /// <summary>
        /// Uses GetEventCount rather than enumerating GetAllEvents as ShowCaseViewInfo does.
        /// </summary>
        private static void ShowCaseViewStats ( string message, SuperCaseView caseView )
            {
            Console.WriteLine( $"{message} - Cases {caseView.Rows.Count}, Events: {caseView.GetEventCount()}" );
            }

        /// <summary>
        /// Runs the calculator, prints the message with the elapsed time between separator lines
        /// and returns the calculator's output unchanged. The time covers only the Calculate call.
        /// </summary>
        public static CalculatorOutputBase ShowCalculatorStats ( ICalculator<CalculatorOutputBase> calculator, SuperCaseView caseView, string message )
            {
            var sw = Stopwatch.StartNew();
            var output = calculator.Calculate( caseView );
            Console.WriteLine( "---------------------------------------------------------------------------------------" );
            Console.WriteLine( $"{message} - Calculator executed in : {sw.ElapsedMilliseconds} ms" );
            Console.WriteLine( "---------------------------------------------------------------------------------------" );
            return output;
            }

        /// <summary>
        /// Prints both totals between separator lines, taking the event total from GetEventCount.
        /// </summary>
        public static void CaseAndEventCount ( SuperCaseView caseView )
            {
            Console.WriteLine( "---------------------------------------------------------------------------------------" );
            Console.WriteLine( $"Cases: {caseView.Rows.Count}, Events: {caseView.GetEventCount()}" );
            Console.WriteLine( "---------------------------------------------------------------------------------------" );
            }

        /// <summary>
        /// Prints only the number of case rows in the view, between separator lines.
        /// </summary>
        public static void CaseCount ( SuperCaseView caseView )
            {
            Console.WriteLine( "---------------------------------------------------------------------------------------" );
            Console.WriteLine( $"Cases: {caseView.Rows.Count}" );
            Console.WriteLine( "---------------------------------------------------------------------------------------" );
            }

        /// <summary>
        /// Prints only the event total from GetEventCount, between separator lines.
        /// </summary>
        public static void EventCount ( SuperCaseView caseView )
            {
            Console.WriteLine( "---------------------------------------------------------------------------------------" );
            Console.WriteLine( $"Events: {caseView.GetEventCount()}" );
            Console.WriteLine( "---------------------------------------------------------------------------------------" );
            }

        /// <summary>
        /// Prints each distinct activity in sorted order with the number of events that carry it.
        /// </summary>
        public static void ShowActivities ( SuperCaseView caseView )
            {
            var activities = ( from e in caseView.GetAllEvents() select e.Activity ).Distinct().OrderBy( p => p );
            Console.WriteLine( "--- Activities ------------------------------------------------------------------------" );
            foreach ( var activity in activities )
                {
                // Each activity scans all events again, so the work grows with the number of
                // activities times the number of events.
                var activityCount = ( from e in caseView.GetAllEvents() where e.Activity == activity select e.Activity );
                Console.WriteLine( $"Activity: {activity}, Count: {activityCount.Count()}" );
                }
            Console.WriteLine( "---------------------------------------------------------------------------------------" );
            }

        /// <summary>
        /// Groups cases by Variant, orders the groups by case count from largest to smallest and
        /// prints the key and size of each, up to maxVariants groups. The sort is stable, so groups
        /// with equal counts keep the order in which their variant first appears among the rows.
        /// </summary>
        public static void ShowTopVariants ( SuperCaseView caseView, int maxVariants )
            {
            var variants = ( from c in caseView.Rows group c by c.Variant into grp orderby grp.Count() descending select grp ).ToArray();
            int count = 0;
            foreach ( var variant in variants )
                {
                Console.WriteLine( $"{variant.Key}: {variant.Count()}" );
                count++;
                // The limit is checked after printing, so a maxVariants of 0 or less still prints
                // the top variant.
                if ( count >= maxVariants )
                    {
                    return;
                    }
                }
            return;
            }
        }
    }
