/*
 * Wraps a ClosedXML worksheet held in Data and provides search, cell writes and a template merge
 * over its used cells. MergeData drives the main path: it finds a marker cell with
 * FindCellByValue, reads column captions from the row directly above with GetHeaderColumnNames,
 * and then writes each DataTable row downward from the marker's row through SetValue or ClearCell.
 * Each worksheet operation throws InvalidOperationException when Data has not been set.
 */
using System.Collections.Generic;
using System.Data;
using System;
using System.Linq;
using ClosedXML.Excel;
using NanoXLSX;

namespace valdetor.Engine.IO.Excel
{
    public class ValdetorExcelWorksheet
    {
        /// <summary>
        /// Only code in the same assembly can assign this, and every method below depends on it
        /// being non-null.
        /// </summary>
        public IXLWorksheet Data { get; internal set; }

        /// <summary>
        /// Replaces the value of every cell whose value equals the given string.
        /// </summary>
        /// <param name="findString">String to find in the worksheet.</param>
        /// <param name="replaceString">Replacement string.</param>
        public int ReplaceData(string findString, string replaceString)
        {
            if (Data == null)
                throw new InvalidOperationException("Data is null, not a valid worksheet.");
            int count = 0;
            foreach (var cell in Data.CellsUsed())
            {
                // The comparison uses the cell's text form and is an exact, case-sensitive match;
                // unused cells are never visited, and the return value is the number of cells
                // rewritten.
                if (cell.GetValue<string>() == findString)
                {
                    cell.Value = replaceString;
                    count++;
                }
            }

            return count;
        }

        public IXLCell FindCellByValue(string valueToFind)
        {
            if (Data == null)
                throw new InvalidOperationException("Data is null, not a valid worksheet.");
            // Returns the first used cell that matches, in CellsUsed enumeration order, or null
            // when none matches.
            foreach (var cell in Data.CellsUsed())
            {
                // Compare values
                if (cell.Value.Equals(valueToFind))
                    return cell;
            }
            return null;
        }

        /// <summary>
        /// Updates a value in a cell in the excel worksheet.
        /// </summary>
        /// <param name="sheetRowNumber">The excel sheet row.</param>
        /// <param name="sheetColumnNumber">The excel sheet column.</param>
        /// <param name="tableValue">The value to be set in the cell.</param>
        public void SetValue(int sheetRowNumber, int sheetColumnNumber, object tableValue)
        {
            if (Data == null)
            {
                throw new InvalidOperationException("Worksheet data is null.");
            }
            // A null value clears both content and formatting. The listed types keep their native
            // cell type, and anything else is stored as ToString text, so a decimal 1.5 lands as
            // the text "1.5".
            if (tableValue == null)
            {
                Data.Cell(sheetRowNumber, sheetColumnNumber).Clear(XLClearOptions.All);
            }
            else if (tableValue is string)
            {
                Data.Cell(sheetRowNumber, sheetColumnNumber).SetValue((string)tableValue);
            }
            else if (tableValue is int)
            {
                Data.Cell(sheetRowNumber, sheetColumnNumber).SetValue((int)tableValue);
            }
            else if (tableValue is double)
            {
                Data.Cell(sheetRowNumber, sheetColumnNumber).SetValue((double)tableValue);
            }
            else if (tableValue is DateTime)
            {
                Data.Cell(sheetRowNumber, sheetColumnNumber).SetValue((DateTime)tableValue);
            }
            else if (tableValue is bool)
            {
                Data.Cell(sheetRowNumber, sheetColumnNumber).SetValue((bool)tableValue);
            }
            else
            {
                Data.Cell(sheetRowNumber, sheetColumnNumber).SetValue(tableValue.ToString());
            }
        }

        public void ClearCell(int sheetRowNumber, int sheetColumnNumber)
        {
            if (Data == null)
            {
                throw new InvalidOperationException("Worksheet data is null.");
            }
            // Clearing with XLClearOptions.All also removes formatting, not just the value.
            Data.Cell(sheetRowNumber, sheetColumnNumber).Clear(XLClearOptions.All);
        }

        public List<IXLCell> FindFormulaCells()
        {
            if (Data == null)
            {
                throw new InvalidOperationException("Worksheet data is null.");
            }
            List<IXLCell> cells = new List<IXLCell>();
            foreach (var cell in Data.CellsUsed())
            {
                // The result is empty rather than null when no used cell holds a formula.
                if (cell.HasFormula == true)
                {
                    cells.Add(cell);
                }
            }
            return cells;
        }

        /// <summary>
        /// Merge data into a worksheet.
        /// </summary>
        public void MergeData(string dataStart, DataTable table)
        {
            if (string.IsNullOrEmpty(dataStart))
            {
                throw new ArgumentNullException("dataStart");
            }
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }
            // The marker is expected inside the data area, because the first table row is written
            // onto the marker's own row. For a marker at C5, headers are read from row 4 starting
            // at column C, table row 0 goes to row 5, and table row 1 goes to row 6.
            var n = FindCellByValue(dataStart);
            if (n == null)
            {
                throw new Exception($"The marker '{dataStart}' was not found in the worksheet.");
            }
            int headerRow = n.Address.RowNumber - 1;
            var columnNames = GetHeaderColumnNames(headerRow, n.Address.ColumnNumber);
            int rowNumber = n.Address.RowNumber;
            int tableRow = rowNumber;
            for (int i = 0; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];
                for (int j = 0; j < table.Columns.Count; ++j)
                {
                    // The caption is preferred over ColumnName. Header names are trimmed but
                    // captions are not, so a caption with surrounding spaces never matches, and
                    // columns without a matching header are skipped.
                    string columnName = table.Columns[j].Caption;
                    if (string.IsNullOrEmpty(columnName))
                        columnName = table.Columns[j].ColumnName;
                    object value = row[j];
                    if (columnNames.ContainsKey(columnName)) {
                        int sheetColumn = columnNames[columnName];
                        // DBNull clears the target cell so that stale template content is not left
                        // behind.
                        if (value != DBNull.Value)
                            SetValue(tableRow, sheetColumn, value);
                        else
                            ClearCell(tableRow, sheetColumn);
                    }
                }
                // Advances one sheet row for every table row, even when none of its columns
                // matched a header.
                tableRow += 1;
            }

        }

        public Dictionary<string, int> GetHeaderColumnNames(int headerRowNumber, int startColumnNumber)
        {
            if (Data == null)
            {
                throw new InvalidOperationException("Worksheet data is null.");
            }
            var columnNames = new Dictionary<string, int>();
            // Only headers at or right of the start column count. Blank names and repeated names
            // are ignored, so the first occurrence in CellsUsed order keeps its column, and
            // lookups are case-sensitive.
            foreach (var cell in Data.Row(headerRowNumber).CellsUsed())
            {
                int columnNumber = cell.Address.ColumnNumber;
                if (columnNumber >= startColumnNumber)
                {
                    string name = cell.GetValue<string>().Trim();
                    if (!(string.IsNullOrEmpty(name)) && (!columnNames.ContainsKey(name)))
                    {
                        columnNames.Add(name, columnNumber);
                    }
                }
            }
            return columnNames;
        }
    }
}
