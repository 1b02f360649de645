/*
 * A row handle that holds only its table and a row index and forwards every read and write to that
 * table, so it keeps no cell data of its own. Reads through the indexer or GetValue go to the
 * table's lenient lookup, which yields null for an unknown column name, while GetRawValue and
 * every SetValue go to the strict lookup, which throws for an unknown name.
 */
using System;
using System.Text.Json.Serialization;


namespace valdetor.Engine.Model.Super
{
    [Serializable()]
    public class SuperRow
    {
        /// <summary>
        /// No check is made on the index, so a row can point past the table's RowCount or
        /// RowCapacity; any failure only shows up when a value is read or written.
        /// </summary>
        public SuperRow(SuperTable table, int rowIndex)
        {
            RowIndex = rowIndex;
            Table = table;
        }

        public int RowIndex { get; private set; }

        public SuperTable Table { get; private set;  }

        /// <summary>
        /// This is the array operator method that allows SuperRow to be accessed as a dynamic
        /// </summary>
        public dynamic this[string columnName]
        {
            get => GetValue(columnName);
            // Because value is dynamic, the SetValue overload is chosen at run time from the
            // value's actual type, and every overload ends in the same table call.
            set => SetValue(columnName, value);
        }

        /// <summary>
        /// Virtual, so derived row types can change how values are read by the indexer.
        /// </summary>
        public virtual dynamic GetValue(string columnName)
        {
            return Table.GetValue(RowIndex, columnName);
        }

        /// <summary>
        /// Reading by position avoids the name lookup, but an index outside the column list throws.
        /// </summary>
        public dynamic GetRawValue(int columnIndex)
        {
            return Table.GetRawValue(RowIndex, columnIndex);
        }

        public dynamic GetRawValue(string columnName)
        {
            return Table.GetRawValue(RowIndex, columnName);
        }

        public void SetValue(string columnName, string value)
        {
            Table.SetValue(RowIndex, columnName, value);
        }

        public void SetValue(string columnName, int value)
        {
            Table.SetValue(RowIndex, columnName, value);
        }

        public void SetValue(string columnName, DateTime value)
        {
            Table.SetValue(RowIndex, columnName, value);
        }

        public void SetValue(string columnName, bool value)
        {
            Table.SetValue(RowIndex, columnName, value);
        }

        public void SetValue(string columnName, float value)
        {
            Table.SetValue(RowIndex, columnName, value);
        }

        public void SetValue(string columnName, long value)
        {
            Table.SetValue(RowIndex, columnName, value);
        }

        public void SetValue(string columnName, double value)
        {
            Table.SetValue(RowIndex, columnName, value);
        }

        /// <summary>
        /// Catches any value type without its own overload; like the typed overloads it passes the
        /// value on unchanged, and any conversion happens in the column.
        /// </summary>
        public void SetValue(string columnName, dynamic value)
        {
            Table.SetValue(RowIndex, columnName, value);
        }
    }
}
