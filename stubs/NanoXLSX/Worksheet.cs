// A stand-in for the package NanoXLSX (its Worksheet), which no registry serves: the members its callers
// use. Cells are kept in memory; Workbook writes them out. Columns and rows are counted from 0.
using System;
using System.Collections.Generic;
using NanoXLSX.Styles;

namespace NanoXLSX
{
    /// <summary>A worksheet: cells by address, a cursor for AddNextCell, merges, widths and heights.</summary>
    public class Worksheet
    {
        private int currentColumn;
        private int currentRow;

        public Worksheet() { }

        public Worksheet(string name) { SheetName = name; }

        public string SheetName { get; set; }

        /// <summary>The cells, by their address ("A1").</summary>
        public Dictionary<string, Cell> Cells { get; } = new Dictionary<string, Cell>();

        public float DefaultColumnWidth { get; set; }
        public Dictionary<int, float> ColumnWidths { get; } = new Dictionary<int, float>();
        public Dictionary<int, float> RowHeights { get; } = new Dictionary<int, float>();
        public List<(Address Start, Address End)> MergedCells { get; } = new List<(Address, Address)>();

        public static string ResolveCellAddress(int column, int row)
        {
            if (column < 0 || row < 0)
                throw new ArgumentOutOfRangeException(nameof(column), "Column and row start at 0.");
            string letters = string.Empty;
            for (int c = column + 1; c > 0; c = (c - 1) / 26)
                letters = (char)('A' + (c - 1) % 26) + letters;
            return letters + (row + 1);
        }

        /// <summary>Puts a value at a column and row; the cursor moves to the column after it.</summary>
        public void AddCell(object value, int columnNumber, int rowNumber)
        {
            Put(value, null, columnNumber, rowNumber);
            currentColumn = columnNumber + 1;
            currentRow = rowNumber;
        }

        /// <summary>Puts a value at the cursor and moves it one column on.</summary>
        public void AddNextCell(object value) => AddNextCell(value, null);

        public void AddNextCell(object value, Style style)
        {
            Put(value, style, currentColumn, currentRow);
            currentColumn++;
        }

        /// <summary>Puts the values into the range row by row, each with the style.</summary>
        public void AddCellRange(IReadOnlyList<object> values, Address startAddress, Address endAddress, Style style)
        {
            int columns = endAddress.Column - startAddress.Column + 1;
            int rows = endAddress.Row - startAddress.Row + 1;
            if (columns * rows != values.Count)
                throw new ArgumentException($"The range holds {columns * rows} cells but {values.Count} values were given.");
            for (int i = 0; i < values.Count; i++)
                Put(values[i], style, startAddress.Column + i % columns, startAddress.Row + i / columns);
        }

        public int GetCurrentRowNumber() => currentRow;

        public void GoToNextRow()
        {
            currentRow++;
            currentColumn = 0;
        }

        public void SetRowHeight(int rowNumber, float height) => RowHeights[rowNumber] = height;

        public void SetColumnWidth(int columnNumber, float width) => ColumnWidths[columnNumber] = width;

        public void MergeCells(Address startAddress, Address endAddress) => MergedCells.Add((startAddress, endAddress));

        /// <summary>Gives every cell of the range the style; empty places get an empty cell.</summary>
        public void SetStyle(Address startAddress, Address endAddress, Style style)
        {
            for (int row = startAddress.Row; row <= endAddress.Row; row++)
                for (int column = startAddress.Column; column <= endAddress.Column; column++)
                {
                    if (Cells.TryGetValue(ResolveCellAddress(column, row), out var cell))
                        cell.CellStyle = style;
                    else
                        Put(null, style, column, row);
                }
        }

        public bool HasCell(int columnNumber, int rowNumber) => Cells.ContainsKey(ResolveCellAddress(columnNumber, rowNumber));

        public Cell GetCell(int columnNumber, int rowNumber)
        {
            if (!Cells.TryGetValue(ResolveCellAddress(columnNumber, rowNumber), out var cell))
                throw new KeyNotFoundException($"The cell {ResolveCellAddress(columnNumber, rowNumber)} does not exist.");
            return cell;
        }

        private void Put(object value, Style style, int column, int row)
        {
            Cell cell = value is Cell given
                ? new Cell(given.Value, given.DataType, column, row) { CellStyle = given.CellStyle ?? style }
                : new Cell(value, Cell.TypeOf(value), column, row) { CellStyle = style };
            Cells[ResolveCellAddress(column, row)] = cell;
        }
    }
}
