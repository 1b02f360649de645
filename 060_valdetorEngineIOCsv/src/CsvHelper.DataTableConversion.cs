/*
 * Converts a typed DataTable into a SuperLog with separate case and event tables, and re-types or
 * anonymizes single columns of an intermediate conversion result. ConvertLogDataToSuperLog splits
 * the columns into case-level and event-level sets and declares them on the log's two tables. It
 * then sorts the rows by case id and time, creates one case row per run of equal case ids and one
 * event row per sorted input row, and validates the special columns. ChangeColumnType re-parses a
 * column's raw CSV strings into the typed table under a chosen type. AnonymizeColumn rewrites
 * those raw strings as numbered labels and then calls ChangeColumnType to rebuild the typed
 * column; both methods have two overloads that follow the same steps on different input objects.
 */
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using NReco.Csv;
using valdetor.Engine.Model;
using System.Diagnostics;

namespace valdetor.Engine.IO.Csv
{
    public partial class CsvHelper
    {
        /// <summary>
        /// The case id and timestamp columns must exist in typedDataTable, because the row indexer
        /// is used with their names. The timestamp column must also come out as a DateTime event
        /// column. Rows missing either value are reported on the console and then skipped.
        /// </summary>
        public SuperLog ConvertLogDataToSuperLog(DataTable typedDataTable, string caseIdColumnName, string timestampColumnName,
            string activityColumnName, string resourceColumnName, string startTimeColumnName, string expectedOrderColumnName, bool useDateOnlySorting)
        {
            var log = new SuperLog()
            {
                UseDateOnlySorting = useDateOnlySorting
            };

            // The case row count feeds column detection and sizes the case table, so both agree on
            // how many cases to expect.
            var caseRowCount = GetCaseRowCount(typedDataTable, caseIdColumnName);
            int progress = 0;

            var sw = Stopwatch.StartNew();
            // The call only produces the two column lists; the timing around it is written to the
            // console and has no effect on the result.
            GetColumnsForLogByDetectingCaseOrEventColumns(typedDataTable, caseIdColumnName, timestampColumnName,
                activityColumnName, resourceColumnName, startTimeColumnName, expectedOrderColumnName, caseRowCount,
                out List<SuperColumn> caseColumns, out List<SuperColumn> eventColumns);
            sw.Stop();
            Console.WriteLine($"GetColumnsForLogByDetectingCaseOrEventColumns: {sw.ElapsedMilliseconds} ms");

            // The case id is declared as String whatever type was detected, because its values are
            // stored as text below and the check after the loop requires String.
            foreach (var col in caseColumns)
            {
                var type = col.DataType;
                if (col.ColumnName == caseIdColumnName)
                    type = TypeEnum.String;
                if (col.ColumnName == null) throw new ArgumentNullException("col.ColumnName");
                log.CaseTable.AddColumn(col.ColumnName, type, false);
            }
            // FinishTableSetup has to follow every AddColumn call for this table, and no rows are
            // added until afterwards.
            log.CaseTable.FinishTableSetup(caseRowCount);

            // Activity and resource are forced to String so that the type checks near the end
            // pass; their values are stored with ToString.
            foreach (var col in eventColumns)
            {
                var type = col.DataType;
                if (col.ColumnName == activityColumnName || col.ColumnName == resourceColumnName)
                    type = TypeEnum.String;
                if (col.ColumnName == null) throw new ArgumentNullException("col.ColumnName");
                log.EventTable.AddColumn(col.ColumnName, type, false);
            }
            // The event table is sized from the full row count, including rows that the filter
            // below later drops.
            log.EventTable.FinishTableSetup(typedDataTable.Rows.Count);


            // This check runs before sorting because the date-only ordering casts the timestamp to
            // DateTime.
            var timestampColumn = log.EventTable.GetColumn(timestampColumnName);
            if (timestampColumn == null)
                throw new System.ArgumentException("The column named: " + timestampColumnName + " is not an event column");
            if (timestampColumn.DataType != TypeEnum.DateTime)
                throw new System.ArgumentException("The column named: " + timestampColumnName + " is not a datetime column");

            int rowNo = 0;
            // This pass only reports rows with an empty case id or timestamp; the Where filters
            // below then exclude those rows from the log.
            foreach (var row in typedDataTable.AsEnumerable())
            {
                rowNo++;
                if (row[caseIdColumnName] == System.DBNull.Value)
                    Console.WriteLine($"Row #{rowNo} has an empty case column");
                if (row[timestampColumnName] == System.DBNull.Value)
                    Console.WriteLine($"Row #{rowNo} has an empty activity time column");
            }

            OrderedEnumerableRowCollection<DataRow> orderRows;
            // Sorting by case id first keeps each case's events next to each other, which the
            // grouping loop relies on. For example, (B, 10:00), (A, 09:00), (A, 08:00) becomes A
            // 08:00, A 09:00, B 10:00.
            if (string.IsNullOrEmpty(expectedOrderColumnName))
                orderRows = typedDataTable.AsEnumerable().Where(p => p[timestampColumnName] != System.DBNull.Value && p[caseIdColumnName] != System.DBNull.Value)
                    .OrderBy(p => p[caseIdColumnName]).ThenBy(p => p[timestampColumnName]);
            else
            {
                // With date-only sorting, events of one case on the same calendar day are ordered
                // by the expected-order column and their time of day is ignored. So an event at
                // 15:00 with order 1 comes before one at 14:00 that day with order 2.
                if (useDateOnlySorting)
                    orderRows = typedDataTable.AsEnumerable().Where(p => p[timestampColumnName] != System.DBNull.Value && p[caseIdColumnName] != System.DBNull.Value)
                        .OrderBy(p => p[caseIdColumnName])
                        .ThenBy(p => ((DateTime)p[timestampColumnName]).Date)
                        .ThenBy(p => p[expectedOrderColumnName]);
                else
                    orderRows = typedDataTable.AsEnumerable().Where(p => p[timestampColumnName] != System.DBNull.Value && p[caseIdColumnName] != System.DBNull.Value)
                        .OrderBy(p => p[caseIdColumnName])
                        .ThenBy(p => p[timestampColumnName])
                        .ThenBy(p => p[expectedOrderColumnName]);
            }


            int rowCount = 0;
            // rowMax counts only the rows that pass the filter and is the denominator for
            // progress; when it is zero the loop body never runs.
            int rowMax = orderRows.Count();

            // currentCase is the case row that the current run of equal case ids belongs to.
            SuperCaseRow? currentCase = null;
            foreach (var row in orderRows)
            {
                var rowCaseId = $"{row[caseIdColumnName]}";
                // The row's case id is compared as formatted text with the text stored in the
                // current case row.
                string currentCaseId = currentCase == null ? "" : currentCase.GetValue(caseIdColumnName);

                // A new case row is started whenever the case id changes, so each distinct id in
                // the sorted sequence gives one case row. Its case-level values come from the
                // first row of the run, and the case columns of later rows in the run are not
                // read.
                if (currentCase == null || rowCaseId != currentCaseId)
                {
                    var index = log.CaseTable.GetNextRowIndex();
                    currentCase = new SuperCaseRow(log.CaseTable, index);
                    foreach (var col in caseColumns)
                    {
                        if (col.ColumnName != null)
                        {
                            if (col.ColumnName == caseIdColumnName)
                                currentCase.SetValue(col.ColumnName, row[col.ColumnName].ToString());
                            else
                            {
                                // DBNull is stored as a null value rather than passed through as
                                // DBNull.
                                if (row[col.ColumnName] == System.DBNull.Value)
                                    currentCase.SetValue(col.ColumnName, (string?)null);
                                else
                                {
                                    currentCase.SetValue(col.ColumnName, row[col.ColumnName]);
                                }
                            }
                        }
                    }

                    // The case row is registered in CaseView as soon as it is created, before any
                    // of its events are attached.
                    log.CaseView.Rows.Add(currentCase);
                }

                // Each sorted input row becomes exactly one event row, taking the next free index
                // in the event table.
                var evRow = new SuperEventRow(log.EventTable, log.EventTable.GetNextRowIndex());
                foreach (var col in eventColumns)
                {
                    if (col.ColumnName != null)
                    {
                        // Activity and resource go through ToString, so a DBNull there is stored
                        // as an empty string rather than null.
                        if (col.ColumnName == activityColumnName || col.ColumnName == resourceColumnName)
                            evRow.SetValue(col.ColumnName, row[col.ColumnName].ToString());
                        else
                        {
                            if (row[col.ColumnName] == System.DBNull.Value)
                                evRow.SetValue(col.ColumnName, (string?)null);
                            else
                            {
                                evRow.SetValue(col.ColumnName, row[col.ColumnName]);
                            }
                        }
                    }

                    // The event takes its internal case id from the raw case-id value of the
                    // current case row.
                    int? caseId = (int)currentCase.GetRawValue(caseIdColumnName);
                    evRow.SetInternalCaseId(caseId);
                }

                // The link is made in both directions: the event points to its case, and the case
                // lists the event.
                evRow.Case = currentCase;
                currentCase.AddEvent(evRow);
                rowCount++;
                // Progress is rounded to the nearest percent. With rowMax 3, row 1 gives (int)(0.5
                // + 33.33) = 33, and the event fires only when the value has risen by at least one
                // point.
                var percentProgress = (int)(0.5 + 100.0 * ((double)rowCount / rowMax));
                if (percentProgress >= progress + 1)
                {
                    progress = percentProgress;
                    ConvertToLogProgressChanged?.Invoke(new ProgressChangedEventArgs(percentProgress, null));
                }
            }

            // A final 100 is always raised, even when the last row already reported it.
            ConvertToLogProgressChanged?.Invoke(new ProgressChangedEventArgs(100, null));


            // The special names are recorded first because the checks below read them back from
            // the table properties.
            log.SetSpecialColumnNames(caseIdColumnName, timestampColumnName, activityColumnName, resourceColumnName, startTimeColumnName, expectedOrderColumnName);

            if (log.CaseTable.CaseIdColumnName == null) throw new ArgumentNullException("superLog.CaseTable.CaseIdColumnName");
            if (log.CaseTable.GetColumn(log.CaseTable.CaseIdColumnName).DataType != TypeEnum.String)
                throw new System.SystemException("The " + log.CaseTable.CaseIdColumnName + " column should be type String");

            if (log.EventTable.TimeColumnName == null) throw new ArgumentNullException("superLog.EventTable.TimeColumnName");
            if (log.EventTable.GetColumn(log.EventTable.TimeColumnName).DataType != TypeEnum.DateTime)
                throw new System.SystemException("The " + log.EventTable.TimeColumnName + " column should be type DateTime");

            if (log.EventTable.ActivityColumnName == null) throw new ArgumentNullException("superLog.EventTable.ActivityColumnName");
            if (log.EventTable.GetColumn(log.EventTable.ActivityColumnName).DataType != TypeEnum.String)
                throw new System.SystemException("The " + log.EventTable.ActivityColumnName + " column should be type String");

            // Resource and start time are optional, so their types are checked only when a name
            // was given.
            if (!string.IsNullOrEmpty(log.EventTable.ResourceColumnName) && log.EventTable.GetColumn(log.EventTable.ResourceColumnName).DataType != TypeEnum.String)
                throw new System.SystemException("The " + log.EventTable.ResourceColumnName + " column should be type String");

            if (!string.IsNullOrEmpty(log.EventTable.StartTimeColumnName) && log.EventTable.GetColumn(log.EventTable.StartTimeColumnName).DataType != TypeEnum.DateTime)
                throw new System.SystemException("The " + log.EventTable.StartTimeColumnName + " column should be type String");

            // Special columns are renamed and the tables finished only after every type check has
            // passed.
            log.RenameSpecialColumns();
            log.FinishTables(false);

            return log;
        }

        /// <summary>
        /// Change the detected column type for a specific column.
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="newType"></param>
        /// <param name="convertionResult"></param>
        /// <exception cref="ArgumentException"></exception>
        public static void ChangeColumnType(string columnName, TypeEnum newType, ConvertStringTableToTypedDataTableResult convertionResult)
        {
            // Only these seven types are accepted; any other TypeEnum value throws before anything
            // is changed.
            if (newType is not (TypeEnum.Int32 or TypeEnum.Double or TypeEnum.DateTime or TypeEnum.String or TypeEnum.Boolean or TypeEnum.TimeSpan or TypeEnum.Int64))
                throw new ArgumentException("This is not a supported column type");
            if (convertionResult.TypedLogTable == null)
                throw new ArgumentException("convertionResult.TypedLogTable == null");
            if (!convertionResult.TypedLogTable.HasColumn(columnName))
                throw new ArgumentException(columnName + " doesn't exist");

            var typedColumn = convertionResult.TypedLogTable.GetColumn(columnName);
            // The typed column is switched to the new type, and every cell is then refilled from
            // the raw CSV text by the loop below.
            typedColumn.ChangeType(newType);

            if (convertionResult.ColumnInfoList == null)
                throw new ArgumentException("convertionResult.ColumnInfoList == null");
            var colInfo = convertionResult.ColumnInfoList.GetColumnInfo(columnName);
            if (colInfo == null)
                throw new ArgumentException("ColumnInfoList doesn't have column name " + columnName);

            if (convertionResult.CsvDataTable == null)
                throw new ArgumentException("convertionResult.CsvDataTable == null");
            if (convertionResult.EncodingEtc == null)
                throw new ArgumentException("convertionResult.EncodingEtc == null");

            // The culture from the encoding settings is used for parsing, falling back to the
            // default culture when none was set.
            System.Globalization.CultureInfo? cultureInfo = convertionResult.EncodingEtc.FinalCulture;
            if (cultureInfo == null)
                cultureInfo = GetDefaultCulture();

            // Both counters are reset so that they describe only this conversion pass.
            colInfo.NullCount = 0;
            colInfo.ErrorCount = 0;
            // Row i of the CSV table fills row i of the typed table, so the CSV table needs at
            // least as many rows as the typed table.
            int rowmax = convertionResult.TypedLogTable.RowCount;
            for (int i = 0; i < rowmax; i++)
            {
                // A DBNull or any non-string cell yields null here and is counted as a null rather
                // than converted.
                var str = convertionResult.CsvDataTable.Rows[i][columnName] as string;
                if (str != null)
                {
                    var newLogValue = ConvertFromString(str, colInfo, cultureInfo);
                    // When the conversion returns null, SetValue is skipped and the typed cell
                    // keeps whatever value it had.
                    if (newLogValue != null)
                        typedColumn.SetValue(i, newLogValue);
                }
                else
                    colInfo.NullCount++;
            }
        }

        /// <summary>
        /// Replace all values in a column with Text 0001, text 0002 etc. The replacement values will be in the order they appear in the database.
        /// It will process columns of type String, Integer or Long.
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="convertionResult"></param>
        /// <returns></returns>
        public static ConvertToSuperLogResult AnonymizeColumn(string columnName, ConvertStringTableToTypedDataTableResult convertionResult)
        {
            // Problems are reported through the returned result instead of thrown; the first
            // failed check returns at once.
            var result = new ConvertToSuperLogResult();
            if (convertionResult.CsvDataTable == null)
                return result.AddErrorMessage("CsvDataTable is null");
            if (convertionResult.TypedLogTable == null)
                return result.AddErrorMessage("TypedLogTable is null");
            if (!convertionResult.TypedLogTable.HasColumn(columnName))
                return result.AddErrorMessage($"TypedLogTable dosen't have column: {columnName}");
            if (!convertionResult.CsvDataTable.Columns.Contains(columnName))
                return result.AddErrorMessage($"CsvDataTable dosen't have column: {columnName}");
            if (convertionResult == null)
                return result.AddErrorMessage("convertionResult == null");
            if (convertionResult.ColumnInfoList == null)
                return result.AddErrorMessage("convertionResult.ColumnInfoList == null");
            var colInfo = convertionResult.ColumnInfoList.GetColumnInfo(columnName);
            if (colInfo == null)
                return result.AddErrorMessage($"ColumnInfoList dosen't have column: {columnName}");

            var dt = colInfo.DetectedColumnType;
            // Only columns detected as String, Int32 or Int64 are anonymized.
            if (dt != TypeEnum.String && dt != TypeEnum.Int32 && dt != TypeEnum.Int64)
                return result.AddErrorMessage("Data type cannot be anonymized");

            // Change the input dataset to strings.
            colInfo.DesiredColumnType = TypeEnum.String;

            // Get the distinct values and change them into strings.
            var groups = convertionResult.CsvDataTable.AsEnumerable()
                .Select(row => new { row, valueText = row[columnName] as string })
                .Where(a => a.valueText != null)
                .GroupBy(a => a.valueText, a => a.row)
                .Select(grp => grp);

            // GroupBy yields groups in order of first appearance and reads all rows before the
            // first group. This is why rewriting cells inside the loop does not change the
            // grouping.
            int counter = 0;
            foreach (var group in groups)
            {
                counter++; // This means they will all start at 1
                foreach (var row in group)
                {
                    // Four-digit padding; from 10000 on, the number simply gets more digits.
                    row[columnName] = $"{columnName} {counter:0000}";
                }
            }

            // Re-do the columns
            ChangeColumnType(columnName, TypeEnum.String, convertionResult);

            return result;
        }

        /// <summary>
        /// Change the detected column type for a specific column.
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="newType"></param>
        /// <param name="detectColumnsResult"></param>
        /// <param name="csvFileSettings"></param>
        /// <exception cref="ArgumentException"></exception>
        public static void ChangeColumnType(string columnName, TypeEnum newType, DetectColumnsResult detectColumnsResult, CsvFileSettings csvFileSettings)
        {
            // This overload does the same work as the one above, but takes its data from a
            // DetectColumnsResult and its culture from CsvFileSettings.
            if (newType is not (TypeEnum.Int32 or TypeEnum.Double or TypeEnum.DateTime or TypeEnum.String or TypeEnum.Boolean or TypeEnum.TimeSpan or TypeEnum.Int64))
                throw new ArgumentException("This is not a supported column type");
            if (detectColumnsResult.TypedLogTable == null)
                throw new ArgumentException("TypedLogTable == null");
            if (!detectColumnsResult.TypedLogTable.HasColumn(columnName))
                throw new ArgumentException(columnName + " doesn't exist");

            var typedColumn = detectColumnsResult.TypedLogTable.GetColumn(columnName);
            typedColumn.ChangeType(newType);

            // An empty ColumnInfoList is rejected before the lookup by name.
            if (detectColumnsResult.ColumnInfoList.Length == 0)
                throw new ArgumentException("ColumnInfoList.Length == 0");
            var colInfo = detectColumnsResult.GetColumnInfo(columnName);
            if (colInfo == null)
                throw new ArgumentException("ColumnInfoList doesn't have column name " + columnName);

            if (detectColumnsResult.CsvDataTable == null)
                throw new ArgumentException("CsvDataTable == null");
            if (csvFileSettings.FileEncoding == null)
                throw new ArgumentException("csvFileSettings.FileEncoding == null");

            // The culture comes from the file settings, falling back to the default culture when
            // none is set.
            System.Globalization.CultureInfo? cultureInfo = csvFileSettings.CultureInfo;
            if (cultureInfo == null)
                cultureInfo = GetDefaultCulture();

            colInfo.NullCount = 0;
            colInfo.ErrorCount = 0;
            int rowmax = detectColumnsResult.TypedLogTable.RowCount;
            // Parsing, null counting and skipping of null conversions work the same way as in the
            // first overload.
            for (int i = 0; i < rowmax; i++)
            {
                var str = detectColumnsResult.CsvDataTable.Rows[i][columnName] as string;
                if (str != null)
                {
                    var newLogValue = ConvertFromString(str, colInfo, cultureInfo);
                    if (newLogValue != null)
                        typedColumn.SetValue(i, newLogValue);
                }
                else
                    colInfo.NullCount++;
            }
        }

        /// <summary>
        /// Replace all values in a column with Text 0001, text 0002 etc. The replacement values will be in the order they appear in the database.
        /// It will process columns of type String, Integer or Long.
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="detectColumnsResult"></param>
        /// <param name="csvFileSettings"></param>
        /// <returns></returns>
        public static ConvertToSuperLogResult AnonymizeColumn(string columnName, DetectColumnsResult detectColumnsResult, CsvFileSettings csvFileSettings)
        {
            // This overload follows the same steps as the first AnonymizeColumn, reporting errors
            // through the result.
            var result = new ConvertToSuperLogResult();
            if (detectColumnsResult.CsvDataTable == null)
                return result.AddErrorMessage("CsvDataTable is null");
            if (detectColumnsResult.TypedLogTable == null)
                return result.AddErrorMessage("TypedLogTable is null");
            if (!detectColumnsResult.TypedLogTable.HasColumn(columnName))
                return result.AddErrorMessage($"TypedLogTable dosen't have column: {columnName}");
            if (!detectColumnsResult.CsvDataTable.Columns.Contains(columnName))
                return result.AddErrorMessage($"CsvDataTable dosen't have column: {columnName}");
            if (detectColumnsResult == null)
                return result.AddErrorMessage("detectColumnsResult == null");
            if (detectColumnsResult.ColumnInfoList.Length == 0)
                return result.AddErrorMessage("ColumnInfoList.Length == 0");
            var colInfo = detectColumnsResult.GetColumnInfo(columnName);
            if (colInfo == null)
                return result.AddErrorMessage($"detectColumnsResult dosen't have column: {columnName}");

            var dt = colInfo.DetectedColumnType;
            if (dt != TypeEnum.String && dt != TypeEnum.Int32 && dt != TypeEnum.Int64)
                return result.AddErrorMessage("Data type cannot be anonymized");

            // Change the input dataset to strings.
            colInfo.DesiredColumnType = TypeEnum.String;

            // Get the distinct values and change them into strings.
            var groups = detectColumnsResult.CsvDataTable.AsEnumerable()
                .Select(row => new { row, valueText = row[columnName] as string })
                .Where(a => a.valueText != null)
                .GroupBy(a => a.valueText, a => a.row)
                .Select(grp => grp);

            int counter = 0;
            foreach (var group in groups)
            {
                counter++; // This means they will all start at 1
                foreach (var row in group)
                {
                    row[columnName] = $"{columnName} {counter:0000}";
                }
            }

            // Re-do the columns
            ChangeColumnType(columnName, TypeEnum.String, detectColumnsResult, csvFileSettings);

            return result;
        }
    }
}
