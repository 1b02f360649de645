/*
 * Gathers what column detection on a CSV produced: the raw DataTable, a typed SuperTable, the row
 * count, error state and per-column info, with a rename that keeps these in step.
 */
using valdetor.Engine.Model.Super;
using System.Data;

namespace valdetor.Engine.IO.Csv
{
    public class DetectColumnsResult
    {
        public DataTable CsvDataTable { get; set; }

        public SuperTable TypedLogTable { get; set; }

        public int TotalRowCount { get; set; }

        public bool HasError { get; set; }

        public string ErrorMessage { get; set; }

        public ColumnInfoList ColumnInfoList { get; set; } = new ColumnInfoList();

        /// <summary>
        /// Renames by position, so one index must mean the same column in all three collections;
        /// each table is renamed only once it has been set.
        /// </summary>
        public void ChangeColumnName(int columnIndex, string newColumnName)
        {
            ColumnInfoList.Data[columnIndex].ColumnName = newColumnName!;

            if (CsvDataTable != null)
                CsvDataTable.Columns[columnIndex].ColumnName = newColumnName;

            if (TypedLogTable != null)
                TypedLogTable.ColumnList[columnIndex].ColumnName = newColumnName;
        }

        public ColumnInfo GetColumnInfo(string columnName)
        {
            return ColumnInfoList.GetColumnInfo(columnName);
        }
    }
}
