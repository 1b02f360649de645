// A stand-in for the package NanoXLSX (its Cell and Address), which no registry serves: the members its
// callers use. Columns and rows are counted from 0.
using NanoXLSX.Styles;

namespace NanoXLSX
{
    /// <summary>One cell of a worksheet: its place, value and style.</summary>
    public class Cell
    {
        public enum CellType { STRING, NUMBER, DATE, TIME, BOOL, FORMULA, EMPTY, DEFAULT }

        public Cell(object value, CellType type)
        {
            Value = value;
            DataType = type;
        }

        public Cell(object value, CellType type, int column, int row) : this(value, type)
        {
            ColumnNumber = column;
            RowNumber = row;
        }

        public object Value { get; set; }
        public CellType DataType { get; set; }
        public int ColumnNumber { get; set; }
        public int RowNumber { get; set; }
        public Style CellStyle { get; set; }

        /// <summary>The type a value of this kind is stored as.</summary>
        internal static CellType TypeOf(object value)
        {
            switch (value)
            {
                case null: return CellType.EMPTY;
                case string: return CellType.STRING;
                case bool: return CellType.BOOL;
                case System.DateTime:
                case System.DateTimeOffset: return CellType.DATE;
                case System.TimeSpan: return CellType.TIME;
                case byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal: return CellType.NUMBER;
                default: return CellType.DEFAULT;
            }
        }
    }

    /// <summary>A cell address: column and row, from 0.</summary>
    public struct Address
    {
        public Address(int column, int row)
        {
            Column = column;
            Row = row;
        }

        public int Column { get; set; }
        public int Row { get; set; }
    }
}
