/*
 * Carries one selected grid cell: its row object, the cell's value and column name, and an id
 * taken from the value's hash code.
 */
namespace valdetor.Super.Components.Grid
{
    public class CellSelectionResult<T>
    {
        public int? CellId { get; set; }

        public object Value { get; set; }

        public string ColumnName { get; set; }

        public T RowData { get; set; }

        public CellSelectionResult()
        {
        }

        public CellSelectionResult(T data, object value, string columnName)
        {
            // value must be non-null, since its GetHashCode is called; equal values give equal
            // ids.
            this.CellId = value.GetHashCode();

            this.RowData = data;
            this.Value = value;
            this.ColumnName = columnName;
        }
    }
}
