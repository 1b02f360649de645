/*
 * Wraps a selected row's data with an id taken from that data's hash code.
 */
namespace valdetor.Super.Components.Grid
{
    public class RowSelectionResult<T>
    {
        public int? RowId { get; set; }

        public T RowData { get; set; }

        public RowSelectionResult()
        {
        }

        public RowSelectionResult(T rowData)
        {
            this.RowData = rowData;
            // rowData must be non-null here, since its GetHashCode is called.
            this.RowId = rowData.GetHashCode();
        }
    }
}
