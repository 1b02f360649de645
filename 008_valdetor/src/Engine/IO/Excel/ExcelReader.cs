/*
 * Loads an xlsx workbook through NanoXLSX and turns one worksheet into a DataTable, using row
 * skipRows as the header and every later row up to the last populated one as data. The file-path
 * overloads check that the file exists and open a read-only shared stream, and the byte-array
 * overloads wrap a MemoryStream; both then call the Stream overloads. ReadExcelFile keeps cell
 * objects and converts date- and time-formatted numbers, while ReadExcelFileToStringTable keeps
 * text. The typed and auto-typed readers pass those tables to ConvertFromObjectToTyped, which
 * picks each column's type from its first usable value and converts every cell with SafeConvert.
 */
using System;
using System.IO;
using System.Linq;
using System.Data;
using valdetor.Engine.IO.Csv;
using System.Globalization;

namespace valdetor.Engine.IO.Excel
{
    public class ExcelReader
    {
        /// <summary>
        /// Reads an excel byte array into a DataTable
        /// </summary>
        /// <param name="excelArray"></param>
        /// <returns></returns>
        public DataTable ReadExcelFile(byte[] excelArray, int skipRows = 0, String worksheetName = null)
        {
            // The bytes are wrapped so that the Stream overload does all the parsing, sheet
            // selection and header handling.
            MemoryStream stream = new MemoryStream(excelArray);
            return ReadExcelFile(stream, skipRows, worksheetName);
        }

        /// <summary>
        /// Reads an excel file into a DataTable
        /// </summary>
        /// <param name="filenameExcel"></param>
        /// <returns></returns>
        public DataTable ReadExcelFile(String filenameExcel, int skipRows = 0, String worksheetName = null)
        {
            // Checking first gives a FileNotFoundException that names the path. FileShare.Read
            // leaves the file readable by others while it is open, and the using declaration
            // closes the stream when the method returns, after the Stream overload has finished.
            if (!File.Exists(filenameExcel))
                throw new FileNotFoundException("File not found: " + filenameExcel);

            using FileStream stream = new FileStream(filenameExcel, FileMode.Open, FileAccess.Read, FileShare.Read);
            return ReadExcelFile(stream, skipRows, worksheetName);
        }

        /// <summary>
        /// Reads an excel file into a DataTable
        /// </summary>
        /// <param name="fileStream"></param>
        /// <returns></returns>
        public DataTable ReadExcelFile(Stream fileStream, int skipRows = 0, String worksheetName = null)
        {
            var workbook = NanoXLSX.Workbook.Load(fileStream);

            NanoXLSX.Worksheet worksheet = null;
            // A null name selects the sheet at index 0, the first one; a given name is passed to
            // the lookup unchanged.
            if (worksheetName != null)
            {
                worksheet = workbook.GetWorksheet(worksheetName);
            }
            else
            {
                worksheet = workbook.GetWorksheet(0);
            }
            DataTable result = new DataTable();
            // rowNum is the zero-based header row: with skipRows = 2 the third row supplies column
            // names and data starts on the fourth. Cells in the skipped rows are never read as
            // values, but they still count towards maxColumn.
            int rowNum = skipRows;
            // maxColumn is the highest populated column index and the loop is inclusive, so a
            // sheet whose furthest cell has index 3 yields four columns. GetColumnName never
            // returns null, so every index gets a column, named "Column n" when its header is
            // empty; two headers with the same text make Columns.Add throw.
            int maxColumn = GetMaxColumnIndex(worksheet);
            for (int ctr = 0; ctr <= maxColumn; ctr++)
            {
                string columnName = GetColumnName(worksheet, rowNum, ctr);
                if (columnName != null)
                    result.Columns.Add(columnName, typeof(Object));
            }
            // maxRow comes from any populated cell, so empty rows inside the range still become
            // rows of DBNull. An empty sheet gives maxRow 0, and because the loop starts at rowNum
            // + 1 no data rows are added.
            int maxRow = GetMaxRowIndex(worksheet);
            for (int rowCtr = rowNum + 1; rowCtr <= maxRow; rowCtr++)
            {
                var row = result.NewRow();
                for (int columnNum = 0; columnNum <= maxColumn; columnNum++)
                {
                    // The name is rebuilt from the same header cell as in the column loop, so it
                    // always matches a column added above.
                    var columnName = GetColumnName(worksheet, rowNum, columnNum);
                    if (columnName != null)
                    {
                        // Cells that are absent leave their field as DBNull.
                        if (worksheet.HasCell(columnNum, rowCtr))
                        {
                            var cell = worksheet.GetCell(columnNum, rowCtr);
                            if (cell != null)
                            {
                                object value = GetCellValue(cell);
                                row[columnName] = value;
                            }
                        }
                    }
                }
                // Rows are added even when every field is DBNull, so the table has maxRow -
                // skipRows rows whenever the header lies above the last populated row.
                result.Rows.Add(row);
            }
            return result;
        }

        /// <summary>
        /// Reads only the string content of an excel file. This should only be used for testing purposes
        /// </summary>
        /// <param name="filenameExcel"></param>
        /// <param name="skipRows"></param>
        /// <param name="worksheetName"></param>
        /// <returns></returns>
        public DataTable ReadExcelFileToStringTable(String filenameExcel, int skipRows = 0, String worksheetName = null)
        {
            // Uses the same existence check and shared read-only stream as ReadExcelFile(String,
            // ...).
            if (!File.Exists(filenameExcel))
                throw new FileNotFoundException("File not found: " + filenameExcel);

            using FileStream stream = new FileStream(filenameExcel, FileMode.Open, FileAccess.Read, FileShare.Read);
            return ReadExcelFileToStringTable(stream, skipRows, worksheetName);
        }

        /// <summary>
        /// Reads only the string content of an excel file. This should only be used for testing purposes
        /// </summary>
        /// <param name="fileStream"></param>
        /// <param name="skipRows"></param>
        /// <param name="worksheetName"></param>
        /// <returns></returns>
        public DataTable ReadExcelFileToStringTable(Stream fileStream, int skipRows = 0, String worksheetName = null)
        {
            var workbook = NanoXLSX.Workbook.Load(fileStream);

            NanoXLSX.Worksheet worksheet = null;
            if (worksheetName != null)
            {
                worksheet = workbook.GetWorksheet(worksheetName);
            }
            else
            {
                worksheet = workbook.GetWorksheet(0);
            }
            // Follows the same header and row walk as ReadExcelFile, but the columns are typed
            // string and each cell goes through GetCellStringValue.
            DataTable result = new DataTable();
            int rowNum = skipRows;
            int maxColumn = GetMaxColumnIndex(worksheet);
            for (int ctr = 0; ctr <= maxColumn; ctr++)
            {
                string columnName = GetColumnName(worksheet, rowNum, ctr);
                if (columnName != null)
                    result.Columns.Add(columnName, typeof(string));
            }
            int maxRow = GetMaxRowIndex(worksheet);
            for (int rowCtr = rowNum + 1; rowCtr <= maxRow; rowCtr++)
            {
                var row = result.NewRow();
                for (int columnNum = 0; columnNum <= maxColumn; columnNum++)
                {
                    var columnName = GetColumnName(worksheet, rowNum, columnNum);
                    if (columnName != null)
                    {
                        if (worksheet.HasCell(columnNum, rowCtr))
                        {
                            var cell = worksheet.GetCell(columnNum, rowCtr);
                            if (cell != null)
                            {
                                var value = GetCellStringValue(cell);
                                // Only non-null strings are stored; otherwise the field stays
                                // DBNull.
                                if (value != null)
                                    row[columnName] = value;
                            }
                        }
                    }
                }
                result.Rows.Add(row);
            }

            return result;
        }

        /// <summary>
        /// Turns numeric cells whose custom number format looks like a time or a date into a
        /// TimeSpan or a DateTime. Every other cell, including cells with built-in formats, is
        /// returned unchanged.
        /// </summary>
        private object GetCellValue(NanoXLSX.Cell cell)
        {
            // Serial values count from this base: AddDays(value - 1) maps 1 to the base date
            // itself and 2 to the next day, and any fractional part carries the time of day.
            DateTime basedate = new DateTime(1899, 12, 31);

            if (cell.CellStyle != null)
            {
                if (cell.CellStyle.CurrentNumberFormat.IsCustomFormat)
                {
                    var format1 = cell.CellStyle.CurrentNumberFormat.CustomFormatCode;
                    // The time test runs before the date test, so a double under a combined format
                    // such as "yyyy-mm-dd h:mm" also becomes a TimeSpan. For example, 0.75 gives
                    // 18 hours and 45000.5 gives 45000 days 12 hours.
                    if (((format1.Contains("h:"))) && (cell.Value != null))
                    {
                        if (cell.Value is double)
                        {
                            double timeValue = (double)cell.Value;
                            return TimeSpan.FromDays(timeValue);
                        }
                        if (cell.Value is float)
                        {
                            float value = (float)cell.Value;
                            return TimeSpan.FromDays(value);
                        }
                    }
                    // Date formats are recognised by "yy". Only int and double values are
                    // converted, so a value of any other type under such a format falls through to
                    // the raw value.
                    if (((format1.Contains("yy") )) && (cell.Value != null))
                    {
                        if (cell.Value is int)
                        {
                            int value = (int)cell.Value;
                            return basedate.AddDays(value - 1);
                        }
                        if (cell.Value is double)
                        {
                            double value = (double)cell.Value;
                            return basedate.AddDays(value-1);
                        }
                    }
                }
            }
            return cell.Value;
        }

        /// <summary>
        /// This is the text counterpart of GetCellValue. Date-formatted numbers become yyyy-MM-dd
        /// text, which drops any time of day. Time formats get no special handling, so a time cell
        /// yields its numeric text.
        /// </summary>
        private string GetCellStringValue(NanoXLSX.Cell cell)
        {
            DateTime basedate = new DateTime(1899, 12, 31);

            if (cell.CellStyle != null)
            {
                if (cell.CellStyle.CurrentNumberFormat.IsCustomFormat)
                {
                    var format1 = cell.CellStyle.CurrentNumberFormat.CustomFormatCode;
                    if (((format1.Contains("yy"))) && (cell.Value != null))
                    {
                        if (cell.Value is int)
                        {
                            int value = (int)cell.Value;
                            return basedate.AddDays(value - 1).ToString("yyyy-MM-dd");
                        }
                        if (cell.Value is double)
                        {
                            double value = (double)cell.Value;
                            return basedate.AddDays(value - 1).ToString("yyyy-MM-dd");
                        }
                        // A value of any other type under a date format is returned as its plain
                        // text.
                        return cell.Value.ToString();
                    }
                }
            }
            // Values are rendered with ToString, which uses the current culture for numbers.
            if (cell.Value == null)
                return null;
            return cell.Value.ToString();
        }

        /// <summary>
        /// Reads an excel byte array into a DataTable
        /// </summary>
        /// <param name="excelArray"></param>
        /// <returns></returns>
        public DataTable ReadExcelFileTyped(byte[] excelArray, int skipRows = 0, String worksheetName = null)
        {
            MemoryStream stream = new MemoryStream(excelArray);
            return ReadExcelFileTyped(stream, skipRows, worksheetName);
        }

        /// <summary>
        /// Reads an excel file as strings, then uses the library standard type conversion. 
        /// This should be the most consistent replacement for the original ReadExcelFile() call
        /// which uses an inconsistent unusual type conversion method that sometimes yields an
        /// int or similar instead of a double.
        /// </summary>
        /// <param name="filenameExcel"></param>
        /// <param name="skipRows"></param>
        /// <param name="worksheetName"></param>
        /// <returns></returns>
        public DataTable ReadExcelFileAutoTyped(string filenameExcel, int skipRows = 0, String worksheetName = null)
        {
            if (!File.Exists(filenameExcel))
                throw new FileNotFoundException("File not found: " + filenameExcel);

            using FileStream stream = new FileStream(filenameExcel, FileMode.Open, FileAccess.Read, FileShare.Read);
            return ReadExcelFileAutoTyped(stream, skipRows, worksheetName);
        }

        public DataTable ReadExcelFileAutoTyped(Stream fileStream, int skipRows = 0, String worksheetName = null)
        {
            // Cells arrive here as text only, with date-formatted numbers already turned into
            // yyyy-MM-dd strings.
            var table = ReadExcelFileToStringTable(fileStream, skipRows, worksheetName);
            var reader = new CsvHelper();
            // The CsvHelper conversion runs on the string table with the invariant culture. The
            // same table object is then passed to ConvertFromObjectToTyped, which picks column
            // types from the values the table holds at that point.
            reader.ConvertStringTableToTypedDataTable(table, CultureInfo.InvariantCulture);
            return ConvertFromObjectToTyped(table);
        }

        /// <summary>
        /// Reads an excel file into a DataTable
        /// </summary>
        /// <param name="filenameExcel"></param>
        /// <returns></returns>
        public DataTable ReadExcelFileTyped(String filenameExcel, int skipRows = 0, String worksheetName = null)
        {
            if (!File.Exists(filenameExcel))
                throw new FileNotFoundException("File not found: " + filenameExcel);

            using FileStream stream = new FileStream(filenameExcel, FileMode.Open, FileAccess.Read, FileShare.Read);
            return ReadExcelFileTyped(stream, skipRows, worksheetName);
        }

        /// <summary>
        /// Reads an excel file into a DataTable
        /// </summary>
        /// <param name="fileStream"></param>
        /// <returns></returns>
        public DataTable ReadExcelFileTyped(Stream fileStream, int skipRows = 0, String worksheetName = null)
        {
            // The object cells from ReadExcelFile, including the DateTime and TimeSpan values it
            // produced, are narrowed to one type per column.
            var rawtable = ReadExcelFile(fileStream, skipRows, worksheetName);
            return ConvertFromObjectToTyped(rawtable);
        }

        /// <summary>
        /// Converts a table of object columns into a table whose columns have the detected value types.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public DataTable ConvertFromObjectToTyped(DataTable table)
        {
            DataTable result = new DataTable();
            foreach (DataColumn column in table.Columns)
            {
                // We need to work out if there are any non-null types and their set up
                Type columnType = DetectColumnType(table, column);
                // A column whose type cannot be detected is left out of the result entirely. This
                // happens when it holds only DBNull, blank strings or values of unlisted types.
                if (columnType != null)
                    result.Columns.Add(column.ColumnName, columnType);
            }
            // Every source row gives exactly one result row, so the row count is preserved even
            // when columns are dropped.
            foreach (DataRow sourceRow in table.Rows)
            {
                var row = result.NewRow();
                foreach (DataColumn column in result.Columns)
                {
                    object value = SafeConvert(sourceRow, column);
                    // A null from SafeConvert leaves the field as DBNull.
                    if (value != null)
                        row[column.ColumnName] = value;
                }
                result.Rows.Add(row);
            }
            return result;
        }

        /// <summary>
        /// Converts one field to the target column's type. Values of the same type pass through
        /// unchanged and strings come from interpolation. For the other listed types, the value's
        /// text is parsed with the current culture; a failed parse or an unlisted type returns
        /// null.
        /// </summary>
        private object SafeConvert(DataRow row, DataColumn column)
        {
            var columnValue = row[column.ColumnName];
            // Returning null for DBNull lets the caller keep the field empty instead of storing a
            // value.
            if (columnValue == System.DBNull.Value)
                return null;

            // The raw value type matched the target column type — no lossy string round-trip needed.
            if (columnValue.GetType() == column.DataType)
                return columnValue;

            if (column.DataType == typeof(string))
                return $"{columnValue}";
            // For example, a column typed int from its first value 3 that later holds the double
            // 2.5 gets the text "2.5"; int.TryParse fails, so that field ends up DBNull.
            if (column.DataType == typeof(int))
            {
                int value;
                if (int.TryParse($"{columnValue}", out value))
                    return value;
            }
            else if (column.DataType == typeof(long))
            {
                long value;
                if (long.TryParse($"{columnValue}", out value))
                    return value;
            }
            else if (column.DataType == typeof(DateTime))
            {
                DateTime value;
                if (DateTime.TryParse($"{columnValue}", out value))
                    return value;
            }
            else if (column.DataType == typeof(float))
            {
                float value;
                if (float.TryParse($"{columnValue}", out value))
                    return value;
            }
            else if (column.DataType == typeof(double))
            {
                double value;
                if (double.TryParse($"{columnValue}", out value))
                    return value;
            }
            else if (column.DataType == typeof(bool))
            {
                bool value;
                if (bool.TryParse($"{columnValue}", out value))
                    return value;
            }
            else if (column.DataType == typeof(TimeSpan))
            {
                TimeSpan value;
                if (TimeSpan.TryParse($"{columnValue}", out value))
                    return value;
            }
            return null;
        }

        /// <summary>
        /// The first non-DBNull value of a recognised type fixes the column type. Whitespace-only
        /// strings and values of other types are skipped and the scan continues. For a column
        /// holding DBNull, then "  ", then the int 7, the result is int.
        /// </summary>
        private Type DetectColumnType(DataTable table, DataColumn column)
        {
            foreach (DataRow aRow in table.Rows)
            {
                object value = aRow[column];
                if (value != System.DBNull.Value)
                {
                    if (value.GetType() == typeof(bool))
                        return typeof(bool);
                    if (value.GetType() == typeof(DateTime))
                        return typeof(DateTime);
                    if (value.GetType() == typeof(int))
                        return typeof(int);
                    if (value.GetType() == typeof(Int64))
                        return typeof(Int64);
                    if (value.GetType() == typeof(double))
                        return typeof(double);
                    if (value.GetType() == typeof(float))
                        return typeof(float);
                    if (value.GetType() == typeof(TimeSpan))
                        return typeof(TimeSpan);
                    if ((value is string) && (!string.IsNullOrWhiteSpace((string)value)))
                        return typeof(string);
                }
            }
            // A null result tells ConvertFromObjectToTyped to drop the column.
            return null;
        }

        /// <summary>
        /// Gets the column name
        /// </summary>
        /// <param name="worksheet">The worksheet holding the header row</param>
        /// <param name="rowNumber">Zero-based index of the header row</param>
        /// <param name="columnNumber">Zero-based column index</param>
        /// <returns>The header cell's value, or "Column n" when the header cell is empty</returns>
        static string GetColumnName(NanoXLSX.Worksheet worksheet, int rowNumber, int columnNumber)
        {
            // For example, an empty header at column index 2 produces "Column 3". A non-null
            // header value is turned into text by interpolation, so a numeric header 42 becomes
            // "42".
            var result = $"Column {columnNumber + 1}";
            if (worksheet.HasCell(columnNumber, rowNumber))
            {
                var value = worksheet.GetCell(columnNumber, rowNumber);
                if (value.Value != null)
                    result = $"{value.Value}";
            }
            return result;
        }

        /// <summary>
        /// Scans every cell for the largest ColumnNumber. With no cells it returns 0, so an empty
        /// sheet still yields one column, "Column 1".
        /// </summary>
        int GetMaxColumnIndex(NanoXLSX.Worksheet worksheet)
        {
            if (worksheet.Cells == null)
                return 0;
            if (worksheet.Cells.Count == 0)
                return 0;
            return worksheet.Cells.OrderByDescending(p => p.Value.ColumnNumber).First().Value.ColumnNumber;
        }

        /// <summary>
        /// Does the same scan for RowNumber. The 0 returned for an empty sheet means the data loop,
        /// which starts after the header row, adds nothing.
        /// </summary>
        int GetMaxRowIndex(NanoXLSX.Worksheet worksheet)
        {
            if (worksheet.Cells == null)
                return 0;
            if (worksheet.Cells.Count == 0)
                return 0;
            return worksheet.Cells.OrderByDescending(p => p.Value.RowNumber).First().Value.RowNumber;
        }
    }
}
