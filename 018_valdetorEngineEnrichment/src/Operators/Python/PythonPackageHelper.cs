/*
 * Moves case and event data of a case view out to CSV files with schema for a Python package, and
 * applies the tables read back to the log. On export, WriteDataFiles splits the requested column
 * names between the case and event tables and calls WriteCaseTable and WriteEventTable. Those two
 * add the key columns that the import side matches on: the case id, and for events also the
 * activity, time and internal event index. On import, the files are read into DataTables.
 * UpdateCaseValues then matches rows by case id string and UpdateNewValues by internal event
 * index, converting cells back through ConvertToSuperValue and writing only values that changed.
 * AddNewEventRows appends events to existing cases, and GetRemovedEventIndexes and
 * GetRemovedCaseIds find view entries missing from the returned tables.
 */
namespace valdetor.Engine.Enrichment.Operators.Python
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using valdetor.Engine.IO.Parquet;
    using valdetor.Engine.Model;
    using valdetor.Engine.Model.Super;
    using valdetor.Engine.Python;
    using valdetor.SuperLogging;

    /// <summary>
    /// Utility helper class to work with Python packages that enrich case and event data
    /// </summary>
    public class PythonPackageHelper
    {
        /// <summary>
        /// Generates the data file for a Python package
        /// </summary>
        /// <param name = "caseView">The view of the data that will be enriched</param>
        /// <param name = "columnNames">The list of columns to export</param>
        /// <param name = "caseFilename">The filename for the generated case data file</param>
        /// <param name = "eventFilename">The filename for the generated data file</param>
        public static void WriteDataFiles(SuperCaseView caseView, string[] columnNames, string caseFilename, string eventFilename)
        {
            // All three key column names must be set before anything is written; the checks run in
            // this order and the first missing one throws ArgumentNullException.
            var log = caseView.Log;
            if (log.CaseTable.CaseIdColumnName == null)
            {
                throw new ArgumentNullException("log.CaseTable.CaseIdColumnName");
            }

            if (log.EventTable.ActivityColumnName == null)
            {
                throw new ArgumentNullException("log.EventTable.ActivityColumnName");
            }

            if (log.EventTable.TimeColumnName == null)
            {
                throw new ArgumentNullException("log.EventTable.TimeColumnName");
            }

            // Null names, the case id and names not in the case table are dropped here, and
            // WriteCaseTable appends the case id again. The case file is written only when at
            // least one other case column remains, so a request naming only event columns writes
            // no case file.
            var caseColumnsToWrite = columnNames.Where(c => c != null && c != log.CaseTable.CaseIdColumnName && log.CaseTable.HasColumn(c));
            if (caseColumnsToWrite.Any())
            {
                WriteCaseTable(caseView, caseFilename, caseColumnsToWrite.ToArray());
            }

            ExportedEventResult eventData = new ExportedEventResult();
            // This test counts the activity and time names, while the list passed on excludes them
            // because WriteEventTable re-adds them. Example: a request naming only the activity
            // column gives an empty list, yet the event file is still written with case id,
            // activity, time and internal event index. An empty or all-null columnNames writes
            // neither file.
            var eventColumnNames = columnNames.Where(c => c != null && log.EventTable.HasColumn(c));
            if (eventColumnNames.Any())
            {
                var eventColumnsToWrite = columnNames.Where(c => c != null && c != log.EventTable.ActivityColumnName && c != log.EventTable.TimeColumnName && log.EventTable.HasColumn(c));
                WriteEventTable(caseView, eventFilename, eventColumnsToWrite.ToArray());
            }
        }


        /// <summary>
        /// Generates the data file for a Python package
        /// </summary>
        /// <param name = "caseView">The view of the data that will be enriched</param>
        /// <param name = "caseFilename">The filename for the generated case data file</param>
        /// <param name = "caseColumnNames">The list of case columns to export</param>
        public static void WriteCaseTable(SuperCaseView caseView, string caseFilename, string[] caseColumnNames)
        {
            // Checked again here so that a direct call fails the same way as a call through
            // WriteDataFiles.
            var log = caseView.Log;
            if (log.CaseTable.CaseIdColumnName == null)
            {
                throw new ArgumentNullException("log.CaseTable.CaseIdColumnName");
            }

            // The names are copied so the caller's array is not changed, and the case id is
            // appended last only when absent, so it never becomes a duplicate column.
            List<string> columnNameList = new List<string>(caseColumnNames);
            if (!columnNameList.Contains(log.CaseTable.CaseIdColumnName))
            {
                columnNameList.Add(log.CaseTable.CaseIdColumnName);
            }

            // Schema pass: each column's .NET type comes from GetColumnType, and a name the log
            // does not know throws before any row is built.
            DataTable caseData = new System.Data.DataTable();
            foreach (var columnName in columnNameList)
            {
                var column = log.GetColumn(columnName);

                if (column == null)
                {
                    throw new ArgumentNullException("column");
                }

                caseData.Columns.Add(columnName, GetColumnType(column));
            }

            // One DataRow is built per case row of the view, so the file holds only the view's
            // cases.
            foreach (var row in caseView.Rows)
            {
                var pyRow = caseData.NewRow();
                foreach (var columnName in columnNameList)
                {
                    var column = log.GetColumn(columnName);
                    if (column == null)
                    {
                        throw new ArgumentNullException("column");
                    }

                    // A null value leaves the cell unassigned, so it keeps the DataTable's DBNull
                    // default.
                    var pyValue = GetPythonValue(row.GetValue(columnName), column.DataType);
                    if (pyValue is not null)
                    {
                        pyRow[columnName] = pyValue;
                    }
                }
                caseData.Rows.Add(pyRow);
            }

            TableIOHelper.WriteToCsvWithSchema(caseData, caseFilename);
        }

        /// <summary>
        /// Maps a column's data type to the .NET type of its DataTable column.
        /// </summary>
        private static Type GetColumnType(SuperColumn column)
        {
            // Single columns are mapped explicitly to float; every other data type uses
            // TypeHelper's mapping.
            if (column.DataType == TypeEnum.Single)
            {
                return typeof(float);
            }

            return TypeHelper.GetType(column.DataType);
        }

        private static object GetPythonValue(object? value, TypeEnum dataType)
        {
            if (value == null)
            {
                return null;
            }

            // TimeSpan values are exported as a number of seconds, e.g. 1 minute 30 seconds
            // becomes 90.0; null and all other values pass through unchanged.
            if (value is TimeSpan tValue)
            {
                return tValue.TotalSeconds;
            }
            return value;
        }

        /// <summary>
        /// Generates the data file for a Python package
        /// </summary>
        /// <param name = "caseView">The view of the data that will be enriched</param>
        /// <param name = "eventFilename">The filename for the generated data file</param>
        /// <param name = "eventColumnNames">The list of columns to export</param>
        public static void WriteEventTable(SuperCaseView caseView, string eventFilename, string[] eventColumnNames)
        {
            var log = caseView.Log;
            // Activity and time must be set because both are exported for every event.
            if (log.EventTable.ActivityColumnName == null)
            {
                throw new ArgumentNullException("log.EventTable.ActivityColumnName");
            }

            if (log.EventTable.TimeColumnName == null)
            {
                throw new ArgumentNullException("log.EventTable.TimeColumnName");
            }

            // Missing keys are appended after the requested columns in this order: activity, time,
            // then the internal event index. UpdateNewValues and GetRemovedEventIndexes later use
            // that index to match returned rows to events.
            List<string> columnNameList = new List<string>(eventColumnNames);
            if (!columnNameList.Contains(log.EventTable.ActivityColumnName))
            {
                columnNameList.Add(log.EventTable.ActivityColumnName);
            }
            if (!columnNameList.Contains(log.EventTable.TimeColumnName))
            {
                columnNameList.Add(log.EventTable.TimeColumnName);
            }
            if (!columnNameList.Contains(TableConstants.InternalEventIndex))
            {
                columnNameList.Add(TableConstants.InternalEventIndex);
            }

            var eventData = new System.Data.DataTable();
            // The case id column comes first and is always text. It is filled from each event's
            // case rather than from an event column.
            eventData.Columns.Add(log.CaseTable.CaseIdColumnName, typeof(string));
            foreach (var columnName in columnNameList)
            {
                SuperColumn? column = log.EventTable.GetColumn(columnName);
                eventData.Columns.Add(columnName, TypeHelper.GetType(column.DataType));
            }

            // One row is built per event of every case in the view, and null values keep the
            // DBNull default. Unlike WriteCaseTable, values are copied as read, with no TimeSpan
            // conversion.
            foreach (var row in caseView.GetAllEvents())
            {
                var pyRow = eventData.NewRow();
                var CaseIdString = row.Case.CaseIdString;
                pyRow[log.CaseTable.CaseIdColumnName] = CaseIdString;

                foreach (var columnName in columnNameList)
                {
                    var value = row.GetValue(columnName);
                    if (value != null)
                    {
                        pyRow[columnName] = value;
                    }
                }
                eventData.Rows.Add(pyRow);
            }

            TableIOHelper.WriteToCsvWithSchema(eventData, eventFilename);
        }

        /// <summary>
        /// Reads the new case values from Python and then sets them back in the mine
        /// </summary>
        public static System.Data.DataTable ReadCaseTable(string caseFilename)
        {
            // Only loads the file with its schema; UpdateCaseValues and GetRemovedCaseIds then
            // work on the returned table.
            return TableIOHelper.ReadFromCsvFileWithSchema(caseFilename);
        }

        /// <summary>
        /// Reads the new event values from Python and then sets them back in the mine
        /// </summary>
        public static System.Data.DataTable ReadEventTable(string eventFilename)
        {
            // Only loads the file with its schema; UpdateNewValues, AddNewEventRows and
            // GetRemovedEventIndexes then work on the returned table.
            return TableIOHelper.ReadFromCsvFileWithSchema(eventFilename);
        }

        /// <summary>
        /// Updates the case values in the view based on the new case data
        /// </summary>
        public static void UpdateCaseValues(SuperCaseView caseView, System.Data.DataTable caseTable, SuperColumn[] changedCaseColumns)
        {
            // Index of the view's cases by case id string. Dictionary.Add throws on a duplicate
            // id, so ids must be unique in the view.
            Dictionary<string, SuperRow> cases = new Dictionary<string, SuperRow>();
            foreach (var item in caseView.Rows)
            {
                var CaseIdString = item.CaseIdString;
                cases.Add(CaseIdString, item);
            }

            var caseIdColumnName = caseView.CaseTable.CaseIdColumnName;
            if (caseIdColumnName == null)
            {
                throw new System.ArgumentNullException("caseIdColumnName");
            }

            foreach (System.Data.DataRow row in caseTable.Rows)
            {
                object? rowCaseId = row[caseIdColumnName];
                // The cell is matched by its string form, so an int id 42 matches a case whose id
                // string is "42", and a DBNull cell formats as an empty string. Rows whose id is
                // not in the view are skipped, so new case rows in the returned table have no
                // effect here.
                string? caseIdStr = $"{rowCaseId}";

                SuperRow item;
                if (false == cases.TryGetValue(caseIdStr, out item))
                {
                    continue;
                }

                // Columns are filtered in this order: the case id is never updated, an unknown
                // column throws, and hidden columns or columns not of type Data or Calculated are
                // skipped silently.
                foreach (var column in changedCaseColumns)
                {
                    var columnName = column.ColumnName;
                    if (columnName == null)
                    {
                        throw new System.ArgumentNullException("columnName");
                    }

                    if (columnName == caseIdColumnName)
                    {
                        continue;
                    }

                    var columnForMine = caseView.Log.GetColumn(column.ColumnName);
                    if (columnForMine == null)
                    {
                        throw new System.ArgumentException("The column " + column.ColumnName + " does not exist in the process log");
                    }

                    if (columnForMine.Hidden)
                    {
                        continue;
                    }

                    if ((columnForMine.ColumnType != SuperColumnType.Data) && (columnForMine.ColumnType != SuperColumnType.Calculated))
                    {
                        continue;
                    }

                    // The cell is converted to the column's DataType, so e.g. a double 3.0 read
                    // back for an Int32 column becomes 3.
                    var value = PythonPackageHelper.ConvertToSuperValue(row[columnName], columnForMine);
                    var oldValue = item.GetValue(columnName);

                    // Write rule: a null result clears a non-null old value, a value fills a null
                    // old one, a differing runtime type throws, and an equal value makes no
                    // SetValue call. Example: old 5 and new 5 write nothing, old 5 and new 7 write
                    // 7, old null and a DBNull cell write nothing.
                    if (value == null)
                    {
                        if (oldValue != null)
                        {
                            item.SetValue(columnName, null);
                        }
                        continue;
                    }

                    if (oldValue == null)
                    {
                        item.SetValue(columnName, value);
                        continue;
                    }

                    var oldType = oldValue.GetType();
                    if (oldType != value.GetType())
                    {
                        throw new ArgumentException(string.Format("The type of the value is not the same as the type of the column. ColumnName: {0} Value: {1} Type: {2} CurrentValue: {3} Type: {4}", columnName, value, value.GetType(), oldValue, oldValue.GetType()));
                    }

                    if (!oldValue.Equals(value))
                    {
                        item.SetValue(columnName, value);
                    }
                }
            }
        }

        /// <summary>
        /// Appends rows of the returned event table as new events of existing cases. eventTable
        /// supplies the columns to copy and addedRows the rows to add.
        /// </summary>
        public static void AddNewEventRows(SuperLog log, System.Data.DataTable eventTable, List<DataRow> addedRows)
        {
            // Every new row needs a case id, an activity and a time, so all three column names
            // must be set.
            if (log.CaseTable.CaseIdColumnName == null)
            {
                throw new ArgumentNullException("log.CaseTable.CaseIdColumnName");
            }

            if (log.EventTable.ActivityColumnName == null)
            {
                throw new ArgumentNullException("log.EventTable.ActivityColumnName");
            }

            if (log.EventTable.TimeColumnName == null)
            {
                throw new ArgumentNullException("log.EventTable.TimeColumnName");
            }

            Log.Information($"AddNewEventRows - Adding {addedRows.Count} new rows");
            // Capacity is raised once, to the current row count plus every added row (e.g. 1000 +
            // 20 = 1020), before any row is taken; ShrinkRowCapacity follows after the loop.
            log.EventTable.ExpandRowCapacity(log.EventTable.RowCount + addedRows.Count);
            // Cases are looked up by case id string over the log's case view; a duplicate id makes
            // Add throw.
            Dictionary<string, SuperCaseRow> dict = new Dictionary<string, SuperCaseRow>();
            foreach (var item in log.CaseView.Rows)
            {
                var CaseIdString = item.CaseIdString;
                dict.Add(CaseIdString, item);
            }

            int addedCount = 0;
            foreach (System.Data.DataRow row in addedRows)
            {
                // Because of the as casts, a cell of the wrong type counts as missing and throws
                // ValdetorEngineException just as DBNull does. Examples are an id stored as a
                // number or a time stored as text.
                string? caseId = row[log.CaseTable.CaseIdColumnName] as string;
                if (caseId == null)
                {
                    throw new valdetor.Types.ValdetorEngineException("New event rows must have a CaseId value");
                }

                string? activity = row[log.EventTable.ActivityColumnName] as string;
                if (activity == null)
                {
                    throw new valdetor.Types.ValdetorEngineException("New event rows must have a ActivityName value");
                }

                DateTime? time = row[log.EventTable.TimeColumnName] as DateTime?;
                if (time == null)
                {
                    throw new valdetor.Types.ValdetorEngineException("New event rows must have a ActivityTime value");
                }

                SuperCaseRow superCaseRow;
                // A row for an unknown case is logged as an error and skipped, and the remaining
                // rows are still processed.
                if (dict.TryGetValue(caseId, out superCaseRow))
                {
                    // The new event gets a slot for this case and the internal case id of the
                    // case's first existing event, so the case must already hold at least one
                    // event.
                    SuperEventRow superEventRow = log.EventTable.GetNextAvailableRow(superCaseRow);

                    superEventRow.SetInternalCaseId(superCaseRow.Events[0].InternalCaseId);

                    superEventRow.SetValue(log.EventTable.ActivityColumnName, activity);
                    superEventRow.SetValue(log.EventTable.TimeColumnName, time);
                    addedCount++;

                    // Every other column of the returned table is copied, including activity and
                    // time a second time. The case id and internal event index are skipped, and
                    // empty cells leave the new event's value unset.
                    foreach (DataColumn column in eventTable.Columns)
                    {
                        if (column.ColumnName != log.CaseTable.CaseIdColumnName && column.ColumnName != TableConstants.InternalEventIndex)
                        {
                            var value = row[column.ColumnName];
                            if (value != System.DBNull.Value)
                            {
                                superEventRow.SetValue(column.ColumnName, value);
                            }
                        }
                    }
                }
                else
                {
                    valdetor.SuperLogging.Log.Error($"The case with CaseId: ({caseId}) couldn't be found");
                }
            }

            Log.Information($"AddNewEventRows - Added {addedCount} new rows");
            log.EventTable.ShrinkRowCapacity();
            // Called once, after every new row has been written.
            log.FinishTables(false);
        }

        /// <summary>
        /// Updates the event values in the view based on the new event data
        /// </summary>
        public static void UpdateNewValues(SuperCaseView caseView, System.Data.DataTable eventTable,  SuperColumn[] changedEventColumns)
        {
            // Events are keyed by their internal event index, which must be stored as an int; a
            // duplicate index makes Add throw.
            Dictionary<int, SuperRow> events = new Dictionary<int, SuperRow>();
            var eventsInView = caseView.GetAllEvents();
            foreach (var item in eventsInView)
            {
                events.Add((int)item.GetValue(TableConstants.InternalEventIndex), item);
            }

            foreach (System.Data.DataRow row in eventTable.Rows)
            {
                // Rows with an empty index, and rows whose index is not in the view, are skipped.
                // Convert.ToInt32 accepts an index read back as int, long or double.
                var eventIndexObj = row[TableConstants.InternalEventIndex];
                if (eventIndexObj == System.DBNull.Value)
                {
                    continue;
                }

                var eventIndex = System.Convert.ToInt32(eventIndexObj);

                SuperRow item;
                if (false == events.TryGetValue(eventIndex, out item))
                {
                    continue;
                }

                // The same filters as in UpdateCaseValues apply, plus the internal event index is
                // never updated. An unknown column throws ValdetorEngineException here rather than
                // ArgumentException.
                foreach (var column in changedEventColumns)
                {
                    var columnName = column.ColumnName;
                    if (columnName == null)
                    {
                        throw new System.ArgumentNullException("columnName");
                    }

                    if (columnName == caseView.Log.CaseTable.CaseIdColumnName)
                    {
                        // we do not update the CaseId
                        continue;
                    }

                    if (columnName == TableConstants.InternalEventIndex)
                    {
                        // we do not update the event index
                        continue;
                    }

                    var columnForMine = caseView.Log.EventTable.GetColumn(columnName);
                    if (columnForMine == null)
                    {
                        throw new valdetor.Types.ValdetorEngineException("The event column " + column.ColumnName + " does not exist in the process log");
                    }

                    if (columnForMine.Hidden)
                    {
                        // we can't update a hidden column
                        continue;
                    }

                    if ((columnForMine.ColumnType != SuperColumnType.Data) && (columnForMine.ColumnType != SuperColumnType.Calculated))
                    {
                        // we can't update connection columns.
                        continue;
                    }

                    // The same write rule as in UpdateCaseValues applies: only real changes call
                    // SetValue, and a runtime type mismatch throws.
                    var value = PythonPackageHelper.ConvertToSuperValue(row[columnName], columnForMine);
                    var oldValue = item.GetValue(columnName);

                    if (value == null)
                    {
                        if (oldValue != null)
                        {
                            item.SetValue(columnName, null);
                        }
                        continue;
                    }

                    if (oldValue == null)
                    {
                        item.SetValue(columnName, value);
                        continue;
                    }

                    var oldType = oldValue.GetType();
                    if (oldType != value.GetType())
                    {
                        throw new ArgumentException(string.Format("The type of the value is not the same as the type of the column. ColumnName: {0} Value: {1} Type: {2} CurrentValue: {3} Type: {4}", columnName, value, value.GetType(), oldValue, oldValue.GetType()));
                    }

                    if (!oldValue.Equals(value))
                    {
                        // here is a value change
                        item.SetValue(columnName, value);
                    }
                }
            }
        }

        /// <summary>
        /// Converts a cell read back from the package into the column's DataType for the update
        /// methods, where null means no value.
        /// </summary>
        private static object? ConvertToSuperValue(object tableValue, SuperColumn superColumn)
        {
            // DBNull becomes null for every type. The numeric, boolean and date cases use Convert,
            // so a string "12" for an Int32 column gives 12, while unparsable text throws
            // FormatException.
            if (tableValue == DBNull.Value)
            {
                return null;
            }
            switch (superColumn.DataType)
            {
                case TypeEnum.String:
                    return Convert.ToString(tableValue);

                case TypeEnum.Int32:
                    return Convert.ToInt32(tableValue);

                case TypeEnum.Int64:
                    return Convert.ToInt64(tableValue);

                case TypeEnum.Boolean:
                    return Convert.ToBoolean(tableValue);

                case TypeEnum.Single:
                    // A NaN becomes null, so in the update methods a NaN cell clears the stored
                    // value instead of being written.
                    var singleValue = Convert.ToSingle(tableValue);
                    if (float.IsNaN(singleValue))
                    {
                        return null;
                    }
                    return singleValue;

                case TypeEnum.Double:
                    var doubleValue = Convert.ToDouble(tableValue);
                    if (double.IsNaN(doubleValue))
                    {
                        return null;
                    }
                    return doubleValue;

                case TypeEnum.DateTime:
                    return Convert.ToDateTime(tableValue);

                case TypeEnum.Guid:
                    // A Guid passes as is and a string is parsed. An unparsable string, any other
                    // type, or a DataType with no case here returns null, which the update methods
                    // treat as a cleared value.
                    if (tableValue.GetType() == typeof(System.Guid))
                    {
                        return tableValue;
                    }

                    if (tableValue is string subValue)
                    {
                        Guid value5;
                        if (System.Guid.TryParse(subValue, out value5))
                        {
                            return value5;
                        }
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Finds the view's events whose internal event index no longer appears in the returned
        /// event table.
        /// </summary>
        internal static int[] GetRemovedEventIndexes(SuperCaseView caseView, System.Data.DataTable eventTable)
        {
            HashSet<int> indexesInEventTable = new HashSet<int>();
            foreach (var row in eventTable.Rows)
            {
                // Empty index cells are skipped. Other cells are converted whether the CSV reader
                // returned them as int, long or double.
                object indexObj = ((System.Data.DataRow)row)[TableConstants.InternalEventIndex];
                int? index = indexObj == System.DBNull.Value ? (int?)null : System.Convert.ToInt32(indexObj);
                if (index != null)
                {
                    indexesInEventTable.Add((int)index);
                }
            }

            // View indexes are read with as int?, so events whose index is null or not an int are
            // left out of the comparison. Except returns each missing index once: view {1, 2, 3}
            // and table {1, 3} give [2].
            var currentIndexes = (caseView.GetAllEvents().Select(e => new { e = e, index = e.GetValue(TableConstants.InternalEventIndex) as int?})
                .Where(a => a.index != null).Select(a => (int)a.index)).ToArray();

            var eventIndexesToRemove = currentIndexes.Except(indexesInEventTable).ToArray(); // get all the elements in currentIndexes that are not present in indexesInEventTable

            valdetor.SuperLogging.Log.Information($"currentIndexes: {currentIndexes.Length}, indexesInEventTable: {indexesInEventTable.Count}, eventIndexesToRemove: {eventIndexesToRemove.Length}");
            return eventIndexesToRemove;
        }

        /// <summary>
        /// Finds the view's cases whose id no longer appears in the returned case table.
        /// </summary>
        internal static string[] GetRemovedCaseIds(SuperCaseView caseView, System.Data.DataTable caseTable)
        {
            if (caseView.CaseTable.CaseIdColumnName == null)
            {
                throw new ArgumentNullException("caseView.CaseTable.CaseIdColumnName");
            }

            HashSet<string> caseIdsInCaseTable = new HashSet<string>();
            foreach (var row in caseTable.Rows)
            {
                // Ids are compared by their string form. Null or empty ids are ignored. Any view
                // case without a matching non-empty id in the returned table is reported as removed.
                string? caseId = $"{((System.Data.DataRow)row)[caseView.CaseTable.CaseIdColumnName]}";
                if (!string.IsNullOrEmpty(caseId))
                {
                    caseIdsInCaseTable.Add((string)caseId);
                }
            }

            // Example: view cases A, B, C and returned ids A, C give [B]; Except reports a
            // duplicated view id only once.
            var currentIndexes = (from p in caseView.Rows select p.CaseIdString).ToArray();

            var eventIndexesToRemove = currentIndexes.Except(caseIdsInCaseTable).ToArray(); // get all the elements in currentIndexes that are not present in caseIdsInCaseTable
            return eventIndexesToRemove;
        }
    }
}
